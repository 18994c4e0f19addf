using System.Windows.Forms;

namespace DG.Controls {
    /// <summary>
    /// A button; RightToView is the designer-set right ID (0: no right needed).
    /// </summary>
    public class DGButton : Button {
        public long RightToView { get; set; }
    }
}
