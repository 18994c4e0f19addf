/*
 * Holds one receivable/payable distribution line: its GL account, branch, division, balance-sheet
 * group and amount breakdown. Load fills it from the current record of a result set. Save inserts
 * it when its ID is IDNull and updates it otherwise, then returns the ID.
 * CreateApplicationDistributionFromMe builds an unsaved CoARAPReceivablePayableApplicationDist
 * that applies an amount from a source distribution to this one. The application's Save may later
 * save this distribution too, through its apply-to link.
 */
using System;
using System.Linq;

using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoARAPReceivablePayableDist : ICoCollectable
    {
        private const string ME_NAME = "CoARAPReceivablePayableDist";

        /// <summary>DistTypeID: 1 the amount itself (2 is the unapplied remainder).</summary>
        public enum enumDistributionTypeID { ActualAmount = 1 }

        /// <summary>GLTypeID: 2 the unapplied account (1 is the receivable/payable account).</summary>
        public enum enumGLTypeID { UnappliedGL = 2 }

        /// <summary>
        /// Backing field for ID. Save changes it after an insert, and Load changes it on every
        /// call.
        /// </summary>
        private int _lngReceivablePayableDistributionID;
        public int ReceivablePayableID { get; set; } = Basic.IDNull;
        public int MasterReceivablePayableID { get; set; } = Basic.IDNull;
        public int MasterReceivablePayableDistributionID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Read by CreateApplicationDistributionFromMe when this object is passed as the source and
        /// has a master ID.
        /// </summary>
        public CoARAPReceivablePayableDist MasterReceivablePayableDistribution { get; set; }
        public int GLID { get; set; } = Basic.IDNull;
        public int GLTypeID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Starts at 1, enumDistributionTypeID.ActualAmount, and is overwritten by Load from the
        /// DistTypeID column.
        /// </summary>
        public int DistTypeID { get; set; } = 1;
        public int BranchID { get; set; } = Basic.IDNull;
        public string BranchNumber { get; set; } = "";
        public string BranchName { get; set; } = "";
        public int DivisionID { get; set; } = Basic.IDNull;
        public string DivisionNumber { get; set; } = "";
        public string DivisionName { get; set; } = "";
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        public string BalanceSheetGroupNumber { get; set; } = "";
        public string BalanceSheetGroupName { get; set; } = "";
        public currency TermDiscountBaseAmount { get; set; } = 0;
        public int ID { get { return _lngReceivablePayableDistributionID; } set { _lngReceivablePayableDistributionID = value; } }
        public currency OpenAmount { get; set; } = 0;

        /// <summary>
        /// Load sets this to the loaded OpenAmount, so it starts equal to the stored open amount.
        /// </summary>
        public currency TempOpenAmount { get; set; } = 0;
        public currency Amount { get; set; } = 0;
        public currency TermDiscount { get; set; } = 0;
        public currency Freight { get; set; } = 0;
        public currency Discount { get; set; } = 0;
        public currency Tax { get; set; } = 0;
        public currency Fee { get; set; } = 0;
        public int SourceDetailID { get; set; } = Basic.IDNull;
        public int SourceDetailID2 { get; set; } = Basic.IDNull;
        public int IntercompanyGLID { get; set; } = Basic.IDNull;
        public int CashbookIntercompanyGLID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Reads only the current record of rs; bNewCollection and lReceivablePayableID are not
        /// used here.
        /// </summary>
        public void Load(Results rs, bool bNewCollection, int lReceivablePayableID)
        {
            // With no record left, the ID becomes 0, ReceivablePayableID becomes IDNull and both
            // amounts become zero. All other fields keep their previous values.
            if (!rs.HasMoreRecords())
            {
                _lngReceivablePayableDistributionID = 0;
                this.ReceivablePayableID = Basic.IDNull;
                this.OpenAmount = 0;
                this.Amount = 0;
                return;
            }
            _lngReceivablePayableDistributionID = rs.FieldValueID("ReceivablePayableDistributionID");
            this.ReceivablePayableID = rs.FieldValueID("ReceivablePayableID");
            this.BalanceSheetGroupID = rs.FieldValueID("BalanceSheetGroupID");
            this.BalanceSheetGroupNumber = rs.NZFieldValueString("BalanceSheetGroupNumber");
            this.BalanceSheetGroupName = rs.NZFieldValueString("BalanceSheetGroupName");
            this.DivisionID = rs.FieldValueID("DivisionID");
            this.DivisionNumber = rs.NZFieldValueString("DivisionNumber");
            this.DivisionName = rs.NZFieldValueString("DivisionName");
            this.BranchID = rs.FieldValueID("BranchID");
            this.BranchNumber = rs.NZFieldValueString("BranchNumber");
            this.BranchName = rs.NZFieldValueString("BranchName");
            this.GLID = rs.FieldValueID("GLID");
            this.GLTypeID = rs.FieldValueID("GLTypeID");
            // DistTypeID is read as a plain int. The other key columns go through the ID readers,
            // and SourceDetailID/SourceDetailID2 through the NZ variant.
            this.DistTypeID = rs.FieldValueInt("DistTypeID");
            this.OpenAmount = rs.FieldValueCurrency("OpenAmount");
            this.TempOpenAmount = this.OpenAmount;
            this.Amount = rs.FieldValueCurrency("Amount");
            this.Freight = rs.FieldValueCurrency("Freight");
            this.Discount = rs.FieldValueCurrency("Discount");
            this.Tax = rs.FieldValueCurrency("Tax");
            this.Fee = rs.FieldValueCurrency("Fee");
            this.TermDiscount = rs.FieldValueCurrency("TermDiscount");
            this.TermDiscountBaseAmount = rs.FieldValueCurrency("TermDiscountBaseAmount");
            this.SourceDetailID = rs.NZFieldValueID("SourceDetailID");
            this.SourceDetailID2 = rs.NZFieldValueID("SourceDetailID2");
        }
        /// <summary>
        /// Writes this distribution to the named table with lngReceivablePayableID as its owner and
        /// returns its ID. Callers must pass a table whose columns match the list below.
        /// </summary>
        public int Save(int lngReceivablePayableID, string sARAPReceivablePayableDistributionsTableName, bool bQMode)
        {
            SQLStatement sqlState = new SQLStatement();

            try
            {
                sqlState.Reset(sARAPReceivablePayableDistributionsTableName);
                sqlState.addInt("ReceivablePayableID", lngReceivablePayableID);
                sqlState.addInt("GLID", GLID);
                sqlState.addInt("GLTypeID", GLTypeID);
                sqlState.addInt("DistTypeID", DistTypeID);
                sqlState.addInt("BranchID", BranchID);
                sqlState.addInt("DivisionID", DivisionID);
                sqlState.addInt("BalanceSheetGroupID", BalanceSheetGroupID);
                sqlState.addCurrency("OpenAmount", OpenAmount);
                sqlState.addCurrency("Amount", Amount);
                sqlState.addCurrency("TermDiscount", TermDiscount);
                sqlState.addCurrency("TermDiscountBaseAmount", TermDiscountBaseAmount);
                sqlState.addCurrency("Freight", Freight);
                sqlState.addCurrency("Discount", Discount);
                sqlState.addCurrency("Tax", Tax);
                sqlState.addCurrency("Fee", Fee);
                sqlState.addZNInt("SourceDetailID", SourceDetailID);
                sqlState.addZNInt("SourceDetailID2", SourceDetailID2);
                // The two intercompany GL columns are written only when bQMode is false. In Q mode
                // the statement does not include them at all.
                if (!bQMode)
                {
                    sqlState.addZNInt("IntercompanyGLID", IntercompanyGLID);
                    sqlState.addZNInt("CashbookIntercompanyGLID", CashbookIntercompanyGLID);
                }

                // A known ID means the row already exists, so the same column set is updated by
                // ReceivablePayableDistributionID. Otherwise it is inserted and the returned value
                // becomes the new ID.
                if (_lngReceivablePayableDistributionID != Basic.IDNull)
                {
                    sqlState.Where.Append("ReceivablePayableDistributionID = [@ReceivablePayableDistributionID]");
                    sqlState.Where.addInt("@ReceivablePayableDistributionID", _lngReceivablePayableDistributionID);
                    Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Update, false);
                }
                else
                {
                    _lngReceivablePayableDistributionID = Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Insert, true);
                }

                // The owner is recorded only after the statement succeeds, so a failed save leaves
                // ReceivablePayableID unchanged.
                this.ReceivablePayableID = lngReceivablePayableID;

                return _lngReceivablePayableDistributionID;
            }

            catch (Exception e)
            {
                throw DG.Exceptions.Utils.ReissuedException(e);
            }
        }

        /// <summary>
        /// Treats this instance as the target being applied to and oSourceDist as the distribution
        /// the money comes from. Apply-to IDs, names and GL come from this instance; own-side
        /// balance-sheet group, division and branch come from oSourceDist. The result is not saved
        /// and has no TermDiscount set.
        /// </summary>
        public CoARAPReceivablePayableApplicationDist CreateApplicationDistributionFromMe(currency cAmountToApply,
            CoARAPReceivablePayableDist oSourceDist, bool bSetMasterIDs)
        {

            CoARAPReceivablePayableApplicationDist oApplicationDist = new CoARAPReceivablePayableApplicationDist();

            oApplicationDist.ApplyToReceivablePayableID = this.ReceivablePayableID;
            // Both the object and its current ID are stored. If this.ID is still IDNull, the
            // application's Save will insert this distribution and take its new ID.
            oApplicationDist.ApplyToReceivablePayableDistribution = this;
            oApplicationDist.ApplyToReceivablePayableDistributionID = this.ID;
            oApplicationDist.ApplyToBalanceSheetGroupID = this.BalanceSheetGroupID;
            oApplicationDist.ApplyToBalanceSheetGroupNumber = this.BalanceSheetGroupNumber;
            oApplicationDist.ApplyToBalanceSheetGroupName = this.BalanceSheetGroupName;
            oApplicationDist.ApplyToDivisionID = this.DivisionID;
            oApplicationDist.ApplyToDivisionNumber = this.DivisionNumber;
            oApplicationDist.ApplyToDivisionName = this.DivisionName;
            oApplicationDist.ApplyToBranchID = this.BranchID;
            oApplicationDist.ApplyToBranchNumber = this.BranchNumber;
            oApplicationDist.ApplyToBranchName = this.BranchName;

            oApplicationDist.BalanceSheetGroupID = oSourceDist.BalanceSheetGroupID;
            oApplicationDist.BalanceSheetGroupNumber = oSourceDist.BalanceSheetGroupNumber;
            oApplicationDist.BalanceSheetGroupName = oSourceDist.BalanceSheetGroupName;
            oApplicationDist.DivisionID = oSourceDist.DivisionID;
            oApplicationDist.DivisionNumber = oSourceDist.DivisionNumber;
            oApplicationDist.DivisionName = oSourceDist.DivisionName;
            oApplicationDist.BranchID = oSourceDist.BranchID;
            oApplicationDist.BranchNumber = oSourceDist.BranchNumber;
            oApplicationDist.BranchName = oSourceDist.BranchName;

            // GL account and GL type come from the target, not the source.
            oApplicationDist.GLID = this.GLID;
            oApplicationDist.GLTypeID = this.GLTypeID;

            // When bSetMasterIDs is false the master fields stay IDNull. The application's Save
            // then falls back to the source's own receivable/payable and distribution IDs.
            if (bSetMasterIDs == true)
            {
                // The source's master is passed along when the source has one. Otherwise the
                // source becomes the master, so a chain of applications keeps pointing at the
                // first distribution.
                if (oSourceDist.MasterReceivablePayableDistributionID != Basic.IDNull)
                {
                    oApplicationDist.MasterReceivablePayableDistributionID = oSourceDist.MasterReceivablePayableDistributionID;
                    oApplicationDist.MasterReceivablePayableID = oSourceDist.MasterReceivablePayableID;
                    oApplicationDist.MasterReceivablePayableDistribution = oSourceDist.MasterReceivablePayableDistribution;

                }
                else
                {
                    oApplicationDist.MasterReceivablePayableDistributionID = oSourceDist.ID;
                    oApplicationDist.MasterReceivablePayableID = oSourceDist.ReceivablePayableID;
                    oApplicationDist.MasterReceivablePayableDistribution = oSourceDist;
                }

            }

            oApplicationDist.ReceivablePayableDistribution = oSourceDist;
            oApplicationDist.Amount = cAmountToApply;
            // The term-discount base comes from the target, while the amount is the caller's
            // value.
            oApplicationDist.TermDiscountBaseAmount = this.TermDiscountBaseAmount;

            return oApplicationDist;
        }
    }
}
