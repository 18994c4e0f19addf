/*
 * Business objects for accounts-receivable customers: a contact record with per-feature web
 * rights, lists of contacts and item prices, customer lookup and delete, and customer type load
 * and save. Record classes fill themselves from the current row of a DG.DB.Results through Load.
 * Each list class runs a query, builds one record per row and advances the cursor with MoveNext.
 * Web rights pair a process-wide table of feature bit values with a per-instance dictionary of
 * Granted, NotGranted or Denied states, and FeaturesMask converts between the two. Writes run
 * between BeginTrans and CommitTrans, and a finally block rolls back if the ref flag is still set
 * when it runs.
 */
namespace DG.EA.BL
{
    /// <summary>
    /// One customer-and-contact row, loaded from a joined result set, carrying the contact's web
    /// feature rights in WebFeatures.
    /// </summary>
    public class CoARCustomerContact : global::DG.Utils.ICoCollectable
    {
        /// <summary>
        /// With a row, every field is read from its named column; with null, the fields are reset
        /// to the defaults of a new, unsaved contact.
        /// </summary>
        public void Load(global::DG.DB.Results rs)
        {
            if (rs != null)
            {
                CustomerID = rs.FieldValueInt("CustomerID");
                CustomerNumber = rs.FieldValueString("CustomerNumber");
                CustomerName = rs.FieldValueString("CustomerName");
                CustomerCity = rs.FieldValueString("CustomerCity");
                CustomerState = rs.FieldValueString("CustomerState");
                Prospect = rs.FieldValueBool("CustomerProspect");

                ContactID = rs.FieldValueInt("ContactID");
                ContactNumber = rs.FieldValueString("ContactNumber");
                ContactActive = rs.FieldValueBool("ContactActive");
                ContactHasPassword = rs.FieldValueBool("ContactHasPassword");
                ContactWebLogin = rs.FieldValueString("ContactWebLogin");
                ContactPrefFullName = rs.FieldValueString("ContactPrefFullName");
                ContactPhone1 = rs.FieldValueString("ContactPhone1");
                ContactCity = rs.FieldValueString("ContactCity");
                ContactState = rs.FieldValueString("ContactState");
                ContactTypeID = rs.NZFieldValueInt("ContactTypeID");
                ContactType = rs.NZFieldValueString("ContactType");
                ContactDesc = rs.NZFieldValueString("ContactDesc");

                // Assigning the mask creates default Values if none exist, then marks each known
                // feature Granted or NotGranted by testing its bit; the first such assignment also
                // triggers the static WebFeatures query.
                WebFeatures.FeaturesMask = rs.NZFieldValueForceInt("WebFeatures");

                ContactEinfoEnabled = rs.FieldValueBool("EinfoEnabled");
            }
            else
            {
                CustomerID = 0;
                CustomerNumber = "";
                CustomerName = "";
                CustomerCity = "";
                CustomerState = "";
                // A blank record defaults to a prospect with einfo enabled, the same as the
                // ContactEinfoEnabled property initializer.
                Prospect = true;

                ContactID = 0;
                ContactNumber = "";
                ContactActive = false;
                ContactHasPassword = false;
                ContactPrefFullName = "";
                ContactPhone1 = "";
                ContactCity = "";
                ContactState = "";
                ContactTypeID = 0;
                ContactType = "";
                ContactDesc = "";

                // A zero mask leaves every known feature NotGranted rather than Denied, because
                // the setter overwrites the Denied states that InitDefault puts in.
                WebFeatures.FeaturesMask = 0;

                ContactEinfoEnabled = true;
            }
        }

