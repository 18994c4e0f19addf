/*
 * Holds one service contract as it applies to a piece of equipment, an item or a contract, filled
 * from the SC_GetContractsForCustomer stored procedure. Load runs the procedure for a single
 * object and keeps only the first row, while InitData lets a collection copy whatever row its own
 * result set is on; both go through LoadFromRS. Two lookups are cached on the instance and filled
 * on first use: the detail location's customer text and the contract's total pending amounts.
 */
using System;
using System.Linq;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    public class CoSCEquipItemContract : ICoCollectable
    {
        private const string ME_NAME = "CoSCEquipItemContract";
        public int ContractID { get; set; }
        public string ContractNumber { get; set; } = string.Empty;
        public string ContractCode { get; set; } = string.Empty;
        public string ContractCodeDesc { get; set; } = string.Empty;
        public string BillCode { get; set; } = string.Empty;
        public string BillCodeDesc { get; set; } = string.Empty;
        public int BillCodeID { get; set; }
        /// <summary>
        /// Dates start at Basic.DateNull and stay there when Load finds no row or runs no query.
        /// </summary>
        public DateTime DetailStartDate { get; set; } = Basic.DateNull;
        public DateTime DetailEndDate { get; set; } = Basic.DateNull;
        public DateTime ContractStartDate { get; set; } = Basic.DateNull;
        public DateTime ContractExpDate { get; set; } = Basic.DateNull;
        public currency UnearnedBalance { get; set; } = (currency)0;
        public int ExpCopies { get; set; }
        public int AccumCopies { get; set; }
        public double PercentCompleteByDate { get; set; }
        public double PercentCompleteByCopies { get; set; }
        public string PONumber { get; set; } = string.Empty;
        public int ContractCustomerID { get; set; }
        public int ContractDetailLocationID { get; set; }
        public int ContractBillToID { get; set; }
        public bool BSABillForServices { get; set; }
        public currency BSALaborDiscount { get; set; } = (currency)0;
        public currency BSAMaterialsDiscount { get; set; } = (currency)0;
        public int ContractBranchID { get; set; }
        public bool Active { get; set; }
        public bool CurrentAndActive { get; set; }
        public bool Expired { get; set; }
        public int EquipCustomerID { get; set; }
        public int EquipParentCustomerID { get; set; }
        public int EquipLocationID { get; set; }
        public int EquipBillToID { get; set; }
        public int DetailServiceHourCodeID { get; set; }
        public int ContractServiceHourCodeID { get; set; }
        public int ContractDetailID { get; set; }
        public bool ContractEquipCustomerMatch { get; set; }
        public int ContractStatusID { get; set; }
        public string ContractStatus { get; set; } = string.Empty;
        public bool TimeBlockBased { get; set; }

        /// <summary>
        /// Copies every column of the current row into the properties and leaves the cursor where
        /// it is, so the caller decides when to move it.
        /// </summary>
        private void LoadFromRS(Results rs)
        {
            ContractID = rs.FieldValueInt("ContractID");
            ContractNumber = rs.FieldValueString("ContractNumber");
            ContractCode = rs.FieldValueString("ContractCode");
            ContractCodeDesc = rs.FieldValueString("ContractCodeDesc");
            BillCode = rs.FieldValueString("BillCode");
            BillCodeDesc = rs.FieldValueString("BillCodeDesc");
            BillCodeID = rs.NZFieldValueInt("BillCodeID");
            ContractStartDate = rs.FieldValueDateTime("ContractStartDate");
            ContractExpDate = rs.NZFieldValueDateTime("ContractExpDate");
            DetailStartDate = rs.NZFieldValueDateTime("DetailStartDate");
            DetailEndDate = rs.NZFieldValueDateTime("DetailEndDate");
            // Copy counts arrive as doubles, and Convert.ToInt32 rounds them to the nearest
            // integer with halves going to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4;
            // a value outside the int range throws OverflowException.
            ExpCopies = Convert.ToInt32(rs.NZFieldValueDouble("ExpCopies"));
            AccumCopies =  Convert.ToInt32(rs.NZFieldValueDouble("AccumCopies"));
            PercentCompleteByDate = rs.FieldValueDouble("PercentCompleteByDate");
            PercentCompleteByCopies = rs.FieldValueDouble("PercentCompleteByCopies");
            UnearnedBalance = rs.FieldValueCurrency("UnearnedBalance");
            PONumber = rs.FieldValueString("PONumber");
            ContractCustomerID = rs.FieldValueInt("ContractCustomerID");
            ContractDetailLocationID = rs.NZFieldValueInt("ContractDetailLocationID");
            ContractBillToID = rs.FieldValueInt("ContractBillToID");
            ContractBranchID = rs.FieldValueInt("ContractBranchID");
            Active = rs.FieldValueBool("Active");
            CurrentAndActive = rs.FieldValueBool("CurrentAndActive");
            Expired = rs.FieldValueBool("Expired");
            EquipCustomerID = rs.NZFieldValueInt("EquipCustomerID");
            EquipParentCustomerID = rs.NZFieldValueInt("EquipParentCustomerID");
            EquipLocationID = rs.NZFieldValueInt("EquipLocationID");
            EquipBillToID = rs.NZFieldValueInt("EquipBillToID");
            BSABillForServices = rs.FieldValueBool("BSABillForServices");
            BSALaborDiscount = rs.NZFieldValueCurrency("BSALaborDiscount");
            BSAMaterialsDiscount = rs.NZFieldValueCurrency("BSAMaterialsDiscount");
            DetailServiceHourCodeID = rs.NZFieldValueInt("DetailServiceHourCodeID");
            ContractServiceHourCodeID = rs.NZFieldValueInt("ContractServiceHourCodeID");
            ContractDetailID = rs.NZFieldValueInt("ContractDetailID");
            ContractEquipCustomerMatch = rs.FieldValueBool("ContractEquipCustomerMatch");
            ContractStatusID = rs.FieldValueInt("ContractStatusID");
            ContractStatus = rs.FieldValueString("ContractStatus");
            TimeBlockBased = rs.FieldValueBool("TimeBlockBased");
        }

        // Another entry point would be from the service call, which would
        // possibly specify the Service Contract.
        public void Load(int lEquipmentID, int iItemID, DateTime TransDate, int lContractID)
        {
            // Loads at most one contract: the procedure's first row is copied and any later rows
            // are ignored. The customer filter is always passed as -1 here, so the match comes
            // from the date and the equipment, item or contract IDs.
            Results rs = null;
            try
            {
                Command cmd = null;

                // Negative values mess up the incoming IDs prevent the stored procedure
                //
                if (lEquipmentID > 0 || lContractID > 0 || iItemID > 0)
                {
                    // The query runs only when at least one of the three IDs is positive;
                    // otherwise the object keeps its values and no error is raised, so Load(0, 0,
                    // date, 0) returns without touching the database.
                    cmd = new Command();
                    cmd.SetProcedure("SC_GetContractsForCustomer", 5);
                    cmd.AddDate("@vd_Date", TransDate);
                    cmd.AddInt("@vi_EquipmentID", lEquipmentID);
                    cmd.AddInt("@vi_ItemID", iItemID);
                    cmd.AddInt("@vi_ContractID", lContractID);
                    cmd.AddInt("@vi_CustomerID", -1);
                    // When the command fails or returns no rows the properties stay as they were,
                    // so Load alone does not report whether a contract was found; on a fresh
                    // object ContractID staying 0 is the visible sign.
                    if (Connection.ExecuteCommandWithRs(cmd, out rs))
                    {
                        if (rs.HasMoreRecords())
                        {
                            LoadFromRS(rs);
                        }
                    }
                    Connection.CloseResults(rs);
                    cmd = null;
                }
            }
            catch
            {
                // Closes the result set before rethrowing; the bare throw keeps the original stack
                // trace.
                Connection.CloseResults(rs);
                throw;
            }
        }

        /// <summary>
        /// Lets the collection fill this object from the row its shared result set is currently on;
        /// the collection advances the cursor itself.
        /// </summary>
        internal void InitData(Results rs)
        {
            LoadFromRS(rs);
        }
        public string ContractDetailLocation()
        {
            // Only a non-empty string counts as cached, so a location with no ARCustomers match is
            // queried again on every call, and once text is cached it is returned even if
            // ContractDetailLocationID has changed since.
            if (_strContractDetailLocation_ContractDetailLocation.Length == 0)
            {
                _strContractDetailLocation_ContractDetailLocation = Connection.GetSingleDBValueString("CustomerNumber + '-' + CustomerName", "ARCustomers", "CustomerID = " + ContractDetailLocationID.ToString());
            }
            return _strContractDetailLocation_ContractDetailLocation;
        }
        private string _strContractDetailLocation_ContractDetailLocation = string.Empty;

        public currency TotalPendingAmounts
        {
            get {
                currency cAmount = (currency)0;
                Command cmd = new Command();
                // For a ContractID of 0 or less no query runs and the last cached amount is
                // returned, which is 0 if nothing was queried yet.
                if (ContractID > 0)
                {
                    // Re-queries when the contract changes: after reading contract 10, setting
                    // ContractID to 12 makes the next read call
                    // SC_ContractGetTotalPendingAmounts(12), while reading 12 again uses the
                    // cache.
                    if ((! _TotalPendingAmounts_bQueried) || _TotalPendingAmounts_ID != ContractID)
                    {
                        _TotalPendingAmounts_cAmount = SCLibrary.SC_ContractGetTotalPendingAmounts(ContractID);
                        _TotalPendingAmounts_bQueried = true;
                        _TotalPendingAmounts_ID = ContractID;
                    }
                }
                cAmount = _TotalPendingAmounts_cAmount;

                cmd = null;
                return cAmount;
            }
        } // End Property GetTotalPendingAmounts
        /// <summary>
        /// Cache state for TotalPendingAmounts: whether a query has run, the ContractID it ran for,
        /// and the amount it returned.
        /// </summary>
        private bool _TotalPendingAmounts_bQueried = false;
        private int _TotalPendingAmounts_ID = 0;
        private currency _TotalPendingAmounts_cAmount = (currency)0;
    }
}
