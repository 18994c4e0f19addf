/*
 * Holds a service call report that also carries invoice totals: charge fields, labor and material
 * lines, problem, repair and hold codes, meter readings and batch tax details. InitData hands a
 * result set and the call to Load. Load either seeds a new report from the call and a few database
 * lookups, or fills every field from the stored row and the result sets that follow it, in a fixed
 * order. Setting BillCodeID, ContractID or WarrantyBillCodeID reprices or re-reads values for the
 * lines already present, so those setters depend on the labor and material lists existing first.
 * CreateClone keeps a snapshot that IsDirty compares against. Store writes the report and its
 * child rows inside one database transaction and updates the call's hold status and response-time
 * override.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using System.Collections.Generic;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using DG.Utils.Obsolete;
using DG.Utils.Conversion;
using DG.EA.BL;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// The ProgId attribute gives the class a fixed COM programmatic identifier, so COM clients can
    /// create it by that name.
    /// </summary>
    [ProgIdAttribute("CoSCQReport_NET.CoSCQReport")]
    public class CoSCQReport: CoARInvoiceBase
    {
        private const string ME_NAME = "CoSCQReport";
        // Service Call Report Number.
        private string _sReportNumber = string.Empty;
        // Service Call Report Number.
        public string ReportNumber { get { return _sReportNumber; } set { _sReportNumber = value; } }
        // Contract of the call.
        private int _lContractID;
        // BillCode: Code that describes how the contract or agreement for service works.
        private int _lBillCodeID;
        // WarrantyBillCode: Code that describes how a warranty type call, "H", will bill.
        private int _lWarrantyBillCodeID;
        // Normal Date the Meter was Read.
        private DateTime _dtMeterDate = DG.DB.Utils.Basic.DateNull;
        // Date the Meter was Read.
        public DateTime MeterDate { get { return _dtMeterDate; } set { _dtMeterDate = value; } }
        // Date the Meter was Read.
        private DateTime _dtMeterReadingDate = DG.DB.Utils.Basic.DateNull;
        // Date the Meter was Read.
        public DateTime MeterReadingDate { get { return _dtMeterReadingDate; } set { _dtMeterReadingDate = value; } }
        // Used To Bill for Services.
        private bool _bBSABillForServices;
        // Discount on Labor in BSA%.
        private double _dBSALaborDisc;
        // Discount on Materials in BSA%.
	    private double _dBSAMaterialsDisc;
        // Actual Meter Reading Taken
        public int MeterActual { get; set; }
        // Display Meter Reading Taken
        public int MeterDisplay { get; set; }
        // MeterOverride: Override Meter Flag.
        public bool MeterOverride { get; set; }
        // CopyCredits: Credits taken against meter.
        public double CopyCredits { get; set; }
        // Description as to why this call cannot be completed.
        public string IncompleteDescription { get; set; } = string.Empty;
        // Code for why this call cannot be completed.
        public int IncompleteCodeID { get; set; }
        // Date Call Made.
        public DateTime OpenDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        // ResponseHours: Hours from open to arrival.
        private double _ResponseHours;
        // ResponseHours: Hours from open to arrival.
        public double ResponseHours { get { return _ResponseHours; } set { _ResponseHours = value > 0 ? value : 0; } }
        // Tooltip for the ResponseHours.
        public string ResponseHoursToolTip { get; set; } = string.Empty;
        // RepairHours: Labor Hours for call
        public double RepairHours { get; set; }
        // Tooltip for RepairHours
        public string RepairHoursToolTip { get; set; } = string.Empty;
        // DownHours: Duration from Arrival to Completion.
        public double DownHours { get; set; }
        // Tooltip for DownHours.
        public string DownHoursToolTip { get; set; } = string.Empty;
        // NetResolutionHours: Hours from arrival to completion based on timezone.
        public double NetResolutionHours { get; set; }
        // Date that call was Completed.
        public DateTime CloseDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        // Hourly rate that the company will charge to bill code
        public currency TravelBase { get; set; } = (currency)0;
        // Hourly travel rate for the technician calculated using burden.
        public currency TravelRate { get; set; } = (currency)0;
        // Rate the company will charge for a single mile traveled.
        public currency MileageRate { get; set; } = (currency)0;
        // Used with Burden
        public bool UseBurdenRate { get; set; }
        // Burden for travel per hour.
        public currency TravelCostPerHour { get; set; } = (currency)0;
        // Burden for travel per mile
        public currency TravelCostPerMile { get; set; } = (currency)0;
        // A description for any misc. charges
        private string _MiscDescription = string.Empty;
        /// <summary>
        /// Load reads this from the stored row, and CloneOf and IsDirty copy and compare it, but
        /// Store always writes zero to the MiscEarnedAmount column.
        /// </summary>
        public currency MiscEarnedAmount { get; set; } = (currency)0;
        // Total amount of misc. charges.
        private currency _MiscAmount = (currency)0;
        // Misc. Charge Tax Code
        public int MiscTaxFlagID { get; set; } = 1;
        // Travel Charge Tax Code
        public int TravelTaxFlagID { get; set; } = 1;
        // TaxCodeID from SHTaxCodes
        public int TaxCodeID { get; set; }
        // MiscTaxFlag: Misc. Charge Tax Flag value.
        public int MiscTaxFlag { get; set; }
        // TravelTaxFlag: Travel Charge Tax Flag value.
        public int TravelTaxFlag { get; set; }
        // Amount of Travel Charges.
        public currency TravelAmount { get; set; } = (currency)0;
        // Amount of mileage charges.
        public currency MileageAmount { get; set; } = (currency)0;
        // Total amount of labor charges.
        public currency LaborAmount { get; set; } = (currency)0;
        // Total amount of material charges.
        public currency MaterialAmount { get; set; } = (currency)0;
        // SubTotal: Total charge for Travel, Misc, Labor and Materials.
        public currency SubTotal { get; set; } = (currency)0;
        // Amount of sales taxes.
        public currency TaxAmount { get; set; } = (currency)0;
        // Invoice Number
        public string InvoiceNumber { get; set; } = "";
        // Whether or not Preventative Maintenance was performed on a meter.
        private bool _bPreventativeMaintenance;
        // Whether or not meter reading is required before billing.
        public bool RequireMeterReading { get; set; }
        // Code correlating to delay/waittime codes.
        public int DelayCodeID { get; set; }
        // Calculate the adjustment using the standard adjustment calculation versus using a per report basis.
        public bool UseStandardAdjustment { get; set; }
        // Current Service Call ID
        private int _lngCallID;
        // Whether the report needs to be recalculated.
        public bool ReCalcNeeded { get; set; }
        // Travel Time - calculated from maps!
        public double TravelHours { get; set; }
        // Mileage - calculated from maps!
        public double Mileage { get; set; }
        // BillableMileage: Mileage based on the Billing table.
        public double BillableMileage { get; set; }
        // SalesRepID: Sales representative ID.
        public int SalesRepID { get; set; }
        // Specifies whether there is a meter on the equipment.
        private bool _bEquipmentIsMetered;
        // Current equipment ID.
        private int _lEquipmentID;
        // Whether or not the open and close date were entered and are valid.
        public bool DatesEntered { get; set; }
        // All the labors.
        private CoSCQReportLabors _objLabors;
        // Dispatch History IDs to remove from SCCallDispatchHistory table
        // after adding the report data
        private CoLongs _objDispatchHistoryIDs;
        // All the materials.
        private CoSCQReportMaterials _objMaterials;
        // The call instance.
        private CoSCCall _oCall;
        // This reports clone, used for knowing if anything has changed.
        private CoSCQReport _oClone;
        // The BillCode instance.
        private CoSCBillCode _oBillCode;
        // The Warranty BillCode instance.
        private CoSCBillCode _oWarrantyBillCode;
        // The standard adjustment for the call if used.
        private CoSCAdjustment _objAdjustment;
        // The meter instance.
        private CoMTMeterReadingGroup _oMeterReadingGroup;
        // Specifies whether a reports initialisation was successful.
        private bool _bInitSuccessful;
        // A collection of ProblemCodes added to this report.
        private List<CoSCProblemCode> _oProblemCodes;
        // A collection of RepairCodes added to this report.
        private List<CoSCRepairCode> _oRepairCodes;
        // A collection of Holds added to this report.
        private List<CoSCReportHold> _oHolds;
        // Destragazation features - currently only used for exchanges
        private CoSCQReportLabors _DestinationLabors;
        /// <summary>
        /// Created on first read by the DestinationMaterials property; CloneOf, Store and Dispose
        /// do not touch it.
        /// </summary>
        private CoSCQReportMaterials _DestinationMaterials;
        //warranty features
        private CoSCEquipmentWarranties _oWarranties;
        /// <summary>
        /// Set only by WarrantyLoadInfo, and false until that method has run with warranty enabled.
        /// </summary>
        private bool _bEquipmentWarrantied;
        /// <summary>
        /// Labor hour totals split by whether each labor line is warrantied; the WarrantyBillCodeID
        /// setter rebuilds all four from zero, and the public properties return 0 instead of these
        /// while warranty is disabled in the client registry.
        /// </summary>
        private double _dblWarrantyCoveredLaborHours;
        private double _dblWarrantyCoveredOvertimeLaborHours;
        private double _dblWarrantyUnCoveredLaborHours;
        private double _dblWarrantyUnCoveredOvertimeLaborHours;

        #region Properties

        // A collection of ProblemCodes added to this report.
        public List<CoSCProblemCode> ProblemCodes
        {
            // Creates an empty list on first read or after the field was set to null, so this
            // getter never returns null.
            get
            {
                if (_oProblemCodes == null)
                {
                    _oProblemCodes = new List<CoSCProblemCode>();
                }
                return _oProblemCodes;
            }
            set { _oProblemCodes = value; }
        }

        // A collection of RepairCodes added to this report.
        public List<CoSCRepairCode> RepairCodes
        {
            get
            {
                if (_oRepairCodes == null)
                {
                    _oRepairCodes = new List<CoSCRepairCode>();
                }
                return _oRepairCodes;
            }
            set { _oRepairCodes = value; }
        }

        // A collection of Holds added to this report.
        public List<CoSCReportHold> Holds
        {
            get
            {
                if (_oHolds == null)
                {
                    _oHolds = new List<CoSCReportHold>();
                }
                return _oHolds;
            }
            set { _oHolds = value; }
        }

        /// <summary>
        /// The call passed to Load; it stays null until InitData has run, and many members below
        /// read it without a null check.
        /// </summary>
        public CoSCCall Call
        {
            get { return _oCall; }
        }

        // Whether the successfully initialised.
        public bool InitSuccessful
        {
            // True only when Load finished with a call whose CustomerID is not IDNull.
            get { return _bInitSuccessful; }
        }

        // BaseDetails interface
        public override IBaseDetails BaseDetails
        {
            get
            {
                // Always throws, so code that reads BaseDetails on a report fails.
                throw new NotImplementedException("Details not implemented.");
            }
        }

        /// <summary>
        /// Returns the working hours, within the call's service hours, covered by holds marked
        /// ExcludeFromResolutionTime. Non-deleted holds are cloned into a temporary list and sorted
        /// by SetTime. Overlapping holds are merged into spans, each span is measured by
        /// WorkDateDiff for the call's service hour code, and the summed result is divided by 60.
        /// Reads _oHolds and _oCall directly, so Load must have run first.
        /// </summary>
        public double CalcHolds(DateTime dOpenDate, DateTime dCloseDate)
        {
            // Create a temporary list of non-deleted ReportHolds.
            List<CoSCReportHold> oTempHolds = new List<CoSCReportHold>();
            // Deleted holds are left out, so they neither start nor stretch a span.
            foreach (CoSCReportHold oHold in _oHolds)
            {
                if (!oHold.Deleted)
                {
                    oTempHolds.Add(oHold.Clone());
                }
            }
            // Sort the holds by the SetTime ascending.
            // This comparison works for ascending.
            oTempHolds.Sort(
                delegate(CoSCReportHold x, CoSCReportHold y)
                {
                    return x.SetTime.CompareTo(y.SetTime);
                }
                );
            // Calculate hours.
            double dblReturn;
            int lHoldCount;
            DateTime dtHold;
            DateTime dtHoldStart;
            DateTime dtHoldEnd;
            DateTime dtHoldEndTemp;
            CoShServiceHours oServiceHours;
            oServiceHours = new CoShServiceHours();
            dtHold = Basic.DateNull;
            dtHoldStart = Basic.DateNull;
            dtHoldEnd = Basic.DateNull;
            dtHoldEndTemp = Basic.DateNull;
            dblReturn = 0;
            lHoldCount = 0;

            // dtHold and dtHoldEnd describe the span being built. Example: holds 8:00-9:00,
            // 8:30-10:00 and 13:00-14:00 first merge into 8:00-10:00; then 13:00 starts after
            // 10:00, so 8:00-10:00 is measured and 13:00-14:00 becomes the new span, measured
            // after the loop.
            for (int i = 0; i < oTempHolds.Count; i++)
            {
                // Holds that do not exclude resolution time are skipped entirely and neither close
                // nor extend the current span.
                if (oTempHolds[i].ExcludeFromResolutionTime == true)
                {
                    lHoldCount += 1;
                    // A hold with no set time counts from the open date passed in, and one with no
                    // release time runs to the close date passed in.
                    dtHoldStart = oTempHolds[i].SetTime == Basic.DateNull ? dOpenDate : oTempHolds[i].SetTime;
                    dtHoldEndTemp = oTempHolds[i].ReleaseTime == Basic.DateNull ? dCloseDate : oTempHolds[i].ReleaseTime;
                    // Check to see if this hold overlaps another hold. If so we combine the holds.
                    if (dtHoldEnd != Basic.DateNull && dtHoldStart > dtHoldEnd)
                    {
                        // Only a strict gap closes the span, so a hold that starts exactly when
                        // the span ends is merged into it instead of being measured separately.
                        dblReturn += oServiceHours.WorkDateDiff(_oCall.CallServiceHourCodeID, dtHold, dtHoldEnd);
                        dtHold = dtHoldStart;
                        dtHoldEnd = dtHoldEndTemp;
                    }
                    else
                    {
                        // A hold starting at or before the current end joins the span, and the
                        // span end moves to this hold's end when that is later. For example,
                        // 9:00-10:00 and 9:30-11:00 become one span, 9:00-11:00.
                        if (dtHold == Basic.DateNull)
                        {
                            dtHold = dtHoldStart;
                        }
                        if (dtHoldEnd == Basic.DateNull || dtHoldEndTemp > dtHoldEnd)
                        {
                            dtHoldEnd = dtHoldEndTemp;
                        }
                    }
                }
            }
            // The loop never measures the last span, so it is added here; with no qualifying hold
            // both dates stay DateNull and the method returns 0.
            if (dtHold != Basic.DateNull && dtHoldEnd != Basic.DateNull)
            {
                dblReturn += oServiceHours.WorkDateDiff(_oCall.CallServiceHourCodeID, dtHold, dtHoldEnd);
            }
            oTempHolds = null;
            // The sum from WorkDateDiff is divided by 60, so for example a total of 90 returns
            // 1.5.
            return dblReturn / 60;
        }

        /// <summary>
        /// Destination labors for exchange type
        /// </summary>
        public CoSCQReportLabors DestinationLabors
        {
            get
            {
                // Created on first read, so callers get an empty labor collection instead of null.
                if(_DestinationLabors == null)
                    _DestinationLabors = new CoSCQReportLabors();
                return _DestinationLabors;
            }
            set { _DestinationLabors = value; }
        }

        /// <summary>
        /// Destination materails for exchange type
        /// </summary>
        public CoSCQReportMaterials DestinationMaterials
        {
            get
            {
                if (_DestinationMaterials == null)
                    _DestinationMaterials = new CoSCQReportMaterials();
                return _DestinationMaterials;
            }
            set { _DestinationMaterials = value; }
        }

        /// <summary>
        /// To suppress the Warranty Labor Explanation and Matrix amount.
        /// </summary>
        public bool EquipmentCoversLabor
        {
            get;
            set;
        }

        /// <summary>
        /// To suppress the Warranty Travel Explanation.
        /// </summary>
        public bool WarrantyBillCodeCoversTravel
        {
            get;
            set;
        }

        /// <summary>
        /// The ID of the Warehouse to use when filing a warranty claim for a material line. (Takes priority over the item's PreferedWarehouseID).
        /// </summary>
        public int WarehouseID
        {
            get;
            set;
        }

        #endregion

        #region Methods

        #endregion

        /// <summary>
        /// The report's call ID. Load fills it from the stored row, and Store replaces it with the
        /// ID it saved under. Store treats 0 here as "no report row yet" and inserts instead of
        /// updating.
        /// </summary>
        public int CallID
        {
            set { _lngCallID = value; }
            get { return _lngCallID; }
        }

        #region Properties
        /// <summary>
        /// Each of the four warranty hour properties returns the total gathered by the
        /// WarrantyBillCodeID setter, or 0 whenever the client registry has warranty disabled,
        /// whatever the stored total.
        /// </summary>
        public double WarrantyCoveredLaborHours
        {
            get
            {
                if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
                    return _dblWarrantyCoveredLaborHours;
                else
                    return 0;
            }
        }
        public double WarrantyCoveredOvertimeLaborHours
        {
            get
            {
                if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
                    return _dblWarrantyCoveredOvertimeLaborHours;
                else
                    return 0;
            }
        }
        public double WarrantyUnCoveredLaborHours
        {
            get
            {
                if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
                    return _dblWarrantyUnCoveredLaborHours;
                else
                    return 0;
            }
        }
        public double WarrantyUnCoveredOvertimeLaborHours
        {
            get
            {
                if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
                    return _dblWarrantyUnCoveredOvertimeLaborHours;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Warranties On the Copier (See ProgId and Documentation for CoSCBL.CoSCEquipmentWarranties for more info)
        /// </summary>
        /// <returns>Warranty Object</returns>
        public CoSCEquipmentWarranties Warranties
        {
            // Builds the warranty list once for the call's equipment and transaction date, passing
            // the meter reading group when one exists. WarrantiesReset clears it so the next read
            // rebuilds it. Needs the call set by Load.
            get
            {
                if (_oWarranties == null)
                {
                    _oWarranties = new CoSCEquipmentWarranties();
                    // MeterReadingGroup() passes ID 0, which returns an existing group unchanged
                    // because replacing a group needs a positive equipment ID.
                    if (MeterReadingGroup() == null)
                        _oWarranties.Init(_oCall.EquipmentID, _oCall.TransDate, null);
                    else
                        _oWarranties.Init(_oCall.EquipmentID, _oCall.TransDate, MeterReadingGroup());
                }
                return _oWarranties;
            }
        }

        public bool EquipmentWarrantied { get { return _bEquipmentWarrantied; } }

        // Code to determine billing method and bill rates on the call.
        public CoSCBillCode BillCode
        {
            // Keeps _oBillCode in step with _lBillCodeID. It loads the bill code on first use,
            // reloads it when the ID has changed, and drops it to null when the ID is 0. A read
            // after the ID changes hits the database; with no bill code the result is null.
            get
            {
                if (_lBillCodeID != 0)
                {
                    if (_oBillCode == null)
                    {
                        _oBillCode = new CoSCBillCode();
                        _oBillCode.Load(_lBillCodeID);
                    }
                    else if (_oBillCode.BillCodeID != _lBillCodeID)
                    {
                        _oBillCode = null;
                        _oBillCode = new CoSCBillCode();
                        _oBillCode.Load(_lBillCodeID);
                    }
                }
                else
                {
                    _oBillCode = null;
                }
                return _oBillCode;
            }
        }

        // Forces the loading of the new bill code object.
        public void LoadBillCode(int lBillCodeID)
        {
            // Always reloads, even when the ID is unchanged, unlike the BillCode getter, which
            // reuses a loaded object with the same ID. Unlike the BillCodeID setter, it does not
            // reprice labors or materials or copy travel rates.
            _lBillCodeID = lBillCodeID;
            _oBillCode = null;
            _oBillCode = new CoSCBillCode();
            _oBillCode.Load(_lBillCodeID);
        }

        /// <summary>
        /// Same caching rule as BillCode, applied to the warranty bill code ID.
        /// </summary>
        public CoSCBillCode WarrantyBillCode
        {
            get
            {
                if (_lWarrantyBillCodeID != 0)
                {
                    if (_oWarrantyBillCode == null)
                    {
                        _oWarrantyBillCode = new CoSCBillCode();
                        _oWarrantyBillCode.Load(_lWarrantyBillCodeID);
                    }
                    else if (_oWarrantyBillCode.BillCodeID != _lWarrantyBillCodeID)
                    {
                        _oWarrantyBillCode = null;
                        _oWarrantyBillCode = new CoSCBillCode();
                        _oWarrantyBillCode.Load(_lWarrantyBillCodeID);
                    }
                }
                else
                {
                    _oWarrantyBillCode = null;
                }
                return _oWarrantyBillCode;
            }
        }

        public override int TransactionTypeID
        {
            // Fixed to the service call report transaction type; the setter always throws.
            get { return (int)SCTransactionType.ServiceCallReports; }
            set { throw new System.NotImplementedException("TransactionTypeID Set is not implemented."); }
        }

        /// <summary>
        /// Adds the invoice number and " : " in front only when an invoice number is set, and adds
        /// " (void)" at the end for voided reports. For example, invoice I100 on call C7 gives
        /// "I100 : C7", and with no invoice just "C7". Reads the call, so Load must have run.
        /// </summary>
        public override string ReferenceNumber
        {
            get
            {
                if (IsVoid)
                    return (InvoiceNumber.Length > 0 ? InvoiceNumber + " : " : "") + _oCall.CallNumber + " (void)";

                return (InvoiceNumber.Length > 0 ? InvoiceNumber + " : " : "") + _oCall.CallNumber;
            }
        }

        // The amount of miscellaneous charges for this invoice.
        public currency MiscAmount
        {
            // With a standard adjustment loaded and UseStandardAdjustment on, the amount is
            // computed on each read by the adjustment from the material, labor and travel amounts;
            // otherwise the stored value is returned.
            get
            {
                if (_objAdjustment == null || UseStandardAdjustment == false)
                    return _MiscAmount;
                else
                    return _objAdjustment.CalcAdjustment(MaterialAmount, LaborAmount, TravelAmount);
            }
            // Writes are ignored while the standard adjustment is in effect, so ReverseForVoid and
            // CloneOf cannot change a computed misc amount.
            set { if (_objAdjustment == null || UseStandardAdjustment == false) { _MiscAmount = value; } }
        }

        // The description of the miscellaneous charges for this invoice
        public string MiscDescription
        {
            get
            {
                // Follows the same rule as MiscAmount: the adjustment's description while it is in
                // effect, the stored text otherwise.
                if (_objAdjustment == null || UseStandardAdjustment == false)
                    return _MiscDescription;
                else
                    return _objAdjustment.Description;
            }
            set
            {
                // Like MiscAmount, writes are dropped while the standard adjustment is in effect.
                if (_objAdjustment == null || UseStandardAdjustment == false)
                {
                    _MiscDescription = value;
                }
            }
        }

        // Used Bill for services on this call.
        public bool BSABillForServices
        {
            // Filled only by the ContractID setter or by Load from the stored row; there is no
            // setter.
            get { return _bBSABillForServices; }
        }

        // Discount on Labor in BSA%.
        public double BSALaborDisc
        {
            get { return _dBSALaborDisc; }
        }

        // Discount on Materials in BSA%.
        public double BSAMaterialsDisc
        {
            get { return _dBSAMaterialsDisc; }
        }

        // ContractID: Contract identified.
        public int ContractID
        {
            get { return _lContractID; }
            // A positive ID is looked up in SCContracts. Its bill-for-services flag and its labor
            // and material discounts are copied in, and the ID is kept only after the lookup
            // succeeds. A failed lookup raises "Invalid ContractID" and leaves the previous
            // contract values. Zero or a negative value clears the contract and all three values.
            // The results are closed on every path, and exceptions leave through
            // ReissuedException.
            set
            {
                Results oResults = null;
                try
                {
                    string strSQL = string.Empty;
                    if (value > 0)
                    {
                        strSQL =
                            "SELECT " +
                                "BSABillforServices , BSALaborDiscount , BSAMaterialsDiscount " +
                            "FROM SCContracts " +
                            "WHERE ContractID = " + value.ToString();
                        if (Connection.GetResults(strSQL, out oResults))
                        {
                            _lContractID = value;
                            _bBSABillForServices = oResults.FieldValueBool("BSABillForServices");
                            _dBSALaborDisc = oResults.NZFieldValueDouble("BSALaborDiscount");
                            _dBSAMaterialsDisc = oResults.NZFieldValueDouble("BSAMaterialsDiscount");
                        }
                        else
                        {
                            Connection.CloseResults(oResults);
                            throw new System.ApplicationException("Invalid ContractID");
                        }
                        Connection.CloseResults(oResults);
                    }
                    else
                    {
                        _lContractID = 0;
                        _bBSABillForServices = false;
                        _dBSALaborDisc = 0;
                        _dBSAMaterialsDisc = 0;
                    }
                }
                catch (Exception e)
                {
                    Connection.CloseResults(oResults);
                    throw DG.Exceptions.Utils.ReissuedException(e);
                }
            }
        }

        // Code to determine billing method and bill rates on the call.
        public int BillCodeID
        {
            get { return _lBillCodeID; }
            // Assigns the ID. When a bill code loads, its travel base, travel rate and mileage
            // rate are copied onto the report and every labor and material line is repriced.
            // Otherwise those rates and each labor's rates are zeroed. Walks _objLabors and
            // _objMaterials, so the constructor or Load must have created them, and it reads the
            // call when labors exist.
            set
            {
                string strSQL = string.Empty;
                double dblLaborHours = 0;
                double dblLaborHoursDisp = 0;
                double dblOvertimeHoursDisp = 0;
                currency curLaborRate = (currency)0;
                currency curOvertimeRate = (currency)0;
                double dblHourlyIncrement = 0;
                bool bLaborRecalced = false;
                int lInterruptCount = 0;
                _lBillCodeID = value;
                CoShServiceHours oHours = null;
                // Unit Overrides
                int lDeptID = 0;
                int lSalesDeptID = 0;
                // Warranty Overrides
                if (_lBillCodeID != Basic.IDNull && BillCode != null)
                {
                    TravelBase = _oBillCode.TravelBase;
                    TravelRate = _oBillCode.TravelRate;
                    MileageRate = _oBillCode.MileageRate;

                    // Adjust all the labors for the bill code.
                    for (int i = 0; i < _objLabors.Count; i++)
                    {
                        // Each labor gets the regular and overtime rates that the bill code gives
                        // its activity code.
                        _oBillCode.GetLaborRates(_objLabors[i].ActivityCodeID, ref curLaborRate, ref curOvertimeRate);
                        _objLabors[i].LaborRate = curLaborRate;
                        _objLabors[i].OvertimeRate = curOvertimeRate;
                        // Do a recalculation of the hours if need be.
                        if (bLaborRecalced == false && _objLabors.Count > 0)
                        {
                            if (BillCode.AggregateLaborFlag != CoSCBillingLaborCode.GroupLabor.None)
                            {
                                CalcAggregateBillableLabor(_oCall.CallServiceHourCodeID, _oCall.CustomerTimeZoneCodeID);
                                bLaborRecalced = true;
                            }
                            // Sums the labor's interrupt hours into dblLaborHoursDisp, which is
                            // passed to CustomerCalculateLaborHours below.
                            lInterruptCount = _objLabors[i].GetInterrupts().Count;
                            if (lInterruptCount > 0)
                            {
                                for (int j = 0; j < lInterruptCount; j++)
                                {
                                    dblLaborHoursDisp += _objLabors[i].GetInterrupts()[j].Hours;
                                }
                            }
                            if (!Basic.IsDateNull(_objLabors[i].ArrivalDate) && !Basic.IsDateNull(_objLabors[i].DepartureDate))
                            {
                                // Only without aggregation does the bill code's minimum period
                                // become the increment; with aggregation dblHourlyIncrement stays
                                // 0.
                                if (BillCode.AggregateLaborFlag == CoSCBillingLaborCode.GroupLabor.None)
                                    dblHourlyIncrement = _oBillCode.LaborCode.MinimumPeriod;
                                // The hours are recalculated unless regular plus overtime already
                                // equal the increment. For example, with an increment of 1, a
                                // labor of 0.75 regular plus 0.25 overtime hours is left as it is.
                                if (dblHourlyIncrement != _objLabors[i].LaborHours + _objLabors[i].OvertimeHours)
                                {
                                    oHours = new CoShServiceHours();
                                    // Recomputes regular and overtime hours from arrival and
                                    // departure within the call's service hours and customer time
                                    // zone, using the interrupt hours and the increment, and
                                    // writes them back to the labor.
                                    oHours.CustomerCalculateLaborHours(_oCall.CallServiceHourCodeID, _objLabors[i].ArrivalDate,
                                        _objLabors[i].DepartureDate, dblLaborHoursDisp, dblHourlyIncrement,
                                        ref dblLaborHours, ref dblOvertimeHoursDisp, _oCall.CustomerTimeZoneCodeID);
                                    oHours = null;
                                    _objLabors[i].LaborHours = dblLaborHours;
                                    _objLabors[i].OvertimeHours = dblOvertimeHoursDisp;
                                }
                            }
                        }
                    }

                    // Adjust materials.
                    for (int i = 0; i < _objMaterials.Count; i++)
                    {
                        // A material with no service code takes its item's service code before the
                        // coverage check, because the check reads and may change it.
                        if (_objMaterials[i].ServiceCodeID == 0)
                        {
                            _objMaterials[i].ServiceCodeID = _objMaterials[i].GetItem_obj().ServiceCodeID;
                        }
                        // A line is billed only when the bill code does not cover its item. The
                        // check can also change the service code and return sales and other
                        // department IDs through its ref arguments.
                        _objMaterials[i].Bill = !BillCode.IsItemCoveredByBillCode(_objMaterials[i].ItemID, ref _objMaterials[i].ServiceCodeID, ref lSalesDeptID, ref lDeptID);
                        // A covered line whose check returned a sales department gets lDeptID;
                        // every other line gets the sales department of its item's service code.
                        if (!_objMaterials[i].Bill && lSalesDeptID > 0)
                        {
                            _objMaterials[i].DeptID = lDeptID;
                        }
                        else
                        {
                            _objMaterials[i].DeptID = _objMaterials[i].GetItem_obj().ServiceCode.SalesDeptID;
                        }
                    }
                }
                else
                {
                    // A missing or unloadable bill code is stored as 0, and the travel, mileage
                    // and labor rates are cleared. Material Bill flags and departments are left as
                    // they were.
                    _lBillCodeID = 0;
                    TravelBase = (currency)0;
                    TravelRate = (currency)0;
                    MileageRate = (currency)0;
                    if (_objLabors.Count > 0)
                    {
                        for (int i = 0; i < _objLabors.Count; i++)
                        {
                            _objLabors[i].LaborRate = (currency)0;
                            _objLabors[i].OvertimeRate = (currency)0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the aggregated the labors by checking by group.
        /// </summary>
        /// <returns></returns>
        public CoSCQReportAggregatedLabors GetAggregatedLaborsByGrouping()
        {
            // Groups non-deleted labors by LaborGroupID and sums regular and overtime hours into
            // one new labor per group, which takes its rates from the group's first source labor.
            // A labor whose group ID is IDNull never joins an existing group, so each one forms
            // its own entry. RedistributeTotalLaborAmount uses this after GetAggregatedLabors has
            // assigned group IDs.
            CoSCQReportAggregatedLabors oAgLabors = new CoSCQReportAggregatedLabors();
            CoSCQReportLabor oLabor = null;
            CoSCQReportLabor oSourceLabor = null;
            for (int i = 0; i < Labors.Count; i++)
            {
                oSourceLabor = Labors[i];
                if (!oSourceLabor.Deleted)
                {
                    oLabor = null;
                    // oLabor stays non-null only after a match, which is what the null check below
                    // relies on to decide whether to start a new group.
                    for (int j = 0; j < oAgLabors.Count; j++)
                    {
                        oLabor = oAgLabors[j].Labor;
                        if (oSourceLabor.LaborGroupID != Basic.IDNull && oLabor.LaborGroupID == oSourceLabor.LaborGroupID)
                        {
                            oAgLabors[j].SourceLabors.Add(Labors[i]);
                            break;
                        }
                        else
                        {
                            oLabor = null;
                        }
                    }
                    if (oLabor == null)
                    {
                        oLabor = new CoSCQReportLabor();
                        oLabor.LaborHours = 0;
                        oLabor.OvertimeHours = 0;
                        oLabor.LaborGroupID = oSourceLabor.LaborGroupID;
                        oLabor.LaborRate = oSourceLabor.LaborRate;
                        oLabor.OvertimeRate = oSourceLabor.OvertimeRate;
                        oAgLabors.Add(new CoSCQReportAggregatedLabor(oLabor, oSourceLabor));
                    }
                    oLabor.LaborHours += oSourceLabor.LaborHours;
                    oLabor.OvertimeHours += oSourceLabor.OvertimeHours;
                    oLabor = null;
                }
            }
            return oAgLabors;
        }

        // Get the aggregated the labors by checking RT and ST.
        public CoSCQReportAggregatedLabors GetAggregatedLabors(int lCallServiceHourCodeID, int lCustomerTimeZoneCodeID)
        {
            // Returns null when there is no bill code or the bill code does not aggregate labor.
            // Otherwise it recalculates each non-deleted labor's hours with no increment, then
            // groups the labors: by equal regular and overtime rates for Rate, or by equal
            // activity code and rates for ActivityCode. Any other grouping value never matches, so
            // each labor gets a group of its own.
            if (BillCodeID == Basic.IDNull)
            {
                return null;
            }
            if (BillCode.AggregateLaborFlag == CoSCBillingLaborCode.GroupLabor.None)
            {
                return null;
            }
            CoSCBillingLaborCode.GroupLabor enumGroup = BillCode.AggregateLaborFlag;
            CoShServiceHours oHours = new CoShServiceHours();
            CoSCQReportAggregatedLabors oAgLabors = new CoSCQReportAggregatedLabors();
            CoSCQReportLabor oLabor = null;
            double dblLaborHoursDisp = 0;
            for (int i = 0; i < Labors.Count; i++)
            {
                if (!Labors[i].Deleted)
                {
                    // Do a recalculation of the hours to the nearest minute.
                    for (int j = 0; j < Labors[i].GetInterrupts().Count; j++)
                    {
                        dblLaborHoursDisp += Labors[i].GetInterrupts()[j].Hours;
                    }
                    // The hours are written back into the labor through ref, so calling this
                    // method changes Labors itself, not only the returned groups.
                    oHours.CustomerCalculateLaborHours(lCallServiceHourCodeID, Labors[i].ArrivalDate,
                        Labors[i].DepartureDate, dblLaborHoursDisp, 0, ref Labors[i].LaborHours,
                        ref Labors[i].OvertimeHours, lCustomerTimeZoneCodeID);
                    oLabor = null;
                    for (int j = 0; j < oAgLabors.Count; j++)
                    {
                        oLabor = oAgLabors[j].Labor;
                        if (enumGroup == CoSCBillingLaborCode.GroupLabor.Rate)
                        {
                            if (oLabor.LaborRate == Labors[i].LaborRate && oLabor.OvertimeRate == Labors[i].OvertimeRate)
                            {
                                oAgLabors[j].SourceLabors.Add(Labors[i]);
                                // Group IDs are 1-based: the group at index j gets ID j + 1,
                                // matching the oAgLabors.Count value given to a newly added group.
                                Labors[i].LaborGroupID = j + 1;
                                break;
                            }
                        }
                        else if (enumGroup == CoSCBillingLaborCode.GroupLabor.ActivityCode
                            && oLabor.ActivityCodeID == Labors[i].ActivityCodeID
                            && oLabor.LaborRate == Labors[i].LaborRate && oLabor.OvertimeRate == Labors[i].OvertimeRate)
                        {
                            oAgLabors[j].SourceLabors.Add(Labors[i]);
                            Labors[i].LaborGroupID = j + 1;
                            break;
                        }
                        oLabor = null;
                    }
                    if (oLabor == null)
                    {
                        oLabor = new CoSCQReportLabor();
                        oLabor.LaborHours = 0;
                        oLabor.OvertimeHours = 0;
                        oLabor.LaborRate = Labors[i].LaborRate;
                        oLabor.OvertimeRate = Labors[i].OvertimeRate;
                        oLabor.ActivityCodeID = Labors[i].ActivityCodeID;
                        oAgLabors.Add(new CoSCQReportAggregatedLabor(oLabor, Labors[i]));
                        Labors[i].LaborGroupID = oAgLabors.Count;
                    }
                    oLabor.LaborHours += Labors[i].LaborHours;
                    oLabor.OvertimeHours += Labors[i].OvertimeHours;
                    oLabor = null;
                }
            }
            return oAgLabors;
        }

        // Calculate the aggregated labors.
        public void CalcAggregateBillableLabor(int lCallServiceHourCodeID, int lCustomerTimeZoneCodeID)
        {
            // For each group from GetAggregatedLabors, the summed hours are converted to minutes
            // (times 60). CalculateLaborHours then applies the bill code's minimum hours and its
            // labor code's combine, increment and rounding options into the group's aggregated
            // regular and overtime hours. The method returns without change when there is no bill
            // code or aggregation is off.
            if (BillCodeID == Basic.IDNull)
            {
                return;
            }
            if (BillCode.AggregateLaborFlag == CoSCBillingLaborCode.GroupLabor.None)
            {
                return;
            }
            double dblHRS = BillCode.MinHours;
            CoShServiceHours oHours = new CoShServiceHours();
            // The early returns above match the cases where GetAggregatedLabors returns null, so
            // oAgLabors is set here. That call also rewrites each labor's hours and LaborGroupID.
            CoSCQReportAggregatedLabors oAgLabors = GetAggregatedLabors(lCallServiceHourCodeID, lCustomerTimeZoneCodeID);
            CoSCQReportLabor oLabor = null;
            for (int i = 0; i < oAgLabors.Count; i++)
            {
                oLabor = oAgLabors[i].Labor;
                // Calculate the aggregated hours per group.
                oHours.CalculateLaborHours(oLabor.LaborHours * 60, oLabor.OvertimeHours * 60, dblHRS,
                    ref oAgLabors[i].AggregatedLaborHours, ref oAgLabors[i].AggregatedOvertimeHours, BillCode.LaborCode.CombineHoursForBilling,
                    BillCode.LaborCode.IncrementalBillingOption, BillCode.LaborCode.LaborIncrementPeriod, BillCode.LaborCode.LaborRoundingOption,
                    BillCode.LaborCode.OvertimeIncrementPeriod, BillCode.LaborCode.OvertimeRoundingOption);
                // Distribustibute the aggregated hours back to the source labors.
                oAgLabors[i].DistributeAdditionalMinutes();
            }
            oHours = null;
            oLabor = null;
        }

        // Redistribute the total labor amount.
        public void RedistributeTotalLaborAmount()
        {
            // For each labor group, computes the rounded group amounts as hours times rate, for
            // regular and for overtime. Every source labor except the last gets its own rounded
            // amount, which is subtracted from the group totals. The last gets what remains, so
            // the line amounts add up exactly to the group amount.
            CoSCQReportAggregatedLabors oAgLabors = GetAggregatedLaborsByGrouping();
            double dblTotalLaborAmount = 0;
            double dblTotalOvertimeAmount = 0;
            double dblChildLaborAmount = 0;
            double dblChildOvertimeAmount = 0;
            for (int i = 0; i < oAgLabors.Count; i++)
            {
                dblTotalLaborAmount = (double)(Numeric.RoundCurrency((currency)(oAgLabors[i].Labor.LaborHours * (double)oAgLabors[i].Labor.LaborRate)));
                dblTotalOvertimeAmount = (double)(Numeric.RoundCurrency((currency)(oAgLabors[i].Labor.OvertimeHours * (double)oAgLabors[i].Labor.OvertimeRate)));
                for (int j = 0; j < oAgLabors[i].SourceLabors.Count; j++)
                {
                    // Example: a group of 3 hours at 10.00 gives 30.00. If the first line has 1.25
                    // hours it gets 12.50, and the last line gets the remaining 17.50, absorbing
                    // any rounding difference.
                    if (j == (oAgLabors[i].SourceLabors.Count - 1))
                    {
                        oAgLabors[i].SourceLabors[j].Amount = Numeric.RoundCurrency((currency)(dblTotalLaborAmount + dblTotalOvertimeAmount));
                    }
                    else
                    {
                        dblChildLaborAmount = (double)(Numeric.RoundCurrency((currency)(oAgLabors[i].SourceLabors[j].LaborHours * (double)oAgLabors[i].SourceLabors[j].LaborRate)));
                        dblChildOvertimeAmount = (double)(Numeric.RoundCurrency((currency)(oAgLabors[i].SourceLabors[j].OvertimeHours * (double)oAgLabors[i].SourceLabors[j].OvertimeRate)));
                        oAgLabors[i].SourceLabors[j].Amount = Numeric.RoundCurrency((currency)(dblChildLaborAmount + dblChildOvertimeAmount));
                        dblTotalLaborAmount -= dblChildLaborAmount;
                        dblTotalOvertimeAmount -= dblChildOvertimeAmount;
                    }
                }
            }
        }

        public int WarrantyBillCodeID
        {
            get { return _lWarrantyBillCodeID; }
            // Stores the ID. When a warranty bill code loads, every labor gets the warranty
            // regular and overtime rates, and the four warranty hour totals are rebuilt from zero
            // according to each labor's IsWarrantied flag, counting labors marked deleted as well.
            // With no warranty bill code, the totals and labor warranty rates keep their earlier
            // values.
            set
            {
                _lWarrantyBillCodeID = value;
                if (_lWarrantyBillCodeID > 0 && WarrantyBillCode != null)
                {
                    //set the rates for all of the labors to the warranty rates.
                    _dblWarrantyCoveredLaborHours = 0;
                    _dblWarrantyCoveredOvertimeLaborHours = 0;
                    _dblWarrantyUnCoveredLaborHours = 0;
                    _dblWarrantyUnCoveredOvertimeLaborHours = 0;
                    for (int i = 0; i < _objLabors.Count; i++)
                    {
                        _objLabors[i].WarrantyLaborRate = _oWarrantyBillCode.LaborRate;
                        _objLabors[i].WarrantyOvertimeRate = _oWarrantyBillCode.OvertimeRate;
                        if (_objLabors[i].IsWarrantied)
                        {
                            _dblWarrantyCoveredLaborHours += _objLabors[i].LaborHours;
                            _dblWarrantyCoveredOvertimeLaborHours += _objLabors[i].OvertimeHours;
                        }
                        else
                        {
                            _dblWarrantyUnCoveredLaborHours += _objLabors[i].LaborHours;
                            _dblWarrantyUnCoveredOvertimeLaborHours += _objLabors[i].OvertimeHours;
                        }
                    }
                }
            }
        }

        // Adjustment Code for misc charges, if standard adjustment used.
        public int AdjustmentMiscGLID
        {
            get
            {
                // Zero unless a standard adjustment is loaded and in use, in which case its GL
                // account is returned; the department property below follows the same rule.
                if (_objAdjustment == null || UseStandardAdjustment == false)
                    return 0;
                else
                    return _objAdjustment.GLID;
            }
        }

        // Adjustment Code for misc charges, if standard adjustment used.
        public int AdjustmentMiscDeptID
        {
            get
            {
                if (_objAdjustment == null || UseStandardAdjustment == false)
                    return 0;
                else
                    return _objAdjustment.GLDeptID;
            }
        }

        public bool PreventativeMaintenance
        {
            get { return _bPreventativeMaintenance; }
            set { _bPreventativeMaintenance = value; }
        }

        // The servicehours months to which this invoice must adhere based upon the call's labors and the servicecode.
        public int CallServiceHourCodeID
        {
            // Reads straight from the call, so it needs the call set by Load; the time zone
            // property below has the same need.
            get { return _oCall.CallServiceHourCodeID; }
        }

        // The time zone used for adjusting labor hours.
        public int CustomerTimeZoneCodeID
        {
            get { return _oCall.CustomerTimeZoneCodeID; }
        }

        public CoSCQReportLabors Labors
        {
            get { return _objLabors; }
            set { _objLabors = value; }
        }

        public CoSCQReportMaterials Materials
        {
            get { return _objMaterials; }
            set { _objMaterials = value; }
        }

        /// <summary>
        /// Returns the current group without the loading and replacing that MeterReadingGroup(int)
        /// does, so it can be null.
        /// </summary>
        public CoMTMeterReadingGroup PMeterReadingGroup
        {
            get
            {
                return _oMeterReadingGroup;
            }
        }

        /// <summary>
        /// Earliest arrival date among non-deleted labors, or DateNull when there are none. Store
        /// discards a response override date earlier than this.
        /// </summary>
        public DateTime FirstArrivalDate
        {
            get
            {
                DateTime dtFirst = Basic.DateNull;
                if (_objLabors.Count > 0)
                {
                    for (int i = 0; i < _objLabors.Count; i++)
                    {
                        if (!_objLabors[i].Deleted)
                        {
                            if (_objLabors[i].ArrivalDate < dtFirst || Basic.IsDateNull(dtFirst))
                            {
                                dtFirst = _objLabors[i].ArrivalDate;
                            }
                        }
                    }
                    return dtFirst;
                }
                return Basic.DateNull;
            }
        }

        // Clone of the report used for comparing to observe changes.
        public CoSCQReport Clone
        {
            get { return _oClone; }
        }

        /// <summary>
        /// Turns the report into its reversal. It marks it void, keeps the original transaction
        /// date in VoidTransDateOrig and dates it dtVoidDate. It negates material quantities, each
        /// labor's hours, overtime, travel hours and billable mileage, the report's travel hours
        /// and travel base, and the misc amount. Amounts such as LaborAmount and TaxAmount are not
        /// negated here.
        /// </summary>
        public void ReverseForVoid(DateTime dtVoidDate)
        {
            this.IsVoid = true;
            this.VoidTransDateOrig = this.TransDate;
            this.TransDate = dtVoidDate;
            for (int i = 0; i < Materials.Count; i++)
            {
                Materials[i].Quantity = -Materials[i].Quantity;
            }
            for (int i = 0; i < Labors.Count; i++)
            {
                Labors[i].BillableMileage = -Labors[i].BillableMileage;
                Labors[i].LaborHours = -Labors[i].LaborHours;
                Labors[i].OvertimeHours = -Labors[i].OvertimeHours;
                Labors[i].TravelHours = -Labors[i].TravelHours;
            }
            TravelHours = -TravelHours;
            TravelBase = -TravelBase;
            MiscAmount = -MiscAmount;
        }

        public void WarrantiesReset()
        {
            // Drops the warranty list, so the next read of Warranties builds it again from the
            // call and meter group.
            _oWarranties = null;
        }

        /// <summary>
        /// Acts only when warranty is enabled and the warranty list has not yet run its equipment
        /// load; reading Warranties builds the list if needed. EquipmentWarrantied then becomes
        /// true when the list counts any entry for item ID 0, and false otherwise. In every other
        /// case EquipmentWarrantied is left unchanged.
        /// </summary>
        public void WarrantyLoadInfo(bool bVerifyMeters)
        {
            if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
            {
                if (!Warranties.EquipmentLoadCalled)
                {
                    if (_oWarranties.EquipmentTWList.get_CountByItemID(0, true) > 0)
                    {
                        _bEquipmentWarrantied = true;
                    }
                    else
                    {
                        _bEquipmentWarrantied = false;
                    }
                    return;
                }
            }
            return;
        }

        public void WarrantyLoadInfo()
        {
            WarrantyLoadInfo(true);
        }
        #endregion

        #region MeterReadingGroup Methods
        /// <summary>
        /// Create a new MeterReadingGroup from a Model. This method should only be called after the model for a selected single equipment unit has been selected.
        /// </summary>
        /// <param name="lModelID">Selected ModelID</param>
        public void CreateMeterReadingGroupFromModelID(int lModelID)
        {
            // Replaces any current group with one built from the model's meters; if the model
            // cannot be loaded, the group becomes null.
            _oMeterReadingGroup = new CoMTMeterReadingGroup();
            if (!_oMeterReadingGroup.LoadNewByModel(lModelID))
            {
                _oMeterReadingGroup = null;
                return;
            }
            // The group is tagged as a service call reading. Every reading's billing validity
            // follows the company SetCallMeterAsBillable registry value, and RequireMeterReading
            // comes from the model's RequireMeterOnServiceCalls column.
            _oMeterReadingGroup.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
            _oMeterReadingGroup.TransactionTypeID = (int)SCTransactionType.ServiceCall;
            _oMeterReadingGroup.SetIsValidForBillingValueOnAllMeterReadings(Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.COMPANY_CONFIG_DIR, "SetCallMeterAsBillable"));
            RequireMeterReading = Connection.GetSingleDBValueBool("RequireMeterOnServiceCalls", "ICModels", "ModelID=" + lModelID.ToString());
        }

        /// <summary>
        /// Access the meter reading group.
        /// </summary>
        /// <param name="lEquipmentID">ID of the equipment.</param>
        /// <returns>The meter reading group instance.</returns>
        public CoMTMeterReadingGroup MeterReadingGroup(int lEquipmentID)
        {
            // Returns the cached group. It creates one for lEquipmentID when none exists and the
            // equipment is metered, or replaces it when a different positive equipment ID is
            // given. A failed load leaves null. When a group exists and 0 or the same ID is
            // passed, it is returned as it is.
            if (_oMeterReadingGroup == null)
            {
                if (lEquipmentID != Basic.IDNull)
                {
                    // The IsMetered lookup is cached by equipment ID, so it runs again only when a
                    // different equipment ID arrives.
                    if (_lEquipmentID != lEquipmentID)
                    {
                        _bEquipmentIsMetered = Connection.GetSingleDBValueBool("IsMetered", "SCEquipments", "EquipmentID = " + lEquipmentID.ToString());
                        _lEquipmentID = lEquipmentID;
                    }
                    if (_bEquipmentIsMetered)
                    {
                        _oMeterReadingGroup = new CoMTMeterReadingGroup();
                        if (!_oMeterReadingGroup.LoadNewByEquipment(lEquipmentID))
                        {
                            _oMeterReadingGroup = null;
                        }
                        else
                        {
                            _oMeterReadingGroup.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
                            _oMeterReadingGroup.TransactionTypeID = (int)SCTransactionType.ServiceCall;
                            _oMeterReadingGroup.SetIsValidForBillingValueOnAllMeterReadings(Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.COMPANY_CONFIG_DIR, "SetCallMeterAsBillable"));
                        }
                    }
                }
            }
            else
            {
                // Replacing a group for other equipment does not make the IsMetered check that the
                // creation branch above makes.
                if (lEquipmentID != _oMeterReadingGroup.EquipmentID && lEquipmentID > 0)
                {
                    _oMeterReadingGroup = new CoMTMeterReadingGroup();
                    if (!_oMeterReadingGroup.LoadNewByEquipment(lEquipmentID))
                    {
                        _oMeterReadingGroup = null;
                    }
                    else
                    {
                        _oMeterReadingGroup.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
                        _oMeterReadingGroup.TransactionTypeID = (int)SCTransactionType.ServiceCall;
                        _oMeterReadingGroup.SetIsValidForBillingValueOnAllMeterReadings(Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.COMPANY_CONFIG_DIR, "SetCallMeterAsBillable"));
                    }
                }
            }
            return _oMeterReadingGroup;
        }

        /// <summary>
        /// Access the meter reading group.
        /// </summary>
        /// <returns>The meter reading group instance.</returns>
        public CoMTMeterReadingGroup MeterReadingGroup()
        {
            // Passes 0, which never replaces an existing group because replacement needs a
            // positive ID.
            return this.MeterReadingGroup(0);
        }
        #endregion

        public bool UsesStandardAdjustment()
        {
            // True whenever Load kept a standard adjustment for the customer, even if
            // UseStandardAdjustment has since been turned off.
            return (_objAdjustment != null);
        }

        public CoSCQReportLabor CreateReportLabor()
        {
            return new CoSCQReportLabor();
        }

        public CoSCQReportMaterial CreateReportMaterial()
        {
            return new CoSCQReportMaterial();
        }

        #region Constructor/Destructor/Dispose
        /// <summary>
        /// Creates empty child collections so the bill code setter, the loops and IsDirty can run
        /// before Load. The call, bill code, adjustment and meter group stay null until Load or the
        /// accessors set them.
        /// </summary>
        public CoSCQReport()
        {
            this._objLabors = new CoSCQReportLabors();
            this._objDispatchHistoryIDs = new CoLongs();
            this._objMaterials = new CoSCQReportMaterials();
            this.ProblemCodes = new List<CoSCProblemCode>();
            this.RepairCodes = new List<CoSCRepairCode>();
            this.Holds = new List<CoSCReportHold>();
        }

        /// <summary>
        /// The finalizer runs Dispose; Dispose checks each field before using it, so it can run
        /// here after an earlier explicit call.
        /// </summary>
        ~CoSCQReport()
        {
            Dispose();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Load all information in an existing System Order.
        /// </summary>
        /// <param name="rs">SQL Results of the call lookup.</param>
        /// <param name="objcall">The call instance.</param>
        /// <param name="lReportBillGroupID">If this is a batch billing report.</param>
        private void Load(Results rs, CoSCCall objcall, int lReportBillGroupID)
        {
            // Fills the report for objcall. A null or empty rs means no stored report, and the
            // report is seeded from the call. Otherwise the first result set holds the report row,
            // and the following sets, in order, hold labors, materials, problem codes, repair
            // codes, holds, tax details when lReportBillGroupID is not IDNull, and meter readings.
            // The call object is stored only at the end.
            Results rs2 = null;
            try
            {
                string strSQL = string.Empty;
                int lCallID = 0;
                int lSalesRepID = 0;
                string sMsg = string.Empty;
                bool bDetails = false;
                CoMTMeterReading oMeterReading = null;
                DatesEntered = true;

                // bDetails is true only when rs has a current record.
                if (rs == null)
                {
                    bDetails = false;
                }
                else if (!rs.HasMoreRecords())
                {
                    bDetails = false;
                }
                else if (rs.HasMoreRecords())
                {
                    bDetails = true;
                }

                CustomerID = objcall.CustomerID;
                BillToID = objcall.BillToID;

                // Set for each meter reading in the overlay at the end of the stored-report path,
                // marking whether that reading already existed in the group.
                bool RedTagWarningDisplayed = false;

                if (!bDetails)
                {
                    lCallID = objcall.ID;
                    lSalesRepID = objcall.TechnicianID;
                    OpenDate = objcall.TransDate;
                    // The close date never comes before the open date: a call whose close date is
                    // not after its open date gets CloseDate equal to OpenDate.
                    if (objcall.CloseDate > OpenDate)
                    {
                        CloseDate = objcall.CloseDate;
                    }
                    else
                    {
                        CloseDate = OpenDate;
                    }
                    MeterReadingDate = OpenDate;
                    MeterDate = MeterReadingDate;
                    ReportNumber = "(Next)";
                    // Goes through the setters, so the bill code's travel and mileage rates and
                    // the contract's discounts are loaded. The labor and material lists are still
                    // empty here, so no lines are repriced. An invalid contract ID throws out of
                    // Load.
                    BillCodeID = objcall.BillCodeID;
                    ContractID = objcall.ContractID;
                    // A customer with a standard adjustment uses it by default on a new report;
                    // otherwise the adjustment object is dropped.
                    _objAdjustment = new CoSCAdjustment();
                    if (!_objAdjustment.LoadByCust(objcall.CustomerID))
                    {
                        this.UseStandardAdjustment = false;
                        _objAdjustment = null;
                    }
                    else
                    {
                        this.UseStandardAdjustment = true;
                    }

                    if (objcall.CustomerID != Basic.IDNull)
                    {
                        // The transaction date comes from the database server's getdate(), and the
                        // sales rep defaults to the customer's, or 0 when none is set.
                        strSQL =
                            "SELECT " +
                                "CurrentDate = getdate() , " +
                                "SalesRepID = ISNULL(cust.SalesRepID,0) " +
                            "FROM ARCustomers cust " +
                            "WHERE CustomerID = " + objcall.CustomerID.ToString();

                        if (Connection.GetResults(strSQL, out rs2))
                        {
                            TransDate = rs2.FieldValueDateTime("CurrentDate");
                            SalesRepID = rs2.FieldValueInt("SalesRepID");
                        }
                        Connection.CloseResults(rs2);
                    }

                    this.RequireMeterReading = objcall.EquipRequireMeterReading;

                    // For metered equipment, the new group is dated with the meter reading date
                    // (the open date) and its dirty flag is cleared. IsDirty and Store then ignore
                    // the group until a reading is edited.
                    if (objcall.EquipmentID > 0 && MeterReadingGroup(objcall.EquipmentID) != null)
                    {
                        MeterReadingGroup().ReadingDate = MeterReadingDate;
                        // Readings are NEW and should NOT be persisted.
                        // Updates to them if there is an existing one will be
                        // handled by the copier class.
                        MeterReadingGroup().ResetIsDirtyFlag();
                    }
                }
                else
                {
                    // Stored-report path. Columns are copied into the backing fields for contract
                    // and bill code, bypassing their setters, so nothing is repriced and no
                    // contract lookup runs.
                    lCallID = rs.FieldValueInt("CallID");
                    BillToID = rs.NZFieldValueInt("BillToID");
                    this._lngCallID = lCallID;
                    ReportNumber = rs.FieldValueString("ReportNumber");
                    _lContractID = rs.NZFieldValueInt("ContractID");
                    _bBSABillForServices = rs.FieldValueBool("BSABillForServices");
                    _dBSALaborDisc = rs.NZFieldValueDouble("BSALaborDiscount");
                    _dBSAMaterialsDisc = rs.NZFieldValueDouble("BSAMaterialsDiscount");
                    _lBillCodeID = rs.NZFieldValueInt("BillCodeID");
                    TransDate = rs.FieldValueDateTime("Date");
                    SalesRepID = rs.NZFieldValueInt("SalesRepID");
                    MeterReadingDate = rs.NZFieldValueDateTime("MeterReadingDate");
                    MeterDate = rs.NZFieldValueDateTime("MeterDate");
                    // ZeroToNegOne turns a stored 0 into -1, the value that Store writes back as
                    // NULL.
                    MeterActual = DG.Utils.Conversion.General.ZeroToNegOne(rs.NZFieldValueInt("MeterActual"));
                    MeterDisplay = DG.Utils.Conversion.General.ZeroToNegOne(rs.NZFieldValueInt("MeterDisplay"));
                    MeterOverride = rs.FieldValueBool("MeterOverride");
                    CopyCredits = rs.FieldValueDouble("CopyCredits");
                    IncompleteDescription = rs.FieldValueString("IncompleteDescription");
                    IncompleteCodeID = rs.NZFieldValueInt("IncompleteCodeID");
                    OpenDate = rs.FieldValueDateTime("OpenDate");
                    // The ResponseHours setter stores a negative value from the row as 0.
                    ResponseHours = rs.FieldValueDouble("ResponseHours");
                    RepairHours = rs.FieldValueDouble("RepairHours");
                    DownHours = rs.FieldValueDouble("DownHours");
                    NetResolutionHours = rs.FieldValueDouble("NetResolutionHours");
                    TravelHours = rs.FieldValueDouble("TravelHours");
                    TravelAmount = (currency)rs.FieldValueDouble("TravelAmount");
                    CloseDate = rs.FieldValueDateTime("CloseDate");
                    TravelBase = rs.FieldValueCurrency("TravelBase");
                    TravelRate = rs.FieldValueCurrency("TravelRate");
                    MileageRate = rs.FieldValueCurrency("MileageRate");
                    UseBurdenRate = rs.FieldValueBool("UseBurdenRate");
                    TravelCostPerHour = rs.FieldValueCurrency("TravelCostPerHour");
                    TravelCostPerMile = rs.FieldValueCurrency("TravelCostPerMile");
                    // The misc description and amount go to the backing fields, so they load even
                    // when the standard adjustment would block the property setters.
                    _MiscDescription = rs.FieldValueString("MiscDescription");
                    MiscEarnedAmount = rs.FieldValueCurrency("MiscEarnedAmount");
                    _MiscAmount = rs.FieldValueCurrency("MiscAmount");
                    MiscTaxFlagID = rs.FieldValueInt("MiscTaxFlagID");
                    MiscTaxFlag = rs.FieldValueInt("MiscTaxFlag");
                    TravelTaxFlagID = rs.FieldValueInt("TravelTaxFlagID");
                    TravelTaxFlag = rs.FieldValueInt("TravelTaxFlag");
                    TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                    _bPreventativeMaintenance = rs.FieldValueBool("PreventativeMaintenance");
                    this.RequireMeterReading = objcall.EquipRequireMeterReading;
                    LaborAmount = rs.NZFieldValueCurrency("LaborAmount");
                    MaterialAmount = rs.NZFieldValueCurrency("MaterialAmount");
                    TaxAmount = rs.NZFieldValueCurrency("TaxAmount");
                    DelayCodeID = rs.NZFieldValueInt("DelayCodeID");
                    UseStandardAdjustment = rs.FieldValueBool("UseStandardAdjustment");
                    // ReCalcNeeded is taken from the row only when no positive bill group ID is
                    // given; otherwise it keeps its current value.
                    if (lReportBillGroupID <= 0)
                    {
                        this.ReCalcNeeded = rs.FieldValueBool("ReCalcNeeded");
                    }
                    // If the customer has no standard adjustment now, UseStandardAdjustment is
                    // switched off whatever the stored row said.
                    _objAdjustment = new CoSCAdjustment();
                    if (!_objAdjustment.LoadByCust(objcall.CustomerID))
                    {
                        _objAdjustment = null;
                        UseStandardAdjustment = false;
                    }

                    // Each following set is read only when NextResults reports it, so the batch
                    // must supply the sets in exactly this order.
                    if (rs.NextResults())
                    {
                        this._objLabors.InitData(rs);
                    }

                    if (rs.NextResults())
                    {
                        this._objMaterials.InitData(rs);
                        for (int i = 0; i < this._objMaterials.Count; i++)
                        {
                            // Each material line works out its warranty expiration from the call's
                            // equipment and transaction date.
                            _objMaterials[i].GetWarrantyExpiration(objcall.EquipmentID, objcall.TransDate);
                        }
                    }

                    if (rs.NextResults())
                    {
                        // Each row becomes one problem code added to the list, in result order.
                        while (rs.HasMoreRecords())
                        {
                            CoSCProblemCode objPC = new CoSCProblemCode();
                            objPC.ProblemCodeID = rs.FieldValueInt("ProblemCodeID");
                            objPC.ProblemCode = rs.FieldValueString("ProblemCode");
                            objPC.Description = rs.FieldValueString("Description");
                            objPC.BypassMeterReadingRequirement = rs.FieldValueBool("BypassMeterReadingRequirement");
                            this.ProblemCodes.Add(objPC);
                            rs.MoveNext();
                        }
                    }

                    if (rs.NextResults())
                    {
                        while (rs.HasMoreRecords())
                        {
                            CoSCRepairCode objRC = new CoSCRepairCode();
                            objRC.RepairCodeID = rs.FieldValueInt("RepairCodeID");
                            objRC.RepairCode = rs.FieldValueString("RepairCode");
                            objRC.Description = rs.FieldValueString("Description");
                            this.RepairCodes.Add(objRC);
                            rs.MoveNext();
                        }
                    }

                    if (rs.NextResults())
                    {
                        while (rs.HasMoreRecords())
                        {
                            CoSCReportHold objHold = new CoSCReportHold();
                            objHold.ReportHoldID = rs.FieldValueInt("ReportHoldID");
                            objHold.OnHoldCodeID = rs.FieldValueInt("OnHoldCodeID");
                            objHold.OnHoldCode = rs.FieldValueString("OnHoldCode");
                            objHold.Description = rs.FieldValueString("Description");
                            objHold.SetTime = rs.NZFieldValueDateTime("SetTime");
                            objHold.ReleaseTime = rs.NZFieldValueDateTime("ReleaseTime");
                            objHold.ExcludeFromResponseTime = rs.FieldValueBool("ExcludeFromResponseTime");
                            objHold.ExcludeFromResolutionTime = rs.FieldValueBool("ExcludeFromResolutionTime");
                            this.Holds.Add(objHold);
                            rs.MoveNext();
                        }
                    }

                    // Tax Detail For Batch Billing.
                    if (lReportBillGroupID != Basic.IDNull)
                    {
                        CoShTaxDetail objTD = null;
                        if (rs.NextResults())
                        {
                            // Create the list of tax details
                            TaxDetails = new CoShTaxDetails();
                            string strNewKey = "";
                            string strOldKey = "";
                            // Rows arrive grouped by tax key. A row whose key differs from the
                            // previous row's starts a new detail, and every row adds a
                            // distribution with its branch, division and balance sheet group.
                            // Example: keys A, A, B give detail A with two distributions and
                            // detail B with one.
                            while (rs.HasMoreRecords())
                            {
                                //
                                // Create a detail tax object representing the authority and flags.
                                CoShTaxDetail objTDKeys = new CoShTaxDetail();
                                objTDKeys.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
                                objTDKeys.TaxCodeID = rs.FieldValueInt("TaxCodeID");
                                objTDKeys.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                                objTDKeys.TaxFlags = rs.FieldValueInt("TaxFlags");
                                objTDKeys.TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                                objTDKeys.DetailType = rs.FieldValueInt("DetailType");
                                objTDKeys.Taxable = rs.FieldValueBool("Taxable");
                                objTDKeys.TaxAuthorityDescription = rs.FieldValueString("TaxAuthorityDescription");
                                objTDKeys.TaxFlagCode = rs.NZFieldValueString("TaxFlagCode");
                                // Generate the key for this detail and assign it.
                                strNewKey = objTDKeys.GetKey;
                                objTDKeys = null;
  
                                // Check to see if the current number differs from the last. If so a new object.
                                if (strNewKey != strOldKey)
                                {
                                    if (objTD != null)
                                    {
                                        // Add the prior object
                                        TaxDetails.Add(objTD, strOldKey);
                                    }
                                    // Ready for a new object for this key combination.
                                    strOldKey = "";
                                    objTD = new CoShTaxDetail();
                                    // Load the global data. This only needs to be done once per key combination.
                                    objTD.LiabilityGLID = rs.FieldValueInt("GLID");
                                    objTD.Rate = rs.FieldValueDouble("Rate");
                                    // Same as above but here so I keep format for the key settings.
                                    objTD.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
                                    objTD.TaxCodeID = rs.FieldValueInt("TaxCodeID");
                                    objTD.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                                    objTD.TaxFlags = rs.FieldValueInt("TaxFlags");
                                    objTD.TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                                    objTD.InvoiceExceptionID = rs.NZFieldValueInt("InvoiceExceptionID");
                                    objTD.ItemUnitExceptionID = rs.NZFieldValueInt("ItemUnitExceptionID");
                                    objTD.TaxFlagExceptionID = rs.NZFieldValueInt("TaxFlagExceptionID");
                                    // Initialize the Taxed/Nontaxed and callback needed for amount calcs.
                                    objTD.Amount = rs.FieldValueCurrency("Amount");
                                    objTD.Taxed = rs.FieldValueCurrency("Taxed");
                                    objTD.NonTaxed = rs.FieldValueCurrency("NonTaxed");
                                    objTD.DetailType = rs.FieldValueInt("DetailType");
                                    objTD.Taxable = rs.FieldValueBool("Taxable");
                                    objTD.TaxAuthorityDescription = rs.FieldValueString("TaxAuthorityDescription");
                                    objTD.TaxFlagCode = rs.NZFieldValueString("TaxFlagCode");
                                }
                                //
                                // Now add the distribution. If we create a new one above we erased the strOldKey above so this will always run.
                                CoShTaxDetail objTDD = new CoShTaxDetail();
                                objTDD.BranchID = rs.FieldValueInt("BranchID");
                                objTDD.DivisionID = rs.FieldValueInt("DivisionID");
                                objTDD.BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                                // Generally the same as above, but every set needs the distribution amounts and how they impact the main object, Taxed/Non-Taxed which is needed for amount calcs.
                                objTDD.Amount = rs.FieldValueCurrency("Amount");
                                objTDD.Taxed = rs.FieldValueCurrency("Taxed");
                                objTDD.NonTaxed = rs.FieldValueCurrency("NonTaxed");
                                objTDD.DetailType = rs.FieldValueInt("DetailType");
                                objTDD.Taxable = rs.FieldValueBool("Taxable");
                                // Add the distribution to the main object.
                                objTD.Distributions.Add(objTDD);
                                objTDD = null;

                                // Assign old key.
                                strOldKey = strNewKey;
                                rs.MoveNext();
                            }
							// Add to collection - no more records.
							if (strOldKey != "" && strNewKey != "")
							{
								TaxDetails.Add(objTD,strNewKey);
							}
                        }
						objTD = null;
                    }
                    // The final set rebuilds the group from the equipment's meters and lays the
                    // stored readings over it. A reading for a meter already in the group is
                    // updated in place; one for a meter not in the group is created and added.
                    if (rs.NextResults())
                    {
                        _oMeterReadingGroup = null;
                        _oMeterReadingGroup = new CoMTMeterReadingGroup();
                        // populate with Equipment Meters
                        _oMeterReadingGroup.LoadNewByEquipment(objcall.EquipmentID);
                        _oMeterReadingGroup.SetIsValidForBillingValueOnAllMeterReadings(Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.COMPANY_CONFIG_DIR, "SetCallMeterAsBillable"));
                        _oMeterReadingGroup.MeterSourceID = (int)CoSCEnums.MTMeterSource.ServiceCall;
                        // This group is tagged with the service call report transaction type,
                        // while groups built for new reports use the service call type.
                        _oMeterReadingGroup.TransactionTypeID = (int)SCTransactionType.ServiceCallReports;
                        _oMeterReadingGroup.ReadingDate = MeterReadingDate;

                        // Overlay QReport Readings
                        while (rs.HasMoreRecords())
                        {
                            // update any meterreadings that exist
                            oMeterReading = _oMeterReadingGroup.GetMeterReadingByMeterID(rs.FieldValueInt("MeterID"));
                            // A true flag means the reading came from the group and is changed in
                            // place without being added a second time.
                            if (oMeterReading != null)
                                // the reading is existing - we will want to update the exisiting meterreading - so don't delete the old instance here.
                                RedTagWarningDisplayed = true;
                            else
                            {
                                // reading was not existing - it is a newly disabled item.
                                oMeterReading = new CoMTMeterReading();
                                oMeterReading.MeterID = rs.FieldValueInt("MeterID");
                                RedTagWarningDisplayed = false;
                            }
                            // A null Display or Actual becomes -1, which Store writes through
                            // addZNDouble with 0.
                            oMeterReading.Display = DG.Utils.Obsolete.Conversion.ConvertNull.NullToNegOne(rs.FieldValue("Display"));
                            oMeterReading.Actual = DG.Utils.Obsolete.Conversion.ConvertNull.NullToNegOne(rs.FieldValue("Actual"));
                            oMeterReading.Credits = rs.NZFieldValueDouble("Credits");
                            oMeterReading.Remarks = rs.NZFieldValueString("Remarks");
                            oMeterReading.IsValidForBilling = rs.FieldValueBool("IsValidForBilling");
                            oMeterReading.IsEstimate = rs.FieldValueBool("IsEstimate");
                            oMeterReading.WasReset = rs.FieldValueBool("WasReset");
                            oMeterReading.ResetValue = rs.FieldValueDouble("ResetValue");
                            oMeterReading.IsRollOver = rs.FieldValueBool("IsRollOver");
                            oMeterReading.IsValid = rs.FieldValueBool("IsValid");
                            if (RedTagWarningDisplayed == false)
                                // This is a newly disabled reading (it doesn't exist in the group).  Add it to the group.
                                _oMeterReadingGroup.Add(ref oMeterReading);
                            oMeterReading = null;
                            rs.MoveNext();
                        }
                        // Recalc virtuals.
                        for (int i = 0; i < _oMeterReadingGroup.Count; i++)
                        {
                            if (_oMeterReadingGroup[i].IsVirtualMeter)
                            {
                                _oMeterReadingGroup[i].CalcVirtualMeter();
                            }
                        }
                        _oMeterReadingGroup.ResetIsDirtyFlag();
                    }
                }
                // Counts as successful only when the call has a customer; the call is kept either
                // way.
                this._bInitSuccessful = (objcall.CustomerID != Basic.IDNull);
                this._oCall = objcall;
            }
            catch (Exception e)
            {
                // Only rs2, opened in this method, is closed on failure; rs belongs to the caller.
                DG.DB.Connection.CloseResults(rs2);
                throw DG.Exceptions.Utils.ReissuedException(e);
            }
        }
        #endregion

        #region Store
        /// <summary>
        /// Without a group, Store writes DateNull through addZNDate for both meter dates and writes
        /// no readings; a later MeterReadingGroup call with an equipment ID can load a fresh group.
        /// </summary>
        public void RemoveMeterReadingGroup()
        {
            _oMeterReadingGroup = null;
        }

        // Store the invoice, this creates it or updates it. The Invoice and report are one in
        // the same but we will use Ive to be consistent with the others.
        internal void Store(int lCallID, string strCallNumber)
        {
            // Saves the report row, labors, materials, codes, holds, call hold status, tax details
            // and meter readings in that order. The statements are built first, and everything
            // from BeginTrans on runs in one transaction.
            bool bTrans = false;
            try
            {
                string strSQL = string.Empty;
				int lMatDetailID = 0;
                int lMaxDetailID;
                DateTime dtHoldDate;
                DateTime dtServer;
                SQLStatement oSQL = null;

                // Copies the first default meter's reading into the report's own meter fields
                // before they are written. MeterOverride is the inverse of that reading's IsValid.
                if (_oMeterReadingGroup != null)
                {
                    for (int i = 0; i < _oMeterReadingGroup.Count; i++)
                    {
                        if (_oMeterReadingGroup[i].Meter.IsDefault)
                        {
                            //Get mainly for inv print of last meter reading
                            //meter, copys, date and override.
                            this.MeterDisplay = (int)_oMeterReadingGroup[i].Display;
                            this.MeterActual = (int)_oMeterReadingGroup[i].Actual;
                            this.MeterOverride = !_oMeterReadingGroup[i].IsValid;
                            this.CopyCredits = _oMeterReadingGroup[i].Credits;
                            break;
                        }
                    }
                }

                // If an ID is passed in then load with it.
                if (this._lngCallID == 0 && lCallID > 0)
                {
                    this._lngCallID = DG.DB.Connection.GetSingleDBValueNZInt("CallID", "SCQReports", "CallID = " + lCallID.ToString());
                }

                // Save all the basic billing info.
                oSQL = new SQLStatement();
                oSQL.Reset("SCQReports");
                oSQL.addInt("CallID", lCallID);
                oSQL.addString("ReportNumber", this.ReportNumber);
                oSQL.addZNInt("ContractID", ContractID);
                oSQL.addBool("BSABillForServices", this.BSABillForServices);
                // The discounts are stored only when the contract bills for services; otherwise
                // both columns get 0 through addZNDouble.
                if (this.BSABillForServices)
                {
                    oSQL.addDouble("BSALaborDiscount", _dBSALaborDisc);
                    oSQL.addDouble("BSAMaterialsDiscount", _dBSAMaterialsDisc);
                }
                else
                {
                    oSQL.addZNDouble("BSALaborDiscount", 0);
                    oSQL.addZNDouble("BSAMaterialsDiscount", 0);
                }
                oSQL.addZNInt("BillCodeID", this.BillCodeID);
                oSQL.addDate("Date", this.TransDate);
                oSQL.addZNInt("SalesRepID", this.SalesRepID);
                // With a group, both meter date columns take the group's reading date, or the
                // transaction date when that is DateNull.
                if (_oMeterReadingGroup != null)
                {
         
                    if (!Basic.IsDateNull(_oMeterReadingGroup.ReadingDate))
                    {
                        MeterDate = _oMeterReadingGroup.ReadingDate;
                    }
                    else
                    {
                        MeterDate = TransDate;
                    }
                    oSQL.addDate("MeterReadingDate",MeterDate);
                    oSQL.addDate("MeterDate", MeterDate);
                }
                else
                {
                    oSQL.addZNDate("MeterReadingDate", Basic.DateNull);
                    oSQL.addZNDate("MeterDate", Basic.DateNull);
                }

                // -1 means no reading and is written as SQL NULL; any other value is written as
                // its number.
                oSQL.addPreparedString("MeterDisplay", MeterDisplay == -1 ? "NULL" : MeterDisplay.ToString());
                oSQL.addPreparedString("MeterActual", MeterActual == -1 ? "NULL" : MeterActual.ToString());
                oSQL.addBool("MeterOverride", MeterOverride);
                oSQL.addDouble("CopyCredits", CopyCredits);
                oSQL.addString("IncompleteDescription", IncompleteDescription);
                oSQL.addZNInt("IncompleteCodeID", IncompleteCodeID);
                oSQL.addDouble("ResponseHours", ResponseHours);
                oSQL.addDouble("RepairHours", RepairHours);
                oSQL.addDouble("DownHours", DownHours);
                oSQL.addDouble("NetResolutionHours", NetResolutionHours);
                oSQL.addDateTime("CloseDate", CloseDate);
                oSQL.addDateTime("OpenDate", OpenDate);
                oSQL.addCurrency("TravelBase", TravelBase);
                oSQL.addCurrency("TravelRate", TravelRate);
                oSQL.addCurrency("MileageRate", MileageRate);
                oSQL.addBool("UseBurdenRate", UseBurdenRate);
                oSQL.addCurrency("TravelCostPerHour", TravelCostPerHour);
                oSQL.addCurrency("TravelCostPerMile", TravelCostPerMile);
                oSQL.addString("MiscDescription", MiscDescription);
				// Amounts are rounded to currency before saving. MiscAmount goes through its
				// getter, so under a standard adjustment the computed amount is stored.
				oSQL.addCurrency("MiscAmount",(currency)Numeric.RoundCurrency(MiscAmount));
                oSQL.addCurrency("MiscEarnedAmount", (currency)0);
                oSQL.addBool("UseStandardAdjustment", UseStandardAdjustment);
                oSQL.addZNInt("TaxCodeID", TaxCodeID);
                oSQL.addCurrency("LaborAmount", (currency)Numeric.RoundCurrency(LaborAmount));
				oSQL.addCurrency("MaterialAmount",(currency)Numeric.RoundCurrency(MaterialAmount));
				oSQL.addCurrency("TravelAmount",(currency)Numeric.RoundCurrency(TravelAmount));
				oSQL.addCurrency("TaxAmount",(currency)Numeric.RoundCurrency(TaxAmount));
                oSQL.addBool("PreventativeMaintenance", _bPreventativeMaintenance);
                oSQL.addZNInt("DelayCodeID", DelayCodeID);
                // Saving always clears ReCalcNeeded in the database; the in-memory flag is not
                // changed.
                oSQL.addBool("ReCalcNeeded", false);
                oSQL.addString("UpdatorID", Common.AppUserName);

                Connection.BeginTrans("CoSCQReport.Store", ref bTrans);

                // Save the base report.
                if (this._lngCallID == 0)
                {
                    oSQL.addString("CreatorID", Common.AppUserName);
                    Connection.ExecuteStatement(oSQL);
                }
                else
                {
                    lCallID = this._lngCallID;
                    oSQL.Where.Append("CallID = [@CallID]");
                    oSQL.Where.addInt("@CallID", lCallID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
                }

                //Save the Labor
                if (_objLabors != null && _objLabors.IsDirty())
                {
                    // Deletes must be in a specific order to preserve referential integrity
                    this.CallService.DeleteInterupts(lCallID);

                    for (int i = 0; i < _objLabors.DeletedCount; i++)
                    {
                        this.CallService.DeleteLabor(_objLabors.DeletedItem(i).ReportLaborID);
                    }

                    for (int i = 0; i < _objLabors.Count; i++)
                    {
                        if (_objLabors[i].Deleted)
                        {
                            this.CallService.DeleteLabor(_objLabors[i].ReportLaborID);
                        }
                        else
                        {
                            this.CallService.UpdateLabor(lCallID, _objLabors[i], Common.AppUserName);
                        }
                    }
                }

                //Save the Material.
				lMaxDetailID = 0;
                if (_objMaterials != null)
                {
                    // Deletes must be in a specific order to preserve referential integrity
                    for (int i = 0; i < _objMaterials.DeletedCount; i++)
                    {
                        // Materials removed from the list are deleted even when the list is not
                        // otherwise dirty.
                        _objMaterials.DeletedItem(i).Delete();
                    }

                    if (_objMaterials.IsDirty())
                    {
					    for (int i = 0; i < _objMaterials.Count; i++)
					    {
						    if (_objMaterials[i].DetailID > lMaxDetailID)
						    {
							    lMaxDetailID = _objMaterials[i].DetailID;
						    }
					    }
					    lMatDetailID = lMaxDetailID;
					    for (int i = 0; i < _objMaterials.Count; i++)
					    {
						    // Each line's Store receives the running detail ID and returns the
						    // value used for the next line.
						    lMatDetailID = _objMaterials[i].Store(lCallID, lMatDetailID, strCallNumber);
						    //Reassign any move orders using this as their source detailid
						    for (int j = i; j < _objMaterials.Count; j++)
						    {
							    if (_objMaterials[j].MoveOrderLinkedDetailIndex == i)
							    {
								    _objMaterials[j].MoveOrderLinkedDetailID = lMatDetailID;
							    }
						    }
					    }
                    }
                }
                //store problem codes
                if (ProblemCodes != null)
                {
                    // A deleted code removes its row by call and code ID. A dirty code is inserted
                    // with creator and updater, never updated. Repair codes below follow the same
                    // rule.
                    for (int i = 0; i < ProblemCodes.Count; i++)
                    {
                        if (ProblemCodes[i].Deleted)
                        {
                            oSQL.Reset("SCQReportProblemCodes");
                            oSQL.Where.Append("CallID = [@CallID]");
                            oSQL.Where.addInt("@CallID", lCallID);
                            oSQL.Where.Append("AND ProblemCodeID = [@ProblemCodeID]");
                            oSQL.Where.addInt("@ProblemCodeID", ProblemCodes[i].ProblemCodeID);
                            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Delete);
                        }
                        else if (ProblemCodes[i].IsDirty)
                        {
                            oSQL.Reset("SCQReportProblemCodes");
                            oSQL.addInt("CallID", lCallID);
                            oSQL.addInt("ProblemCodeID", ProblemCodes[i].ProblemCodeID);
                            oSQL.addString("UpdatorID", Common.AppUserName);
                            oSQL.addString("CreatorID", Common.AppUserName);
                            Connection.ExecuteStatement(oSQL);
                        }
                    }
                }
                //store repair codes
                if (RepairCodes != null)
                {
                    for (int i = 0; i < RepairCodes.Count; i++)
                    {
                        if (RepairCodes[i].Deleted)
                        {
                            oSQL.Reset("SCQReportRepairCodes");
                            oSQL.Where.Append("CallID = [@CallID]");
                            oSQL.Where.addInt("@CallID", lCallID);
                            oSQL.Where.Append("AND RepairCodeID = [@RepairCodeID]");
                            oSQL.Where.addInt("@RepairCodeID", RepairCodes[i].RepairCodeID);
                            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Delete);
                        }
                        else if (RepairCodes[i].IsDirty)
                        {
                            oSQL.Reset("SCQReportRepairCodes");
                            oSQL.addInt("CallID", lCallID);
                            oSQL.addInt("RepairCodeID", RepairCodes[i].RepairCodeID);
                            oSQL.addString("UpdatorID", Common.AppUserName);
                            oSQL.addString("CreatorID", Common.AppUserName);
                            Connection.ExecuteStatement(oSQL);
                        }
                    }

                }
                // dtHoldDate collects the latest release time among holds whose on-hold code uses
                // release time for response calculation. bRespTimeOverridden records that such a
                // hold was saved or deleted.
                dtHoldDate = Basic.DateNull;
                dtServer = DG.DB.Utils.General.GetServerDate();
                bool bUseReleaseTimeForResponseTimeCalc = false;
                bool bRespTimeOverridden = false;
                // All call status and response-time work below runs only when the report has
                // holds, counting ones marked deleted.
                if (Holds != null && Holds.Count > 0)
                {
                    for (int i = 0; i < Holds.Count; i++)
                    {
                        // Check for response calculation override date.
                        bUseReleaseTimeForResponseTimeCalc = DG.DB.Connection.GetSingleDBValueBool("UseReleaseTimeForResponseCalc", "ShOnHoldCodes", "OnHoldCodeID = " + Holds[i].OnHoldCodeID.ToString());
                        if (Holds[i].Deleted)
                        {
                            oSQL.Reset("SCQReportHolds");
                            oSQL.Where.Append("CallID = [@CallID]");
                            oSQL.Where.addInt("@CallID", lCallID);
                            oSQL.Where.Append("AND ReportHoldID = [@ReportHoldID]");
                            oSQL.Where.addInt("@ReportHoldID", Holds[i].ReportHoldID);
                            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Delete);
                            // Here we want to look for the deleted then set the acceptable holds.
                            if (bUseReleaseTimeForResponseTimeCalc && !bRespTimeOverridden)
                            {
                                dtHoldDate = Basic.DateNull;
                                bRespTimeOverridden = true;
                            }
                            continue;
                        }
						// A hold with no set time is saved with the call's transaction date, and
						// the in-memory hold is updated to match.
						if (Holds[i].SetTime == Basic.DateNull)
						{
							Holds[i].SetTime = _oCall.TransDate;
						}
                        oSQL.Reset("SCQReportHolds");
                        oSQL.addInt("CallID", lCallID);
                        oSQL.addInt("OnHoldCodeID", Holds[i].OnHoldCodeID);
                        oSQL.addDateTime("SetTime", Holds[i].SetTime);
                        oSQL.addZNDateTime("ReleaseTime", Holds[i].ReleaseTime);
                        oSQL.addBool("ExcludeFromResolutionTime", Holds[i].ExcludeFromResolutionTime);
                        oSQL.addBool("ExcludeFromResponseTime", Holds[i].ExcludeFromResponseTime);
                        oSQL.addString("UpdatorID", Common.AppUserName);
                        oSQL.addPreparedString("LastUpdate", "GETDATE()");
                        // A new hold (ID IDNull) is inserted and receives the generated ID; an
                        // existing one is updated by ReportHoldID.
                        if (Holds[i].ReportHoldID == Basic.IDNull)
                        {
                            oSQL.addString("CreatorID", Common.AppUserName);
                            oSQL.addPreparedString("CreateDate", "GETDATE()");
                            Holds[i].ReportHoldID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Insert, true);
                        }
                        else
                        {
                            oSQL.Where.Append("ReportHoldID = [@ReportHoldID]");
                            oSQL.Where.addInt("@ReportHoldID", Holds[i].ReportHoldID);
                            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
                        }
                        // Here we need to determine what kind of response calculation we are doing.
                        // If the Bill To or dispatching codes say for subsequent release times
                        // then we need to get the open date from the last one.
                        if (bUseReleaseTimeForResponseTimeCalc && dtHoldDate < Holds[i].ReleaseTime)
                        {
                            dtHoldDate = Holds[i].ReleaseTime;
                            bRespTimeOverridden = true;
                        }
                    }

                    // Compares the call's current primary hold with the one CalcPrimaryOnHoldCode
                    // picks now, to decide whether the call's status, order and hold code must
                    // change.
                    int lCurrReportHoldID = _oCall.ReportHoldID;
                    CoSCReportHold oCurrReportHold = _oCall.CalcPrimaryOnHoldCode();
                    int lNewReportHoldID = oCurrReportHold != null ? oCurrReportHold.ReportHoldID : DG.DB.Utils.Basic.IDNull;
                    int lNewOnHoldCodeID = _oCall.OnHoldCodeID;
                    DateTime dtCurrResponseCalcOverrideDate = Basic.DateNull;
                    Results rs = null;
                    // Reads the override date as stored in the database, to compare it with the
                    // call object's value below.
                    SQLString oSQLString = new SQLString("SELECT ResponseCalcOverrideDate FROM SCCalls WHERE CallID = " + this.CallID.ToString());
                    if (Connection.ExecuteSQLStringWithRs(oSQLString, out rs))
                    {
                        dtCurrResponseCalcOverrideDate = rs.NZFieldValueDateTime("ResponseCalcOverrideDate");
                    }
                    Connection.CloseResults(rs);

                    bool bNeedUpdate = false;
                    oSQL.Reset("SCCalls");
                    // if the old report hold does not equal the new report hold modify the status
                    if (lNewReportHoldID != lCurrReportHoldID)
                    {
                        oSQL.addString("Status", lNewReportHoldID == Basic.IDNull ? CoSCEnums.CallStatus.Pending : CoSCEnums.CallStatus.OnHold);
                        oSQL.addPreparedString("CallOrder", "CASE WHEN (SELECT AllowTechRelease FROM SHOnHoldCodes WHERE OnHoldCodeID = " + lNewOnHoldCodeID.ToString() + ") = 1 THEN " + (Int32.MaxValue-2).ToString() + " ELSE " + (Int32.MaxValue-1).ToString() + " END ");
                        oSQL.addZNInt("OnHoldCodeID", lNewOnHoldCodeID);
                        oSQL.addZNInt("ReportHoldID", lNewReportHoldID);
                        bNeedUpdate = true;
                    }
                    // if all onholds released then update release date
                    if (lNewReportHoldID == Basic.IDNull && lCurrReportHoldID != Basic.IDNull)
                    {
                        oSQL.addDateTime("OnHoldReleaseDate", dtServer);
                        oSQL.addString("OnHoldReleaserID", Common.AppUserName);
                        bNeedUpdate = true;
                    }
                    //validate override date before updating
                    if (dtHoldDate < FirstArrivalDate)
                    {
                        dtHoldDate = Basic.DateNull;
                    }
                    // update override date
                    if (bRespTimeOverridden && dtCurrResponseCalcOverrideDate != _oCall.ResponseCalcOverrideDate)
                    {
                        oSQL.addZNDate("UntilDueLastCalcDate", Basic.DateNull);  // Set this to NULL as we need an update to response time.
                        oSQL.addPreparedString("PriorityID", "ISNULL(StartPriorityID,PriorityID)");  // Set this to original priority as we reset the clock to the override date.
                        oSQL.addZNDateTime("ResponseCalcOverrideDate", dtHoldDate);
                        bNeedUpdate = true;
                        bUseReleaseTimeForResponseTimeCalc = true;
                    }
                    else
                    {
                        bUseReleaseTimeForResponseTimeCalc = false;
                    }
                    // when it needs updating, update
                    if (bNeedUpdate)
                    {
                        oSQL.addString("UpdatorID", Common.AppUserName);
                        oSQL.addPreparedString("LastUpdate", "GETDATE()");
                        oSQL.Where.Append("CallID = [@CallID] AND Status IN ([@Status])");
                        oSQL.Where.addInt("@CallID", lCallID);
                        oSQL.Where.addPreparedString("@Status", Basic.SQLQuotedString(CoSCEnums.CallStatus.OnHold) + "," + Basic.SQLQuotedString(CoSCEnums.CallStatus.Pending) + "," + Basic.SQLQuotedString(CoSCEnums.CallStatus.Scheduled));
                        Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.Update);
                        Connection.Execute("EXEC SC_CallUpdateResponseTime " + lCallID.ToString());
                    }
                }
                // Tax details replace the stored set: every row for the call is deleted, then each
                // detail is inserted with DetailID 1, 2, 3 and so on in list order.
                if (_TaxDetails != null)
                {
                    strSQL = "DELETE FROM SCQReportTaxDetails WHERE CallID = " + lCallID.ToString();
                    Connection.Execute(strSQL);
                    for (int i = 0; i < _TaxDetails.Count; i++)
                    {
                        oSQL.Reset("SCQReportTaxDetails");
                        oSQL.addInt("CallID", lCallID);
                        oSQL.addInt("DetailID", i + 1);
                        oSQL.addInt("TaxAuthorityID", _TaxDetails[i].TaxAuthorityID);
                        oSQL.addInt("TaxCodeID", _TaxDetails[i].TaxCodeID);
                        oSQL.addZNInt("TaxExemptCodeID", _TaxDetails[i].TaxExemptCodeID);
                        oSQL.addBool("Taxable", _TaxDetails[i].Taxable);
                        oSQL.addDouble("Rate", _TaxDetails[i].Rate);
                        oSQL.addInt("TaxFlags", _TaxDetails[i].TaxFlags);
                        oSQL.addZNInt("TaxFlagID", _TaxDetails[i].TaxFlagID);
                        oSQL.addInt("GLID", _TaxDetails[i].LiabilityGLID);
                        oSQL.addInt("DetailType", _TaxDetails[i].DetailType);
                        oSQL.addCurrency("NonTaxed", _TaxDetails[i].NonTaxed);
                        oSQL.addCurrency("Amount", _TaxDetails[i].Amount);
                        oSQL.addCurrency("Taxed", _TaxDetails[i].Taxed);
                        oSQL.addInt("BranchID", _TaxDetails[i].BranchID);
                        oSQL.addInt("DivisionID", _TaxDetails[i].DivisionID);
                        oSQL.addInt("BalanceSheetGroupID", _TaxDetails[i].BalanceSheetGroupID);
                        oSQL.addString("UpdatorID", Common.AppUserName);
                        oSQL.addString("CreatorID", Common.AppUserName);
                        Connection.ExecuteStatement(oSQL);
                    }
                }

                // Meter readings are rewritten only when the group has changes and a positive
                // equipment ID; the delete followed by inserts replaces every stored reading for
                // the call.
                if (_oMeterReadingGroup != null && _oMeterReadingGroup.IsDirty && _oMeterReadingGroup.EquipmentID > 0)
                {
                    strSQL = "DELETE FROM SCQReportMeterReadings WHERE CallID = " + lCallID.ToString();
                    Connection.Execute(strSQL);
                    for (int i = 0; i < _oMeterReadingGroup.Count; i++)
                    {
                        oSQL.Reset("SCQReportMeterReadings");
                        oSQL.addInt("CallID", lCallID);
                        oSQL.addInt("MeterID", _oMeterReadingGroup[i].MeterID);
                        // -1 marks a missing reading and is written through addZNDouble with 0.
                        if (_oMeterReadingGroup[i].Display == -1)
                        {
                            oSQL.addZNDouble("Display", 0);
                        }
                        else
                        {
                            oSQL.addDouble("Display", _oMeterReadingGroup[i].Display);
                        }
                        if (_oMeterReadingGroup[i].Actual == -1)
                        {
                            oSQL.addZNDouble("Actual", 0);
                        }
                        else
                        {
                            oSQL.addDouble("Actual", _oMeterReadingGroup[i].Actual);
                        }

                        oSQL.addZNDouble("Credits", _oMeterReadingGroup[i].Credits);
                        oSQL.addString("Remarks", _oMeterReadingGroup[i].Remarks);
                        oSQL.addBool("IsValidForBilling", _oMeterReadingGroup[i].IsValidForBilling);
                        oSQL.addBool("IsEstimate", _oMeterReadingGroup[i].IsEstimate);
                        oSQL.addBool("WasReset", _oMeterReadingGroup[i].WasReset);
                        oSQL.addDouble("ResetValue", _oMeterReadingGroup[i].ResetValue);
                        oSQL.addBool("IsRollOver", _oMeterReadingGroup[i].IsRollOver);
                        oSQL.addBool("IsValid", _oMeterReadingGroup[i].IsValid);
                        Connection.ExecuteStatement(oSQL);
                    }
                }

                oSQL = null;
                // The report keeps the call ID it was saved under, so the next Store updates
                // instead of inserting.
                _lngCallID = lCallID;
                Connection.CommitTrans("CoSCQReport.Store", ref bTrans);
            }
            finally
            {
                // Rolls back when bTrans is still true after the try block, for example when an
                // exception is thrown between BeginTrans and CommitTrans; the exception then
                // carries on to the caller.
                if (bTrans == true)
                {
                    Connection.RollbackTrans("CoSCQReport.Store", bTrans);
                }
            }
        }
        #endregion

        #region InitData
        // Populate all the data if an ID is passed in.
        internal void InitData(Results rs, CoSCCall objcall, int lReportBillGroupID)
        {
            // The only way in to filling a report; the result sets, call and bill group ID are
            // used as described at Load.
            Load(rs, objcall, lReportBillGroupID);
        }
        #endregion

        #region Clone/CreateClone/CloneOf
        // Return a clone of the this check.
        internal void CloneOf(CoSCQReport oReport)
        {
            // Copies the fields that IsDirty compares, plus separate copies of labors, materials,
            // codes and holds. Bill code and contract IDs go to the fields, so no repricing or
            // lookup happens. MiscAmount and MiscDescription go through setters that the clone,
            // having no adjustment, always accepts, so it holds the source's computed values.
            this._lBillCodeID = oReport.BillCodeID;
            this.CloseDate = oReport.CloseDate;
            this._lContractID = oReport.ContractID;
            this.DownHours = oReport.DownHours;
            this.NetResolutionHours = oReport.NetResolutionHours;
            this.IncompleteCodeID = oReport.IncompleteCodeID;
            this.IncompleteDescription = oReport.IncompleteDescription;
            this.LaborAmount = oReport.LaborAmount;
            this.MaterialAmount = oReport.MaterialAmount;
            this.Mileage = oReport.Mileage;
            this.BillableMileage = oReport.BillableMileage;
            this.MileageRate = oReport.MileageRate;
            this.MiscAmount = oReport.MiscAmount;
            this.MiscDescription = oReport.MiscDescription;
            this.MiscEarnedAmount = oReport.MiscEarnedAmount;
            this.OpenDate = oReport.OpenDate;
            this.PreventativeMaintenance = oReport.PreventativeMaintenance;
            this.ReportNumber = oReport.ReportNumber;
            this.RepairHours = oReport.RepairHours;
            this.RequireMeterReading = oReport.RequireMeterReading;
            this.ResponseHours = oReport.ResponseHours;
            this.SalesRepID = oReport.SalesRepID;
            this.SubTotal = oReport.SubTotal;
            this.TaxAmount = oReport.TaxAmount;
            this.TravelAmount = oReport.TravelAmount;
            this.MileageAmount = oReport.MileageAmount;
            this.TravelBase = oReport.TravelBase;
            this.TravelHours = oReport.TravelHours;
            this.TravelRate = oReport.TravelRate;
            this.UseStandardAdjustment = oReport.UseStandardAdjustment;
            // Copies of the lines, so edits to the report's own lines do not change the snapshot.
            this._objLabors = oReport.Labors.CreateClone();
            this._objMaterials = oReport.Materials.CreateClone();
            this.ProblemCodes = oReport.CloneProblemCodes();
            this.RepairCodes = oReport.CloneRepairCodes();
            this.Holds = oReport.CloneHolds();
        }

        private List<CoSCProblemCode> CloneProblemCodes()
        {
            List<CoSCProblemCode> oClone = new List<CoSCProblemCode>();
            for (int i = 0; i < ProblemCodes.Count; i++)
            {
                oClone.Add(ProblemCodes[i].Clone());
            }
            return oClone;
        }

        private List<CoSCRepairCode> CloneRepairCodes()
        {
            List<CoSCRepairCode> oClone = new List<CoSCRepairCode>();
            for (int i = 0; i < RepairCodes.Count; i++)
            {
                oClone.Add(RepairCodes[i].Clone());
            }
            return oClone;
        }

        private List<CoSCReportHold> CloneHolds()
        {
            List<CoSCReportHold> oClone = new List<CoSCReportHold>();
            for (int i = 0; i < Holds.Count; i++)
            {
                oClone.Add(Holds[i].Clone());
            }
            return oClone;
        }

        // Return a clone of the this check.
        public CoSCQReport CreateClone()
        {
            // Replaces any earlier snapshot with a copy of the current state, so IsDirty reports
            // only changes made after this call.
            this._oClone = new CoSCQReport();
            this._oClone.CloneOf(this);
            return this._oClone;
        }
        #endregion

        #region IsDirty
        /// <summary>
        /// Ask if any of the billing data has changed. I did not check the order code because
        /// I think if they select the order from the call then I just assume they selected it for
        /// a reason as they could just delete it.
        /// </summary>
        /// <returns>Whether or not the object is dirty.</returns>
        public bool IsDirty()
        {
            // Returns true when there is no snapshot. Otherwise it compares scalar fields with the
            // snapshot, comparing hours as four-decimal strings: 1.23456 and 1.23459 both give
            // 1.2346 and count as equal. Contract, bill code and tax codes are not compared.
            bool bDirty = false;

            if (_oClone == null)
            {
                bDirty = true;
            }
            else if (_oClone.IncompleteCodeID != IncompleteCodeID)
            {
                bDirty = true;
            }
            else if (_oClone.IncompleteDescription != IncompleteDescription)
            {
                bDirty = true;
            }
            else if (_oClone.LaborAmount != LaborAmount)
            {
                bDirty = true;
            }
            else if (_oClone.MaterialAmount != MaterialAmount)
            {
                bDirty = true;
            }
            else if (_oClone.Mileage != Mileage)
            {
                bDirty = true;
            }
            else if (_oClone.BillableMileage != BillableMileage)
            {
                bDirty = true;
            }
            else if (_oClone.MileageRate != MileageRate)
            {
                bDirty = true;
            }
            else if (_oClone.MiscAmount != MiscAmount)
            {
                bDirty = true;
            }
            else if (_oClone.MiscDescription != MiscDescription)
            {
                bDirty = true;
            }
            else if (_oClone.MiscEarnedAmount != MiscEarnedAmount)
            {
                bDirty = true;
            }
            else if (_oClone.OpenDate != OpenDate)
            {
                bDirty = true;
            }
            else if (_oClone.CloseDate != CloseDate)
            {
                bDirty = true;
            }
            else if (_oClone.PreventativeMaintenance != PreventativeMaintenance)
            {
                bDirty = true;
            }
            else if (_oClone.RepairHours.ToString("N4") != RepairHours.ToString("N4"))
            {
                bDirty = true;
            }
            else if (_oClone.ReportNumber != ReportNumber)
            {
                bDirty = true;
            }
            else if (_oClone.RequireMeterReading != RequireMeterReading)
            {
                bDirty = true;
            }
            else if (_oClone.ResponseHours.ToString("N4") != ResponseHours.ToString("N4"))
            {
                bDirty = true;
            }
            else if (_oClone.DownHours.ToString("N4") != DownHours.ToString("N4"))
            {
                bDirty = true;
            }
            else if (_oClone.NetResolutionHours.ToString("N4") != NetResolutionHours.ToString("N4"))
            {
                bDirty = true;
            }
            else if (_oClone.SalesRepID != SalesRepID)
            {
                bDirty = true;
            }
            else if (_oClone.SubTotal != SubTotal)
            {
                bDirty = true;
            }
            else if (_oClone.TaxAmount != TaxAmount)
            {
                bDirty = true;
            }
            else if (_oClone.TravelAmount != TravelAmount)
            {
                bDirty = true;
            }
            else if (_oClone.MileageAmount != MileageAmount)
            {
                bDirty = true;
            }
            else if (_oClone.TravelBase != TravelBase)
            {
                bDirty = true;
            }
            else if (_oClone.TravelHours != TravelHours)
            {
                bDirty = true;
            }
            else if (_oClone.TravelRate != TravelRate)
            {
                bDirty = true;
            }
            else if (_oClone.UseStandardAdjustment != UseStandardAdjustment)
            {
                bDirty = true;
            }

            // The child lists, codes, holds and meter group are judged by their own dirty or
            // deleted flags, not against the snapshot, and each of them can make the report dirty
            // on its own.
            if (Labors.IsDirty())
            {
                bDirty = true;
            }

            if (Materials.IsDirty())
            {
                bDirty = true;
            }
            for (int i = 0; i < ProblemCodes.Count; i++)
            {
                if (ProblemCodes[i].IsDirty || ProblemCodes[i].Deleted)
                {
                    bDirty = true;
                    break;
                }
            }
            for (int i = 0; i < RepairCodes.Count; i++)
            {
                if (RepairCodes[i].IsDirty || RepairCodes[i].Deleted)
                {
                    bDirty = true;
                    break;
                }
            }
            for (int i = 0; i < Holds.Count; i++)
            {
                if (Holds[i].IsDirty || Holds[i].Deleted)
                {
                    bDirty = true;
                    break;
                }
            }
            // MeterReadingGroup() returns an existing group unchanged, so this checks the same
            // group that Store would write.
            if (MeterReadingGroup() != null && MeterReadingGroup().IsDirty)
            {
                bDirty = true;
            }
            return bDirty;
        }
        #endregion

        #region Dispose
        // Cleanup.
        public void Dispose()
        {
            // Disposes the labor, material and tax collections and the snapshot, and drops the
            // code lists, call and bill code. A second call finds these fields null; the code list
            // properties still return new empty lists afterwards.
            if (_objLabors != null)
            {
                _objLabors.Dispose();
                _objLabors = null;
            }
            if (ProblemCodes != null)
            {
                ProblemCodes = null;
            }
            if (RepairCodes != null)
            {
                RepairCodes = null;
            }
            if (Holds != null)
            {
                Holds = null;
            }
            if (_TaxDetails != null)
            {
                _TaxDetails.Dispose();
                _TaxDetails = null;
            }
            if (_objMaterials != null)
            {
                _objMaterials.Dispose();
                _objMaterials = null;
            }
            if (_oClone != null)
            {
                _oClone.Dispose();
                _oClone = null;
            }
            if (_oCall != null)
            { 
                _oCall = null;     
            }
            if (_oBillCode != null)
            {
                _oBillCode = null;
            }
        }
        #endregion

        #region Helpers
        #region GetCallLocation
        /// <summary>
        /// returns the address for the call's service location
        /// </summary>
        public CoAddress GetCallLocation()
        {
            // Returns an empty address when no call is loaded.
            if (_oCall == null)
                return new CoAddress();
            return _oCall.CallAddress;
        }

        /// <summary>
        /// returns the name for the call's service location
        /// </summary>
        /// <returns>string</returns>
        public string GetCallLocationName()
        {
            // Looks up the customer for the call's location, or the report's own CustomerID when
            // no call is loaded, in the shared connection's customer collection.
            return CoConnection.Instance.AR.Customers[_oCall != null ? _oCall.LocationID : CustomerID].CustomerName;
        }
        #endregion
        #endregion

        #region Private Attributes
        /// <summary>
        /// Each report creates its own call service instance; Store uses it to delete interrupts
        /// and to delete or update labors.
        /// </summary>
        private ICoscCallSvc CallService = new CoScCallsSvc();
        #endregion
    }
}
