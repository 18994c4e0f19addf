/*
 * Loads, edits and saves billing coverage codes for either parts or supplies. It also holds the
 * per-meter and per-cycle values the billing engine works with. CoSCBillingCoverageCode picks one
 * of two table families by ObjectMode and fills its service-code and item-exception lists through
 * Init or Load. Save then writes the header and both lists back in one transaction, replacing the
 * child rows wholesale. CoSCBillingMeter carries meter readings, distributed amounts and three
 * cycle-charge collections, clamps overage dates to equipment bill dates and prorates covered
 * copies. CoSCBillingMeterBaseCycleCharge holds one cycle's distributed and unearned values.
 */
using System ;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using DG.DB;
using DG.DB.Utils;

using DG.Utils;

using DG.EA.BL;


namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Registers the class for COM under this ProgId, so COM clients can create it by that name.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCBillingCoverageCode_NET.CoSCBillingCoverageCode")]
    public class CoSCBillingCoverageCode
    {
        /// <summary>
        /// Prefix for the transaction name in Save. Begin, commit and rollback all build the same
        /// string from it, so they name one transaction.
        /// </summary>
        private const string ME_NAME = "CoSCBillingCoverageCode";

        /// <summary>
        /// Set by Load when the header read succeeds and by Save after an insert. Save treats a
        /// value equal to Basic.IDNull as a new code to insert and any other value as an existing
        /// code to update.
        /// </summary>
        public int CoverageCodeID { get; set; }
        public string CoverageCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Starts as true for a new code; Load overwrites it from the header row's Active column.
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>
        /// Chooses the table family that every query and statement uses. Init, Load and Save test
        /// only for OBJECT_MODE_PARTS, so any other value, not just OBJECT_MODE_SUPPLIES, selects
        /// the supply tables and service-code category 'S'.
        /// </summary>
        public int ObjectMode { get; set; } = OBJECT_MODE_PARTS;
        
        /// <summary>
        /// Holds one entry per active service code of the mode's category. Save writes every entry
        /// as an option row, so this list alone decides the code's full option set.
        /// </summary>
        public List<CoSCBillingCoverageServiceCodes> ServiceCodes = new List<CoSCBillingCoverageServiceCodes>();
        /// <summary>
        /// Item-level overrides for the code. Save rewrites the table from this list, so an entry
        /// removed here loses its row on the next Save.
        /// </summary>
        public List<CoSCBillingCoverageItemExceptions> ItemExceptions = new List<CoSCBillingCoverageItemExceptions>();

        /// <summary>
        /// Mode values shared by the constructor, ObjectMode and the iMode argument of
        /// GetIDForNumber.
        /// </summary>
        public const int OBJECT_MODE_PARTS = 1;
        public const int OBJECT_MODE_SUPPLIES = 2;

        public CoSCBillingCoverageCode()
        {
        }

        /// <summary>
        /// Fixes the mode before Init or Load runs. Save reads ObjectMode at save time, so changing
        /// it after a load writes the loaded lists into the other mode's tables.
        /// </summary>
        public CoSCBillingCoverageCode(int lObjectMode)
        {
            ObjectMode = lObjectMode;
        }

        #region public class methods

        /// <summary>
        /// Prepares a blank code by filling ServiceCodes with every active service code of the
        /// mode's category, each allowed and not covered. These are the same defaults that Load's
        /// COALESCE gives service codes with no stored option row, so a new code and an
        /// unconfigured existing one start out alike. ServiceCodes is not cleared first, so calling
        /// Init on an object that already holds entries appends to them.
        /// </summary>
        public void Init()
        {
            Results oResults = null;                                                                                     
            SQLString oSQL = null;                                                                                       
                                                                                                                         
            oSQL = new SQLString();                                                                                      
            oSQL.Reset();

            // Parts mode reads category 'P'; every other mode reads 'S'.
            if (ObjectMode == OBJECT_MODE_PARTS)
            {
                oSQL.Append ("SELECT " +
                            "	s.ServiceCodeID, " +
                            "	s.ServiceCode, " +
                            "	s.Description " +
                            "FROM ICServiceCodes s " +
                            "WHERE s.Active = 1 " +
                            "AND s.Category = 'P' " +
                            "");
            }
            else
            {
                oSQL.Append("SELECT " +
                            "	s.ServiceCodeID, " +
                            "	s.ServiceCode, " +
                            "	s.Description " +
                            "FROM ICServiceCodes s " +
                            "WHERE s.Active = 1 " +
                            "AND s.Category = 'S' " +
                            "");
            }

            // Rows are read only when the call reports success; the loop walks the result with
            // HasMoreRecords and MoveNext.
            if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
            {
                while (oResults.HasMoreRecords())
                {
                    CoSCBillingCoverageServiceCodes oBillingCoverageServiceCode = new CoSCBillingCoverageServiceCodes();

                    oBillingCoverageServiceCode.ServiceCodeID = oResults.FieldValueInt("ServiceCodeID");
                    oBillingCoverageServiceCode.ServiceCode = oResults.FieldValueString("ServiceCode");
                    oBillingCoverageServiceCode.Description = oResults.FieldValueString("Description");
                    oBillingCoverageServiceCode.IsAllowed = true;
                    oBillingCoverageServiceCode.IsCovered = false;

                    ServiceCodes.Add(oBillingCoverageServiceCode);
                    oResults.MoveNext();
                }
            }
            // Runs on both the success and the failure path of the query.
            Connection.CloseResults(oResults);                                                                                    
            oSQL = null;                                                                                                 
        }

        /// <summary>
        /// Fills the header, the service-code options and the item exceptions for one code, using
        /// three queries. Nothing happens for an ID of zero or less. The two child queries run only
        /// when the header query succeeds; otherwise the object is left as it was. Each child list
        /// is cleared just before it is refilled, so Load replaces earlier contents rather than
        /// merging with them.
        /// </summary>
        public void Load (int lCoverageCodeID)
        {
            Results oResults = null;                                                                                     
            SQLString oSQL = null;                                                                                       

            // Load Billing Coverage Code Header
            if (lCoverageCodeID > 0)
            {
                oSQL = new SQLString();
                oSQL.Reset();

                if (ObjectMode == OBJECT_MODE_PARTS)
                {
                    // In both modes the code column is aliased to CoverageCode, so the same
                    // FieldValueString call serves either table.
                    oSQL.Append("SELECT " +
                                "	c.PartsCoverageCode AS CoverageCode, " +
                                "	c.Description, " +
                                "	c.Active " +
                                "FROM SCBillingPartsCoverageCodes c " +
                                "WHERE c.PartsCoverageCodeID = [@CoverageCodeID]");
                }
                else
                {
                    oSQL.Append("SELECT " +
                                "	c.SupplyCoverageCode AS CoverageCode, " +
                                "	c.Description, " +
                                "	c.Active " +
                                "FROM SCBillingSupplyCoverageCodes c " +
                                "WHERE c.SupplyCoverageCodeID = [@CoverageCodeID]");
                }

                oSQL.addInt("@CoverageCodeID", lCoverageCodeID);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                {
                    // The ID is taken from the argument, not from the row.
                    CoverageCodeID = lCoverageCodeID;
                    CoverageCode = oResults.FieldValueString("CoverageCode");
                    Description = oResults.FieldValueString("Description");
                    Active = oResults.FieldValueBool("Active");
                    // The header result is closed here because oResults and oSQL are reused for
                    // the service-code query.
                    Connection.CloseResults(oResults);

                    // Load Billing Coverage Code Service Codes
                    oSQL.Reset();

                    if(ObjectMode == OBJECT_MODE_PARTS)
                    {
                        // The LEFT JOIN keeps every active service code of the category, even one
                        // with no option row for this coverage code. COALESCE then supplies
                        // allowed = 1 and covered = 0, matching Init's defaults. The coverage-code
                        // filter sits in the ON clause rather than WHERE, so unmatched service
                        // codes still appear instead of being filtered out.
                        oSQL.Append("SELECT " +
                                    "	s.ServiceCodeID, " +
                                    "	s.ServiceCode, " +
                                    "	s.Description, " +
                                    "	c.PartsCoverageCodeID, " +
                                    "	COALESCE(c.IsAllowed, 1) AS IsAllowed, " +
                                    "	COALESCE(c.IsCovered, 0) AS IsCovered " +
                                    " FROM ICServiceCodes s " +
                                    "LEFT JOIN SCBillingPartsCoverageCodeServiceCodeOptions c ON s.ServiceCodeID = c.ServiceCodeID " +
                                    "   AND c.PartsCoverageCodeID = [@CoverageCodeID] " +
                                    "WHERE s.Active = 1 " +
                                    "AND s.Category = 'P' " +
                                    "");
                    }
                    else
                    {
                        oSQL.Append("SELECT " +
                                    "	s.ServiceCodeID, " +
                                    "	s.ServiceCode, " +
                                    "	s.Description, " +
                                    "	c.SupplyCoverageCodeID, " +
                                    "	COALESCE(c.IsAllowed, 1) AS IsAllowed, " +
                                    "	COALESCE(c.IsCovered, 0) AS IsCovered " +
                                    " FROM ICServiceCodes s " +
                                    "LEFT JOIN SCBillingSupplyCoverageCodeServiceCodeOptions c ON s.ServiceCodeID = c.ServiceCodeID " +
                                    "   AND c.SupplyCoverageCodeID = [@CoverageCodeID] " +
                                    "WHERE s.Active = 1 " +
                                    "AND s.Category = 'S' " +
                                    "");
                    }
                    
                    oSQL.addInt("@CoverageCodeID", lCoverageCodeID);

                    ServiceCodes.Clear();
                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                    {
                        while (oResults.HasMoreRecords())
                        {
                            CoSCBillingCoverageServiceCodes oBillingCoverageServiceCode = new CoSCBillingCoverageServiceCodes();

                            oBillingCoverageServiceCode.ServiceCodeID = oResults.FieldValueInt("ServiceCodeID");
                            oBillingCoverageServiceCode.ServiceCode = oResults.FieldValueString("ServiceCode");
                            oBillingCoverageServiceCode.Description = oResults.FieldValueString("Description");
                            // These read the COALESCE columns, so a service code with no stored
                            // option row still comes back allowed and not covered.
                            oBillingCoverageServiceCode.IsAllowed = oResults.FieldValueBool("IsAllowed");
                            oBillingCoverageServiceCode.IsCovered = oResults.FieldValueBool("IsCovered");

                            ServiceCodes.Add(oBillingCoverageServiceCode);
                            oResults.MoveNext();
                        }
                    }
                    Connection.CloseResults(oResults);

                    // Load Billing Coverage Code Item Exceptions
                    oSQL.Reset();
                    ItemExceptions.Clear();

                    if (ObjectMode == OBJECT_MODE_PARTS)
                    {
                        // The INNER JOIN to ICItems drops exception rows whose item row is
                        // missing. The LEFT JOINs to ICModels and ICServiceCodes keep exceptions
                        // that have no model, or whose item has no service code; those columns
                        // then come back null.
                        oSQL.Append("SELECT " +
                                    "	c.PartsCoverageCodeID AS CoverageCodeID, " +
                                    "	c.IsAllowed, " +
                                    "	c.IsCovered, " +
                                    "	i.ItemID, " +
                                    "	i.Item, " +
                                    "	i.Description, " +
                                    "	m.ModelID, " +
                                    "	m.Model, " +
                                    "	s.ServiceCodeID, " +
                                    "	s.ServiceCode " +
                                    "FROM SCBillingPartsCoverageCodeItemExceptions c " +
                                    "INNER JOIN ICItems i ON i.ItemID = c.ItemID " +
                                    "LEFT JOIN ICModels m ON m.ModelID = c.ModelID " +
                                    "LEFT JOIN ICServiceCodes s ON s.ServiceCodeID = i.ServiceCodeID " +
                                    "WHERE c.PartsCoverageCodeID = [@CoverageCodeID]");
                    }
                    else
                    {
                        oSQL.Append("SELECT " +
                                    "	c.SupplyCoverageCodeID AS CoverageCodeID, " +
                                    "	c.IsAllowed, " +
                                    "	c.IsCovered, " +
                                    "	i.ItemID, " +
                                    "	i.Item, " +
                                    "	i.Description, " +
                                    "	m.ModelID, " +
                                    "	m.Model, " +
                                    "	s.ServiceCodeID, " +
                                    "	s.ServiceCode " +
                                    "FROM SCBillingSupplyCoverageCodeItemExceptions c " +
                                    "INNER JOIN ICItems i ON i.ItemID = c.ItemID " +
                                    "LEFT JOIN ICModels m ON m.ModelID = c.ModelID " +
                                    "LEFT JOIN ICServiceCodes s ON s.ServiceCodeID = i.ServiceCodeID " +
                                    "WHERE c.SupplyCoverageCodeID = [@CoverageCodeID]");
                    }
                    
                    oSQL.addInt("@CoverageCodeID", lCoverageCodeID);

                    if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                    {
                        while (oResults.HasMoreRecords())
                        {
                            CoSCBillingCoverageItemExceptions oBillingCoverageItemException = new CoSCBillingCoverageItemExceptions();

                            // Model and item service-code columns come from left joins and can be
                            // null, so they use the NZ readers. The item columns come from the
                            // inner join and use the plain readers.
                            oBillingCoverageItemException.ModelID = oResults.NZFieldValueInt("ModelID");
                            oBillingCoverageItemException.Model = oResults.NZFieldValueString("Model");
                            oBillingCoverageItemException.ItemID = oResults.FieldValueInt("ItemID");
                            oBillingCoverageItemException.Item = oResults.FieldValueString("Item");
                            oBillingCoverageItemException.ItemDescription = oResults.FieldValueString("Description");
                            oBillingCoverageItemException.ItemServiceCodeID = oResults.NZFieldValueInt("ServiceCodeID");
                            oBillingCoverageItemException.ItemServiceCode = oResults.NZFieldValueString("ServiceCode");
                            oBillingCoverageItemException.IsAllowed = oResults.FieldValueBool("IsAllowed");
                            oBillingCoverageItemException.IsCovered = oResults.FieldValueBool("IsCovered");

                            ItemExceptions.Add(oBillingCoverageItemException);
                            oResults.MoveNext();
                        }
                    }
                }
                // Closes the last result opened in this method: the item-exception result when the
                // header succeeded, or the header result when it did not.
                Connection.CloseResults(oResults);
                oSQL = null;
            }
        }


        /// <summary>
        /// Writes the header and then replaces both child tables, all inside one transaction, and
        /// returns the code's ID. For an existing code, the child rows are deleted and reinserted
        /// from ServiceCodes and ItemExceptions. For a new code, the header insert returns the new
        /// ID, which is stored in CoverageCodeID before any child row is written, since every child
        /// row carries it as its key. An exception from any statement skips CommitTrans and reaches
        /// the caller after the finally block.
        /// </summary>
        public int Save()
        {
            bool bNewCoverageCode = false;
            bool bTransLocal = false;
            SQLStatement oSQL = new SQLStatement();

            try
            {
                // Decided once, before the header write can change CoverageCodeID, and reused for
                // both child-table delete steps.
                bNewCoverageCode = CoverageCodeID == Basic.IDNull;

                // bTransLocal is passed by ref; the finally block rolls back only if it is still
                // set when the method exits.
                Connection.BeginTrans(ME_NAME + "Save" + "SCBillingCoverageCode", ref bTransLocal);

                string sHeaderTable = string.Empty;
                string sPrimaryKey = string.Empty;

                // The table names differ by mode, but the key column has the same name in the
                // header and both child tables. So sPrimaryKey serves as the WHERE column for the
                // header and as the key column for the child rows.
                if (ObjectMode == OBJECT_MODE_PARTS)
                {
                    sHeaderTable = "SCBillingPartsCoverageCodes";
                    sPrimaryKey = "PartsCoverageCodeID";
                }
                else
                {
                    sHeaderTable = "SCBillingSupplyCoverageCodes";
                    sPrimaryKey = "SupplyCoverageCodeID";
                }

                oSQL.Reset(sHeaderTable);
                if (ObjectMode == OBJECT_MODE_PARTS)
                    oSQL.addString(         "PartsCoverageCode", CoverageCode);
                else
                    oSQL.addString(         "SupplyCoverageCode", CoverageCode);

                oSQL.addString(         "Description", Description);
                oSQL.addBool(           "Active", Active);
                oSQL.addString(         "UpdatorID", Common.AppUserName);
                // LastUpdate is given the text GETDATE() through addPreparedString, rather than
                // through addString as the ordinary values are.
                oSQL.addPreparedString( "LastUpdate", "GETDATE()");
                
                // Updates match on the mode's key column. CreatorID and CreateDate are added only
                // on the insert path, so an update leaves the creator and creation date as they
                // were.
                if (!bNewCoverageCode)
                {
                    oSQL.Where.Append(sPrimaryKey + " = [@CoverageCodeID]");
                    oSQL.Where.addInt("@CoverageCodeID", CoverageCodeID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stUpdate, false);
                }
                else
                {
                    oSQL.addString(         "CreatorID", Common.AppUserName);
                    oSQL.addPreparedString( "CreateDate", "GETDATE()");
                    // The value returned here, with true as the third argument, becomes
                    // CoverageCodeID and keys all the child rows below.
                    CoverageCodeID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stInsert, true);
                }

                if (ObjectMode == OBJECT_MODE_PARTS)
                {
                    sHeaderTable = "SCBillingPartsCoverageCodeServiceCodeOptions";
                    sPrimaryKey = "PartsCoverageCodeID";
                }
                else
                {
                    sHeaderTable = "SCBillingSupplyCoverageCodeServiceCodeOptions";
                    sPrimaryKey = "SupplyCoverageCodeID";
                }

                // SC Billing Coverage Code Options, if we are updating an existing ccde, first remove old rows.
                if (!bNewCoverageCode)
                {
                    // Deleting every option row before reinserting means an entry dropped from
                    // ServiceCodes vanishes from the table; no existing row is updated in place.
                    oSQL.Reset(sHeaderTable);
                    oSQL.Where.Append(sPrimaryKey + " = [@CoverageCodeID]");
                    oSQL.Where.addInt("@CoverageCodeID", CoverageCodeID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stDelete);
                }

                // Save Coverage Code Options
                foreach (CoSCBillingCoverageServiceCodes oServiceCode in ServiceCodes)
                {
                    oSQL.Reset(sHeaderTable);
                    // For a new code, this is the ID just returned by the header insert.
                    oSQL.addInt(            sPrimaryKey, CoverageCodeID);
                    oSQL.addInt(            "ServiceCodeID", oServiceCode.ServiceCodeID);
                    oSQL.addBool(           "IsAllowed", oServiceCode.IsAllowed);
                    oSQL.addBool(           "IsCovered", oServiceCode.IsCovered);
                    oSQL.addString(         "CreatorID", Common.AppUserName);
                    oSQL.addString(         "UpdatorID", Common.AppUserName);
                    oSQL.addPreparedString( "CreateDate", "GETDATE()");
                    oSQL.addPreparedString( "LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stInsert, false);
                }

                if (ObjectMode == OBJECT_MODE_PARTS)
                {
                    sHeaderTable = "SCBillingPartsCoverageCodeItemExceptions";
                    sPrimaryKey = "PartsCoverageCodeID";
                }
                else
                {
                    sHeaderTable = "SCBillingSupplyCoverageCodeItemExceptions";
                    sPrimaryKey = "SupplyCoverageCodeID";
                }

                // SC Billing Coverage Item Exceptions, if we are updating an existing ccdes, first remove old rows.
                if (!bNewCoverageCode)
                {
                    oSQL.Reset(sHeaderTable);
                    oSQL.Where.Append(sPrimaryKey + " = [@CoverageCodeID]");
                    oSQL.Where.addInt("@CoverageCodeID", CoverageCodeID);
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stDelete);
                }

                // Save Coverage Code Item Exceptions
                foreach (CoSCBillingCoverageItemExceptions oItemException in ItemExceptions)
                {
                    oSQL.Reset(sHeaderTable);
                    oSQL.addInt(            sPrimaryKey, CoverageCodeID);
                    oSQL.addInt(            "ItemID", oItemException.ItemID);
                    // ModelID is the one child column written with addZNInt; it is also the column
                    // Load reads through a left join and NZFieldValueInt.
                    oSQL.addZNInt(          "ModelID", oItemException.ModelID);
                    oSQL.addBool(           "IsAllowed", oItemException.IsAllowed);
                    oSQL.addBool(           "IsCovered", oItemException.IsCovered);
                    oSQL.addString(         "CreatorID", Common.AppUserName);
                    oSQL.addString(         "UpdatorID", Common.AppUserName);
                    oSQL.addPreparedString( "CreateDate", "GETDATE()");
                    oSQL.addPreparedString( "LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stInsert, false);
                }

                oSQL = null;

                // Uses the same name string as BeginTrans.
                Connection.CommitTrans(ME_NAME + "Save" + "SCBillingCoverageCode", ref bTransLocal);


            }
            finally
            {
                // Rollback runs whenever bTransLocal is still true at this point, whatever caused
                // the exit.
                if (bTransLocal)
                {
                    // If we are here, we encountered errors in the save process - rollback transactions
                    Connection.RollbackTrans(ME_NAME + "Save" + "SCBillingCoverageCode", bTransLocal);
                }
            }

            // Returned after the commit; for a new code this is the ID produced by the header
            // insert.
            return CoverageCodeID;
        }

        #endregion

        #region public class "static" methods

        /// <summary>
        /// Looks up a coverage code by its code text and returns its ID, or Basic.IDNull when the
        /// query does not succeed. bActive is written only when a row is read, so on the IDNull
        /// path it keeps the caller's value and should not be trusted without checking the ID.
        /// iMode is tested only for OBJECT_MODE_SUPPLIES, so any other value searches the parts
        /// table. The instance methods instead send every non-parts value to the supply tables.
        /// </summary>
        public static int GetIDForNumber(string sNumber, ref bool bActive, int iMode)
        {
            Results oResults = null;

            try
            {
                SQLString oSQL = new SQLString();

                if (iMode == OBJECT_MODE_SUPPLIES)
                {
                    oSQL.Append(" SELECT SupplyCoverageCodeID [ID], Active " +
                                " FROM SCBillingSupplyCoverageCodes " +
                                "WHERE SupplyCoverageCode = [@Number]");
                }
                else
                {
                    oSQL.Append(" SELECT PartsCoverageCodeID [ID], Active " +
                                " FROM SCBillingPartsCoverageCodes " +
                                "WHERE PartsCoverageCode = [@Number]");
                }

                oSQL.addString("@Number", sNumber);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                {
                    bActive = oResults.FieldValueBool("Active");
                    // The return inside try still runs the finally block, so the result set is
                    // closed before the value reaches the caller.
                    return oResults.FieldValueID("ID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }

        #endregion
    }


    /// <summary>
    /// COSCBillingMeter internal class storage for billing meters within the billing engine.
    /// </summary>
    public class CoSCBillingMeter : ICoCollectable
    {
        #region member fields

        public int ContractMeterGroupID { get; set; } = Basic.IDNull;
        public int MeterID { get; set; } = Basic.IDNull;
        public string MeterType { get; set; } = string.Empty;
        public int BillingMeterGroupID { get; set; } = Basic.IDNull;
        public int BillingMeterID { get; set; } = Basic.IDNull;
        public int MeterDetailID { get; set; } = Basic.IDNull;
        public string MeterDescription { get; set; } = string.Empty; 
        /// <summary>
        /// Must be set before calling the single-argument GetModifiedCycleFromDate or
        /// GetModifiedCycleToDate. They read its StartDateEx, EndDateEx, BillStartDate and
        /// BillEndDate directly.
        /// </summary>
        public CoSCBillingEquipment BillingEquipment { get; set; }
        public int EquipmentID { get; set; } = Basic.IDNull;
        public double SCContractDetailInstance { get; set; }
        public int SCContractDetailID { get; set; } = Basic.IDNull;
        public bool SequentialMeter { get; set; }
        public bool ProrateStartAutoCalculate { get; set; } = true;
        public bool ProrateEndAutoCalculate { get; set; } = true;
        public DateTime EquipStartDateEx { get; set; } = Basic.DateNull;
        public DateTime EquipEndDateEx { get; set; } = Basic.DateNull;

        public double ExpectedMonthlyVolume { get; set; }
        public double TempExpectedMonthlyVolume { get; set; }
        public double ActualMonthlyVolume { get; set; }
        public double NewActualMonthlyVolume { get; set; }
        public bool UpdateNewActualMonthlyVolume { get; set; }

        /// <summary>
        /// StartCoveredCopies and EndCoveredCopies are what CalculateProratedCoveredCopies scales
        /// by its prorate percent, when the equipment's bill start or bill end falls in the overage
        /// window.
        /// </summary>
        public double StartCoveredCopies { get; set; }
        public double ProrateStartCoveredCopies { get; set; }
        public double EndCoveredCopies { get; set; }
        public double ProrateEndCoveredCopies { get; set; }

        // Distributed meter values
        public double DistPercent { get; set; }
        public currency DistBaseAmount { get; set; } = (currency)0;
        public currency DistAccrualBaseAmount { get; set; } = (currency)0;
        public currency DistOverageAmount { get; set; } = (currency)0;
        public currency DistContractAdjOverageAmount { get; set; } = (currency)0;
        public currency DistTaxAmount { get; set; } = (currency)0;
        public double DistBilledCoveredCopies { get; set; }
        public double DistAccruedCoveredCopies { get; set; }
        public double DistUsedCoveredCopies { get; set; }

        // Unearned balance properties
        public double BilledCoveredCopiesBalance { get; set; }
        public double TempBilledCoveredCopiesBalance { get; set; }
        public double UnearnedCoveredCopiesBalance { get; set; }
        public double TempUnearnedCoveredCopiesBalance { get; set; }
        /// <summary>
        /// UnearnedCoveredCopiesBalance and UnearnedBalance seed PrepHistoricalBaseCycleCharges.
        /// The last historical charge receives them as they are; each earlier charge receives them
        /// reduced by the billed amounts of the charges after it.
        /// </summary>
        public currency UnearnedBalance { get; set; } = (currency)0;
        public currency TempUnearnedBalance { get; set; } = (currency)0;

        public DateTime BeginMeterDate { get; set; } = Basic.DateNull;
        public DateTime EndMeterDate { get; set; } = Basic.DateNull;
        public double BeginMeterActual { get; set; }
        public double EndMeterActual { get; set; }
        public double DifferenceCopies { get; set; }
        public double CreditCopies { get; set; }
        public double CountedCopies { get; set; }
        public double DistBillableCopies { get; set; }

        // Meter true-up properties
        public int TrueUpBaseCycleChargeDetailID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Uses Consts.INDEX_INVALID as its empty value, while the detail ID beside it uses
        /// Basic.IDNull.
        /// </summary>
        public int TrueUpBaseCycleChargeDetailIndex { get; set; } = Consts.INDEX_INVALID;
        public DateTime FirstBilledMeterReadingDate { get; set; } = Basic.DateNull;
        public double FirstBilledMeterReadingActual { get; set; }
        public DateTime LastBilledMeterReadingDate { get; set; } = Basic.DateNull;
        public double LastBilledMeterReadingActual { get; set; }

        // Overage charge from/to date
        public DateTime OverageFromDate { get; set; } = Basic.DateNull;
        public DateTime OverageToDate { get; set; } = Basic.DateNull;

        // Next cycle charge index properties
        public int NextBillingCycleChargeIndexToCheck { get; set; }
        public int NextAccrualCycleChargeIndexToCheck { get; set; }

        // Metered and unmetered base cycle charges properties
        public CoCollection<CoSCBillingMeterBaseCycleCharge> BaseCycleCharges = new CoCollection<CoSCBillingMeterBaseCycleCharge>();
        public CoCollection<CoSCBillingMeterBaseCycleCharge> HistoricalBaseCycleCharges = new CoCollection<CoSCBillingMeterBaseCycleCharge>();
        public CoCollection<CoSCBillingMeterBaseCycleCharge> AccrualCycleCharges = new CoCollection<CoSCBillingMeterBaseCycleCharge>();

        #endregion

        #region public class methods

        /// <summary>
        /// Subroutine to return prorated start date.  
        /// Should the cycle for overage fall before the start of the prorated base bill
        /// Then the overage figures should be prorated the same way, by setting the 
        /// overageFromDate properly
        /// </summary>
        /// <param name="dCycleFromDate"></param>
        /// <returns></returns>
        public DateTime GetModifiedCycleFromDate(DateTime dCycleFromDate)
        {
            // Uses the equipment's StartDateEx as the floor. Clamping is enabled only when the
            // equipment's BillStartDate is set.
            return GetModifiedCycleFromDate(dCycleFromDate, BillingEquipment.StartDateEx, !Basic.IsDateNull(BillingEquipment.BillStartDate));
        }

        /// <summary>
        /// Subroutine to return prorated start date.  
        /// Should the cycle for overage fall before the start of the prorated base bill
        /// Then the overage figures should be prorated the same way
        /// </summary>
        /// <param name="dCycleFromDate"></param>
        /// <returns></returns>
        public DateTime GetModifiedCycleFromDate(DateTime dCycleFromDate, DateTime dEquipStartDateEx, bool bProrateStartEnabled)
        {
            // Moves the from-date forward to the equipment start only when both conditions hold.
            // Example: a cycle starting on day 1 with equipment starting on day 15 returns day 15
            // when start prorating is enabled and day 1 when it is not. A cycle starting on day 20
            // returns day 20 either way.
            if (dCycleFromDate < dEquipStartDateEx && bProrateStartEnabled)
            {
                return dEquipStartDateEx;
            }
            else
            {
                return dCycleFromDate;
            }
        }

        /// <summary>
        /// Subroutine to return prorated end date.  
        /// Should the cycle for overage fall after the end of the prorated base bill
        /// Then the overage figures should be prorated the same way
        /// </summary>
        /// <param name="dCycleToDate"></param>
        /// <returns></returns>
        public DateTime GetModifiedCycleToDate(DateTime dCycleToDate)
        {
            // Uses the equipment's EndDateEx as the ceiling. Clamping is enabled only when the
            // equipment's BillEndDate is set.
            return GetModifiedCycleToDate(dCycleToDate, BillingEquipment.EndDateEx, !Basic.IsDateNull(BillingEquipment.BillEndDate));
        }

        /// <summary>
        /// Subroutine to return prorated end date.  
        /// Should the cycle for overage fall after the end of the prorated base bill
        /// Then the overage figures should be prorated the same way
        /// </summary>
        /// <param name="dCycleToDate"></param>
        /// <returns></returns>
        public DateTime GetModifiedCycleToDate(DateTime dCycleToDate, DateTime dEquipEndDateEx, bool bProrateEndEnabled)
        {
            // Mirror of the from-date rule. A cycle ending on day 30 with equipment ending on day
            // 20 returns day 20 when end prorating is enabled. A cycle date equal to the equipment
            // end is returned unchanged, because the comparison is strict.
            if (dCycleToDate > dEquipEndDateEx && bProrateEndEnabled)
            {
                return dEquipEndDateEx;
            }
            else
            {
                return dCycleToDate;
            }
        }

        /// <summary>
        /// Calculate Prorated Covered Copies
        /// This method assumes you are handling setting dates for BillStart and BillEnd on the EquipmentInstance.
        /// </summary>
        /// <param name="oOverageCycle"></param>
        /// <param name="dtNonAdjustedOverageFromDate"></param>
        /// <param name="dtNonAdjustedOverageToDate"></param>
        /// <param name="dtOverageFromDate"></param>
        /// <param name="dtOverageToDate"></param>
        /// <param name="dtOverageBillingStartDate"></param>
        /// <param name="dtEquipStartDateEx"></param>
        /// <param name="dtEquipEndDateEx"></param>
        /// <param name="dtEquipBillStartDate"></param>
        /// <param name="dtEquipBillEndDate"></param>
        /// <param name="dblCoveredCopiesAdjustment"></param>
        /// <param name="dblProratedStartCoveredCopies"></param>
        /// <param name="dblProratedEndCoveredCopies"></param>
        public void CalculateProratedCoveredCopies(  CoSCBillingCycle oOverageCycle, DateTime dtNonAdjustedOverageFromDate, DateTime dtNonAdjustedOverageToDate, 
                                                        DateTime dtOverageFromDate, DateTime dtOverageToDate, DateTime dtOverageBillingStartDate, 
                                                        DateTime dtEquipStartDateEx, DateTime dtEquipEndDateEx, DateTime dtEquipBillStartDate, DateTime dtEquipBillEndDate,
                                                        ref double dblCoveredCopiesAdjustment, ref double dblProratedStartCoveredCopies, ref double dblProratedEndCoveredCopies )
        {
            // Supplies zero accumulators for the extra outputs and DateNull sub-cycle dates. The
            // full non-adjusted overage window is therefore treated as the only sub-cycle, and the
            // start and end totals and the percent are discarded.
            double dblProratePercent = 0, dblStartCoveredCopies = 0, dblEndCoveredCopies = 0;

            CalculateProratedCoveredCopies(     oOverageCycle, dtNonAdjustedOverageFromDate, dtNonAdjustedOverageToDate, 
                                                dtOverageFromDate, dtOverageToDate, dtOverageBillingStartDate, 
                                                dtEquipStartDateEx, dtEquipEndDateEx, dtEquipBillStartDate, dtEquipBillEndDate, 
                                                ref dblCoveredCopiesAdjustment, 
                                                ref dblProratedStartCoveredCopies, ref dblProratedEndCoveredCopies, 
                                                ref dblStartCoveredCopies, ref dblEndCoveredCopies, Basic.DateNull, Basic.DateNull, ref dblProratePercent );
        }

        /// <summary>
        /// Calculate Prorated Covered Copies
        /// This method assumes you are handling setting dates for BillStart and BillEnd on the EquipmentInstance.
        /// </summary>
        /// <param name="oOverageCycle"></param>
        /// <param name="dtNonAdjustedOverageFromDate"></param>
        /// <param name="dtNonAdjustedOverageToDate"></param>
        /// <param name="dtOverageFromDate"></param>
        /// <param name="dtOverageToDate"></param>
        /// <param name="dtOverageBillingStartDate"></param>
        /// <param name="dtEquipStartDateEx"></param>
        /// <param name="dtEquipEndDateEx"></param>
        /// <param name="dtEquipBillStartDate"></param>
        /// <param name="dtEquipBillEndDate"></param>
        /// <param name="dblCoveredCopiesAdjustment"></param>
        /// <param name="dblProratedStartCoveredCopies"></param>
        /// <param name="dblProratedEndCoveredCopies"></param>
        /// <param name="dblStartCoveredCopies"></param>
        /// <param name="dblEndCoveredCopies"></param>
        /// <param name="dSubCycleNonAdjustedFromDate"></param>
        /// <param name="dSubCycleNonAdjustedToDate"></param>
        /// <param name="dblProratePercent"></param>
        public void CalculateProratedCoveredCopies(  CoSCBillingCycle oOverageCycle, DateTime dtNonAdjustedOverageFromDate, DateTime dtNonAdjustedOverageToDate, 
                                                    DateTime dtOverageFromDate, DateTime dtOverageToDate, DateTime dtOverageBillingStartDate, 
                                                    DateTime dtEquipStartDateEx, DateTime dtEquipEndDateEx, DateTime dtEquipBillStartDate, DateTime dtEquipBillEndDate,
                                                    ref double dblCoveredCopiesAdjustment, ref double dblProratedStartCoveredCopies, ref double dblProratedEndCoveredCopies, 
                                                    ref double dblStartCoveredCopies, ref double dblEndCoveredCopies, DateTime dSubCycleNonAdjustedFromDate, DateTime dSubCycleNonAdjustedToDate, ref double dblProratePercent)
        {
            // Cycle length in months for SC_CalcBaseProratedPercent; for example, Years = 1 and
            // Months = 3 give 15.
            int CycleMonths = oOverageCycle.Months + oOverageCycle.Years * 12;

            // by default, we assume we dont need a sub bill cycle
            if (dSubCycleNonAdjustedFromDate == Basic.DateNull)
            {
                dSubCycleNonAdjustedFromDate = dtNonAdjustedOverageFromDate;
                dSubCycleNonAdjustedToDate = dtNonAdjustedOverageToDate;
            }

            // The start and end cases exclude each other. The end branch is examined only when
            // bill start is not inside the overage window, so when bill start and bill end fall in
            // the same window only the start is prorated. The start test uses the half-open window
            // [from, to); the end test uses (from, to].
            if (dtEquipBillStartDate >= dtNonAdjustedOverageFromDate && dtEquipBillStartDate < dtNonAdjustedOverageToDate && !Basic.IsDateNull(dtEquipBillStartDate))
            {
                if (dtEquipBillStartDate >= dSubCycleNonAdjustedFromDate && dtEquipBillStartDate < dSubCycleNonAdjustedToDate)
                {
                    // Days == 0 means a cycle of whole months, so the percent comes from the
                    // month-based base-rate calculation, with CycleMonths passed as both cycle and
                    // period length. Any nonzero day count uses a plain fraction of the sub-cycle
                    // instead.
                    if (oOverageCycle.Days == 0)
                    {
                        // If prorating monthly based on base rate period (calendar periods), then we can
                        // consolidate the prorate calculation into one function call.

                        // Set prorate start covered copies properties
                        bool bProratePercentCalculated = false;
                        // The from-date is clamped up to the bill start, and the to-date down to
                        // dtEquipEndDateEx. Each clamp applies only when its matching bill date is
                        // set.
                        dblProratePercent = SCBillings.SC_CalcBaseProratedPercent(GetModifiedCycleFromDate(dtOverageFromDate, dtEquipBillStartDate, !Basic.IsDateNull(dtEquipBillStartDate)), GetModifiedCycleToDate(dtOverageToDate, dtEquipEndDateEx, !Basic.IsDateNull(dtEquipBillEndDate)), 
                                                                                dSubCycleNonAdjustedFromDate, dSubCycleNonAdjustedToDate, dtOverageBillingStartDate, 
                                                                                CycleMonths, oOverageCycle.Days, CycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bProratePercentCalculated);
                    }
                    else
                    {
                        dblProratePercent = SCBillings.SC_CalcPercentOfCycle(GetModifiedCycleFromDate(dtOverageFromDate, dtEquipBillStartDate, !Basic.IsDateNull(dtEquipBillStartDate)), GetModifiedCycleToDate(dtOverageToDate, dtEquipEndDateEx, !Basic.IsDateNull(dtEquipBillEndDate)),
                                                                            dSubCycleNonAdjustedFromDate, dSubCycleNonAdjustedToDate);
                    }

                    // All outputs are added to, never assigned, so the caller's ref values
                    // accumulate across calls and must start at zero for a single result. The
                    // prorated share is rounded to whole copies with Math.Round's default banker's
                    // rounding. For example, 1000 copies at 0.5 gives 500, while 5 copies at 0.5
                    // gives 2.5, which rounds to 2. The adjustment and the start total take the
                    // unprorated amount.
                    dblProratedStartCoveredCopies = dblProratedStartCoveredCopies + Math.Round(StartCoveredCopies * dblProratePercent, 0);
                    dblCoveredCopiesAdjustment = dblCoveredCopiesAdjustment + StartCoveredCopies;
                    dblStartCoveredCopies = dblStartCoveredCopies + StartCoveredCopies;
                }
                else if (dtEquipBillStartDate >= dSubCycleNonAdjustedToDate)
                {
                    // A bill start at or after this sub-cycle's end belongs to a later sub-cycle.
                    // This one gets no prorated copies but still counts the full start amount in
                    // the adjustment and the total. A bill start before the sub-cycle begins adds
                    // nothing.
                    dblCoveredCopiesAdjustment = dblCoveredCopiesAdjustment + StartCoveredCopies;
                    dblStartCoveredCopies = dblStartCoveredCopies + StartCoveredCopies;
                }
            }
            else if (dtEquipBillEndDate > dtNonAdjustedOverageFromDate && dtEquipBillEndDate <= dtNonAdjustedOverageToDate && !Basic.IsDateNull(dtEquipBillEndDate))
            {
                // Reached only when bill start did not match; here bill end lies in (from, to] of
                // the overage window. The end case never adds to dblCoveredCopiesAdjustment.
                if (dtEquipBillEndDate > dSubCycleNonAdjustedFromDate && dtEquipBillEndDate <= dSubCycleNonAdjustedToDate)
                {
                    if (oOverageCycle.Days == 0)
                    {
                        // If prorating monthly based on base rate period (calendar periods), then we can
                        // consolidate the prorate calculation into one function call.

                        // Set prorate end covered copies properties
                        bool bProratePercentCalculated = false;
                        // In the end case, the to-date is clamped to the bill end itself rather
                        // than to dtEquipEndDateEx.
                        dblProratePercent = SCBillings.SC_CalcBaseProratedPercent(GetModifiedCycleFromDate(dtOverageFromDate, dtEquipBillStartDate, !Basic.IsDateNull(dtEquipBillStartDate)), GetModifiedCycleToDate(dtOverageToDate, dtEquipBillEndDate, !Basic.IsDateNull(dtEquipBillEndDate)),
                                                                                dSubCycleNonAdjustedFromDate, dSubCycleNonAdjustedToDate, dtOverageBillingStartDate,
                                                                                CycleMonths, oOverageCycle.Days, CycleMonths, CoSCContract.enumBaseRatePeriodType.btMonth, out bProratePercentCalculated);
                    }
                    else
                    {
                        dblProratePercent = SCBillings.SC_CalcPercentOfCycle(GetModifiedCycleFromDate(dtOverageFromDate, dtEquipBillStartDate, !Basic.IsDateNull(dtEquipBillStartDate)), GetModifiedCycleToDate(dtOverageToDate, dtEquipBillEndDate, !Basic.IsDateNull(dtEquipBillEndDate)),
                                                                            dSubCycleNonAdjustedFromDate, dSubCycleNonAdjustedToDate);
                    }

                    // Example: EndCoveredCopies of 900 at a percent of one third adds 300 prorated
                    // copies, and adds the full 900 to dblEndCoveredCopies.
                    dblProratedEndCoveredCopies = dblProratedEndCoveredCopies + Math.Round(EndCoveredCopies * dblProratePercent, 0);
                    dblEndCoveredCopies = dblEndCoveredCopies + EndCoveredCopies;
                }
                else if (dtEquipBillEndDate < dSubCycleNonAdjustedToDate)
                {
                    // The containment test above failed, so a bill end before this sub-cycle's end
                    // lies at or before its start; the equipment ended in an earlier sub-cycle.
                    // Only the full end total is added.
                    dblEndCoveredCopies = dblEndCoveredCopies + EndCoveredCopies;
                }
            }
        }

        /// <summary>
        /// Prep Historical Base Cycle Charges
        /// </summary>
        public void PrepHistoricalBaseCycleCharges()
        {
            // Walks the historical charges from the last index to the first. Each charge is given
            // the running unearned copies and amount, and then that charge's billed copies and
            // base amount are subtracted before moving to the earlier one. Example: a meter
            // balance of 3000 copies with three charges of 1000 billed copies each gives the last
            // charge 3000, the middle 2000 and the first 1000. The meter's own balances are read
            // once and left unchanged.
            double dblPrevUnearnedCoveredCopies = UnearnedCoveredCopiesBalance;
            currency curPrevUnearnedBalance = (currency)UnearnedBalance;

            for (int i = HistoricalBaseCycleCharges.Count - 1; i >= 0; i--)
            {
                CoSCBillingMeterBaseCycleCharge oHistoricalBaseCycleCharge = HistoricalBaseCycleCharges[i];

                // Set unearned tallies
                oHistoricalBaseCycleCharge.UnearnedCoveredCopiesBalance = dblPrevUnearnedCoveredCopies;
                // The Temp copies start equal to the real ones.
                oHistoricalBaseCycleCharge.TempUnearnedCoveredCopiesBalance = dblPrevUnearnedCoveredCopies;

                oHistoricalBaseCycleCharge.UnearnedBalance = curPrevUnearnedBalance;
                oHistoricalBaseCycleCharge.TempUnearnedBalance = curPrevUnearnedBalance;

                // Reset next cycle's unearned tallies
                dblPrevUnearnedCoveredCopies -= oHistoricalBaseCycleCharge.DistBilledCoveredCopies;
                // The subtraction comes after the assignment, so each charge's balance still
                // includes its own billed amount.
                curPrevUnearnedBalance -= oHistoricalBaseCycleCharge.DistBaseAmount;
            }
        }

        #endregion

        #region debug

        /// <summary>
        /// Method to iterate through base cycles.
        /// Helpful for determining cycle detail
        /// </summary>
        public void DebugBaseCycleCharges()
        {
            DebugCycleCharges(1);
        }

        /// <summary>
        /// Method to iterate through accrual cycles.
        /// Helpful for determining cycle detail
        /// </summary>
        public void DebugAccrualBaseCycleCharges()
        {
            DebugCycleCharges(2);
        }

        /// <summary>
        /// Method to iterate through historical cycles.
        /// Helpful for determining cycle detail
        /// </summary>
        public void DebugHistoricalBaseCycleCharges()
        {
            DebugCycleCharges(3);
        }

        /// <summary>
        /// Picks a collection by ID, then builds one text line per charge. Each line holds the
        /// meter ID, the base from-date, the billed copies and amount, and the Temp unearned copies
        /// and amount. The collection itself is only read.
        /// </summary>
        public void DebugCycleCharges(int iCycleCollectionID)
        {
            // determine which collection to iterate through and check
            CoCollection<CoSCBillingMeterBaseCycleCharge> oCycleCharges = new CoCollection<CoSCBillingMeterBaseCycleCharge>();

            if (iCycleCollectionID == 1)
            {
                oCycleCharges = BaseCycleCharges;
            }
            else if (iCycleCollectionID == 2)
            {
                oCycleCharges = AccrualCycleCharges;
            }
            else
            {
                oCycleCharges = HistoricalBaseCycleCharges;
            }

            for (int iCounter = 0; iCounter < oCycleCharges.Count; iCounter++)
            {
                CoSCBillingMeterBaseCycleCharge oCycleCharge = oCycleCharges[iCounter];

                StringBuilder sOutput = new StringBuilder();
                sOutput.Append("MeterID: " + MeterID + "; " +
                oCycleCharge.BaseFromDate.ToShortDateString() + "; " +
                            "Charge: " + oCycleCharge.DistBilledCoveredCopies + " : " + oCycleCharge.DistBaseAmount + "; " +
                            "Unearned: " + oCycleCharge.TempUnearnedCoveredCopiesBalance + " : " + oCycleCharge.TempUnearnedBalance);

                // Release Object
                oCycleCharge = null;
                sOutput = null;
            }
        }

        #endregion

    }






    /// <summary>
    /// COSCBillingMeterBaseCycleCharge internal class storage for billing meter base cycle charges by meter 
    /// within the billing engine.
    /// </summary>
    public class CoSCBillingMeterBaseCycleCharge : ICoCollectable
    {
        #region member fields

        public int BillingMeterBaseCycleChargeID { get; set; } = Basic.IDNull;
        public int BillingMeterID { get; set; } = Basic.IDNull;
        public int MeterDetailID { get; set; } = Basic.IDNull;
        public int CycleChargeDetailID { get; set; } = Basic.IDNull;
        /// <summary>
        /// New charges start as the standard cycle type.
        /// </summary>
        public CoSCBillingCycleCharge.enumType CycleType { get; set; } = CoSCBillingCycleCharge.enumType.ectStandard;
        public bool Prorated { get; set; }
        public DateTime BaseFromDate { get; set; } = Basic.DateNull;
        public DateTime BaseToDate { get; set; } = Basic.DateNull;

        public double DistPercent { get; set; }
        public currency DistBaseAmount { get; set; } = (currency)0;
        /// <summary>
        /// DistBilledCoveredCopies and DistBaseAmount are what PrepHistoricalBaseCycleCharges
        /// subtracts from the running unearned balances after it assigns this charge's balance.
        /// </summary>
        public double DistBilledCoveredCopies { get; set; }
        public double NonAdjustedBilledCoveredCopies { get; set; }
        public double DistAccruedCoveredCopies { get; set; }
        public double NonAdjustedAccruedCoveredCopies { get; set; }

        /// <summary>
        /// For historical charges, CoSCBillingMeter.PrepHistoricalBaseCycleCharges sets this group,
        /// giving the Temp pair the same starting value as the real pair. The debug output prints
        /// the Temp pair.
        /// </summary>
        public currency UnearnedBalance { get; set; } = (currency)0;
        public currency TempUnearnedBalance { get; set; } = (currency)0;
        public double UnearnedCoveredCopiesBalance { get; set; }
        public double TempUnearnedCoveredCopiesBalance { get; set; }

        public bool Accrual { get; set; }

        #endregion
    }
}
