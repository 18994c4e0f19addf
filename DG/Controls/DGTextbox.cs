using System.Windows.Forms;

namespace DG.Controls {
    /// <summary>
    /// A text box with designer-set right IDs to see and to change it (0: no right needed).
    /// </summary>
    public class DGTextbox : TextBox {
        public long RightToView { get; set; }
        public long RightToModify { get; set; }
    }
}
