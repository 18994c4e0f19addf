using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// One line of a general journal; ID fields default to Basic.IDNull and number and name fields
    /// are filled only by a full load.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoGLJournalDetail_NET.CoGLJournalDetail")]
    public class CoGLJournalDetail : ICoCollectable
    {
        private const string ME_NAME = "CoGLJournalDetail";

        /// <summary>A description of the transaction</summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>Link to the General Ledger</summary>
        public Int32 GLID { get; set; } = Basic.IDNull;

        /// <summary>The General Ledger Account number.</summary>
        public string AcctNumber { get; set; } = string.Empty;

        /// <summary>The accounts GL description.</summary>
        public string AcctName { get; set; } = string.Empty;

        /// <summary>Link to the department table</summary>
        public Int32 DeptID { get; set; } = Basic.IDNull;

        /// <summary>The General Ledger Department account number.</summary>
        public string DeptNumber { get; set; } = string.Empty;

        /// <summary>The department description.</summary>
        public string DeptName { get; set; } = string.Empty;

        /// <summary>Link to the Branch table.</summary>
        public Int32 BranchID { get; set; } = Basic.IDNull;

        /// <summary>The General Ledger Branch account number.</summary>
        public string BranchNumber { get; set; } = string.Empty;

        /// <summary>The Branch description</summary>
        public string BranchName { get; set; } = string.Empty;

        /// <summary>Link to the Division table.</summary>
        public Int32 DivisionID { get; set; } = Basic.IDNull;

        /// <summary>The General Ledger Division account number</summary>
        public string DivisionNumber { get; set; } = string.Empty;

        /// <summary>The Division description</summary>
        public string DivisionName { get; set; } = string.Empty;

        /// <summary>Link to the Balance Sheet group.</summary>
        public Int32 BalanceSheetGroupID { get; set; } = Basic.IDNull;

        /// <summary>The General Ledger balance sheet group account number</summary>
        public string BalanceSheetGroupNumber { get; set; } = string.Empty;

        /// <summary>The linked Balance Sheet group description</summary>
        public string BalanceSheetGroupName { get; set; } = string.Empty;

        /// <summary>Link to the Customer table.</summary>
        public Int32 CustomerID { get; set; } = Basic.IDNull;

        /// <summary>The Customer number.</summary>
        public string CustomerNumber { get; set; } = string.Empty;

        /// <summary>The Customer name.</summary>
        public string CustomerName { get; set; } = string.Empty;

        /// <summary>Link to the Job table.</summary>
        public Int32 JobID { get; set; } = Basic.IDNull;

        /// <summary>
        /// The job number, filled only by a full journal load; there is no job name.
        /// </summary>
        public string JobNumber { get; set; } = string.Empty;

        /// <summary>Amount of the transaction</summary>
        public currency Amount { get; set; } = (currency)0;

        /// <summary>The Intercompany Balance Sheet group (used to collect and distribute export data to appropriate Intercompany accounts in other corporations</summary>
        public Int32 IntercompanyBalanceSheetGroupID { get; set; } = Basic.IDNull;

        /// <summary>The account number the transaction should post against if it is Intercompany.</summary>
        public Int32 IntercompanyGLID { get; set; } = Basic.IDNull;

        /// <summary>
        /// This is the cashbook intercompany account in which the corresponding entry will go to.
        /// </summary>
        public Int32 CashbookIntercompanyGLID { get; set; } = Basic.IDNull;
    }
}
