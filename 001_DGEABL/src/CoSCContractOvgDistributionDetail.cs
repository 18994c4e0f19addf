/*
 * Defines one overage distribution detail line and the list that owns it. Each detail inherits its
 * GL, department, branch, division and amount fields from CoSCContractGLDistParent, fills them
 * from a result row and writes itself with an insert procedure. The list loads every row for an
 * overage type and keeps a dirty flag that it pushes up to the owning CoSCContractOvgDistribution.
 * It saves by deleting all stored details for the type and re-inserting the current lines with
 * renumbered IDs. For custom distribution codes, the stored Distribution is a ratio to the base
 * rate: Load turns it into DistributionFixedAmount, and Save turns the fixed amount back into a
 * ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    using DG.Environment;
    // Contract Distribution object instance 
    [System.Runtime.InteropServices.ProgId("CoSCContractOvgTypeDist_NET.CoSCContractOvgTypeDist")]
    public class CoSCContractOvgDistributionDetail : CoSCContractGLDistParent, ICoCollectable
	{
		// Member Variables
		private const string ME_NAME = "CoSCContractOvgTypeDist";
		private int _lContractOverageTypeDetailID;
		private bool _bIsDirty;
		/// <summary>
		/// Created and loaded once, on the first read of AcctProtection_DistributionGLID, for the
		/// BillingGLID column of SCContractCodeOverages.
		/// </summary>
		private CoGLAcctProtection _objAcctProtection_BillingGLID;
		/// <summary>
		/// Set by the list's Add, so that IsDirty changes on this detail reach the list.
		/// </summary>
		private CoSCContractOvgDistributionDetailList _oParent;
        private bool _bShowCustomDistribution;
        private double _baseRate;

        public int ContractOvgTypeID { get; set; }

		public int DistributionMethodID { get; set; }

        /// <summary>
        /// Write-only: a detail can report to its list but cannot return a reference to it.
        /// </summary>
        public CoSCContractOvgDistributionDetailList Parent
        {
            set
            {
                _oParent = value;
            }
        }

        /// <summary>
        /// Gets the GL acccount protection field
        /// </summary>
        public override CoGLAcctProtection AcctProtection_DistributionGLID
        {
            get
            {
                if (_objAcctProtection_BillingGLID == null)
                {
                    _objAcctProtection_BillingGLID = new CoGLAcctProtection();
                    _objAcctProtection_BillingGLID.Load("SCContractCodeOverages", "BillingGLID");
                }
                return _objAcctProtection_BillingGLID;
            }
        }

        /// <summary>
        /// Get or Set Detail ID
        /// </summary>
        public int DetailID
        {
            get
            {
                return _lContractOverageTypeDetailID;
            }
            set
            {
                _lContractOverageTypeDetailID = value;
            }
        }
        public bool IsDirty
        {
            get
            {
                return _bIsDirty;
            }
            // Both true and false are pushed to the list; the list in turn forwards only true to
            // the header.
            set
            {
                _bIsDirty = value;
                if (_oParent != null)
                {
                    _oParent.IsDirty = value;
                }
            }
        }

        public bool IsCustomDistributionCode
        {
            get { return _bShowCustomDistribution; }
            set
            {
                if (value != this._bShowCustomDistribution)
                {
                    // This changes the local flag directly rather than through IsDirty, so the
                    // list and header are not told about the change.
                    _bIsDirty = true;
                }
                this._bShowCustomDistribution = value;
            }
        }

        public double BaseRate
        {
            get { return _baseRate; }
            // Read only by Save to turn the fixed amount back into a ratio. Load takes its own
            // baseRate argument and does not set this property.
            set { _baseRate = value; }
        }

        public CoSCContractOvgDistributionDetail()
        {   
            // New details start with the company's default branch and main division from the GL
            // settings. These are inherited properties, separate from the DistributionBranchID and
            // DistributionDivisionID values that Save writes.
            BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID; //default branch id
            DivisionID = CoDBUtilities.cocn.GL.Divisions.MainDivisionID; //default division id
	    }

        
        public void Save(int contractOvgTypeID)
        {
            Command oCmd = null;
            string sDistCodeName = string.Empty;
            
            oCmd = new Command();

            // Details are only ever inserted. ClearAndSave deletes the whole group first, so there
            // is no update path.
            oCmd.SetProcedure("SC_ContractOverageTypeDetails_Insert", 10);
            oCmd.AddID("@vi_ContractOverageTypeDetailID", this.DetailID);
            oCmd.AddID("@vi_ContractOverageTypeID", contractOvgTypeID);
            oCmd.AddString("@vs_Description", this.Description, 64);
            oCmd.AddID("@vi_BillingGLID", this.DistributionGLID);
            oCmd.AddZNID("@vi_BillingDeptID", this.DistributionDeptID);
            // For a custom code with a non-zero fixed amount and a positive base rate, the ratio
            // is stored: a fixed amount of 150 on a base rate of 600 gives 0.25, rounded to six
            // decimals. In every other case, Distribution is stored as it is, which also avoids
            // dividing by a zero base rate.
            if (this.IsCustomDistributionCode && this.DistributionFixedAmount != 0 && this.BaseRate > 0)
            {
                oCmd.AddDouble("@vf_Distribution", Math.Round(this.DistributionFixedAmount / this.BaseRate, 6));
            }
            else
            {
                oCmd.AddDouble("@vf_Distribution", this.Distribution);
            }
            oCmd.AddID("@vi_DistributionMethodID", this.DistributionMethodID);
            oCmd.AddInt("@vi_TaxFlagID", this.TaxFlagID);
            oCmd.AddInt("@vi_TaxFlag", this.TaxFlag);
            oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);
            oCmd.AddZNID("@vi_BillingBranchID", this.DistributionBranchID);
            oCmd.AddZNID("@vi_BillingDivisionID", this.DistributionDivisionID);
            Connection.ExecuteCommand(oCmd);
            oCmd = null;
        }

        /// <summary>
        /// Load distribution from a Results set
        /// </summary>
        /// <param name="oRs"></param>
        /// <param name="contractOvgTypeID"></param>
        public void Load(Results oRs, int contractOvgTypeID, double baseRate = 0)
        {
            ContractOvgTypeID = contractOvgTypeID;
            DetailID = oRs.FieldValueInt("ContractOverageTypeDetailID");
            Description = oRs.FieldValueString("Description");
            DistributionGLID = oRs.FieldValueInt("BillingGLID");
            DistributionGLAccountNumber = oRs.FieldValueString("AccountNumber");
            DistributionGLAccountName = oRs.FieldValueString("AccountName");
            DistributionDeptID = oRs.NZFieldValueInt("BillingDeptID");
            DistributionDeptNumber = oRs.NZFieldValueString("DeptNumber");
            DistributionDeptName = oRs.NZFieldValueString("DeptName");
            Distribution = (double)oRs.FieldValueDouble("Distribution");
            DistributionMethodID = oRs.FieldValueInt("DistributionMethodID");
            TaxFlagID = oRs.FieldValueInt("TaxFlagID");
            TaxFlag = oRs.FieldValueInt("TaxFlag");
            DistributionBranchID = oRs.NZFieldValueInt("BillingBranchID");
            DistributionBranchNumber = oRs.NZFieldValueString("BranchNumber");
            DistributionBranchName = oRs.NZFieldValueString("BranchName");
            DistributionDivisionID = oRs.NZFieldValueInt("BillingDivisionID");
            DistributionDivisionName = oRs.NZFieldValueString("BillingDivisionName");
            DistributionDivisionNumber = oRs.NZFieldValueString("BillingDivisionNumber");

            // The reverse of Save's conversion: a ratio of 0.25 on a base rate of 600 gives 150.
            // With the default baseRate of 0, the fixed amount is 0.
            DistributionFixedAmount = System.Math.Round(Distribution * baseRate, 6);
        }
	}

    // Contract Overage Distribution list
    [System.Runtime.InteropServices.ProgId("CoSCContractOvgTypeDists_NET.CoSCContractOvgTypeDists")]
    public class CoSCContractOvgDistributionDetailList
    {
        //Private Member Variables
        const string ME_NAME = "CoSCContractOvgTypeDists";
        private bool _bIsDirty;
        private CoCollection<CoSCContractOvgDistributionDetail> _m_col;
        /// <summary>
        /// Created on first use, so it is never null when read, and ClearAndSave's null check
        /// always passes.
        /// </summary>
        private CoCollection<CoSCContractOvgDistributionDetail> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCContractOvgDistributionDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        private CoSCContractOvgDistribution _oParent;
        /// <summary>
        /// Linking to a header pushes any dirty state the list already has up to that header.
        /// </summary>
        public CoSCContractOvgDistribution Parent
        {
            set 
            {
                _oParent = value;
                if (this.IsDirty)
                {
                    _oParent.SetIsDirty(true);
                }
            }
        }

        public int Count
        {
            get 
            {
               return _col.Count;
            }
        }
        public bool IsDirty
        {
            get
            {
                return _bIsDirty;
            }
            // Only true is forwarded to the header. Clearing the list flag leaves the header's
            // flag as it was.
            set
            {
                _bIsDirty = value;
                if ((value) && (_oParent != null))
                {
                    _oParent.SetIsDirty(true);
                }
            }
        }

        /// <summary>
        /// Rows are appended to whatever the list already holds; nothing is cleared first.
        /// </summary>
        public void Load(int lContractOvgTypeID, double baseRate = 0)
        {
            Command oCmd = null;
            Results oRs = null;
            try
            {
                oCmd = new Command();
                oCmd.SetProcedure("SC_ContractOverageTypeDetails_Load", 1);
                oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);
                if (Connection.ExecuteCommandWithRs(oCmd, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        CoSCContractOvgDistributionDetail oDist = new CoSCContractOvgDistributionDetail();
                        oDist.Load(oRs, lContractOvgTypeID, baseRate);
                        Add(oDist);
                        // Add marks the list dirty, so the list flag is cleared after each row.
                        // That way a freshly loaded list counts as unchanged when ClearAndSave
                        // runs.
                        IsDirty = false;
                        oDist = null;
                        oRs.MoveNext();
                    }
                }
                Connection.CloseResults(oRs);
                oCmd = null;
            }
            catch (Exception ex)
            {
                // Results are closed on both the success and failure paths before the exception is
                // rethrown.
                Connection.CloseResults(oRs);
                oCmd = null;
                throw Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// Does nothing unless the list is dirty. Otherwise it deletes every stored detail for the
        /// type and inserts the current lines, numbered 1 to n in list order. For example, after
        /// the middle one of three lines is removed, the remaining two are saved as 1 and 2. The
        /// header's Save calls this inside its transaction.
        /// </summary>
        public void ClearAndSave(int contractOvgTypeID)
        {
            if ((_col != null) && (IsDirty))
            {
                this.DeleteGroup(contractOvgTypeID);
                for (int i = 0; i < _col.Count; i++)
                {
                    _col[i].DetailID = i + 1;
                    _col[i].Save(contractOvgTypeID);
                }
            }
        }

        public CoSCContractOvgDistributionDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the count after adding, which is the new item's 1-based position, and links the
        /// detail to this list.
        /// </summary>
        public int Add(CoSCContractOvgDistributionDetail detail)
        {
            int iCount = 0;
            _col.Add(detail);
            iCount = _col.Count;

            detail.Parent = this;
            IsDirty = true;
            return iCount;
        }
        public void Remove(object vIndex)
        {
            // vIndex goes through Convert.ToInt32, so boxed numbers and numeric strings are both
            // accepted.
            _col.Remove(Convert.ToInt32(vIndex));
            IsDirty = true;
        }
        public void Clear()
        {
            // Clear does not set IsDirty, so clearing alone does not make ClearAndSave remove the
            // stored details.
            _col.Clear();
        }

        /// <summary>
        /// Sends a command to the SC_ContractOverageTypeDetails_Delete procedure
        /// </summary>
        /// <param name="lContractOvgTypeID"></param>
        public void DeleteGroup(int lContractOvgTypeID)
        {
            Command oCmd = new Command();
            oCmd.SetProcedure("SC_ContractOverageTypeDetails_Delete", 2);
            oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);
            oCmd.AddID("@vi_ContractOverageTypeDetailID", -1);
            Connection.ExecuteCommand(oCmd);
        }

    }
}
