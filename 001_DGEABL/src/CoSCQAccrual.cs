/*
 * Reads, writes and reverses service-contract accrual records spread over a header table and
 * nested detail tables: contracts, cycle charges, base and lease distributions, equipment, meter
 * groups and meters. LoadForVoid fills the object graph from an existing accrual with its amounts
 * negated. Void then writes that graph as a new accrual and passes the original ID to
 * SC_PostAccrual as the void ID. Save writes a graph built by the caller, to which
 * PrepForAdjustment can first add cycle charges derived from the per-contract totals. SaveInternal
 * inserts everything inside one transaction, renumbering detail IDs from list positions, and
 * IsVoidable checks the stored state before a void and returns its reason through a ref message.
 */
using System;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Registers the class for COM under this ProgId, so COM callers can create it by that name.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCQAccrual_NET.CoSCQAccrual")]
    public class CoSCQAccrual : Utils.ICoCollectable
    {
        /// <summary>
        /// Scope name under which IsVoidable looks up the localized messages it returns.
        /// </summary>
        private const string ME_NAME = "CoSCQAccrual";

        /// <summary>
        /// Primary key of the accrual in SCAccruals. LoadForVoid sets it to the accrual being
        /// voided, and SaveInternal overwrites it after commit with the ID of the row it just
        /// inserted.
        /// </summary>
        public int AccrualID { get; set; }
        /// <summary>
        /// LoadForVoid replaces the stored number with "(Next)". SaveInternal draws a fresh number
        /// from the registry counter when Utils.Consts.IsNextRegCounterKey accepts the current
        /// value, and otherwise saves the value as given.
        /// </summary>
        public string AccrualNumber { get; set; } = string.Empty;
        /// <summary>
        /// Header total. LoadForVoid holds it negated, so a stored 150.00 becomes -150.00 and the
        /// voiding row written from it carries the opposite sign of the original.
        /// </summary>
        public DB.currency Total { get; set; } = 0;
        public DateTime AccrualDate { get; set; } = Basic.DateNull;
        public string Description { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
        public int CustomerID { get; set; }
        public int BillToID { get; set; }
        /// <summary>
        /// Both periods are copied from the loaded accrual and passed unchanged to the header row
        /// and to SC_PostAccrual.
        /// </summary>
        public int DatePeriod { get; set; }
        public int Period { get; set; }
        public string Batch { get; set; } = string.Empty;
        /// <summary>
        /// Set by LoadForVoid from its bReset argument; SaveInternal reads it only when voiding, to
        /// roll the contracts' accrual dates back.
        /// </summary>
        public bool Reset { get; set; }
        /// <summary>
        /// Saved as -1 for true and 0 for false in the header row, but passed to SC_PostAccrual as
        /// a bool; IsVoidable refuses a reset for accruals stored with this flag.
        /// </summary>
        public bool AdjustmentType { get; set; }
        public int AdjustmentTypeID { get; set; }
        /// <summary>
        /// Contract graph that SaveInternal and PrepForAdjustment iterate. It has no initializer,
        /// so it must be assigned, by LoadForVoid or by the caller, before either runs, or they
        /// throw a NullReferenceException on Contracts.Count.
        /// </summary>
        public CoSCBillingContracts Contracts { get; set; }

        /// <summary>
        /// Factory for the contract objects LoadForVoid adds to Contracts, one per
        /// SCAccrualContracts row.
        /// </summary>
        public CoSCBillingContract CreateAccrualContract()
        {
            return new();
        }

        /// <summary>
        /// Factory for the collection LoadForVoid assigns to Contracts at the start of each load.
        /// </summary>
        public CoSCBillingContracts CreateContracts()
        {
            return new();
        }

        /// <summary>
        /// Loads accrual lAccrualID and all its detail rows into this object for voiding. Stored
        /// amounts, covered copies and distribution percents are negated, while rates, distribution
        /// values and accumulated copies keep their sign. Returns false when the header row is
        /// missing or the accrual has no contract rows; in the second case the header properties
        /// are already set. rs walks the contract rows, rs2 is reused for one child table after
        /// another, and rs3 for the grandchildren, each closed before the next query reuses the
        /// variable.
        /// </summary>
        public bool LoadForVoid(int lAccrualID, bool bReset)
        {
            DB.Results rs = null;
            DB.Results rs2 = null;
            DB.Results rs3 = null;
            // One SQLString serves every parameterised child query; each use starts with Reset
            // before new text and parameters are added.
            DB.SQLString sql = null;

            try
            {
                sql = new();
                // A fresh collection on each call, so loading replaces any contracts held before.
                Contracts = CreateContracts();

                _ = DB.Connection.GetResults("SELECT * FROM SCAccruals WHERE AccrualID = " + lAccrualID.ToString(), out rs);
                
                // No header row: the else branch returns false, and the finally block still runs.
                if(rs.HasMoreRecords())
                {
                    // AccrualID keeps the argument rather than a column, so Void can pass it as
                    // the void ID.
                    AccrualID = lAccrualID;
                    // Placeholder number, so that SaveInternal can draw a new number for the
                    // voiding record through its registry-counter branch instead of reusing the
                    // original's.
                    AccrualNumber = "(Next)";
                    CustomerID = rs.FieldValueInt("CustomerID");
                    BillToID = rs.FieldValueInt("BilltoID");
                    AccrualDate = rs.FieldValueDateTime("Date");
                    DatePeriod = rs.FieldValueInt("DatePeriod");
                    Period = rs.FieldValueInt("Period");
                    AdjustmentType = rs.FieldValueBool("AdjustmentType");
                    AdjustmentTypeID = rs.FieldValueInt("AdjustmentTypeID");
                    Reset = bReset;
                    Description = rs.FieldValueString("Description");
                    Remarks = rs.FieldValueString("Remarks");
                    Total = -rs.FieldValueCurrency("Total");
                    Batch = rs.FieldValueString("Batch");

                    // The header result is closed and rs is reused for the contract rows. The
                    // outer loop below advances rs, and each contract's child queries read its
                    // ContractDetailID from the current rs row.
                    _ = DB.Connection.CloseResults(rs);
                    _ = DB.Connection.GetResults("SELECT * FROM SCAccrualContracts WHERE AccrualID = " + lAccrualID.ToString(), out rs);

                    // An accrual that has a header but no contract rows is treated as not
                    // loadable; the else branch returns false.
                    if (rs.HasMoreRecords())
                    {
                        Contracts.Clear();

                        do
                        {
                            // One contract object per SCAccrualContracts row; all its children are
                            // loaded before rs moves to the next row.
                            CoSCBillingContract contract = CreateAccrualContract();

                            contract.ContractID = rs.FieldValueInt("ContractID");
                            contract.BaseFromDate = rs.NZFieldValueDateTime("BaseFromDate");
                            contract.BaseToDate = rs.NZFieldValueDateTime("BaseToDate");
                            contract.NonAdjustedBaseLastAccrualDate = rs.NZFieldValueDateTime("NonAdjustedBaseLastAccrualDate");
                            contract.BaseCyclesAccrued = rs.FieldValueInt("BaseCyclesAccrued");
                            contract.NonAdjustedBaseNextAccrualDate = rs.NZFieldValueDateTime("NonAdjustedBaseNextAccrualDate");
                            contract.NonAdjustedBaseAccrualStartDate = rs.NZFieldValueDateTime("NonAdjustedBaseAccrualStartDate");
                            contract.BaseAccrualCycleID = rs.NZFieldValueInt("BaseAccrualCycleID");
                            contract.SumIndividualBaseRates = rs.FieldValueBool("SumIndividualBaseRates");
                            contract.AccrualBaseAmount = -rs.FieldValueCurrency("BaseAmount");
                            contract.AccrualDiscAmount = -rs.FieldValueCurrency("DiscAmount");
                            contract.AccrualMGBaseAmount = -rs.FieldValueCurrency("MGBaseAmount");
                            contract.AccrualLeaseAmount = -rs.FieldValueCurrency("LeaseAmount");
                            contract.AccrualInterestAmount = -rs.FieldValueCurrency("InterestAmount");
                            contract.AccrualPrincipalAmount = -rs.FieldValueCurrency("PrincipalAmount");
                            contract.AccrualLeasePostTermAmount = -rs.FieldValueCurrency("LeasePostTermAmount");
                            contract.JobID = rs.NZFieldValueInt("JobID");
                            contract.SalesRepID = rs.NZFieldValueInt("SalesRepID");
                            contract.BranchID = rs.FieldValueInt("BranchID");
                            contract.DivisionID = rs.FieldValueInt("DivisionID");
                            // BalanceSheetGroupID is not read from the row. It is derived from
                            // BranchID and DivisionID through the GL balance sheet groups, so
                            // those two must be assigned first.
                            contract.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(contract.BranchID, contract.DivisionID, "SCAccrualContract");
                            // AccumulatedCopies keeps its stored sign, unlike the amount columns
                            // above.
                            contract.AccumulatedCopies = rs.FieldValueDouble("AccumulatedCopies");
                            contract.ExtendedTypeID = rs.NZFieldValueInt("ExtendedTypeID");
                            sql.Reset();
                            // Contract cycle charges are keyed by AccrualID plus the row's
                            // ContractDetailID, the per-accrual position SaveInternal wrote, and
                            // ordered by CycleChargeDetailID so the list keeps its saved order.
                            sql.Append("SELECT * " +
                                        "FROM SCAccrualContractBaseCycleCharges " +
                                       " WHERE AccrualID = [@AccrualID] " +
                                         " AND ContractDetailID = [@ContractDetailID] " +
                                       " ORDER BY CycleChargeDetailID ");
                            sql.addInt("@AccrualID", lAccrualID);
                            sql.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                            // The do-while reads a row before testing HasMoreRecords, so it relies
                            // on a true return here coming with a current row; the other rs3
                            // queries below use the same pattern.
                            if (DB.Connection.ExecuteSQLStringWithRs(sql, out rs2))
                            {
                                contract.BaseCycleCharges.Clear();

                                do
                                {
                                    CoSCBillingContractBaseCycleCharge charge = new(true);
                                    charge.CycleChargeDetailID = rs2.FieldValueInt("CycleChargeDetailID");
                                    charge.BaseFromDate = rs2.NZFieldValueDateTime("BaseFromDate");
                                    charge.BaseToDate = rs2.NZFieldValueDateTime("BaseToDate");
                                    charge.BaseAmount = -rs2.FieldValueCurrency("BaseAmount");
                                    charge.NonAdjustedBaseAmount = -rs2.FieldValueCurrency("NonAdjustedBaseAmount");
                                    charge.BaseRatePeriod = rs2.NZFieldValueInt("BaseRatePeriod");
                                    // The stored integer is cast straight to the enum; a value
                                    // with no named member still casts without error.
                                    charge.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)rs2.NZFieldValueInt("BaseRatePeriodType");
                                    charge.AccumulatedCopiesEst = rs2.FieldValueDouble("AccumulatedCopies");
                                    contract.AccrualCycleCharges.Add(charge);
                                    charge = null;

                                    rs2.MoveNext();
                                }
                                while (rs2.HasMoreRecords());
                            }
                            // Closed whether or not rows were found, before rs2 is reused for the
                            // base distributions.
                            _ = DB.Connection.CloseResults(rs2);

                            // Base distributions of this contract: Distribution keeps its sign
                            // while Amount and DiscAmount are negated.
                            _ = DB.Connection.GetResults("SELECT * FROM SCAccrualBases WHERE AccrualID = " + lAccrualID.ToString() + " AND ContractDetailID = " + rs.FieldValueInt("ContractDetailID").ToString(), out rs2);
                            if (rs2.HasMoreRecords())
                            {
                                contract.BaseDistributions.Clear();
                                do
                                {
                                    CoSCBillingDistribution dist = contract.CreateBillingDistribution();
                                    dist.BillingGLID = rs2.FieldValueInt("BillingGLID");
                                    dist.BillingDeptID = rs2.NZFieldValueInt("BillingDeptID");
                                    dist.BillingDiscGLID = rs2.NZFieldValueInt("BillingDiscGLID");
                                    dist.AccrualGLID = rs2.FieldValueInt("AccrualGLID");
                                    dist.AccrualDeptID = rs2.NZFieldValueInt("AccrualDeptID");
                                    dist.AccrualDiscGLID = rs2.NZFieldValueInt("AccrualDiscGLID");
                                    dist.Distribution = rs2.FieldValueDouble("Distribution");
                                    dist.DistCodeID = rs2.FieldValueInt("DistCodeID");
                                    dist.BaseLevel = rs2.FieldValueInt("BaseLevel");
                                    dist.BranchID = rs2.FieldValueInt("BranchID");
                                    dist.DivisionID = rs2.FieldValueInt("DivisionID");
                                    // Derived from branch and division, like the contract's,
                                    // rather than read.
                                    dist.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(dist.BranchID, dist.DivisionID, "SCAccrualBase");
                                    dist.Amount = -rs2.FieldValueCurrency("Amount");
                                    dist.DiscAmount = -rs2.FieldValueCurrency("DiscAmount");
                                    contract.BaseDistributions.Add(dist);
                                    dist = null;

                                    rs2.MoveNext();
                                }
                                while (rs2.HasMoreRecords());
                            }
                            _ = DB.Connection.CloseResults(rs2);

                            // Lease distributions have the same columns as base ones except for
                            // the discount and base-level fields, and they add a
                            // DistCodeDetailTypeID that is cast to the detail-type enum.
                            _ = DB.Connection.GetResults("SELECT * FROM SCAccrualLeases WHERE AccrualID = " + lAccrualID.ToString() + " AND ContractDetailID = " + rs.FieldValueInt("ContractDetailID").ToString(), out rs2);
                            if (rs2.HasMoreRecords())
                            {
                                contract.LeaseDistributions.Clear();
                                do
                                {
                                    CoSCBillingDistribution dist = contract.CreateBillingDistribution();
                                    dist.BillingGLID = rs2.FieldValueInt("BillingGLID");
                                    dist.BillingDeptID = rs2.NZFieldValueInt("BillingDeptID");
                                    dist.AccrualGLID = rs2.FieldValueInt("AccrualGLID");
                                    dist.AccrualDeptID = rs2.NZFieldValueInt("AccrualDeptID");
                                    dist.Distribution = rs2.FieldValueDouble("Distribution");
                                    dist.DistCodeID = rs2.FieldValueInt("DistCodeID");
                                    dist.BranchID = rs2.FieldValueInt("BranchID");
                                    dist.DivisionID = rs2.FieldValueInt("DivisionID");
                                    dist.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(dist.BranchID, dist.DivisionID, "SCAccrualBase");
                                    dist.Amount = -rs2.FieldValueCurrency("Amount");
                                    dist.DistCodeID = rs2.NZFieldValueInt("DistCodeID");
                                    dist.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)rs2.FieldValueInt("DistCodeDetailTypeID");

                                    contract.LeaseDistributions.Add(dist);
                                    dist = null;

                                    rs2.MoveNext();
                                }
                                while (rs2.HasMoreRecords());
                            }
                            _ = DB.Connection.CloseResults(rs2);

                            // Equipments are ordered by EquipmentDetailID, and each keeps its
                            // stored EquipmentDetailID so the meter loading below can find it.
                            _ = DB.Connection.GetResults("SELECT * FROM SCAccrualEquipments WHERE AccrualID = " + lAccrualID.ToString() + " AND ContractDetailID = " + rs.FieldValueInt("ContractDetailID").ToString() + " ORDER BY EquipmentDetailID", out rs2);
                            if (rs2.HasMoreRecords())
                            {
                                contract.Equipments.Clear();

                                do
                                {
                                    CoSCBillingEquipment eqm = contract.CreateBillingEquipment();
                                    eqm.EquipmentID = rs2.NZFieldValueInt("EquipmentID");
                                    // Kept as stored, because the meter loading below matches
                                    // meters to equipment by this value; SaveInternal later
                                    // overwrites it with the list position + 1.
                                    eqm.EquipmentDetailID = rs2.FieldValueInt("EquipmentDetailID");
                                    eqm.ItemID = rs2.NZFieldValueInt("ItemID");
                                    eqm.LocationID = rs2.NZFieldValueInt("LocationID");
                                    eqm.Description = rs2.FieldValueString("Description");
                                    eqm.AccrualBaseAmount = -rs2.FieldValueCurrency("BaseAmount");
                                    eqm.AccrualLeaseAmount = -rs2.FieldValueCurrency("LeaseAmount");
                                    eqm.AccrualInterestAmount = -rs2.FieldValueCurrency("InterestAmount");
                                    eqm.AccrualPrincipalAmount = -rs2.FieldValueCurrency("PrincipalAmount");
                                    eqm.AccrualLeasePostTermAmount = -rs2.FieldValueCurrency("LeasePostTermAmount");
                                    eqm.SCContractDetailInstance = rs2.FieldValueDouble("SCContractDetailInstance");
                                    eqm.SCContractDetailID = rs2.NZFieldValueInt("SCContractDetailID");
                                    eqm.BaseDistCodeID = rs2.NZFieldValueInt("DistCodeID");
                                    eqm.BaseFromDate = rs2.NZFieldValueDateTime("BaseFromDate");
                                    eqm.BaseToDate = rs2.NZFieldValueDateTime("BaseToDate");
                                    eqm.BillBaseFromDate = rs2.NZFieldValueDateTime("BillBaseFromDate");
                                    eqm.BillBaseToDate = rs2.NZFieldValueDateTime("BillBaseToDate");
                                    // The bill-through date is held one day later in memory than
                                    // in the table. SaveInternal subtracts the day again when
                                    // writing, so a load-save round trip stores the same value.
                                    // DateNull is left alone.
                                    if (eqm.BillBaseToDate != Basic.DateNull)
                                        eqm.BillBaseToDate = eqm.BillBaseToDate.AddDays(1);
                                    eqm.BranchID = rs2.FieldValueInt("BranchID");
                                    eqm.DivisionID = rs2.FieldValueInt("DivisionID");
                                    eqm.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(eqm.BranchID, eqm.DivisionID, "SCAccrualEquipment");
                                    eqm.ContractDetailTypeID = rs2.FieldValueInt("ContractDetailTypeID");
                                    // The BaseAccrualTypeID column is held in BaseBillingTypeID,
                                    // and SaveInternal writes it back to the same column.
                                    eqm.BaseBillingTypeID = rs2.FieldValueInt("BaseAccrualTypeID");

                                    sql.Reset();
                                    // Equipment cycle charges are keyed by accrual, equipment
                                    // detail and contract detail IDs; both detail IDs come from
                                    // the current equipment row in rs2, not from rs.
                                    sql.Append("SELECT * " +
                                               "  FROM SCAccrualEquipmentBaseCycleCharges " +
                                               " WHERE AccrualID = [@AccrualID] " +
                                               "   AND EquipmentDetailID = [@EquipmentDetailID] " +
                                               "   AND ContractDetailID = [@ContractDetailID] " +
                                               " ORDER BY CycleChargeDetailID ");
                                    sql.addInt("@AccrualID", lAccrualID);
                                    sql.addInt("@EquipmentDetailID", rs2.FieldValueInt("EquipmentDetailID"));
                                    sql.addInt("@ContractDetailID", rs2.FieldValueInt("ContractDetailID"));
                                    if (DB.Connection.ExecuteSQLStringWithRs(sql, out rs3))
                                    {
                                        do
                                        {
                                            CoSCBillingEquipmentBaseCycleCharge charge = new(true);
                                            charge.CycleChargeDetailID = rs3.FieldValueInt("CycleChargeDetailID");
                                            charge.BaseFromDate = rs3.NZFieldValueDateTime("BaseFromDate");
                                            charge.BaseToDate = rs3.NZFieldValueDateTime("BaseToDate");
                                            charge.BaseAmount = -rs3.FieldValueCurrency("BaseAmount");
                                            charge.NonAdjustedBaseAmount = -rs3.FieldValueCurrency("NonAdjustedBaseAmount");
                                            charge.Bill = rs3.FieldValueBool("Bill");
                                            charge.BaseRatePeriod = rs3.NZFieldValueInt("BaseRatePeriod");
                                            charge.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType)rs3.NZFieldValueInt("BaseRatePeriodType");
                                            charge.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)rs3.FieldValueInt("DistCodeDetailTypeID");
                                            charge.LeaseAmount = -rs3.FieldValueCurrency("LeaseAmount");
                                            charge.InterestAmount = -rs3.FieldValueCurrency("InterestAmount");
                                            charge.PrincipalAmount = -rs3.FieldValueCurrency("PrincipalAmount");
                                            eqm.AccrualCycleCharges.Add(charge);
                                            charge = null;
                                            rs3.MoveNext();
                                        }
                                        while (rs3.HasMoreRecords());
                                    }
                                    _ = DB.Connection.CloseResults(rs3);

                                    // The equipment is added only after its charges are loaded, so
                                    // every entry is complete when the meter loop searches the
                                    // list.
                                    contract.Equipments.Add(eqm);
                                    eqm = null;

                                    rs2.MoveNext();
                                }
                                while (rs2.HasMoreRecords());
                            }
                            _ = DB.Connection.CloseResults(rs2);

                            // Meter groups of this contract. Each row's AccrualMeterGroupID is
                            // kept in a local to key the group's cycle-charge and meter queries;
                            // it is not copied onto the group.
                            _ = DB.Connection.GetResults("SELECT * FROM SCAccrualMeterGroups WHERE AccrualID = " + lAccrualID.ToString() + " AND ContractDetailID = " + rs.FieldValueInt("ContractDetailID").ToString(), out rs2);
                            if (rs2.HasMoreRecords())
                            {
                                contract.MeterGroups.Clear();

                                do
                                {
                                    CoSCBillingMeterGroup mg = contract.CreateBillingMeterGroup();

                                    int lAccrualMeterGroupID = rs2.FieldValueInt("AccrualMeterGroupID");
                                    mg.ContractMeterGroupID = rs2.FieldValueInt("ContractMeterGroupID");
                                    mg.AccrualBaseAmount = -rs2.FieldValueCurrency("BaseAmount");
                                    mg.BaseFromDate = rs2.NZFieldValueDateTime("BaseFromDate");
                                    mg.BaseToDate = rs2.NZFieldValueDateTime("BaseToDate");
                                    mg.BaseDistID = rs2.FieldValueInt("DistCodeID");
                                    mg.OverageMethodID = rs2.FieldValueInt("OverageMethodID");
                                    mg.ContractMeterGroup = rs2.NZFieldValueString("ContractMeterGroup");
                                    mg.Description = rs2.NZFieldValueString("ContractMeterGroupDescription");
                                    // Covered copies are negated like amounts, so 500 stored
                                    // copies load as -500.
                                    mg.AccruedCoveredCopies = -rs2.NZFieldValueDouble("AccruedCoveredCopies");

                                    sql.Reset();
                                    sql.Append("SELECT * " +
                                               "  FROM SCAccrualMeterGroupBaseCycleCharges " +
                                               " WHERE AccrualMeterGroupID = [@AccrualMeterGroupID] " +
                                               " ORDER BY CycleChargeDetailID ");
                                    sql.addInt("@AccrualMeterGroupID", lAccrualMeterGroupID);

                                    if (DB.Connection.ExecuteSQLStringWithRs(sql, out rs3))
                                    {
                                        do
                                        {
                                            CoSCBillingMeterGroupBaseCycleCharge charge = new();
                                            charge.CycleChargeDetailID = rs3.FieldValueInt("CycleChargeDetailID");
                                            charge.BaseFromDate = rs3.NZFieldValueDateTime("BaseFromDate");
                                            charge.BaseToDate = rs3.NZFieldValueDateTime("BaseToDate");
                                            charge.BaseAmount = -rs3.FieldValueCurrency("BaseAmount");
                                            charge.AccruedCoveredCopies = -rs3.FieldValueDouble("AccruedCoveredCopies");
                                            charge.BilledCoveredCopies = -rs3.FieldValueDouble("BilledCoveredCopies");
                                            charge.NonAdjustedBilledCoveredCopies = -rs3.FieldValueDouble("NonAdjustedBilledCoveredCopies");
                                            charge.BaseRatePerCopy = rs3.FieldValueDouble("BaseRatePerCopy");
                                            mg.AccrualCycleCharges.Add(charge);
                                            charge = null;

                                            rs3.MoveNext();
                                        }
                                        while (rs3.HasMoreRecords());
                                    }
                                    _ = DB.Connection.CloseResults(rs3);

                                    sql.Reset();
                                    // One batch with two SELECTs. The first returns this group's
                                    // meters joined to their equipment rows in the same accrual
                                    // and contract detail, ordered by equipment then meter. The
                                    // second returns the meters' cycle charges ordered by meter
                                    // and start date. NextResults below moves from the first set
                                    // to the second.
                                    sql.Append("SELECT m.* " +
                                               "  FROM SCAccrualMeters m " +
                                               "  INNER JOIN SCAccrualMeterGroups mg ON mg.AccrualMeterGroupID = m.AccrualMeterGroupID " +
                                               "  INNER JOIN SCAccrualEquipments e ON e.EquipmentID = m.EquipmentID " +
                                               "   AND e.EquipmentDetailID = m.EquipmentDetailID " +
                                               "   AND e.AccrualID = mg.AccrualID " +
                                               "   AND e.ContractDetailID=mg.ContractDetailID" +
                                               " WHERE m.AccrualMeterGroupID = [@AccrualMeterGroupID] " +
                                               " ORDER BY e.EquipmentDetailID, m.MeterDetailID ");
                                    sql.Append("\r\n");
                                    sql.Append("SELECT * " +
                                               "  FROM SCAccrualMeterBaseCycleCharges " +
                                               " WHERE AccrualMeterGroupID = [@AccrualMeterGroupID] " +
                                               " ORDER BY MeterDetailID, BaseFromDate ");
                                    sql.addInt("@AccrualMeterGroupID", lAccrualMeterGroupID);

                                    // Cache of the last matched equipment: iEquipment is one past
                                    // its index in contract.Equipments, and the two IDs detect
                                    // when a row belongs to a different equipment.
                                    int iEquipment = 0;
                                    int iEquipmentID = 0;
                                    int iEquipmentDetailID = 0;

                                    if (DB.Connection.ExecuteSQLStringWithRs(sql, out rs3))
                                    {
                                        while (rs3.HasMoreRecords())
                                        {
                                            // The search runs only when the equipment pair
                                            // changes. Rows are ordered by EquipmentDetailID, so
                                            // all meters of one equipment reuse the same match.
                                            if (iEquipmentID != rs3.FieldValueInt("EquipmentID") || iEquipmentDetailID != rs3.FieldValueInt("EquipmentDetailID"))
                                            {
                                                iEquipment = 0;
                                                // The post-increment leaves iEquipment one past the
                                                // match. Example: detail IDs 1, 2, 3 and a row for
                                                // 2: index 0 fails and iEquipment becomes 1, index 1
                                                // matches and iEquipment becomes 2, so Equipments[1]
                                                // is used below. The search expects the detail ID to
                                                // be present in the list.
                                                while (contract.Equipments[iEquipment++].EquipmentDetailID != rs3.FieldValueInt("EquipmentDetailID")) { }
                                            }

                                            iEquipmentID = rs3.FieldValueInt("EquipmentID"); iEquipmentDetailID = rs3.FieldValueInt("EquipmentDetailID");

                                            CoSCBillingMeter met = new();
                                            // Each new (EquipmentID, EquipmentDetailID) pair looks
                                            // up the entry of contract.Equipments with the same
                                            // EquipmentDetailID.
                                            CoSCBillingEquipment eqm = contract.Equipments[iEquipment - 1];
                                            met.MeterID = rs3.FieldValueInt("MeterID");
                                            met.MeterDetailID = rs3.FieldValueInt("MeterDetailID");
                                            met.EquipmentID = rs3.FieldValueInt("EquipmentID");
                                            met.SCContractDetailInstance = rs3.NZFieldValueDouble("SCContractDetailInstance");
                                            met.SCContractDetailID = rs3.NZFieldValueInt("SCContractDetailID");

                                            met.DistAccrualBaseAmount = -rs3.FieldValueCurrency("DistBaseAmount");
                                            met.DistAccruedCoveredCopies = -rs3.FieldValueDouble("DistAccruedCoveredCopies");

                                            // The meter holds a reference to the equipment object,
                                            // not its ID. SaveInternal writes that equipment's
                                            // EquipmentDetailID, which has been renumbered by
                                            // then.
                                            met.BillingEquipment = eqm;
                                            mg.Meters.Add(met);
                                            met = null;
                                            rs3.MoveNext();
                                        }

                                        // Advances to the second SELECT of the batch, the meter
                                        // cycle charges.
                                        _ = rs3.NextResults();

                                        while (rs3.HasMoreRecords())
                                        {
                                            CoSCBillingMeterBaseCycleCharge charge = new();
                                            // Charges find their meter by position: MeterDetailID
                                            // 1 maps to mg.Meters[0]. This relies on the group's
                                            // meters having stored MeterDetailIDs 1, 2 and so on
                                            // in the order they were loaded, which is how
                                            // PrepForAdjustment numbers them before saving.
                                            CoSCBillingMeter met = mg.Meters[rs3.FieldValueInt("MeterDetailID") - 1];
                                            charge.MeterDetailID = rs3.FieldValueInt("MeterDetailID");
                                            charge.CycleChargeDetailID = rs3.FieldValueInt("CycleChargeDetailID");
                                            charge.BaseFromDate = rs3.NZFieldValueDateTime("BaseFromDate");
                                            charge.BaseToDate = rs3.NZFieldValueDateTime("BaseToDate");
                                            charge.DistBaseAmount = -rs3.FieldValueCurrency("DistBaseAmount");
                                            charge.DistAccruedCoveredCopies = -rs3.FieldValueDouble("DistAccruedCoveredCopies");

                                            // DistPercent is negated along with the amounts.
                                            charge.DistPercent = -rs3.FieldValueDouble("DistPercent");
                                            met.AccrualCycleCharges.Add(charge);
                                            charge = null;
                                            met = null;
                                            rs3.MoveNext();
                                        }
                                    }
                                    // rs3 is closed after both result sets, and the group is added
                                    // to the contract only after its meters and charges are
                                    // filled.
                                    _ = DB.Connection.CloseResults(rs3);
                                    contract.MeterGroups.Add(mg);
                                    mg = null;
                                    rs2.MoveNext();
                                } while (rs2.HasMoreRecords());
                            }
                            _ = DB.Connection.CloseResults(rs2);
                            // The contract joins Contracts only after all its children are loaded;
                            // rs then moves to the next contract row.
                            this.Contracts.Add(contract);
                            contract = null;
                            rs.MoveNext();
                        } while (rs.HasMoreRecords());
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // rs and rs2 are closed on every exit, including the early false returns and
                // exceptions; rs3 is closed only inline after each use.
                _ = DB.Connection.CloseResults(rs);
                _ = DB.Connection.CloseResults(rs2);
            }

            return true;
        }

        /// <summary>
        /// Writes the loaded, negated graph as a new accrual with AccrualID as the void ID.
        /// LoadForVoid must run first so that AccrualID, Reset and Contracts describe the accrual
        /// being voided. Returns the voided accrual's ID, while the AccrualID property ends up
        /// holding the new voiding record's ID.
        /// </summary>
        public int Void() => this.SaveInternal(AccrualID);

        /// <summary>
        /// Saves a new, non-void accrual by passing Basic.IDNull as the void ID;
        /// bResetUnEarnedBalance asks for an unearned-balance reset of each contract after posting.
        /// </summary>
        public int Save(bool bResetUnEarnedBalance) => SaveInternal(Basic.IDNull, bResetUnEarnedBalance);

        /// <summary>
        /// Same as Save(false): no unearned-balance reset.
        /// </summary>
        public int Save() => Save(false);

        /// <summary>
        /// Writes the header and the whole contract graph as a new accrual inside the SaveAccrual
        /// transaction, then runs SC_PostAccrual and, when asked, the per-contract reset procedure.
        /// Detail IDs are not taken from the objects but regenerated as list position + 1 per
        /// contract. Meter group and meter keys come from the values their inserts return. Returns
        /// lVoidID when voiding and the new AccrualID otherwise.
        /// </summary>
        private int SaveInternal(int lVoidID, bool bResetUnEarnedBalance)
        {
            int SaveInternal;
            int lAccrualID = 0;
            bool bTransaction = false;
            int lAccrualNumber = 0;
            DB.SQLString sql = null;
            DB.Command cmd = null;
            DB.SQLStatement stmt = null;

            try
            {
                // Checked before the transaction opens. An exception here reaches the finally
                // block with bTransaction still false, so no rollback is attempted.
                DB.Utils.Core.CheckRights("SCAccruals", DB.Utils.Core.CO_RIGHTS_ENUM.coAdd);
                // bTransaction is passed by ref; the finally block rolls back only while it is
                // true, which covers an exception anywhere between here and CommitTrans.
                DB.Connection.BeginTrans("SaveAccrual", ref bTransaction);

                // When the check on AccrualNumber succeeds, numbers are drawn from the registry
                // counter until one is found that the SCAccruals lookup does not report, so a
                // number already in the table causes another draw.
                if (Utils.Consts.IsNextRegCounterKey(AccrualNumber))
                {
                    bool iFound = true;

                    while (iFound)
                    {
                        AccrualNumber = DB.Utils.Core.GetRegCounterEZ(DB.Utils.Core.REG_SUBKEY_ENUM.coSCAccrual, "A");
                        iFound = DB.Connection.GetResults("SELECT 1 FROM SCAccruals" +
                                                         " WHERE AccrualNumber = " + DB.Utils.Basic.SQLQuotedString(AccrualNumber), out DB.Results rs);

                        // Each probe's result is closed before the next draw.
                        DB.Connection.CloseResults(rs);
                    }
                }

                // When voiding with Reset, each contract in the voided accrual is rolled back to
                // the accrual dates stored on its SCAccrualContracts row. ISNULL keeps the
                // contract's current cycle and start date when the stored value is null, but next
                // and last dates are copied even when null. The WHERE clause selects rows by
                // lVoidID, so the rows inserted below never take part.
                if(lVoidID > 0 && Reset)
                {
                    sql = new();
                    sql.Append("UPDATE c SET ");
                    sql.Append("BaseNextAccrualDate = ac.NonAdjustedBaseNextAccrualDate, ");
                    sql.Append("BaseLastAccrualDate = ac.NonAdjustedBaseLastAccrualDate, ");
                    sql.Append("BaseAccrualCycleID = ISNULL(ac.BaseAccrualCycleID, c.BaseAccrualCycleID), ");
                    sql.Append("BaseAccrualStartDate = ISNULL(ac.NonAdjustedBaseAccrualStartDate, c.BaseAccrualStartDate)  ");
                    sql.Append("FROM SCContracts c ");
                    sql.Append("   INNER JOIN SCAccrualContracts ac ON ac.ContractID = c.ContractID ");
                    sql.Append("WHERE ac.AccrualID = [@AccrualID] ");
                    sql.addInt("@AccrualID", lVoidID);
                    _ = DB.Connection.ExecuteSQLString(sql);
                    sql = null;
                }

                // lAccrualNumber holds the new numeric AccrualID from the table counter, not the
                // AccrualNumber text; every detail row below and SC_PostAccrual use it.
                lAccrualNumber = DB.Utils.Core.GetCounter("SCAccruals", "AccrualID");

                stmt = new DB.SQLStatement();
                stmt.Reset("SCAccruals");
                stmt.addInt("AccrualID", lAccrualNumber);
                stmt.addString("AccrualNumber", AccrualNumber);
                stmt.addInt("AdjustmentType", AdjustmentType ? -1 : 0);
                stmt.addInt("AdjustmentTypeID", AdjustmentTypeID);
                stmt.addInt("CustomerID", CustomerID);
                stmt.addInt("BillToID", BillToID);
                stmt.addZNDate("Date", AccrualDate);
                stmt.addInt("DatePeriod", DatePeriod);
                stmt.addInt("Period", Period);
                stmt.addString("Description", Description);
                stmt.addString("Remarks", Remarks);
                // TransactionTypeID is fixed to the accrual type; the same value is passed to
                // SC_PostAccrual.
                stmt.addInt("TransactionTypeID", (int)jcrTransactionType.jrtAccrual);
                stmt.addCurrency("Total", Total);
                stmt.addString("Batch", Batch);
                stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // Inserted with false as the last argument. The meter group and meter inserts pass
                // true and use the returned value as the new row's key.
                DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);

                // Contracts are written in list order, and ContractDetailID is the position + 1
                // whatever value the contract was loaded with, so the third contract gets 3. Every
                // child row repeats that number.
                for (int iContract = 0; iContract < Contracts.Count; ++iContract)
                {
                    // stmt is reused for every insert; each row starts with Reset naming the
                    // target table.
                    stmt.Reset("SCAccrualContracts");
                    CoSCBillingContract contract = Contracts[iContract];
                    stmt.addInt("AccrualID", lAccrualNumber);
                    stmt.addInt("ContractDetailID", iContract + 1);
                    stmt.addInt("ContractID", contract.ContractID);
                    stmt.addZNDateTime("BaseFromDate", contract.BaseFromDate);
                    stmt.addZNDateTime("BaseToDate", contract.BaseToDate);
                    stmt.addZNDateTime("NonAdjustedBaseLastAccrualDate", contract.NonAdjustedBaseLastAccrualDate);
                    stmt.addZNDateTime("NonAdjustedBaseNextAccrualDate", contract.NonAdjustedBaseNextAccrualDate);
                    stmt.addZNDateTime("NonAdjustedBaseAccrualStartDate", contract.NonAdjustedBaseAccrualStartDate);
                    stmt.addInt("BaseCyclesAccrued", contract.BaseCyclesAccrued);
                    stmt.addZNInt("BaseAccrualCycleID", contract.BaseAccrualCycleID);
                    stmt.addBool("SumIndividualBaseRates", contract.SumIndividualBaseRates);
                    stmt.addCurrency("BaseAmount", contract.AccrualBaseAmount);
                    stmt.addCurrency("DiscAmount", contract.AccrualDiscAmount);
                    stmt.addCurrency("MGBaseAmount", contract.AccrualMGBaseAmount);
                    stmt.addCurrency("LeaseAmount", contract.AccrualLeaseAmount);
                    stmt.addCurrency("InterestAmount", contract.AccrualInterestAmount);
                    stmt.addCurrency("PrincipalAmount", contract.AccrualPrincipalAmount);
                    stmt.addCurrency("LeasePostTermAmount", contract.AccrualLeasePostTermAmount);
                    stmt.addInt("BranchID", contract.BranchID);
                    stmt.addInt("DivisionID", contract.DivisionID);
                    stmt.addInt("BalanceSheetGroupID", contract.BalanceSheetGroupID);
                    stmt.addZNInt("JobID", contract.JobID);
                    stmt.addZNInt("SalesRepID", contract.SalesRepID);
                    // The Void flag is set on every contract row of a voiding accrual;
                    // IsVoidable's reverse-order check counts only rows with Void = 0.
                    stmt.addBool("Void", lVoidID > 0);
                    stmt.addDouble("AccumulatedCopies", contract.AccumulatedCopies);
                    stmt.addZNInt("ExtendedTypeID", contract.ExtendedTypeID);
                    stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);

                    // Contract cycle charges keep their own CycleChargeDetailID instead of being
                    // renumbered.
                    for (int iCharge = 0; iCharge < contract.AccrualCycleCharges.Count; ++iCharge)
                    {
                        CoSCBillingContractBaseCycleCharge charge = contract.AccrualCycleCharges[iCharge];
                        stmt.Reset("SCAccrualContractBaseCycleCharges");
                        stmt.addInt("AccrualID", lAccrualNumber);
                        stmt.addInt("ContractDetailID", iContract + 1);
                        stmt.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                        stmt.addCurrency("BaseAmount", charge.BaseAmount);
                        stmt.addCurrency("NonAdjustedBaseAmount", charge.NonAdjustedBaseAmount);
                        stmt.addDateTime("BaseFromDate", charge.BaseFromDate);
                        stmt.addDateTime("BaseToDate", charge.BaseToDate);
                        // BaseRatePeriod and its type are added only when the period is nonzero;
                        // otherwise those columns are left out of the insert.
                        if (charge.BaseRatePeriod != 0)
                        {
                            stmt.addDouble("BaseRatePeriod", charge.BaseRatePeriod);
                            stmt.addDouble("BaseRatePeriodType", (int)charge.BaseRatePeriodType);
                        }
                        // AccumulatedCopiesEst goes to the AccumulatedCopies column, the column
                        // LoadForVoid reads it from.
                        stmt.addDouble("AccumulatedCopies", charge.AccumulatedCopiesEst);
                        stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                        stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        charge = null;
                        DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                    }

                    // Base distributions get DetailID from their list position + 1; LoadForVoid
                    // does not read DetailID back.
                    for (int iDist = 0; iDist < contract.BaseDistributions.Count; ++iDist)
                    {
                        stmt.Reset("SCAccrualBases");
                        CoSCBillingDistribution dist = contract.BaseDistributions[iDist];
                        stmt.addInt("AccrualID", lAccrualNumber);
                        stmt.addInt("ContractDetailID", iContract + 1);
                        stmt.addInt("DetailID", iDist + 1);
                        stmt.addInt("BillingGLID", dist.BillingGLID);
                        stmt.addZNInt("BillingDeptID", dist.BillingDeptID);
                        stmt.addZNInt("BillingDiscGLID", dist.BillingDiscGLID);
                        stmt.addInt("AccrualGLID", dist.AccrualGLID);
                        stmt.addZNInt("AccrualDeptID", dist.AccrualDeptID);
                        stmt.addZNInt("AccrualDiscGLID", dist.AccrualDiscGLID);
                        stmt.addDouble("Distribution", dist.Distribution);
                        stmt.addCurrency("Amount", dist.Amount);
                        stmt.addCurrency("DiscAmount", dist.DiscAmount);
                        stmt.addInt("DistCodeID", dist.DistCodeID);
                        stmt.addInt("BaseLevel", dist.BaseLevel);
                        stmt.addInt("BranchID", dist.BranchID);
                        stmt.addInt("DivisionID", dist.DivisionID);
                        stmt.addInt("BalanceSheetGroupID", dist.BalanceSheetGroupID);
                        stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                        stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                        dist = null;
                    }

                    // Lease distributions are numbered the same way in SCAccrualLeases.
                    for (int iDist = 0; iDist < contract.LeaseDistributions.Count; ++iDist)
                    {
                        CoSCBillingDistribution dist = contract.LeaseDistributions[iDist];
                        stmt.Reset("SCAccrualLeases");
                        stmt.addInt("AccrualID", lAccrualNumber);
                        stmt.addInt("ContractDetailID", iContract + 1);
                        stmt.addInt("DetailID", iDist + 1);
                        stmt.addInt("BillingGLID", dist.BillingGLID);
                        stmt.addZNInt("BillingDeptID", dist.BillingDeptID);
                        stmt.addInt("AccrualGLID", dist.AccrualGLID);
                        stmt.addZNInt("AccrualDeptID", dist.AccrualDeptID);
                        stmt.addCurrency("Amount", dist.Amount);
                        stmt.addInt("BranchID", dist.BranchID);
                        stmt.addInt("DivisionID", dist.DivisionID);
                        stmt.addInt("BalanceSheetGroupID", dist.BalanceSheetGroupID);
                        stmt.addDouble("Distribution", dist.Distribution);
                        stmt.addZNInt("DistCodeID", dist.DistCodeID);
                        stmt.addInt("DistCodeDetailTypeID", (int)dist.DistCodeDetailTypeID);
                        stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                        stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                        dist = null;
                    }

                    // Equipments are numbered 1, 2 and so on within the contract, and their cycle
                    // charges are keyed by the same number.
                    for (int iEquipment = 0; iEquipment < contract.Equipments.Count; ++iEquipment)
                    {
                        stmt.Reset("SCAccrualEquipments");
                        CoSCBillingEquipment eqm = contract.Equipments[iEquipment];
                        stmt.addInt("AccrualID", lAccrualNumber);
                        stmt.addInt("ContractDetailID", iContract + 1);
                        stmt.addInt("EquipmentDetailID", iEquipment + 1);
                        // The object's EquipmentDetailID is overwritten with its new number. This
                        // loop runs before the meter groups, so each meter later writes the
                        // renumbered value of the equipment it references.
                        eqm.EquipmentDetailID = iEquipment + 1;
                        stmt.addZNInt("EquipmentID", eqm.EquipmentID);
                        stmt.addZNInt("ItemID", eqm.ItemID);
                        stmt.addZNInt("LocationID", eqm.LocationID);
                        stmt.addString("Description", eqm.Description);
                        stmt.addDouble("SCContractDetailInstance", eqm.SCContractDetailInstance);
                        stmt.addZNInt("SCContractDetailID", eqm.SCContractDetailID);
                        stmt.addZNInt("ContractDetailTypeID", eqm.ContractDetailTypeID);
                        stmt.addInt("DistCodeID", eqm.BaseDistCodeID);
                        stmt.addDateTime("BaseFromDate", eqm.BaseFromDate);
                        stmt.addDateTime("BaseToDate", eqm.BaseToDate);
                        // Bill dates are written only when BillBaseFromDate is set, and
                        // BillBaseToDate is stored one day earlier than it is held, undoing the
                        // day LoadForVoid added.
                        if (eqm.BillBaseFromDate != Basic.DateNull)
                        {
                            stmt.addDateTime("BillBaseFromDate", eqm.BillBaseFromDate);
                            stmt.addDateTime("BillBaseToDate", eqm.BillBaseToDate.AddDays(-1));
                        }
                        stmt.addCurrency("BaseAmount", eqm.AccrualBaseAmount);
                        stmt.addCurrency("LeaseAmount", eqm.AccrualLeaseAmount);
                        stmt.addCurrency("InterestAmount", eqm.AccrualInterestAmount);
                        stmt.addCurrency("PrincipalAmount", eqm.AccrualPrincipalAmount);
                        stmt.addCurrency("LeasePostTermAmount", eqm.AccrualLeasePostTermAmount);
                        stmt.addInt("BranchID", eqm.BranchID);
                        stmt.addInt("DivisionID", eqm.DivisionID);
                        stmt.addInt("BalanceSheetGroupID", eqm.BalanceSheetGroupID);
                        stmt.addInt("BaseAccrualTypeID", eqm.BaseBillingTypeID);
                        stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                        stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);

                        for (int iCharge = 0; iCharge < eqm.AccrualCycleCharges.Count; ++iCharge)
                        {
                            CoSCBillingEquipmentBaseCycleCharge charge = eqm.AccrualCycleCharges[iCharge];
                            stmt.Reset("SCAccrualEquipmentBaseCycleCharges");
                            stmt.addInt("AccrualID", lAccrualNumber);
                            stmt.addInt("ContractDetailID", iContract + 1);
                            stmt.addInt("EquipmentDetailID", iEquipment + 1);
                            stmt.addInt("CycleChargeDetailID", charge.CycleChargeDetailID);
                            stmt.addInt("DistCodeDetailTypeID", (int)charge.DistCodeDetailTypeID);
                            stmt.addCurrency("BaseAmount", charge.BaseAmount);
                            stmt.addCurrency("NonAdjustedBaseAmount", charge.NonAdjustedBaseAmount);
                            stmt.addCurrency("LeaseAmount", charge.LeaseAmount);
                            stmt.addCurrency("InterestAmount", charge.InterestAmount);
                            stmt.addCurrency("PrincipalAmount", charge.PrincipalAmount);
                            stmt.addDateTime("BaseFromDate", charge.BaseFromDate);
                            stmt.addDateTime("BaseToDate", charge.BaseToDate);
                            stmt.addBool("Bill", charge.Bill);
                            // The same nonzero rule for the rate period applies as on contract
                            // charges.
                            if (charge.BaseRatePeriod != 0)
                            {
                                stmt.addDouble("BaseRatePeriod", charge.BaseRatePeriod);
                                stmt.addDouble("BaseRatePeriodType", (int)charge.BaseRatePeriodType);
                            }
                            stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                            stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            charge = null;
                            DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                        }
                        eqm = null;
                    }

                    // Meter groups get MeterGroupDetailID from position + 1, but their dates come
                    // from the contract, not from the group's own BaseFromDate and BaseToDate.
                    for (int iMG = 0; iMG < contract.MeterGroups.Count; ++iMG)
                    {
                        CoSCBillingMeterGroup mg = contract.MeterGroups[iMG];
                        stmt.Reset("SCAccrualMeterGroups");
                        stmt.addInt("AccrualID", lAccrualNumber);
                        stmt.addInt("ContractDetailID", iContract + 1);
                        stmt.addInt("MeterGroupDetailID", iMG + 1);
                        stmt.addInt("ContractMeterGroupID", mg.ContractMeterGroupID);
                        stmt.addInt("DistCodeID", mg.BaseDistID);
                        stmt.addDateTime("BaseFromDate", contract.BaseFromDate);
                        stmt.addDateTime("BaseToDate", contract.BaseToDate);
                        stmt.addInt("OverageMethodID", mg.OverageMethodID);
                        stmt.addString("ContractMeterGroup", mg.ContractMeterGroup);
                        stmt.addString("ContractMeterGroupDescription", mg.Description);
                        stmt.addCurrency("BaseAmount", mg.AccrualBaseAmount);
                        stmt.addDouble("AccruedCoveredCopies", mg.AccruedCoveredCopies);
                        stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                        stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        // The returned value becomes lAccrualMeterGroupID, the key for this
                        // group's charges and meters below.
                        int lAccrualMeterGroupID = DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, true);

                        for (int iCharge = 0; iCharge < mg.AccrualCycleCharges.Count; ++iCharge)
                        {
                            CoSCBillingMeterGroupBaseCycleCharge mgCharge = mg.AccrualCycleCharges[iCharge];
                            // Only standard and prorate cycle charges are written; charges of
                            // other types are left out of the save.
                            if (mgCharge.CycleType == CoSCBillingCycleCharge.enumType.ectStandard || mgCharge.CycleType == CoSCBillingCycleCharge.enumType.ectProrate)
                            {
                                stmt.Reset("SCAccrualMeterGroupBaseCycleCharges");
                                stmt.addInt("AccrualID", lAccrualNumber);
                                stmt.addInt("ContractDetailID", iContract + 1);
                                stmt.addInt("AccrualMeterGroupID", lAccrualMeterGroupID);
                                stmt.addInt("CycleChargeDetailID", mgCharge.CycleChargeDetailID);
                                stmt.addDateTime("BaseFromDate", mgCharge.BaseFromDate);
                                stmt.addDateTime("BaseToDate", mgCharge.BaseToDate);
                                stmt.addDouble("AccruedCoveredCopies", mgCharge.AccruedCoveredCopies);
                                stmt.addDouble("BilledCoveredCopies", mgCharge.BilledCoveredCopies);
                                stmt.addDouble("NonAdjustedBilledCoveredCopies", mgCharge.NonAdjustedBilledCoveredCopies);
                                stmt.addCurrency("BaseAmount", mgCharge.BaseAmount);
                                stmt.addDouble("BaseRatePerCopy", mgCharge.BaseRatePerCopy);
                                stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                                stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                                DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                            }
                            mgCharge = null;
                        }

                        // Meters keep their MeterDetailID and are linked to the group through the
                        // returned group key.
                        for (int iBillingMeter = 0; iBillingMeter < mg.Meters.Count; ++iBillingMeter)
                        {
                            CoSCBillingMeter billingMeter = mg.Meters[iBillingMeter];
                            stmt.Reset("SCAccrualMeters");
                            stmt.addInt("AccrualMeterGroupID", lAccrualMeterGroupID);
                            stmt.addInt("MeterID", billingMeter.MeterID);
                            stmt.addInt("MeterDetailID", billingMeter.MeterDetailID);
                            stmt.addInt("EquipmentID", billingMeter.EquipmentID);
                            // Written from the referenced equipment, which was renumbered earlier
                            // in this contract's equipment loop, not from a value stored on the
                            // meter.
                            stmt.addInt("EquipmentDetailID", billingMeter.BillingEquipment.EquipmentDetailID);
                            stmt.addZNInt("SCContractDetailID", billingMeter.SCContractDetailID);
                            stmt.addDouble("DistAccruedCoveredCopies", billingMeter.DistAccruedCoveredCopies);
                            stmt.addCurrency("DistBaseAmount", billingMeter.DistAccrualBaseAmount);
                            stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                            stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            // The value returned by the meter insert keys that meter's cycle
                            // charges.
                            int lAccrualMeterID = DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, true);

                            for (int iCharge = 0; iCharge < billingMeter.AccrualCycleCharges.Count; ++iCharge)
                            {
                                CoSCBillingMeterBaseCycleCharge mCharge = billingMeter.AccrualCycleCharges[iCharge];
                                stmt.Reset("SCAccrualMeterBaseCycleCharges");
                                stmt.addInt("AccrualMeterGroupID", lAccrualMeterGroupID);
                                stmt.addInt("AccrualMeterID", lAccrualMeterID);
                                stmt.addInt("MeterDetailID", billingMeter.MeterDetailID);
                                stmt.addInt("CycleChargeDetailID", mCharge.CycleChargeDetailID);
                                stmt.addDouble("DistAccruedCoveredCopies", mCharge.DistAccruedCoveredCopies);
                                // DistPercent is a double converted to DB.currency for this
                                // column.
                                stmt.addCurrency("DistPercent", (DB.currency)mCharge.DistPercent);
                                stmt.addCurrency("DistBaseAmount", mCharge.DistBaseAmount);
                                stmt.addDateTime("BaseFromDate", mCharge.BaseFromDate);
                                stmt.addDateTime("BaseToDate", mCharge.BaseToDate);
                                stmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                                stmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                                mCharge = null;
                                DB.Connection.ExecuteStatement(stmt, DB.SQLStatement.StatementType.Insert, false);
                            }
                            billingMeter = null;
                        }
                        mg = null;
                    }
                    contract = null;
                }
                stmt = null;

                cmd = new DB.Command();

                // SC_PostAccrual runs inside the same transaction after all detail rows are
                // inserted. The 11 matches the eleven parameters added below, and the string
                // parameters are declared with lengths 15, 255 and 8.
                cmd.SetProcedure("SC_PostAccrual", 11);

                cmd.AddID("@vi_AccrualID ", lAccrualNumber);
                // The void ID is passed even for ordinary saves, where it is the Basic.IDNull
                // value from Save.
                cmd.AddID("@vi_VoidID", lVoidID);
                cmd.AddString("@vs_AccrualNumber", AccrualNumber, 15);
                cmd.AddID("@vi_CustomerID", CustomerID);
                cmd.AddDate("@vd_Date", AccrualDate);
                cmd.AddInt("@vi_DatePeriod",DatePeriod);
                cmd.AddInt("@vi_Period", Period);
                cmd.AddString("@vs_Description",Description, 255);
                cmd.AddString("@vs_UserID", DG.Environment.Common.AppUserName, 8);
                cmd.AddBool("@vb_AdjustmentType", AdjustmentType);
                cmd.AddID("@vi_TransactionTypeID", (int)jcrTransactionType.jrtAccrual);

                DB.Connection.ExecuteCommand(cmd);
                cmd = null;

                // The unearned-balance reset runs once per contract and still inside the
                // transaction, so an exception here also rolls back the accrual.
                if(bResetUnEarnedBalance)
                {
                    for (int iContract = 0; iContract < Contracts.Count; ++iContract)
                    {
                        cmd = new DB.Command();
                        cmd.SetProcedure("SC_ContractResetUnEarnedBalance", 1);

                        cmd.AddID("@vi_ContractID ", Contracts[iContract].ContractID);

                        DB.Connection.ExecuteCommand(cmd);
                        cmd = null;
                    }
                }

                // CommitTrans gets the flag by ref, so the finally block can tell whether a
                // rollback is still needed.
                DB.Connection.CommitTrans("SaveAccrual", ref bTransaction);

                // Voiding returns the original accrual's ID, and a plain save returns the new one.
                // Example: voiding accrual 40 with a voiding record saved as 57 returns 40.
                if (lVoidID > 0)
                {
                    lAccrualID = lVoidID;
                }
                else
                {
                    lAccrualID = lAccrualNumber;
                }


                // In every case the object now names the newly inserted accrual, so in the example
                // AccrualID becomes 57.
                AccrualID = lAccrualNumber; 

            }
            finally
            {
                // When the flag is still true here, the rollback undoes every insert and update
                // made above.
                if (bTransaction)
                {
                    _ = DB.Connection.RollbackTrans("SaveAccrual", bTransaction);
                }

            }

            SaveInternal = lAccrualID;
            return SaveInternal;
        }
        /// <summary>
        /// Used by Void: no unearned-balance reset.
        /// </summary>
        private int SaveInternal(int lVoidID) => SaveInternal(lVoidID, false);
        /// <summary>
        /// New, non-void save without reset.
        /// </summary>
        private int SaveInternal() => SaveInternal(Basic.IDNull, false);

        /// <summary>
        /// Turns the per-contract, per-equipment and per-meter-group accrual totals into cycle
        /// charges so SaveInternal has charge rows to write, and spreads each meter group's covered
        /// copies and amount over its meters. Charges are appended without clearing the lists
        /// first. Returns false as soon as a meter group has no meters, leaving the contracts
        /// handled so far already changed; otherwise returns true.
        /// </summary>
        public bool PrepForAdjustment()
        {
            for (int iContract = 0; iContract < Contracts.Count; ++iContract)
            {
                CoSCBillingContract contract = Contracts[iContract];
                // One contract charge spans the contract's base dates and carries its whole base
                // amount.
                CoSCBillingContractBaseCycleCharge charge = new CoSCBillingContractBaseCycleCharge(true);
                charge.BaseFromDate = contract.BaseFromDate;
                charge.BaseToDate = contract.BaseToDate;
                charge.BaseAmount = contract.AccrualBaseAmount;
                contract.AccrualCycleCharges.Add(charge);
                charge = null;

                for (int iEquipment = 0; iEquipment < contract.Equipments.Count; ++iEquipment)
                {
                    CoSCBillingEquipment eqm = contract.Equipments[iEquipment];
                    // The equipment's charge for the whole period. It is appended after any
                    // sub-charges below and is marked Bill.
                    CoSCBillingEquipmentBaseCycleCharge eqmCharge = new CoSCBillingEquipmentBaseCycleCharge(true);
                    eqmCharge.BaseFromDate = eqm.BaseFromDate;
                    eqmCharge.BaseToDate = eqm.BaseToDate;

                    // Service equipment puts its base amount on this main charge. Other types
                    // split their amounts into lease, interest/principal and post-term sub-charges
                    // and leave the main charge's BaseAmount unset.
                    if (eqm.ContractDetailTypeID == (int)CoSCContract.enumContractType.enService)
                    {
                        eqmCharge.BaseAmount = eqm.AccrualBaseAmount;
                    }
                    else
                    {
                        if (eqm.AccrualLeaseAmount != 0)
                        {
                            // The lease portion runs from the base start to the earlier of lease
                            // payment start and base end, and its CycleChargeDetailID is fixed at
                            // 1.
                            CoSCBillingEquipmentBaseCycleCharge eqmSubCharge = new CoSCBillingEquipmentBaseCycleCharge(true);
                            eqmSubCharge.CycleChargeDetailID = 1;
                            eqmSubCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLease;
                            eqmSubCharge.BaseFromDate = eqm.BaseFromDate;
                            if (eqm.LeasePaymentStartDate < eqm.BaseToDate)
                                eqmSubCharge.BaseToDate = eqm.LeasePaymentStartDate;
                            else
                                eqmSubCharge.BaseToDate = eqm.BaseToDate;

                            eqmSubCharge.LeaseAmount = eqm.AccrualLeaseAmount;
                            eqmSubCharge.Bill = true;
                            eqm.AccrualCycleCharges.Add(eqmSubCharge);
                        }
                        // Interest and principal share one sub-charge. It runs from the later of
                        // lease payment start and base start to the earlier of lease payment end,
                        // when set, and base end. Its detail ID is the list count + 1, which is 2
                        // after a lease charge in an otherwise empty list and 1 without one.
                        if (eqm.AccrualInterestAmount != 0 || eqm.AccrualPrincipalAmount != 0)
                        {
                            CoSCBillingEquipmentBaseCycleCharge eqmSubCharge = new CoSCBillingEquipmentBaseCycleCharge(true);
                            eqmSubCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enInterestPrincipal;
                            eqmSubCharge.CycleChargeDetailID = eqm.AccrualCycleCharges.Count + 1;

                            if (eqm.LeasePaymentStartDate > eqm.BaseFromDate)
                                eqmSubCharge.BaseFromDate = eqm.LeasePaymentStartDate;
                            else
                                eqmSubCharge.BaseFromDate = eqm.BaseFromDate;

                            if (eqm.LeasePaymentEndDate != Basic.DateNull && eqm.LeasePaymentEndDate < eqm.BaseToDate)
                                eqmSubCharge.BaseToDate = eqm.LeasePaymentEndDate;
                            else
                                eqmSubCharge.BaseToDate = eqm.BaseToDate;

                            eqmSubCharge.InterestAmount = eqm.AccrualInterestAmount;
                            eqmSubCharge.PrincipalAmount = eqm.AccrualPrincipalAmount;
                            eqmSubCharge.Bill = true;
                            eqm.AccrualCycleCharges.Add(eqmSubCharge);
                        }
                        // The post-term portion starts at the later of lease payment end and base
                        // start. If that start is after the base end, the end is moved to the
                        // start so the range never runs backwards.
                        if (eqm.AccrualLeasePostTermAmount != 0)
                        {
                            CoSCBillingEquipmentBaseCycleCharge eqmSubCharge = new CoSCBillingEquipmentBaseCycleCharge(true);
                            eqmSubCharge.DistCodeDetailTypeID = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enLeasePostTerm;
                            eqmSubCharge.CycleChargeDetailID = eqm.AccrualCycleCharges.Count + 1;

                            if (eqm.LeasePaymentEndDate > eqm.BaseFromDate)
                                eqmSubCharge.BaseFromDate = eqm.LeasePaymentEndDate;
                            else
                                eqmSubCharge.BaseFromDate = eqm.BaseFromDate;

                            if (eqm.BaseToDate < eqmSubCharge.BaseFromDate)
                                eqmSubCharge.BaseToDate = eqmSubCharge.BaseFromDate;
                            else
                                eqmSubCharge.BaseToDate = eqm.BaseToDate;

                            eqmSubCharge.LeaseAmount = eqm.AccrualLeasePostTermAmount;
                            eqmSubCharge.Bill = true;
                            eqm.AccrualCycleCharges.Add(eqmSubCharge);
                        }
                    }
                    // The main charge is always billed and is added last, after any sub-charges.
                    eqmCharge.Bill = true;
                    eqm.AccrualCycleCharges.Add(eqmCharge);
                    eqmCharge = null;
                    eqm = null;
                }

                // Meter groups are renumbered 1, 2 and so on within each contract.
                int lMeterGroupDetailID = 0;
                for (int iMG = 0; iMG < contract.MeterGroups.Count; ++iMG)
                {
                    CoSCBillingMeterGroup mg = contract.MeterGroups[iMG];

                    // When a non-adjusted covered-copies figure exists, the group's covered copies
                    // are scaled to the accrual's share of the overage billing period.
                    if (mg.NonAdjustedCoveredCopies != 0)
                    {
                        double dContractPercent = 0;
                        // The share is accrual days divided by overage period days. Example: a
                        // 15-day accrual in a 30-day overage period gives 0.5, and 1,000
                        // non-adjusted copies round to 500 accrued copies.
                        dContractPercent = (double)contract.BaseToDate.Subtract(contract.BaseFromDate).Days / contract.NonAdjustedOverageNextBillingDate.Subtract(contract.NonAdjustedOverageLastBillingDate).Days;
                        mg.AccruedCoveredCopies = Math.Round(dContractPercent * mg.NonAdjustedCoveredCopies, 0);

                        // Copies take the sign of the amount: a negative base amount turns 500
                        // into -500.
                        if (mg.AccrualBaseAmount < 0)
                            mg.AccruedCoveredCopies = mg.AccruedCoveredCopies * -1;

                        double dRatePerCopy = 0;
                        // The rate per copy is the amount divided by the copies, rounded to 6
                        // places; zero copies leave it at 0 and skip the rate check. Example:
                        // 100.00 over 500 copies gives 0.2.
                        if (mg.AccruedCoveredCopies != 0) dRatePerCopy = Math.Round((double)mg.AccrualBaseAmount / mg.AccruedCoveredCopies, 6);

                        if (dRatePerCopy != 0)
                        {
                            double dPercent = (mg.BaseRatePerCopy / dRatePerCopy);
                            // The existing rate is kept when it is within 2% of the computed one
                            // and replaced otherwise. Example: 0.201 / 0.2 = 1.005 keeps 0.201,
                            // while 0.21 / 0.2 = 1.05 becomes 0.2.
                            if (dPercent < 0.98 || dPercent > 1.02)
                            {
                                mg.BaseRatePerCopy = dRatePerCopy;
                            }
                        }
                    }

                    // One group charge over the contract's dates carries the group's copies,
                    // amount and rate per copy.
                    CoSCBillingMeterGroupBaseCycleCharge mgCharge = new();
                    ++lMeterGroupDetailID;
                    mg.MeterGroupDetailID = lMeterGroupDetailID;
                    mgCharge.BaseFromDate = contract.BaseFromDate;
                    mgCharge.BaseToDate = contract.BaseToDate;
                    mgCharge.AccruedCoveredCopies = mg.AccruedCoveredCopies;
                    mgCharge.BaseAmount = mg.AccrualBaseAmount;
                    mgCharge.BaseRatePerCopy = mg.BaseRatePerCopy;
                    mg.AccrualCycleCharges.Add(mgCharge);
                    mgCharge = null;

                    // mgAmount and dMGCoveredCopies start at the group totals and have each
                    // meter's share subtracted, leaving the rounding remainder.
                    DB.currency mgAmount = mg.AccrualBaseAmount;
                    double dMGCoveredCopies = mg.AccruedCoveredCopies;
                    double dTotalExpectedMonthlyVolume = 0;
                    // Index of the meter with the largest expected monthly volume, which absorbs
                    // the remainder; it stays INDEX_INVALID when the group has no meters.
                    int iLargestExpectedMonthlyVolMeterIndex = Utils.Consts.INDEX_INVALID;
                    double dLargestExpectedMonthlyVolume = 0;
                    int iMeterCount = 0;

                    int lMeterDetailID = 0;
                    // The first pass numbers the meters 1, 2 and so on and sums their expected
                    // monthly volumes. These are the MeterDetailID values SaveInternal writes and
                    // LoadForVoid later uses as list positions.
                    for (int iBillingMeter = 0; iBillingMeter < mg.Meters.Count; ++iBillingMeter)
                    {
                        CoSCBillingMeter billingMeter = mg.Meters[iBillingMeter];
                        ++lMeterDetailID;
                        billingMeter.MeterDetailID = lMeterDetailID;
                        dTotalExpectedMonthlyVolume += billingMeter.ExpectedMonthlyVolume;
                        iMeterCount += 1;
                    }

                    for (int iBillingMeter = 0; iBillingMeter < mg.Meters.Count; ++iBillingMeter)
                    {
                        CoSCBillingMeter billingMeter = mg.Meters[iBillingMeter];
                        double dExpectedMonthlyVolume = billingMeter.ExpectedMonthlyVolume;
                        // Each meter gets its volume share of copies and amount, both rounded to
                        // whole units; with a zero total the group is split evenly. Math.Round on
                        // doubles uses banker's rounding by default, so a share of exactly 2.5
                        // becomes 2.
                        if (dTotalExpectedMonthlyVolume != 0)
                        {
                            billingMeter.DistAccruedCoveredCopies = Math.Round(mg.AccruedCoveredCopies * (dExpectedMonthlyVolume / dTotalExpectedMonthlyVolume), 0);
                            billingMeter.DistAccrualBaseAmount = (DB.currency)Math.Round((double)mg.AccrualBaseAmount * (dExpectedMonthlyVolume / dTotalExpectedMonthlyVolume), 0);
                        }
                        else
                        {
                            billingMeter.DistAccruedCoveredCopies = Math.Round(mg.AccruedCoveredCopies * (1.0 / iMeterCount), 0);
                            billingMeter.DistAccrualBaseAmount = (DB.currency)Math.Round((double)mg.AccrualBaseAmount * (1.0 / iMeterCount), 0);
                        }
                        // Example: 500 copies and 100.00 over three meters of equal volume give
                        // 167 copies and 33 each, leaving remainders of -1 copy and 1.00.
                        dMGCoveredCopies = dMGCoveredCopies - billingMeter.DistAccruedCoveredCopies;
                        mgAmount = mgAmount - billingMeter.DistAccrualBaseAmount;

                        // The >= test lets a later meter win a tie, so in the example the third
                        // meter is chosen.
                        if (dExpectedMonthlyVolume >= dLargestExpectedMonthlyVolume)
                        {
                            dLargestExpectedMonthlyVolume = dExpectedMonthlyVolume;

                            iLargestExpectedMonthlyVolMeterIndex = iBillingMeter;
                        }
                    }

                    // With no meters the method returns false at once, and neither this group nor
                    // any later group or contract gets its charges.
                    if (iLargestExpectedMonthlyVolMeterIndex == Utils.Consts.INDEX_INVALID)
                        return false;

                    // The remainder goes to the chosen meter, so in the example the third meter
                    // ends with 166 copies and 34.00, and the shares add back to 500 and 100.00.
                    if (dMGCoveredCopies != 0)
                        mg.Meters[iLargestExpectedMonthlyVolMeterIndex].DistAccruedCoveredCopies = mg.Meters[iLargestExpectedMonthlyVolMeterIndex].DistAccruedCoveredCopies + dMGCoveredCopies;

                    if (mgAmount != 0)
                        mg.Meters[iLargestExpectedMonthlyVolMeterIndex].DistAccrualBaseAmount = mg.Meters[iLargestExpectedMonthlyVolMeterIndex].DistAccrualBaseAmount + mgAmount;

                    // Each meter gets one charge over the contract's dates with its final
                    // distributed copies and amount.
                    for (int iBillingMeter = 0; iBillingMeter < mg.Meters.Count; ++iBillingMeter)
                    {
                        CoSCBillingMeter billingMeter = mg.Meters[iBillingMeter];
                        CoSCBillingMeterBaseCycleCharge mCharge = new();
                        mCharge.BaseFromDate = contract.BaseFromDate;
                        mCharge.BaseToDate = contract.BaseToDate;
                        mCharge.DistAccruedCoveredCopies = billingMeter.DistAccruedCoveredCopies;
                        mCharge.DistBaseAmount = billingMeter.DistAccrualBaseAmount;
                        billingMeter.AccrualCycleCharges.Add(mCharge);
                        mCharge = null;
                        billingMeter = null;
                    }
                    mg = null;
                }
                contract = null;

            }


            return true;
        }

        /// <summary>
        /// Convenience overload that discards the accrual date.
        /// </summary>
        public bool IsVoidable(int iAccrualID, bool bReset, ref string strAccrualNumber, ref string strMessage)
        {
            DateTime dAccrualDate = Basic.DateNull;
            return IsVoidable(iAccrualID, bReset, ref strAccrualNumber, ref strMessage, ref dAccrualDate);
        }

        /// <summary>
        /// Checks whether accrual iAccrualID may be voided and, with bReset, reset. The reason goes
        /// into strMessage, and the result is true only when strMessage is empty at the end.
        /// strMessage must not be null on entry, and a non-empty incoming message makes the result
        /// false. A later check's message replaces an earlier one, and strAccrualNumber and
        /// dAccrualDate are filled from the header row.
        /// </summary>
        public bool IsVoidable(int iAccrualID, bool bReset, ref string strAccrualNumber, ref string strMessage, ref DateTime dAccrualDate)
        {
            DB.Results rs = null;
            DB.SQLString sql = new();

            // This local flag hides the AdjustmentType property and stays false when the header
            // row is not found.
            bool AdjustmentType = false;

            sql.Append("SELECT * FROM SCAccruals inv WHERE AccrualID = [@AccrualID] ");
            sql.addID("@AccrualID", iAccrualID);
            // When the header row is not found, strAccrualNumber and dAccrualDate keep the
            // caller's values and the later checks still run.
            if (DB.Connection.ExecuteNestedSQLStringWithRs(sql, out rs))
            {
                strAccrualNumber = rs.FieldValueString("AccrualNumber");
                AdjustmentType = rs.FieldValueBool("AdjustmentType");
                dAccrualDate = rs.FieldValueDateTime("Date");

                // A VoidID other than Basic.IDNull marks the accrual as already voided.
                if (rs.NZFieldValueInt("VoidID") != Basic.IDNull)
                {
                    strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisAccrualHasAlreadyBeenVoidedAndCannotBeVoidedAgain");
                }
            }
            DB.Connection.CloseResults(rs);

            sql.Reset();
            // Counts accruals whose VoidID equals this ID; any match gives the voiding-transaction
            // message.
            sql.Append("SELECT COUNT(*) FROM SCAccruals WHERE VoidID = [@AccrualID] ");
            sql.addID("@AccrualID", iAccrualID);
            if (DB.Connection.GetSingleDBValueNZDouble(sql.getSQLString()) > 0)
            {
                strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisAccrualIsAVoidingTransactionAndCannotBeVoided");
            }

            // The reset checks run only when no message is set yet; & evaluates both operands,
            // which has no side effects here.
            if (strMessage.Length == 0 & bReset)
            {
                if (AdjustmentType)
                {
                    strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "YouCannotResetAnAccrualAdjustmentTransaction");
                }
                else
                {
                    sql.Reset();
                    // Reverse-order rule: the reset is blocked by any non-void accrual contract
                    // row for the same contract that has a higher AccrualID and a BaseFromDate on
                    // or after this accrual's. Example: resetting accrual 40 while accrual 45
                    // covers a later period of one of its contracts fails until 45 is voided and
                    // reset.
                    sql.Append("SELECT COUNT(*) FROM SCAccrualContracts ac " +
                                 "INNER JOIN SCAccrualContracts fc ON ac.ContractID = fc.ContractID " +
                                 "WHERE ac.AccrualID = [@AccrualID] And fc.Void = 0 And fc.BaseFromDate >= ac.BaseFromDate AND fc.AccrualID > ac.AccrualID ");
                    sql.addID("@AccrualID", iAccrualID);
                    if (DB.Connection.GetSingleDBValueDouble(sql.getSQLString()) > 0)
                    {
                        strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheVoidingAndResettingOfAccrualsMustBeDoneInReverseOrderThisAccrualHasOneOrMoreSubsequentAccrualsThatMustBeVoidedAndResetBeforeVoidingAndResettingThisAccrual");
                    }
                }
            }

            // Any message from the checks above makes the accrual not voidable.
            if (strMessage.Length > 0)
            {
                return false;
            }

            return true;
        }
    }
}
