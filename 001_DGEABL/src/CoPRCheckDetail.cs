/*
 * Holds one detail line of a payroll check. Save writes its keys, description and amount to
 * PRCheckDetails, and PostToPayment copies most of them to a payment detail, while the name and
 * number strings are display values that Load fills only for a GUI load. Every key field starts at
 * Basic.IDNull, which marks a line not yet linked to that record.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DB = DG.DB;
using CO = DG.DB.Utils.Core;
using ConvertNull = DG.Utils.Obsolete.Conversion.ConvertNull;

// Default namespace for EA BL classes. Alias this namespace to "EABL" in the code.
namespace DG.EA.BL
{
    /// <summary>Object to represent a Payroll Check detail.</summary>
    [ProgId("CoPRCheckDetail_NET.CoPRCheckDetail")]
    public class CoPRCheckDetail : Utils.ICoCollectable
    {
        /// <summary>
        /// PostToPayment stops with Basic.IDNull if any line still has this value, so each line
        /// needs a GL account before its check can be posted.
        /// </summary>
        private int _lGLID = DB.Utils.Basic.IDNull;
        /// <summary>Account Number</summary>
        /// <returns>String</returns>
        public string AccountNumber
        {
            get
            {
                return this._sAccountNumber;
            }

            set
            {
                this._sAccountNumber = value;
            }
        }


        /// <summary>
        /// Filled only by a GUI load and never written back by Save, like the other name and number
        /// strings in this class.
        /// </summary>
        private string _sAccountNumber = string.Empty;
        /// <summary>Account Name</summary>
        /// <returns>String</returns>
        public string AccountName
        {
            get
            {
                return this._sAccountName;
            }

            set
            {
                this._sAccountName = value;
            }
        }


        private string _sAccountName = string.Empty;
        /// <summary>Department ID</summary>
        /// <returns>Integer</returns>
        public int DeptID
        {
            get
            {
                return this._lDeptID;
            }

            set
            {
                this._lDeptID = value;
            }
        }


        /// <summary>
        /// Save writes this with addZNInt; the Basic.IDNull default marks a line with no
        /// department.
        /// </summary>
        private int _lDeptID = DB.Utils.Basic.IDNull;
        /// <summary>Dept Number</summary>
        /// <returns>String</returns>
        public string DeptNumber
        {
            get
            {
                return this._sDeptNumber;
            }

            set
            {
                this._sDeptNumber = value;
            }
        }


        private string _sDeptNumber = string.Empty;
        /// <summary>Dept Name</summary>
        /// <returns>String</returns>
        public string DeptName
        {
            get
            {
                return this._sDeptName;
            }

            set
            {
                this._sDeptName = value;
            }
        }


        private string _sDeptName = string.Empty;
        /// <summary>Description</summary>
        /// <returns>String</returns>
        public string Description
        {
            get
            {
                return this._sDescription;
            }

            set
            {
                this._sDescription = value;
            }
        }


        /// <summary>
        /// Saved to the Description column and copied to the payment detail's Description when
        /// posting.
        /// </summary>
        private string _sDescription = string.Empty;
        /// <summary>Amount</summary>
        /// <returns>Number</returns>
        public currency Amount
        {
            get
            {
                return this._curAmount;
            }

            set
            {
                this._curAmount = value;
            }
        }

        /// <summary>
        /// Saved with addCurrency and copied unchanged to the payment detail when posting.
        /// </summary>
        private currency _curAmount = 0;
        /// <summary>Branch ID</summary>
        /// <returns>Integer</returns>
        public int BranchID
        {
            get
            {
                return this._lBranchID;
            }

            set
            {
                this._lBranchID = value;
            }
        }

        /// <summary>
        /// A GUI load leaves out lines whose branch has no GLBranches row, because that query joins
        /// branches with an INNER JOIN.
        /// </summary>
        private int _lBranchID = DB.Utils.Basic.IDNull;
        /// <summary>Branch Name</summary>
        /// <returns>String</returns>
        public string BranchName
        {
            get
            {
                return this._sBranchName;
            }

            set
            {
                this._sBranchName = value;
            }
        }

        private string _sBranchName = string.Empty;
        /// <summary>Branch Number</summary>
        /// <returns>String</returns>
        public string BranchNumber
        {
            get
            {
                return this._sBranchNumber;
            }

            set
            {
                this._sBranchNumber = value;
            }
        }

        private string _sBranchNumber = string.Empty;
        /// <summary>DivisionID</summary>
        /// <returns>Integer</returns>
        public int DivisionID
        {
            get
            {
                return this._iDivisionID;
            }

            set
            {
                this._iDivisionID = value;
            }
        }

        /// <summary>
        /// Defaults to Basic.IDNull; the GUI query joins divisions with a LEFT JOIN, so a line
        /// without a division still loads.
        /// </summary>
        private int _iDivisionID = DB.Utils.Basic.IDNull;
        /// <summary>Division Number</summary>
        /// <returns>String</returns>
        public string DivisionNumber
        {
            get
            {
                return this._DivisionNumber;
            }

            set
            {
                this._DivisionNumber = value;
            }
        }

        private string _DivisionNumber = string.Empty;
        /// <summary>Division Name</summary>
        /// <returns>String</returns>
        public string DivisionName
        {
            get
            {
                return this._DivisionName;
            }

            set
            {
                this._DivisionName = value;
            }
        }

        private string _DivisionName = string.Empty;
        /// <summary>
        /// Saved and loaded with the line; when posting, the payment takes its balance sheet group
        /// from the check's GL account in CBAccounts, not from this value.
        /// </summary>
        public int BalanceSheetGroupID
        {
            get
            {
                return this._iBalanceSheetGroupID;
            }

            set
            {
                this._iBalanceSheetGroupID = value;
            }
        }

        private int _iBalanceSheetGroupID = DB.Utils.Basic.IDNull;
        /// <summary>Group Number</summary>
        /// <returns>String</returns>
        public string BalanceSheetGroupNumber
        {
            get
            {
                return this._BalanceSheetGroupNumber;
            }

            set
            {
                this._BalanceSheetGroupNumber = value;
            }
        }

        private string _BalanceSheetGroupNumber = string.Empty;
        /// <summary>Group Name</summary>
        /// <returns>String</returns>
        public string BalanceSheetGroupName
        {
            get
            {
                return this._BalanceSheetGroupName;
            }

            set
            {
                this._BalanceSheetGroupName = value;
            }
        }

        private string _BalanceSheetGroupName = string.Empty;

        /// <summary>
        /// Backed by _lGLID, which is declared at the top of the class; both Save and PostToPayment
        /// read this value.
        /// </summary>
        public int GLID
        {
            get
            {
                return this._lGLID;
            }
            set
            {
                this._lGLID = value;
            }
        }
    }
}
