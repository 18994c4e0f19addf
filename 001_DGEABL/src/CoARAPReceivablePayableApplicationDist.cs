/*
 * Records one application row that links a receivable/payable distribution to the distribution it
 * is applied to, with the GL, branch, division, balance-sheet group, term-discount and amount
 * columns. Callers usually get an instance from
 * CoARAPReceivablePayableDist.CreateApplicationDistributionFromMe and then call Save with the
 * owning receivable/payable ID and the table name. Save first settles the linked distribution IDs,
 * saving a master or apply-to distribution that has no ID yet, and then inserts the row. Assign
 * and Clone give a shallow copy, so linked distribution objects are shared rather than duplicated.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoARAPReceivablePayableApplicationDist : ICoCollectable, IClonableObject
    {
        /// <summary>
        /// The distribution this application comes from; when set, its ID takes priority over
        /// ReceivablePayableDistributionID in Save.
        /// </summary>
        public CoARAPReceivablePayableDist ReceivablePayableDistribution { get; set; }
        /// <summary>
        /// When set, Save uses this object's ID and ReceivablePayableID instead of the integer
        /// master fields, and saves it first if it has no ID.
        /// </summary>
        public CoARAPReceivablePayableDist MasterReceivablePayableDistribution { get; set; }
        /// <summary>
        /// The target distribution; Save reads it only while ApplyToReceivablePayableDistributionID
        /// is still IDNull.
        /// </summary>
        public CoARAPReceivablePayableDist ApplyToReceivablePayableDistribution { get; set; }
        public bool ReversingDist { get; set; }

        /// <summary>
        /// Inserts one application row and returns the new ReceivablePayableApplicationID, which is
        /// also stored on the object. It can save the master or apply-to distribution first, so it
        /// may write more than one row. Any exception is rethrown through ReissuedException.
        /// </summary>
        public int Save(int iDetailID, int lngReceivablePayableID, string sARAPReceivablePayableApplicationsTableName, bool bQMode)
        {
            SQLStatement sqlState = new SQLStatement();

            try
            {
                // A linked distribution object wins over the stored integer ID.
                int lngReceivablePayableDistributionID = ReceivablePayableDistribution == null ? ReceivablePayableDistributionID : ReceivablePayableDistribution.ID;

                int lngMasterReceivablePayableDistributionID = Basic.IDNull;
                if (MasterReceivablePayableDistribution == null)
                {
                    lngMasterReceivablePayableDistributionID = MasterReceivablePayableDistributionID;
                }
                else
                {
                    // An unsaved master is inserted into the ARAPReceivablePayableDistributions
                    // table with bQMode false, whatever table name was passed for the application
                    // row. Its ID then feeds the Master columns below.
                    if (MasterReceivablePayableDistribution.ID == Basic.IDNull)
                    {
                        lngMasterReceivablePayableDistributionID = MasterReceivablePayableDistribution.Save(MasterReceivablePayableDistribution.ReceivablePayableID, "ARAPReceivablePayableDistributions", false);
                        MasterReceivablePayableID = MasterReceivablePayableDistribution.ReceivablePayableID;
                    }
                    else
                    {
                        lngMasterReceivablePayableDistributionID = MasterReceivablePayableDistribution.ID;
                        MasterReceivablePayableID = MasterReceivablePayableDistribution.ReceivablePayableID;
                    }
                }

                // This branch is taken only when no apply-to ID is stored yet and the object is
                // unsaved. Once the object is saved, both apply-to IDs are copied back onto this
                // instance.
                if (ApplyToReceivablePayableDistributionID == Basic.IDNull && ApplyToReceivablePayableDistribution != null && ApplyToReceivablePayableDistribution.ID == Basic.IDNull)
                {
                    ApplyToReceivablePayableDistributionID = ApplyToReceivablePayableDistribution.Save(ApplyToReceivablePayableDistribution.ReceivablePayableID, "ARAPReceivablePayableDistributions", false);
                    ApplyToReceivablePayableID = ApplyToReceivablePayableDistribution.ReceivablePayableID;
                }
                else if (ApplyToReceivablePayableDistributionID == Basic.IDNull && ApplyToReceivablePayableDistribution != null)
                {
                    ApplyToReceivablePayableDistributionID = ApplyToReceivablePayableDistribution.ID;
                    ApplyToReceivablePayableID = ApplyToReceivablePayableDistribution.ReceivablePayableID;
                }

                sqlState.Reset(sARAPReceivablePayableApplicationsTableName);
                sqlState.addInt("ReceivablePayableID", lngReceivablePayableID);
                sqlState.addInt("ReceivablePayableDistributionID", lngReceivablePayableDistributionID);
                // A missing master makes the row its own master. For example, receivable/payable
                // 500 with distribution 900 and no master writes 500 and 900 into both pairs of
                // columns.
                sqlState.addInt("MasterReceivablePayableID", MasterReceivablePayableID == Basic.IDNull ?
                    lngReceivablePayableID : MasterReceivablePayableID);
                sqlState.addInt("MasterReceivablePayableDistributionID", lngMasterReceivablePayableDistributionID == Basic.IDNull ?
                    lngReceivablePayableDistributionID : lngMasterReceivablePayableDistributionID);
                // DetailID is written only for positive values; zero or negative leaves the column
                // out of the insert.
                if (iDetailID > 0)
                    sqlState.addInt("DetailID", iDetailID);
                sqlState.addInt("ApplyToReceivablePayableID", ApplyToReceivablePayableID);
                sqlState.addInt("ApplyToReceivablePayableDistributionID", ApplyToReceivablePayableDistributionID != Basic.IDNull ?
                    ApplyToReceivablePayableDistributionID : ApplyToReceivablePayableDistribution.ID);
                sqlState.addInt("ApplyToBalanceSheetGroupID", ApplyToBalanceSheetGroupID);
                sqlState.addZNInt("ApplyToBranchID", ApplyToBranchID);
                sqlState.addZNInt("ApplyToDivisionID", ApplyToDivisionID);
                sqlState.addZNInt("IntercompanyGLID", IntercompanyGLID);
                sqlState.addZNInt("ApplyToIntercompanyGLID", ApplyToIntercompanyGLID);
                sqlState.addInt("GLID", GLID);
                sqlState.addInt("GLTypeID", GLTypeID);
                sqlState.addInt("BranchID", BranchID);
                sqlState.addInt("DivisionID", DivisionID);
                sqlState.addInt("BalanceSheetGroupID", BalanceSheetGroupID);
                sqlState.addZNInt("SalesTaxCreditMemoID", SalesTaxCreditMemoID);
                sqlState.addZNInt("TermDiscountGLID", TermDiscountGLID);
                sqlState.addZNInt("TermDiscountDeptID", TermDiscountDeptID);
                sqlState.addCurrency("TermDiscount", TermDiscount);
                sqlState.addCurrency("Amount", Amount);
                // The Insert is called with its third argument true. The value it returns becomes
                // this application's ID.
                ReceivablePayableApplicationID = Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Insert, true);
            }
            catch (Exception ex)
            {
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }

            return ReceivablePayableApplicationID;
        }

        /// <summary>
        /// Copies the IDs, names, amounts and the ReceivablePayableDistribution and
        /// ApplyToReceivablePayableDistribution references from oRVal.
        /// MasterReceivablePayableDistribution, ReversingDist, TermDiscountBaseAmount and
        /// TempAmount are not copied, so they keep this instance's current values.
        /// </summary>
        public void Assign(CoARAPReceivablePayableApplicationDist oRVal)
        {
            ReceivablePayableApplicationID = oRVal.ReceivablePayableApplicationID;
            ReceivablePayableDistributionID = oRVal.ReceivablePayableDistributionID;
            ReceivablePayableDistribution = oRVal.ReceivablePayableDistribution;
            MasterReceivablePayableID = oRVal.MasterReceivablePayableID;
            MasterReceivablePayableDistributionID = oRVal.MasterReceivablePayableDistributionID;
            ApplyToReceivablePayableID = oRVal.ApplyToReceivablePayableID;
            ApplyToReceivablePayableDistributionID = oRVal.ApplyToReceivablePayableDistributionID;
            ApplyToReceivablePayableDistribution = oRVal.ApplyToReceivablePayableDistribution;
            ApplyToBalanceSheetGroupID = oRVal.ApplyToBalanceSheetGroupID;
            ApplyToBalanceSheetGroupNumber = oRVal.ApplyToBalanceSheetGroupNumber;
            ApplyToBalanceSheetGroupName = oRVal.ApplyToBalanceSheetGroupName;
            ApplyToBranchID = oRVal.ApplyToBranchID;
            ApplyToBranchNumber = oRVal.ApplyToBranchNumber;
            ApplyToBranchName = oRVal.ApplyToBranchName;
            ApplyToDivisionID = oRVal.ApplyToDivisionID;
            ApplyToDivisionNumber = oRVal.ApplyToDivisionNumber;
            ApplyToDivisionName = oRVal.ApplyToDivisionName;
            ApplyToIntercompanyGLID = oRVal.ApplyToIntercompanyGLID;
            IntercompanyGLID = oRVal.IntercompanyGLID;
            GLID = oRVal.GLID;
            GLTypeID = oRVal.GLTypeID;
            BranchID = oRVal.BranchID;
            BranchNumber = oRVal.BranchNumber;
            BranchName = oRVal.BranchName;
            DivisionID = oRVal.DivisionID;
            DivisionNumber = oRVal.DivisionNumber;
            DivisionName = oRVal.DivisionName;
            BalanceSheetGroupID = oRVal.BalanceSheetGroupID;
            SalesTaxCreditMemoID = oRVal.SalesTaxCreditMemoID;
            TermDiscountGLID = oRVal.TermDiscountGLID;
            TermDiscountDeptID = oRVal.TermDiscountDeptID;
            BalanceSheetGroupNumber = oRVal.BalanceSheetGroupNumber;
            BalanceSheetGroupName = oRVal.BalanceSheetGroupName;
            TermDiscount = oRVal.TermDiscount;
            Amount = oRVal.Amount;
        }

        /// <summary>
        /// The copy is built with Assign, so it has the same field coverage and shares the same
        /// distribution objects.
        /// </summary>
        public object Clone()
        {
            CoARAPReceivablePayableApplicationDist oNewApp = null;

            oNewApp = new CoARAPReceivablePayableApplicationDist();
            oNewApp.Assign(this);
            return oNewApp;
        }

        #region Properties

        /// <summary>
        /// Every ID starts at Basic.IDNull and every name at an empty string until it is assigned
        /// or copied.
        /// </summary>
        public int ReceivablePayableApplicationID { get; set; } = Basic.IDNull;
        public int ReceivablePayableDistributionID { get; set; } = Basic.IDNull;
        public int MasterReceivablePayableID { get; set; } = Basic.IDNull;
        public int MasterReceivablePayableDistributionID { get; set; } = Basic.IDNull;
        public int ApplyToReceivablePayableID { get; set; } = Basic.IDNull;
        public int ApplyToReceivablePayableDistributionID { get; set; } = Basic.IDNull;
        public int GLID { get; set; } = Basic.IDNull;
        public int GLTypeID { get; set; } = Basic.IDNull;
        public int BranchID { get; set; } = Basic.IDNull;
        public string BranchNumber { get; set; } = string.Empty;
        public string BranchName { get; set; } = string.Empty;
        public int DivisionID { get; set; } = Basic.IDNull;
        public string DivisionNumber { get; set; } = string.Empty;
        public string DivisionName { get; set; } = string.Empty;
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        public int ApplyToBalanceSheetGroupID { get; set; } = Basic.IDNull;
        public string ApplyToBalanceSheetGroupNumber { get; set; } = string.Empty;
        public string ApplyToBalanceSheetGroupName { get; set; } = string.Empty;
        public int ApplyToBranchID { get; set; } = Basic.IDNull;
        public string ApplyToBranchNumber { get; set; } = string.Empty;
        public string ApplyToBranchName { get; set; } = string.Empty;
        public int ApplyToDivisionID { get; set; } = Basic.IDNull;
        public string ApplyToDivisionNumber { get; set; } = string.Empty;
        public string ApplyToDivisionName { get; set; } = string.Empty;
        public int IntercompanyGLID { get; set; } = Basic.IDNull;
        public int ApplyToIntercompanyGLID { get; set; } = Basic.IDNull;
        public int SalesTaxCreditMemoID { get; set; } = Basic.IDNull;
        public int TermDiscountGLID { get; set; } = Basic.IDNull;
        public int TermDiscountDeptID { get; set; } = Basic.IDNull;
        public string BalanceSheetGroupNumber { get; set; } = string.Empty;
        public string BalanceSheetGroupName { get; set; } = string.Empty;
        /// <summary>
        /// TermDiscountBaseAmount is set by CreateApplicationDistributionFromMe but is not written
        /// by Save. Neither it nor TempAmount is copied by Assign.
        /// </summary>
        public currency TermDiscount { get; set; } = 0;
        public currency TermDiscountBaseAmount { get; set; } = 0;
        public currency Amount { get; set; } = 0;
        public currency TempAmount { get; set; } = 0;
        #endregion
    }
}
