/*
 * Loads a service bill code and everything billing needs from it: base labor, overtime, travel and
 * mileage rates, the GL and department accounts of its billing account code, the included service
 * codes with their COGS accounts, excluded items, per-activity labor rate overrides and
 * per-activity labor accounts. Load runs one header query and, only if that succeeds, five
 * follow-up queries keyed on the same ID. It then loads the labor, travel and two coverage
 * sub-objects from the IDs it read. The many GL and department properties read through to
 * BillingAccountCode, so they show whatever Load wrote there. Once the code is loaded,
 * IsItemCoveredByBillCode resolves the COGS account and department for a covered item, and
 * GetLaborRates picks the rate for an activity.
 */
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.Claims;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
    [ProgId("CoSCBillCode_NET.CoSCBillCode")]
    public class CoSCBillCode
    {
        //----------------------------------------------------------
        private const string ME_NAME = "SCBillCode";

        /// <summary>
        /// Set by Load only once the header query succeeds; otherwise it stays 0 on a new instance,
        /// and that value is what IsItemCoveredByBillCode passes to the coverage check.
        /// </summary>
        public int BillCodeID
        {
            get;
            set;
        }

        public string BillCode { get; set; } = string.Empty; //'{1E529B34-3360-4F2D-BA16-D21095958F21}'

        /// <summary>
        /// Collection of Service Code IDs 
        /// </summary>
        public CoLongs Includes { get; set; } = new CoLongs();   //'{499254F6-CB2B-4C7F-A426-6F014E01D6D6}'

        /// <summary>
        /// Collection of Item IDs 
        /// </summary>
        public CoLongs Excludes { get; set; } = new CoLongs();   //'{14937D5C-FE6B-4F21-92D8-B069FE5D8738}'

        /// <summary>
        /// Filled by Load from the labor code's overrides; GetLaborRates scans it in order and the
        /// first entry with a matching activity wins.
        /// </summary>
        public CoSCBillCodeActivities ActivityCodes { get; set; } = new CoSCBillCodeActivities();   //'{51F5DDFB-81FF-4CD5-9E38-99DCCD45E160}'

        public string BillCodeMajor { get; set; } = string.Empty; //'{79C7F84F-E4E1-47D6-ACA8-2DFE91F88217}'
        public string BillCodeMinor { get; set; } = string.Empty; //'{3FF58DC6-E817-4C65-A3D8-4FFFBB0CE8F2}'

        /// <summary>
        /// Each of these GL and department IDs is a read-only pass-through to BillingAccountCode,
        /// so it is 0 until Load fills that object, and assigning a different BillingAccountCode
        /// changes all of them at once.
        /// </summary>
        public int LaborGLID { get { return BillingAccountCode.LaborGLID; } } //'{1A2510C0-BD87-4AF7-A12D-F8F444A659A6}'
        public int LaborDeptID { get { return BillingAccountCode.LaborDeptID; } } //'{A64A6117-D49A-460B-97F2-DFC8BC3071AE}'

        public int LaborCostGLID { get { return BillingAccountCode.LaborCostGLID; } } //'{6FD1FED1-B89E-44C0-9A7A-6CE736AA1CD3}'
        public int LaborCostDeptID { get { return BillingAccountCode.LaborCostDeptID; } } //'{D04B1072-87C4-470A-B2EC-FD4573435A4C}'

        public int LaborCostAppliedGLID { get { return BillingAccountCode.LaborCostAppliedGLID; } } //'{5F4F3370-0335-49D2-B452-1519F9C911E2}'
        public int LaborCostAppliedDeptID { get { return BillingAccountCode.LaborCostAppliedDeptID; } } //'{BC660352-58F1-4FE9-A389-A73BD6519680}'

        public int TravelGLID { get { return BillingAccountCode.TravelGLID; } } //'{01EEBC4C-15EB-4C99-ADB0-9F522AEE81A2}'
        public int TravelDeptID { get { return BillingAccountCode.TravelDeptID; } } //'{25926FA7-7833-445F-B432-38BA9F3AA78C}'

        public int TravelCostGLID { get { return BillingAccountCode.TravelCostGLID; } } //'{6710396F-1F7A-403B-8BB9-4A007C99F658}'
        public int TravelCostDeptID { get { return BillingAccountCode.TravelCostDeptID; } } //'{A59EB4A1-A9D8-4ED2-901B-39020924BF41}'

        public int TravelCostAppliedGLID { get { return BillingAccountCode.TravelCostAppliedGLID; } } //'{937843F3-ED17-46A6-92F3-F9C7172CCC06}'
        public int TravelCostAppliedDeptID { get { return BillingAccountCode.TravelCostAppliedDeptID; } } //'{C4BF5DB1-2B77-40AD-ADE2-BBA17F4AC062}'

        public int MileageGLID { get { return BillingAccountCode.MileageGLID; } } //'{B9AC1FB9-8833-43FE-9E66-47AA84949532}'
        public int MileageDeptID { get { return BillingAccountCode.MileageDeptID; } } //'{C8AD4C4E-E8B5-425B-A9A0-5F3AC5424E57}'

        public int MileageCostGLID { get { return BillingAccountCode.MileageCostGLID; } } //'{E4982E2A-44F5-440F-924F-12CFCB0D40AC}'
        public int MileageCostDeptID { get { return BillingAccountCode.MileageCostDeptID; } } //'{D45B1F56-99D7-4743-93E6-F68A1B4A76F4}'

        public int MileageCostAppliedGLID { get { return BillingAccountCode.MileageCostAppliedGLID; } } //'{783B04A7-5072-44F6-9120-354B4BF9B130}'
        public int MileageCostAppliedDeptID { get { return BillingAccountCode.MileageCostAppliedDeptID; } } //'{D0D70368-A5B5-49F0-A723-2D77EB520F8D}'

        public int MiscGLID { get { return BillingAccountCode.MiscGLID; } } //'{51278688-911C-4459-A291-6B0025FD8086}'
        public int MiscDeptID { get { return BillingAccountCode.MiscDeptID; } } //'{B425024B-B7DE-4D8E-89D6-3ECD31C15B54}'

        public int IncludedCOGSGLID { get { return BillingAccountCode.IncludedCOGSGLID; } } //'{B694029C-8710-4F56-8424-DFC311FDB57F}'
        public int IncludedDeptID { get { return BillingAccountCode.IncludedDeptID; } } //'{F1E11A61-A4A2-4373-AD96-84E26FD1BBB4}'

        public string Description { get; set; } = string.Empty; //'{319A5110-72F2-48FD-97E7-360002185313}'
        
        public int BillCodeType { get; set; } //'{F37E8D4A-153B-4151-B0C8-11B49E1DFF84}'
        public DG.DB.currency LaborRate { get; set; } = 0.00M;//'{8485080E-BAF5-4BDA-B719-70B2B7FBEF87}'
        public DG.DB.currency OvertimeRate { get; set; } = 0.00M;//'{3456C56A-D2A1-4DAB-9879-B80CB23B3538}'

        public int BillingAccountCodeID { get; set; } //'{2375246F-296D-4EE0-9C2E-BA82A5D4F408}'
        public int LaborCodeID { get; set; } //'{12CE6ED8-5BC6-4D0E-83D7-356094AAB2DB}'

        /// <summary>
        /// Read from the labor code's MinimumPeriod column, which the header query aliases as
        /// MinHours.
        /// </summary>
        public double                                MinHours{ get; set; }
        public int TravelCodeID { get; set; } //'{FCFB1332-1A41-4DB9-947F-2633C9CBC06C}'
        
        /// <summary>
        /// The travel base, hourly travel and mileage rates come from the travel code's
        /// BaseTravelRate, HourlyTravelRate and MileageTravelRate columns in the header query.
        /// </summary>
        public DG.DB.currency TravelBase { get; set; } = 0.00M; //'{427BE092-6CDE-43C7-8646-8B766B3E722C}'
        public DG.DB.currency TravelRate { get; set; } = 0.00M; //'{F03CE367-B58F-45F0-B778-67EFD1128320}'
        
        public DG.DB.currency MileageRate { get; set; } = 0.00M; //'{9D2F27F8-9891-475C-B108-16756F33EEA6}'
        
        /// <summary>
        /// Coverage code IDs read by Load; the follow-up queries use them to pick up coverage
        /// options and item exceptions, and they are passed to the coverage code objects' Load.
        /// </summary>
        public int PartsCoverageCodeID { get; set; } //'{1BDE02A4-5160-44FD-A885-4DCDC987CBD4}'
        public int SupplyCoverageCodeID { get; set; } //'{09D59521-5112-44EC-9E05-E6588734C2EE}'
        
        public bool Active { get; set; } //'{dbdfb163-eb4d-4e5e-993a-76ac01f873ec}'

        /// <summary>
        /// Created empty so that Load and the pass-through properties can use it without a null
        /// check; Load appends to its Includes and Labors collections.
        /// </summary>
        public CoSCBillingAccountCode BillingAccountCode { get; set; } = new CoSCBillingAccountCode(); //'{971C2D13-F2B5-442B-A95A-11B49722FC93}'
        /// <summary>
        /// Created empty here and filled at the end of Load from LaborCodeID; AggregateLaborFlag
        /// reads it.
        /// </summary>
        public CoSCBillingLaborCode LaborCode { get; set; } = new CoSCBillingLaborCode();              //'{0490E5B3-181E-453F-B1EE-EAF090C59C3C}'
        public CoSCBillingTravelCode TravelCode { get; set; } = new CoSCBillingTravelCode();           //'{294919C6-DB47-41E7-9019-E7444E745A59}'
        /// <summary>
        /// The two coverage code objects are built with different constructor arguments and are
        /// loaded from PartsCoverageCodeID and SupplyCoverageCodeID respectively.
        /// </summary>
        public CoSCBillingCoverageCode PartsCoverageCode { get; set; } = new CoSCBillingCoverageCode(1);//'{45A8EBE6-C7A5-4B12-96B8-8EF66BE38863}'
        public CoSCBillingCoverageCode SupplyCoverageCode { get; set; } = new CoSCBillingCoverageCode(2);//'{64E5E26B-2ABF-4E2B-8850-987F5FDC1FF7}'

        public CoSCBillingLaborCode.GroupLabor AggregateLaborFlag
        {
            get
            {
                // 'Gets whether Labor 'Should' be aggregated by activity codes.
                // 'Available only in bill code level as we have only one batch
                // 'id for billing. We should not have bills with both ungrouped
                // 'and grouped lines, where lines with service code with the
                // 'same labor code value but different activity code value
                // 'having to apply differently for agregations.

                if (LaborCode == null)                  // {BC46CADE-32AB-4A94-8F3F-DD8A706A09EB}
                    return CoSCBillingLaborCode.GroupLabor.None;

                // Grouping is reported only when the labor code exists and has AggregateLabor set;
                // in that case the code's GroupLaborBy value is returned unchanged.
                if (LaborCode.AggregateLabor == false)
                    return CoSCBillingLaborCode.GroupLabor.None;
               

                return LaborCode.GroupLaborBy;
            }
        }

        /// <summary>
        /// Hands the report labor object to the billing account code; the ref parameter is not
        /// reassigned here, so the caller keeps the same object.
        /// </summary>
        public void SetLaborGLAccounts(ref CoSCQReportLabor oReportLabor)
        {
            // {B4BB276E-7270-41BB-A733-5F7E6AE2E74D}
            BillingAccountCode.SetLaborGLAccounts(oReportLabor);
        }
        //----------------------------------------------------------

        public CoSCBillCode()
        {

        }

        /// <summary>
        /// Reads everything for lBillCodeID from the database into this instance. An ID of 0 or
        /// below skips every query but still runs the four sub-object loads at the end, using
        /// whatever IDs the properties already hold (0 on a new instance). Rows are appended to
        /// Includes, Excludes, ActivityCodes and the account code's collections without clearing
        /// them first. A fresh instance per bill code therefore keeps each collection to that one
        /// code's rows.
        /// </summary>
        public void Load(int lBillCodeID)
        {
            Results oRs = null;
            SQLString oSQL = null;
            CoSCBillingAccountCodeInclude oInclude;         //'{F45A2D8C-EF2D-49B5-AC72-6409DF1B194F}'

            CoSCBillCodeActivity oBillCodeActivity;         //'{2CA72D2B-DC7C-4E74-826A-54F6B6F8BF61}'
            CoSCBillingAccountCodeLabor oBillingAccountCodeLabor;   //'{2EEA832C-CDA7-475C-95D0-3D03B958A328}'

            if (lBillCodeID > 0)
            {
                oSQL = new SQLString();
                oSQL.Reset();
                // All three joins are inner joins, so a bill code missing its account, labor or
                // travel code row returns nothing here. The b-prefixed aliases keep the bill
                // code's own Description and Active apart from any same-named columns that a.*
                // brings from the account code row.
                oSQL.Append("SELECT bDescription = b.Description, b.BillCode, b.BillCodeMajor, b.BillCodeMinor, b.BillCodeType, " +
                    " b.LaborCodeID, b.TravelCodeID, b.PartsCoverageCodeID, b.SupplyCoverageCodeID, " +
                    " blc.LaborRate, blc.OvertimeRate, blc.MinimumPeriod AS MinHours, " +
                    " btc.BaseTravelRate AS TravelBase, btc.HourlyTravelRate AS TravelRate, btc.MileageTravelRate AS MileageRate, " +
                    " bActive = b.Active, " +
                    " a.* " +
                    " FROM SCBillCodes b " +
                    " INNER JOIN SCBillingAccountCodes a ON b.BillingAccountCodeID = a.BillingAccountCodeID " +
                    " INNER JOIN SCBillingLaborCodes blc ON blc.BillingLaborCodeID = b.LaborCodeID" +
                    " INNER JOIN SCBillingTravelCodes btc ON btc.BillingTravelCodeID = b.TravelCodeID " +
                    "WHERE BillCodeID = [@BillCodeID]");
                oSQL.addInt("@BillCodeID", lBillCodeID);
                // Only a successful header read sets BillCodeID and runs the follow-up queries.
                // Each follow-up query runs on its own, and if one fails it leaves only its own
                // collection empty.
                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                {
                    BillCodeID = lBillCodeID;
                    Description = oRs.FieldValueString("bDescription");
                    BillCode = oRs.FieldValueString("BillCode");
                    BillCodeMajor = oRs.FieldValueString("BillCodeMajor");
                    BillCodeMinor = oRs.FieldValueString("BillCodeMinor");
                    BillCodeType = oRs.FieldValueInt("BillCodeType");
                    LaborCodeID = oRs.NZFieldValueInt("LaborCodeID");
                    TravelCodeID = oRs.NZFieldValueInt("TravelCodeID");
                    PartsCoverageCodeID = oRs.NZFieldValueInt("PartsCoverageCodeID");
                    SupplyCoverageCodeID = oRs.NZFieldValueInt("SupplyCoverageCodeID");
                    BillingAccountCodeID = oRs.NZFieldValueInt("BillingAccountCodeID");
                    LaborRate = oRs.FieldValueCurrency("LaborRate");
                    OvertimeRate = oRs.FieldValueCurrency("OvertimeRate");
                    MinHours = oRs.FieldValueDouble("MinHours");
                    TravelBase = oRs.FieldValueCurrency("TravelBase");
                    TravelRate = oRs.FieldValueCurrency("TravelRate");
                    MileageRate = oRs.FieldValueCurrency("MileageRate");
                    Active = oRs.FieldValueBool("bActive");

                    // These columns come from the a.* part of the header query and feed the
                    // pass-through GL and department properties above.
                    BillingAccountCode.LaborGLID = oRs.NZFieldValueInt("LaborGLID");
                    BillingAccountCode.LaborDeptID = oRs.NZFieldValueInt("LaborDeptID");
                    BillingAccountCode.LaborCostGLID = oRs.NZFieldValueInt("LaborCostGLID");
                    BillingAccountCode.LaborCostDeptID = oRs.NZFieldValueInt("LaborCostDeptID");
                    BillingAccountCode.LaborCostAppliedGLID = oRs.NZFieldValueInt("LaborCostAppliedGLID");
                    BillingAccountCode.LaborCostAppliedDeptID = oRs.NZFieldValueInt("LaborCostAppliedDeptID");
                    BillingAccountCode.TravelGLID = oRs.FieldValueInt("TravelGLID");
                    BillingAccountCode.TravelDeptID = oRs.NZFieldValueInt("TravelDeptID");
                    BillingAccountCode.TravelCostGLID = oRs.FieldValueInt("TravelCostGLID");
                    BillingAccountCode.TravelCostDeptID = oRs.NZFieldValueInt("TravelCostDeptID");
                    BillingAccountCode.TravelCostAppliedGLID = oRs.FieldValueInt("TravelCostAppliedGLID");
                    BillingAccountCode.TravelCostAppliedDeptID = oRs.NZFieldValueInt("TravelcostAppliedDeptID");
                    BillingAccountCode.MileageGLID = oRs.FieldValueInt("MileageGLID");
                    BillingAccountCode.MileageDeptID = oRs.NZFieldValueInt("MileageDeptID");
                    BillingAccountCode.MileageCostGLID = oRs.FieldValueInt("MileageCostGLID");
                    BillingAccountCode.MileageCostDeptID = oRs.NZFieldValueInt("MileageCostDeptID");
                    BillingAccountCode.MileageCostAppliedGLID = oRs.FieldValueInt("MileageCostAppliedGLID");
                    BillingAccountCode.MileageCostAppliedDeptID = oRs.NZFieldValueInt("MileagecostAppliedDeptID");
                    BillingAccountCode.MiscGLID = oRs.NZFieldValueInt("MiscGLID");
                    BillingAccountCode.MiscDeptID = oRs.NZFieldValueInt("MiscDeptID");
                    BillingAccountCode.IncludedCOGSGLID = oRs.NZFieldValueInt("IncludedCOGSGLID");
                    BillingAccountCode.IncludedDeptID = oRs.NZFieldValueInt("IncludedDeptID");

                    // The results are closed before oRs and oSQL are reused; for each new query
                    // the SQL builder is reset and the bill code parameter is added again.
                    Connection.CloseResults(oRs);

                    oSQL.Reset();
                    // Builds the account-code includes from three sources joined by UNION, which
                    // drops duplicate rows. The sources are the service codes listed on the bill
                    // code itself and those allowed by its parts and its supply coverage codes.
                    // Each is matched to the billing account code's include row for its COGS GL
                    // and department.
                    oSQL.Append("SELECT bi.ServiceCodeID, a.COGSGLID, a.DeptID " +
                        "FROM SCBillCodeIncludes bi " +
                        "INNER JOIN (SELECT a.ServiceCodeID, a.COGSGLID, a.DeptID " +
                        "            FROM SCBillingAccountCodeIncludes a " +
                        "            INNER JOIN SCBillCodes bc ON a.BillingAccountCodeID = bc.BillingAccountCodeID " +
                        "            WHERE BillCodeID = [@BillCodeID]) a ON bi.ServiceCodeID = a.ServiceCodeID " +
                        "WHERE BillCodeID = [@BillCodeID] " +
                        "UNION " +
                        "SELECT bi.ServiceCodeID, a.COGSGLID, a.DeptID " +
                        "FROM SCBillingPartsCoverageCodeServiceCodeOptions bi " +
                        "INNER JOIN SCBillCodes bc ON bi.PartsCoverageCodeID = bc.PartsCoverageCodeID " +
                        "INNER JOIN SCBillingAccountCodeIncludes a ON a.BillingAccountCodeID = bc.BillingAccountCodeID " +
                        " AND bi.ServiceCodeID = a.ServiceCodeID " +
                        " WHERE bc.BillCodeID = [@BillCodeID] " +
                        "UNION " +
                        " SELECT bi.ServiceCodeID, a.COGSGLID, a.DeptID " +
                        " FROM SCBillingSupplyCoverageCodeServiceCodeOptions bi " +
                        " INNER JOIN SCBillCodes bc ON bi.SupplyCoverageCodeID = bc.SupplyCoverageCodeID " +
                        " INNER JOIN SCBillingAccountCodeIncludes a ON a.BillingAccountCodeID = bc.BillingAccountCodeID " +
                        " AND bi.ServiceCodeID = a.ServiceCodeID " +
                        " WHERE bc.BillCodeID = [@BillCodeID]");
                    oSQL.addInt("@BillCodeID", lBillCodeID);
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                    {
                        while (oRs.HasMoreRecords())
                        {
                            // One include object is created per row; a zero COGSGLID or DeptID
                            // here later makes IsItemCoveredByBillCode fall back to the bill-level
                            // IncludedCOGSGLID or IncludedDeptID.
                            oInclude = new CoSCBillingAccountCodeInclude();
                            oInclude.ServiceCodeID = oRs.NZFieldValueInt("ServiceCodeID");
                            oInclude.COGSGLID = oRs.NZFieldValueInt("CogsGLID");
                            oInclude.DeptID = oRs.NZFieldValueInt("DeptID");
                            BillingAccountCode.Includes.Add(oInclude);
                            oInclude = null;
                            oRs.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRs);

                    oSQL.Reset();
                    // Only the bill code's own included service code IDs go into Includes; the
                    // service codes allowed by the coverage codes above are not added here.
                    oSQL.Append("SELECT * FROM SCBillCodeIncludes WHERE BillCodeID = [@BillCodeID]");
                    oSQL.addInt("@BillCodeID", lBillCodeID);
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                    {
                        while (oRs.HasMoreRecords())
                        {
                            Includes.Add(oRs.NZFieldValueInt("ServiceCodeID"));
                            oRs.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRs);

                    oSQL.Reset();
                    // Excluded item IDs combine the bill code's own excludes with the item
                    // exceptions of its parts and supply coverage codes, deduplicated by UNION.
                    oSQL.Append("SELECT ItemID FROM SCBillCodeExcludes WHERE BillCodeID = [@BillCodeID] " +
                        "UNION " +
                        "SELECT p.ItemID FROM SCBillingPartsCoverageCodeItemExceptions p" +
                        " INNER JOIN SCBillCodes bc ON bc.PartsCoverageCodeID = p.PartsCoverageCodeID " +
                        "WHERE bc.BillCodeID = [@BillCodeID] " +
                        "UNION " +
                        "SELECT s.ItemID " +
                        " FROM SCBillingSupplyCoverageCodeItemExceptions s" +
                        " INNER JOIN SCBillCodes bc ON bc.SupplyCoverageCodeID = s.SupplyCoverageCodeID " +
                        " WHERE bc.BillCodeID = [@BillCodeID]");
                    oSQL.addInt("@BillCodeID", lBillCodeID);
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                    {
                        while (oRs.HasMoreRecords())
                        {
                            Excludes.Add(oRs.NZFieldValueInt("ItemID"));
                            oRs.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRs);


                    oSQL.Reset();
                    // Labor rate overrides come from the bill code's labor code, one row per
                    // activity code, for GetLaborRates to look up.
                    oSQL.Append("SELECT bco.ActivityCodeID, bco.LaborRate, bco.OvertimeRate " +
                                "FROM SCBillingLaborCodeOverrides bco " +
                                "INNER JOIN SCBillCodes bc ON bc.LaborCodeID = bco.BillingLaborCodeID " +
                                        "AND bc.BillCodeID = [@BillCodeID]");
                    oSQL.addInt("@BillCodeID", lBillCodeID);
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                    {
                        while (oRs.HasMoreRecords())
                        {
                            oBillCodeActivity = new CoSCBillCodeActivity();
                            oBillCodeActivity.ActivityCodeID = oRs.FieldValueInt("ActivityCodeID");
                            oBillCodeActivity.LaborRate = oRs.FieldValueCurrency("LaborRate");
                            oBillCodeActivity.OvertimeRate = oRs.FieldValueCurrency("OvertimeRate");
                            ActivityCodes.Add(oBillCodeActivity);
                            oBillCodeActivity = null;
                            oRs.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRs);

                    oSQL.Reset();
                    // Per-activity labor accounts of the billing account code; the rows are
                    // appended to BillingAccountCode.Labors.
                    oSQL.Append("SELECT a.* FROM SCBillingAccountCodeLabors a INNER JOIN SCBillCodes bc ON a.BillingAccountCodeID = bc.BillingAccountCodeID " +
                        "WHERE BillCodeID = [@BillCodeID]");
                    oSQL.addInt("@BillCodeID", lBillCodeID);
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                    {
                        while (oRs.HasMoreRecords())
                        {
                            oBillingAccountCodeLabor = new CoSCBillingAccountCodeLabor();
                            oBillingAccountCodeLabor.ActivityCodeID = oRs.FieldValueInt("ActivityCodeID"); // '{C379CDA3-16F5-492B-gg83-38A45CE229BA}'
                            oBillingAccountCodeLabor.LaborGLID = oRs.NZFieldValueInt("LaborGLID");          // '{CF403DE3-987B-4413-93C5-7AECF87C3348}'
                            oBillingAccountCodeLabor.LaborDeptID = oRs.NZFieldValueInt("LaborDeptID");
                            oBillingAccountCodeLabor.LaborCostGLID = oRs.NZFieldValueInt("LaborCostGLID");   // '{CF403DE3-987B-4413-93C5-7AECF87C3348}'
                            oBillingAccountCodeLabor.LaborCostDeptID = oRs.NZFieldValueInt("LaborCostDeptID");
                            oBillingAccountCodeLabor.LaborCostAppliedGLID = oRs.NZFieldValueInt("LaborCostAppliedGLID"); // '{CF403DE3-987B-4413-93C5-7AECF87C3348}'
                            oBillingAccountCodeLabor.LaborCostAppliedDeptID = oRs.NZFieldValueInt("LaborCostAppliedDeptID");

                            BillingAccountCode.Labors.Add(oBillingAccountCodeLabor);

                            oBillingAccountCodeLabor = null;

                            oRs.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRs);
                }
                Connection.CloseResults(oRs);

                oSQL = null;

            }

            // The sub-objects load after the queries because they need the IDs read above; they
            // run even when lBillCodeID is not positive.
            LaborCode.Load(LaborCodeID);        // '{AABC6C54-E1BD-49E7-8D98-FBC5026DBED3}'
            TravelCode.Load(TravelCodeID);
            PartsCoverageCode.Load(PartsCoverageCodeID);
            SupplyCoverageCode.Load(SupplyCoverageCodeID);
        }


        /// <summary>
        /// Returns whether the item is covered, as answered by CoConnection.Instance.SC for this
        /// item and BillCodeID; the loaded Includes and Excludes are not consulted for that answer.
        /// When the item is covered, the method looks for the caller's lServiceCodeID among the
        /// account-code includes. On the first match, both outputs are set from that include, with
        /// a zero value replaced by the bill-level IncludedCOGSGLID or IncludedDeptID. When the
        /// item is not covered, the ref values are left as passed.
        /// </summary>
        public bool IsItemCoveredByBillCode(int lItemID, ref int lServiceCodeID, ref int lIncludedCOGSGLID, ref int lIncludedDeptID)
        {
            bool result = false;
            result = CoConnection.Instance.SC.IsItemCoveredByBillCode(lItemID, BillCodeID);

            if (result == true)
            {
                // Includes are scanned in stored order, so if two entries share a service code
                // only the first one is used.
                for (var b = 0; b < BillingAccountCode.Includes.Count; b++)
                {
                    if (lServiceCodeID == BillingAccountCode.Includes[b].ServiceCodeID)
                    {
                        if (BillingAccountCode.Includes[b].COGSGLID != 0)
                            lIncludedCOGSGLID = BillingAccountCode.Includes[b].COGSGLID;
                        else
                            lIncludedCOGSGLID = IncludedCOGSGLID;
                        if (BillingAccountCode.Includes[b].DeptID != 0)
                            lIncludedDeptID = BillingAccountCode.Includes[b].DeptID;
                        else
                            lIncludedDeptID = IncludedDeptID;

                        return result;
                    }
                }
                // With no matching include, an output is replaced by the bill-level value only if
                // the output is 0 or less and that value is positive. Example: lIncludedCOGSGLID 0
                // with IncludedCOGSGLID 500 gives 500; a caller value of 300 stays 300; a
                // bill-level 0 leaves the caller's 0.
                if (lIncludedCOGSGLID <= 0 && IncludedCOGSGLID > 0)
                {
                    lIncludedCOGSGLID = IncludedCOGSGLID;

                }
                if (lIncludedDeptID <= 0 && IncludedDeptID > 0)
                {
                    lIncludedDeptID = IncludedDeptID;
                }
            }


            return result;
        }

        /// <summary>
        /// Passes a zero department output that the main overload may fill and this overload then
        /// discards.
        /// </summary>
        public bool IsItemCoveredByBillCode(int lItemID, ref int lServiceCodeID, ref int lIncludedCOGSGLID)
        {
            int nullVar = 0; //needed for signature
            return IsItemCoveredByBillCode(lItemID, ref lServiceCodeID, ref lIncludedCOGSGLID, ref nullVar);
        }

        public bool IsItemCoveredByBillCode(int lItemID, ref int lServiceCodeID)
        {
            int nullVar = 0; //needed for signature
            int nullVar2 = 0;
            return IsItemCoveredByBillCode(lItemID, ref lServiceCodeID, ref nullVar, ref nullVar2);
        }

        /// <summary>
        /// Here lServiceCodeID is 0, so the include lookup matches only an include whose
        /// ServiceCodeID is 0; only the coverage result reaches the caller.
        /// </summary>
        public bool IsItemCoveredByBillCode(int lItemID)
        {
            int nullVar = 0; //needed for signature
            int nullVar2 = 0;
            int nullVar3 = 0;
            return IsItemCoveredByBillCode(lItemID, ref nullVar, ref nullVar2, ref nullVar3);
        }

        /// <summary>
        /// Both ref rates are always written. Example: with overrides for activities 3 and 8,
        /// asking for 8 returns that override's two rates, while asking for 5 returns the bill
        /// code's LaborRate and OvertimeRate.
        /// </summary>
        public void GetLaborRates(int lActivityCodeID, ref currency curLaborRate, ref currency curOvertimeRate)
        {
            for (int i = 0; i <= ActivityCodes.Count - 1; i++)
            {
                if (ActivityCodes[i].ActivityCodeID == lActivityCodeID)
                {
                    curLaborRate = ActivityCodes[i].LaborRate;
                    curOvertimeRate = ActivityCodes[i].OvertimeRate;
                    return;
                }
            }
            curLaborRate = LaborRate;
            curOvertimeRate = OvertimeRate;
        }

        /// <summary>
        /// Looks up, by its code text, the ID of the bill code row whose CurrentRev is 1. Returns
        /// DG.DB.Utils.Basic.IDNull when the query call reports false; the finally block closes the
        /// results on both paths.
        /// </summary>
        public static int GetIDForNumber(string sBillCode)
        {
            Results oRs = null;
            SQLString oSQL = new SQLString();
            try
            {
                oSQL.Append(" SELECT BillCodeID " +
                    " FROM SCBillCodes " +
                    " WHERE BillCode = [@BillCode] AND CurrentRev = 1");
                oSQL.addString("@BillCode", sBillCode);
                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs) == true)
                {
                    return oRs.FieldValueID("BillCodeID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oRs);
            }
        }
    }
}