        private const string ME_NAME = "CoARCustomerContact";
        public int CustomerID { get; set; }
        public string CustomerNumber { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string CustomerCity { get; set; } = string.Empty;
        public string CustomerState { get; set; } = string.Empty;
        public bool Prospect { get; set; }

        public int ContactID { get; set; }
        public string ContactNumber { get; set; } = string.Empty;
        public string ContactPrefFullName { get; set; } = string.Empty;
        public string ContactPhone1 { get; set; } = string.Empty;
        public string ContactCity { get; set; } = string.Empty;
        public string ContactState { get; set; } = string.Empty;
        public string ContactType { get; set; } = string.Empty;
        public string ContactDesc { get; set; } = string.Empty;
        public int ContactTypeID { get; set; }
        public bool Deleted { get; set; }
        public bool ContactActive { get; set; }
        public bool ContactHasPassword { get; set; }
        public string ContactWebLogin { get; set; } = "";
        public bool ContactEinfoEnabled { get; set; } = true;
        public bool IsParent { get; set; }

        /// <summary>
        /// Each contact gets its own rights object, so Values are never shared between contacts;
        /// only the Features table is static.
        /// </summary>
        public CWebFeatures WebFeatures { get; set; } = new CWebFeatures();
        /// <summary>
        /// Holds a contact's rights keyed by feature description with spaces removed. A key's
        /// FeatureID is used as a bit, both here and in the SQL.
        /// </summary>
        public class CWebFeatures
        {
            /// <summary>
            /// Static cache shared by every instance in the process. It stays null until the query
            /// succeeds, so a failed query is retried on the next access.
            /// </summary>
            private static global::System.Collections.Generic.Dictionary<string, int> __Features;
            public static global::System.Collections.Generic.Dictionary<string, int> Features
            {
                get
                {
                    if (__Features == null)
                    {
                        var sql = new global::DG.DB.SQLString();
                        // Spaces are stripped so keys match the pivot column names built the same
                        // way in InitCustomerContact; a description such as "Order Entry" becomes
                        // the key "OrderEntry".
                        sql.Append(@"
SELECT 
    f.FeatureID, 
    REPLACE(f.[Description], ' ', '') AS [Description]
FROM WebFeatures f");
                        if (global::DG.DB.Connection.ExecuteSQLStringWithRs(sql, out var rs))
                        {
                            __Features = new System.Collections.Generic.Dictionary<string, int>();
                            while (rs.HasMoreRecords())
                            {
                                // Dictionary.Add throws if two descriptions are equal once spaces
                                // are removed.
                                __Features.Add(rs.FieldValueString("Description"), rs.FieldValueForceInt("FeatureID"));
                                rs.MoveNext();
                            }
                        }
                    }
                    return __Features;
                }
            }


            /// <summary>
            /// Null until InitDefault, InitCustomerContact, InitCustomer, InitRs or the
            /// FeaturesMask setter runs; reading Values before then throws.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<string, WebRightState> _Values;
            public global::System.Collections.Generic.Dictionary<string, WebRightState> Values
            {
                get
                {
                    if (_Values == null)
                    {
                        throw new global::DG.Exceptions.AssertionFailedException("Values not initialized. They must be initialized from a grantee context.");
                    }
                    return _Values;
                }
            }

            /// <summary>
            /// Starts every known feature as Denied, the most restrictive state.
            /// </summary>
            public void InitDefault()
            {
                _Values = new global::System.Collections.Generic.Dictionary<string, WebRightState>();
                foreach (var f in Features)
                {
                    _Values.Add(f.Key, WebRightState.Denied);
                }
            }

            /// <summary>
            /// Loads the contact's rights with one pivoted row that has a column per feature. The
            /// outer batch first builds a column list such as [OrderEntry_4],[Billing_8] from
            /// WebFeatures, then executes the inner query with that list. For each feature,
            /// HasFeature is 1 when the contact's WebFeatures bit is set, otherwise 0 when the
            /// customer's Features bit is set, otherwise -1. These codes match the WebRightState
            /// values.
            /// </summary>
            public void InitCustomerContact(int iContactID, int iCustomerID)
            {
                var sql = new global::DG.DB.SQLString();
                // The inner query is a string literal passed to EXECUTE, so its quotes are
                // doubled. The bracketed [@ContactID] and [@CustomerID] tokens are the names bound
                // by addInt below.
                var pivot =
@"
DECLARE @Columns VARCHAR(8000)
SELECT @Columns = REPLACE(COALESCE(@Columns + ',[' + Description + '_' + LTRIM(STR(FeatureID)) + ']', '[' + Description + '_' + LTRIM(STR(FeatureID)) + ']'), ' ', '')
FROM    WebFeatures

DECLARE @Query VARCHAR(8000)
SELECT @Query = '

DECLARE 
    @ContactID INT,
    @CustomerID INT
    
SELECT	
    @ContactID = [@ContactID],
    @CustomerID = [@CustomerID]

;WITH Fs AS (
SELECT DISTINCT
	cu.CustomerID,
    COALESCE(cc.WebFeatures & cf.Features,0) AS WebFeatures,
	cu.CustomerNumber,
	cu.CustomerName,
	REPLACE(f.[Description], '' '', '''') + ''_'' + LTRIM(STR(f.FeatureID)) AS [FeatureKey],
	CASE WHEN (COALESCE(cc.WebFeatures,0) & f.FeatureID) > 0 THEN 1 ELSE CASE WHEN (COALESCE(cf.Features,0) & f.FeatureID) > 0 THEN 0 ELSE -1 END END AS HasFeature
FROM WebFeatures f
	CROSS JOIN ARCustomers cu 
	LEFT JOIN WebARCustomerFeatures cf ON cf.CustomerID = cu.CustomerID 
    LEFT JOIN ARCustomerContact cc ON cc.CustomerID = cu.CustomerID AND cc.ContactID = @ContactID
WHERE cu.CustomerID = @CustomerID
    )


SELECT DISTINCT *
FROM Fs f
PIVOT
	 (
		SUM(HasFeature)
		FOR [FeatureKey]
		IN (' + @Columns + ')
	 )
	 AS P
'
EXECUTE(@Query)";
                sql.Append(pivot);
                sql.addInt("@ContactID", iContactID);
                sql.addInt("@CustomerID", iCustomerID);
                global::DG.DB.Results rs = null;
                try
                {
                    if (global::DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                    {
                        // The pivot output starts with four plain columns (CustomerID,
                        // WebFeatures, CustomerNumber, CustomerName), so the feature columns begin
                        // at index 4.
                        InitRs(rs, 4);
                    }
                    else
                    {
                        // When the query fails, Values is empty instead of null: reading it no
                        // longer throws, and FeaturesMask then reads as 0.
                        _Values = new global::System.Collections.Generic.Dictionary<string, WebRightState>();
                    }
                }
                finally
                {
                    // Runs on success, on failure and on exception, even if rs was never assigned.
                    global::DG.DB.Connection.CloseResults(rs);
                }
            }

            /// <summary>
            /// Takes its keys from the customer's CustomerAccessFeatures.Values and marks each one
            /// NotGranted, so this set of keys can differ from the keys in Features.
            /// </summary>
            public void InitCustomer(CoARCustomer oCust)
            {
                _Values = new global::System.Collections.Generic.Dictionary<string, WebRightState>();
                foreach (var f in oCust.CustomerAccessFeatures.Values)
                {
                    _Values.Add(f.Key, WebRightState.NotGranted);
                }
            }

            /// <summary>
            /// Reads only the first row. Each column from iStartColumn on is named Key_ID and
            /// splits at the underscore; for example, a column "OrderEntry_4" with value 1 gives
            /// Values["OrderEntry"] = Granted. An empty result leaves Values empty.
            /// </summary>
            public void InitRs(global::DG.DB.Results rs, int iStartColumn)
            {
                _Values = new global::System.Collections.Generic.Dictionary<string, WebRightState>();
                if (rs.HasMoreRecords())
                {
                    for (int i = iStartColumn; i < rs.ColumnCount(); i++)
                    {
                        string iFeatureID = rs.FieldName(i);
                        int iID = 0;

                        string[] parts = iFeatureID.Split('_');
                        iFeatureID = parts[0];
                        // int.Parse throws if the text after the first underscore is not a whole
                        // number.
                        iID = int.Parse(parts[1]);

                        // The column's integer is cast directly to WebRightState, so 1, 0 and -1
                        // map to Granted, NotGranted and Denied.
                        _Values.Add(iFeatureID, (WebRightState)rs.FieldValueForceInt(i));
                    }
                }
            }

            /// <summary>
            /// The getter ORs together the FeatureID bits of the Granted entries. For example, with
            /// A=1 Granted, B=2 Denied and C=4 Granted it returns 5. Each Granted key must exist in
            /// Features, or the indexer throws.
            /// </summary>
            public int FeaturesMask
            {
                get
                {
                    int mask = 0;
                    foreach (var f in Values)
                    {
                        if (f.Value == WebRightState.Granted) 
                        {
                            mask = mask | Features[f.Key];
                        }
                    }
                    return mask;
                }
                // Example: with features 1, 2 and 4, setting 5 marks 1 and 4 Granted and 2
                // NotGranted. Every key in Features is overwritten, Denied included; keys in
                // Values that are not in Features are left as they are.
                set
                {
                    if (_Values == null)
                    {
                        InitDefault();
                    }

                    foreach (var f in Features)
                    {
                        if ((Features[f.Key] & value) > 0)
                        {
                            Values[f.Key] = WebRightState.Granted;
                        }
                        else
                        {
                            Values[f.Key] = WebRightState.NotGranted;
                        }
                    }
                }
            }
            /// <summary>
            /// The numeric values must stay in step with the 1, 0 and -1 HasFeature codes in the
            /// pivot SQL, because InitRs casts them directly.
            /// </summary>
            public enum WebRightState
            {
                Granted = 1,
                NotGranted = 0,
                Denied = -1
            }
        }
    }

    /// <summary>
    /// List of contacts exposed under a COM ProgId; its backing collection is created on first
    /// access.
    /// </summary>
    [global::System.Runtime.InteropServices.ProgId("CoARCustomerContacts_NET.CoARCustomerContacts")]
    public class CoARCustomerContacts
    {
        private const string ME_NAME = "CoARCustomerContacts";


        /// <summary>
        /// The lazy getter means Count, Add and the other members work before Load has ever run.
        /// </summary>
        private global::DG.Utils.CoCollection<CoARCustomerContact> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new global::DG.Utils.CoCollection<CoARCustomerContact>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        private global::DG.Utils.CoCollection<CoARCustomerContact> _m_col;

        /// <summary>
        /// Replaces the current list with one record per row of strQuery. An empty query string
        /// leaves the list empty, and CloseResults runs after the loop whether or not GetResults
        /// succeeded.
        /// </summary>
        public void Load(string strQuery)
        {
            global::DG.DB.Results rs = null;
            CoARCustomerContact oItem = null;
            _col = new global::DG.Utils.CoCollection<CoARCustomerContact>();
            if (strQuery.Length > 0)
            {
                if (global::DG.DB.Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        oItem = new CoARCustomerContact();
                        oItem.Load(rs);
                        _col.Add(oItem);
                        oItem = null;
                        rs.MoveNext();
                    }
                }
                global::DG.DB.Connection.CloseResults(rs);
            }
        }         		

        public int Count => _col.Count;
        public CoARCustomerContact this[int i] => _col[i];
        /// <summary>
        /// Returns the count after adding, which is the new item's 1-based position.
        /// </summary>
        public int Add(CoARCustomerContact Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        public int Insert(CoARCustomerContact Detail, int Location)
        {
            _col.Insert(Detail, Location);
            return _col.Count;
        }

        public void Remove(int vIndex)
        {
            _col.Remove(vIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Returns a blank contact without adding it to the list; call Add or Insert to keep it.
        /// </summary>
        public CoARCustomerContact Create()
        {
            return new CoARCustomerContact();
        }
    }


    /// <summary>
    /// One item price row at a price level: item, quantity break, price and an optional date range.
    /// </summary>
    [global::System.Runtime.InteropServices.ProgId("CoARCustomerPrice_NET.CoARCustomerPrice")]
    public class CoARCustomerPrice : global::DG.Utils.ICoCollectable
    {
        private int _ItemPriceID = 0;
        /// <summary>
        /// Save takes a parameter with the same name that shadows this field, so Save writes the
        /// argument it receives and not the value loaded here.
        /// </summary>
        private int _lngPriceLevelID = 0;
        private const string ME_NAME = "CoArCustomerPrice";

        /// <summary>
        /// A null row resets every field, and the two dates are set to DateNull.
        /// </summary>
        public void Load(global::DG.DB.Results rs)
        {
            if (rs != null)
            {
                _ItemPriceID = rs.FieldValueInt("ItemPriceID");
                _lngPriceLevelID = rs.FieldValueInt("PriceLevelID");

                ItemID = rs.FieldValueInt("ItemID");
                Item = rs.FieldValueString("Item");
                ItemDesc = rs.FieldValueString("ItemDesc");
                ItemCategory = rs.FieldValueString("ItemCategory");
                Quantity = rs.FieldValueDouble("Quantity");
                Price = rs.FieldValueDouble("Price");
                StartDate = rs.NZFieldValueDateTime("StartDate");
                EndDate = rs.NZFieldValueDateTime("EndDate");
            }
            else
            {
                _ItemPriceID = 0;
                _lngPriceLevelID = 0;

                ItemID = 0;
                Item = "";
                ItemDesc = "";
                ItemCategory = "";
                Quantity = 0;
                Price = 0;
                StartDate = global::DG.DB.Utils.Basic.DateNull;
                EndDate = global::DG.DB.Utils.Basic.DateNull;
            }
        }

        /// <summary>
        /// Always inserts a new ICItemPrices row; it never updates an existing one. Method is fixed
        /// at "A", Price is cast to the database currency type, and both user and timestamp columns
        /// are stamped for create and update. The return value is just the price level ID that was
        /// passed in.
        /// </summary>
        public int Save(int _lngPriceLevelID)
        {
            bool bInTransaction = false;
            var sqlStatement = new global::DG.DB.SQLStatement("ICItemPrices");
            try
            {
                // BeginTrans sets the flag through ref so that the finally block knows whether a
                // rollback is needed.
                global::DG.DB.Connection.BeginTrans("CoArCustomerPrice.Save", ref bInTransaction);

                sqlStatement.addInt("ItemID", ItemID);
                sqlStatement.addInt("PriceLevelID", _lngPriceLevelID);
                sqlStatement.addDouble("Quantity", Quantity);
                sqlStatement.addString("Method", "A");
                sqlStatement.addCurrency("Price", (global::DG.DB.currency)Price);
                sqlStatement.addZNDateTime("StartDate", StartDate);
                sqlStatement.addZNDateTime("EndDate", EndDate);

                sqlStatement.addString("CreatorID", global::DG.Environment.Common.AppUserName);
                sqlStatement.addString("UpdatorID", global::DG.Environment.Common.AppUserName);
                sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                global::DG.DB.Connection.ExecuteStatement(sqlStatement, global::DG.DB.SQLStatement.StatementType.ST_INS, false);

                global::DG.DB.Connection.CommitTrans("CoArCustomerPrice.Save", ref bInTransaction);
            }
            finally
            {
                // The flag is still set if CommitTrans did not clear it, for example after an
                // exception in ExecuteStatement, so the insert is rolled back.
                if (bInTransaction)
                {
                    global::DG.DB.Connection.RollbackTrans("CoArCustomerPrice.Save", bInTransaction);
                }
            }
            return _lngPriceLevelID;
        }

        public int ItemID { get; set; }
        public string Item { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public string ItemCategory { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public double Price { get; set; }
        public global::System.DateTime StartDate { get; set; } = global::DG.DB.Utils.Basic.DateNull;
        public global::System.DateTime EndDate { get; set; } = global::DG.DB.Utils.Basic.DateNull;
        public bool HasConflict { get; set; }
    }

    /// <summary>
    /// Editable list of item prices that can check its entries for overlapping date ranges.
    /// </summary>
    [global::System.Runtime.InteropServices.ProgId("CoARCustomerPrices_NET.CoARCustomerPrices")]
    public class CoARCustomerPrices : global::DG.Utils.IListRemovableObject
    {
        private const string ME_NAME = "CoARCustomerPrices";

        private global::System.Collections.Generic.List<CoARCustomerPrice> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new global::System.Collections.Generic.List<CoARCustomerPrice>();
                }
                return _m_col;
            }
            set { _m_col = value; }
        }

        private global::System.Collections.Generic.List<CoARCustomerPrice> _m_col;

        /// <summary>
        /// Same load pattern as the contact list: replace the list, add one record per row, then
        /// close the result set.
        /// </summary>
        public void Load(string strQuery)
        {
            global::DG.DB.Results rs = null;
            CoARCustomerPrice oItem = null;
            _col = new global::System.Collections.Generic.List<CoARCustomerPrice>();
            if (strQuery.Length > 0)
            {
                if (global::DG.DB.Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        oItem = new CoARCustomerPrice();
                        oItem.Load(rs);
                        _col.Add(oItem);
                        oItem = null;
                        rs.MoveNext();
                    }
                }
                global::DG.DB.Connection.CloseResults(rs);
            }
        }

        public int Count => _col.Count;
        public CoARCustomerPrice this[int i] => _col[i];
        public int Add(CoARCustomerPrice Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        /// <summary>
        /// List.RemoveAt is zero-based and throws for an index outside the list.
        /// </summary>
        public void Remove(int iIndex)
        {
            _col.RemoveAt(iIndex);
        }

        public void Clear()
        {
            _col.Clear();
        }

        public CoARCustomerPrice Create()
        {
            return new CoARCustomerPrice();
        }

        /// <summary>
        /// Compares every pair once, O(n²). Two prices conflict when they share ItemID, have
        /// exactly equal Quantity (double equality) and their date ranges overlap. Ranges count as
        /// separate only when one ends strictly before the other starts, so ranges that touch still
        /// conflict. For example, Jan 1 to Jan 31 and Jan 31 to Feb 28 both get HasConflict. An
        /// empty or one-item list returns true.
        /// </summary>
        public bool IsValid()
        {
            bool rtnvalue = true;
            // Clears old flags first, so HasConflict reflects only this run and GetConflictList
            // reports only current conflicts.
            ClearConflicts();
            // The outer loop stops one before the end because the last item has no later item to
            // pair with.
            for (int i = 0; i < _col.Count - 1; i++)
            {
                var l = _col[i];
                for (int j = i + 1; j < _col.Count; j++)
                {
                    var r = _col[j];
                    if (l.ItemID == r.ItemID && l.Quantity == r.Quantity)
                    {
                        if (!(l.EndDate < r.StartDate || l.StartDate > r.EndDate))
                        {
                            l.HasConflict = true;
                            r.HasConflict = true;
                            rtnvalue = false;
                        }
                    }
                }
            }
            return rtnvalue;
        }
        private void ClearConflicts()
        {
            foreach (var i in _col)
            {
                i.HasConflict = false;
            }
        }

        /// <summary>
        /// Builds one line per conflicting price, up to MaxResults lines, then appends "..." and
        /// stops once one more conflict is found. With MaxResults 2 and three conflicts, it returns
        /// two lines followed by "..."; with MaxResults 0, any conflict gives just "...". Run
        /// IsValid first, because it sets the flags this reads.
        /// </summary>
        public string GetConflictList(int MaxResults)
        {
            string conflictlist = "";
            string itemstring = global::DG.Resources.Strings.StringGet(ME_NAME, "Item", global::DG.Resources.Ops.CasLower) + " ";
            string quantitystring = ", " + global::DG.Resources.Strings.StringGet(ME_NAME, "Qty") + ": ";
            string startdatestring = ", " + global::DG.Resources.Strings.StringGet(ME_NAME, "StartDate", global::DG.Resources.Ops.CasLower) + " ";
            string enddatestring = ", " + global::DG.Resources.Strings.StringGet(ME_NAME, "EndDate", global::DG.Resources.Ops.CasLower) + " ";
            int nConflictCount = 0;

            foreach (var i in _col)
            {
                if (i.HasConflict)
                {
                    nConflictCount++;
                    if (nConflictCount <= MaxResults)
                    {
                        // A price with no start date is listed without dates; otherwise both dates
                        // are shown in the current culture's short date format.
                        if (i.StartDate == global::DG.DB.Utils.Basic.DateNull)
                        {
                            conflictlist += itemstring + i.Item + quantitystring + i.Quantity.ToString() + "\n";
                        }
                        else
                        {
                            conflictlist += itemstring + i.Item + quantitystring + i.Quantity.ToString() + startdatestring + i.StartDate.ToShortDateString() + enddatestring + i.EndDate.ToShortDateString() + "\n";
                        }
                    }
                }
                // This test sits outside the HasConflict block, but it can only become true right
                // after the count is incremented.
                if (nConflictCount > MaxResults)
                {
                    conflictlist += "...";
                    break;
                }
            }
            return conflictlist;
        }
    }
    /// <summary>
    /// Customer-level operations: create a new customer, fetch one by ID, and delete one together
    /// with its dependent rows and files.
    /// </summary>
    [global::System.Runtime.InteropServices.ProgId("CoARCustomers_NET.CoARCustomers")]
    public class CoARCustomers
    {
        private const string ME_NAME = "CoARCustomers";

        /// <summary>
        /// Returns a new customer prepared by InitNew; nothing is written to the database.
        /// </summary>
        public CoARCustomer Create()
        {
            var rtn = new CoARCustomer();
            rtn.InitNew();
            return rtn;
        }

        /// <summary>
        /// The indexer argument is a CustomerID, not a list position.
        /// </summary>
        public CoARCustomer this[int i] => getByID(i);

        /// <summary>
        /// Checks read rights on ARCustomers before the query; returns null when GetResults fails.
        /// </summary>
        public static CoARCustomer getByID(int lCustomerID)
        {
            CoARCustomer oCust = null;
            global::DG.DB.Results rs = null;
            string sSQL = string.Empty;

            global::DG.DB.Utils.Core.CheckRights("ARCustomers", global::DG.DB.Utils.Core.CO_RIGHTS_ENUM.RO);

            sSQL = "SELECT * FROM ARCustomers WHERE CustomerID = " + lCustomerID.ToString();
            if (global::DG.DB.Connection.GetResults(sSQL, out rs))
            {
                oCust = new CoARCustomer();
                oCust.Load(rs);
            }

            global::DG.DB.Connection.CloseResults(rs);

            return oCust;
        }

        /// <summary>
        /// Deletes the child rows (aliases, custom properties, contacts) before the ARCustomers
        /// row, all in one transaction. Linked files are deleted only after the commit, so they are
        /// outside the transaction; if file deletion throws, the database rows are already gone.
        /// </summary>
        public void Delete(int lCustomerID)
        {
            bool bInTrans = false;
            string sSQL = string.Empty;
            CoSHDBFiles oFiles = null;

            try
            {
                // If the rights check throws, it does so before BeginTrans, so the flag is still
                // false and no rollback is attempted.
                global::DG.DB.Utils.Core.CheckRights("ARCustomers", global::DG.DB.Utils.Core.CO_RIGHTS_ENUM.du);

                global::DG.DB.Connection.BeginTrans("CoARCustomers.Delete", ref bInTrans);

                sSQL = "DELETE FROM ARCustomerAliases WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                global::DG.DB.Connection.Execute(sSQL);

                sSQL = "DELETE FROM ARCustomerCustomProperties WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                global::DG.DB.Connection.Execute(sSQL);

                sSQL = "DELETE FROM ARCustomerContact WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                global::DG.DB.Connection.Execute(sSQL);

                sSQL = "DELETE FROM ARCustomers WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                global::DG.DB.Connection.Execute(sSQL);

                global::DG.DB.Connection.CommitTrans("CoARCustomers.Delete", ref bInTrans);

                oFiles = new CoSHDBFiles();
                oFiles.DeleteAllFiles(CoSHDBFiles.enmLinkType.ARCustomers, lCustomerID);
                oFiles.Dispose();
                oFiles = null;

            }
            finally
            {
                if (bInTrans)
                {
                    global::DG.DB.Connection.RollbackTrans("CoARCustomers.Delete", bInTrans);
                }
            }
        }
    }

    /// <summary>
    /// A customer type record with load, insert-or-update save, delete and lookup by its type code.
    /// </summary>
    [global::System.Runtime.InteropServices.ProgId("CoARCustomerType_NET.CoARCustomerType")]
    public class CoARCustomerType
    {
        private string ME_NAME = "CoARCustomerType";
        /// <summary>
        /// IDNull means not yet saved; Save inserts in that case and updates otherwise.
        /// </summary>
        private int _iCustomerTypeID = global::DG.DB.Utils.Basic.IDNull;
        public string CustomerType { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Read-only outside the class; set only by a successful Load or by Save after an insert.
        /// </summary>
        public int CustomerTypeID => _iCustomerTypeID;
        public bool Active { get; set; }

        public int DefaultPriceLevelID { get; set; } = global::DG.DB.Utils.Basic.IDNull;

        public bool LeasingPassThrough { get; set; }

        /// <summary>
        /// The shared columns are added before the transaction starts. An insert takes a new ID
        /// from GetCounter inside the transaction and adds the create columns; an update matches
        /// the current ID through the Where clause. The new ID is stored only after
        /// ExecuteStatement returns, so a failed insert leaves the object unsaved. Returns the
        /// type's ID.
        /// </summary>
        public int Save()
        {
            bool bInTransaction = false;

            var sqlStatement = new global::DG.DB.SQLStatement();
            sqlStatement.Reset("ARCustomerTypes");
            global::DG.DB.SQLStatement.StatementType lWhatToDo;
            int lCustomerTypeID = default;

            sqlStatement.addString("CustomerType", CustomerType);
            sqlStatement.addString("Description", Description);
            sqlStatement.addBool("Active", Active);
            sqlStatement.addString("UpdatorID", global::DG.Environment.Common.AppUserName);
            sqlStatement.addPreparedString("LastUpdate", "getdate()");
            sqlStatement.addZNInt("DefaultPriceLevelID", DefaultPriceLevelID);
            sqlStatement.addBool("LeasingPassThrough", LeasingPassThrough);

            try
            {
                global::DG.DB.Connection.BeginTrans(ME_NAME + ".Save", ref bInTransaction);
                if (_iCustomerTypeID == global::DG.DB.Utils.Basic.IDNull)
                {
                    lWhatToDo = global::DG.DB.SQLStatement.StatementType.ST_INS;
                    lCustomerTypeID = global::DG.DB.Utils.Core.GetCounter("ARCustomerTypes", "CustomerTypeID");
                    sqlStatement.addInt("CustomerTypeID", lCustomerTypeID);
                    sqlStatement.addPreparedString("CreateDate", "getDate()");
                    sqlStatement.addString("CreatorID", global::DG.Environment.Common.AppUserName);
                }
                else
                {
                    lWhatToDo = global::DG.DB.SQLStatement.StatementType.ST_UPD;
                    sqlStatement.Where.Append("CustomerTypeID = [@ID]");
                    sqlStatement.Where.addInt("@ID", _iCustomerTypeID);
                }
                global::DG.DB.Connection.ExecuteStatement(sqlStatement, lWhatToDo, false);
                if (lWhatToDo == global::DG.DB.SQLStatement.StatementType.ST_INS)
                {
                    _iCustomerTypeID = lCustomerTypeID;
                }
                global::DG.DB.Connection.CommitTrans(ME_NAME + ".Save", ref bInTransaction);
            }
            finally
            {
                if (bInTransaction)
                {
                    global::DG.DB.Connection.RollbackTrans(ME_NAME + ".Save", bInTransaction);
                }
            }
            return _iCustomerTypeID;
        }

        /// <summary>
        /// IDNull resets the object to a new, active type with no default price level. If the ID
        /// finds no row, every field, including the ID, keeps its earlier value.
        /// </summary>
        public void Load(int pCustomerTypeID)
        {
            string sSQL;
            global::DG.DB.Results rs = null;

            if (pCustomerTypeID == global::DG.DB.Utils.Basic.IDNull)
            {
                _iCustomerTypeID = global::DG.DB.Utils.Basic.IDNull;
                Description = "";
                CustomerType = "";
                Active = true;
                LeasingPassThrough = false;
                DefaultPriceLevelID = global::DG.DB.Utils.Basic.IDNull;
            }
            else
            {
                sSQL = "SELECT CustomerType,Description,Active, DefaultPriceLevelID, LeasingPassThrough FROM ARCustomerTypes WHERE CustomerTypeID = " + pCustomerTypeID.ToString();
                try
                {
                    if (global::DG.DB.Connection.GetResults(sSQL, out rs))
                    {
                        _iCustomerTypeID = pCustomerTypeID;
                        CustomerType = rs.FieldValueString("CustomerType");
                        Description = rs.FieldValueString("Description");
                        Active = rs.FieldValueBool("Active");
                        DefaultPriceLevelID = rs.NZFieldValueInt("DefaultPriceLevelID");
                        LeasingPassThrough = rs.FieldValueBool("LeasingPassThrough");
                    }
                }
                finally
                {
                    global::DG.DB.Connection.CloseResults(rs);
                }
            }
        }

        /// <summary>
        /// Deletes only the ARCustomerTypes row, inside its own transaction.
        /// </summary>
        public static void Delete(int lCustomerTypeID)
        {
            bool bInTransaction = false;
            string sSQL = string.Empty;

            try
            {
                global::DG.DB.Connection.BeginTrans("AR_DeleteCustomerType", ref bInTransaction);
                sSQL = "DELETE FROM ARCustomerTypes WHERE CustomerTypeID = " + lCustomerTypeID.ToString() + "; ";
                global::DG.DB.Connection.Execute(sSQL);
                global::DG.DB.Connection.CommitTrans("AR_DeleteCustomerType", ref bInTransaction);
            }
            finally
            {
                if (bInTransaction)
                {
                    global::DG.DB.Connection.RollbackTrans("AR_DeleteCustomerType", bInTransaction);
                }
            }
        }

        /// <summary>
        /// Looks up a type ID by its CustomerType code through a bound parameter, and returns
        /// IDNull when no row matches. The finally block closes the results even after the early
        /// return.
        /// </summary>
        public static int GetIDForNumber(string sCustomerType)
        {
            global::DG.DB.Results rs = null;
            try
            {
                var sql = new global::DG.DB.SQLString();
                sql.Append(" SELECT CustomerTypeID FROM ARCustomerTypes WHERE CustomerType = [@CustomerType]");
                sql.addString("@CustomerType", sCustomerType);
                if (global::DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    return rs.FieldValueInt("CustomerTypeID");
                }
                return global::DG.DB.Utils.Basic.IDNull;
            }
            finally
            {
                global::DG.DB.Connection.CloseResults(rs);
            }
        }
    }

}
