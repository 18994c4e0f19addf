using System.Drawing;
using System.Windows.Forms;

namespace DG.Controls {
    /// <summary>
    /// A field label. A required field's label is marked with a red asterisk after its text;
    /// ReserveSpace keeps the room for the mark on labels that have none, so labels line up.
    /// WordWrapWidth above 0 wraps the text at that width.
    /// </summary>
    public class DGLabel : Label {
        private const string REQUIRED_MARK = "*";
        private bool _bRequired;
        private bool _bReserveSpace;
        private int _iWordWrapWidth;

        public long RightToView { get; set; }
        public long RightToModify { get; set; }

        public bool Required {
            get { return _bRequired; }
            set { _bRequired = value; OnMarkChanged(); }
        }

        public bool ReserveSpace {
            get { return _bReserveSpace; }
            set { _bReserveSpace = value; OnMarkChanged(); }
        }

        public int WordWrapWidth {
            get { return _iWordWrapWidth; }
            set {
                _iWordWrapWidth = value;
                MaximumSize = new Size(value > 0 ? value : 0, 0);
            }
        }

        private int MarkWidth => (_bRequired || _bReserveSpace) ? TextRenderer.MeasureText(REQUIRED_MARK, Font).Width : 0;

        private void OnMarkChanged() {
            if (AutoSize) Size = GetPreferredSize(Size.Empty);
            Invalidate();
        }

        public override Size GetPreferredSize(Size proposedSize) {
            Size size = base.GetPreferredSize(proposedSize);
            return new Size(size.Width + MarkWidth, size.Height);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (_bRequired) {
                Size textSize = TextRenderer.MeasureText(e.Graphics, Text.Replace("&", ""), Font, Size.Empty, TextFormatFlags.NoPadding);
                TextRenderer.DrawText(e.Graphics, REQUIRED_MARK, Font, new Point(Padding.Left + textSize.Width, Padding.Top), Color.Red, TextFormatFlags.NoPadding);
            }
        }
    }
}
