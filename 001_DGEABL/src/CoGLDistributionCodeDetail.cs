/*
 * Represents one line of a distribution code: a target GL account with optional department, branch
 * and division keys, their display numbers and names, and the share of the amount the line
 * receives. DistributionPercentage is a fraction, since CoGLDistributionCode requires the lines to
 * sum to 1, so a quarter is 0.25.
 */
using DG.Utils;
using DG.DB.Utils;

namespace DG.EA.BL {
    public class CoGLDistributionCodeDetail : ICoCollectable {
        private const string ME_NAME = "CoGLDistributionCodeDetail";

        public int DistributionCodeDetailID { get; set; } = Basic.IDNull;
        public int DistributionCodeID { get; set; } = Basic.IDNull;
        public int GLAccountID { get; set; } = Basic.IDNull;
        public string GLAccountNumber { get; set; } = "";
        public string GLAccountName { get; set; } = "";
        public int DepartmentID { get; set; } = Basic.IDNull;
        public string DepartmentNumber { get; set; } = "";
        public string DepartmentName { get; set; } = "";
        /// <summary>
        /// Branch and division defaults come from the shared CoConnection.Instance.GL objects, so
        /// constructing a detail needs those objects to be available. Reading MainDivision_obj can
        /// load the main division from the database if it is not already cached.
        /// </summary>
        public int BranchID { get; set; } = CoConnection.Instance.GL.Branches.DefaultBranchID;
        public string BranchNumber { get; set; } = CoConnection.Instance.GL.Branches.DefaultBranch_obj.BranchNumber;
        public string BranchName { get; set; } = CoConnection.Instance.GL.Branches.DefaultBranch_obj.BranchName;
        public int DivisionID { get; set; } = CoConnection.Instance.GL.Divisions.MainDivisionID;
        public string DivisionNumber { get; set; } = CoConnection.Instance.GL.Divisions.MainDivision_obj.DivisionNumber;
        public string DivisionName { get; set; } = CoConnection.Instance.GL.Divisions.MainDivision_obj.DivisionName;

        public double DistributionPercentage { get; set; }

        //------------------------------------------------------------------------
        public CoGLDistributionCodeDetail() {
            ResetValues();
        }
        //------------------------------------------------------------------------
        public void ResetValues() {
            DistributionCodeDetailID = Basic.IDNull;
            DistributionCodeID = Basic.IDNull;
            GLAccountID = Basic.IDNull;
            GLAccountNumber = "";
            GLAccountName = "";
            DepartmentID = Basic.IDNull;
            DepartmentNumber = "";
            DepartmentName = "";
            BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;
            BranchNumber = CoConnection.Instance.GL.Branches.DefaultBranch_obj.BranchNumber;
            BranchName = CoConnection.Instance.GL.Branches.DefaultBranch_obj.BranchName;
            DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
            DivisionNumber = CoConnection.Instance.GL.Divisions.MainDivision_obj.DivisionNumber;
            DivisionName = CoConnection.Instance.GL.Divisions.MainDivision_obj.DivisionName;

            DistributionPercentage = 0;
        }
    }
}
