/*
 * Carries one row of GLBalanceSheetGroupDetails: the group it belongs to, the branch and division
 * pair that maps to that group, and display numbers and names that only full loads fill in.
 */
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Detail for Balance Sheet Group
    /// </summary>
    public class CoGLBalanceSheetGroupDetail : ICoCollectable
    {
        private const string ME_NAME = "CoGLBalanceSheetGroupDetail";

        /// <summary>
        /// Load reads this ID, but Save does not write it, because Save inserts fresh detail rows.
        /// </summary>
        public int BalanceSheetGroupDetailID { get; set; } = Basic.IDNull;
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        public int BranchID { get; set; } = Basic.IDNull;
        /// <summary>
		/// Branch Number
		/// </summary>
		public string BranchNumber { get; set; } = "";
        /// <summary>
		/// Branch Name
		/// </summary>
		public string BranchName { get; set; } = "";
        public int DivisionID { get; set; } = Basic.IDNull;
        /// <summary>
		/// Division Number 
		/// </summary>
		public string DivisionNumber { get; set; } = "";
        /// <summary>
		/// Division Name
		/// </summary>
		public string DivisionName { get; set; } = "";

        public CoGLBalanceSheetGroupDetail()
        {
            this.ResetValues();
        }

        /// <summary>
        /// Sets the same defaults as the property initializers, so a reset object matches a newly
        /// built one.
        /// </summary>
        public void ResetValues()
        {
            this.BalanceSheetGroupDetailID = Basic.IDNull;
            this.BalanceSheetGroupID = Basic.IDNull;
            this.BranchID = Basic.IDNull;
            this.BranchNumber = "";
            this.BranchName = "";
            this.DivisionID = Basic.IDNull;
            this.DivisionNumber = "";
            this.DivisionName = "";
        }
    }
}
