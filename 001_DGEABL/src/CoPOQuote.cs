/*
 * Holds one purchase quote header with its ship-to address and a list of line details, and moves
 * it to and from the POQuotes and POQuoteDetails tables. Load fills the header, then appends one
 * detail for each POQuoteDetails row joined to its ICItems row. Save computes the header total
 * from the details and writes the header as an insert or update. In the same transaction it
 * replaces all detail rows, and only after that does it record a new QuoteID on the object. Delete
 * removes a quote's details and header in one transaction, and QuoteID, set only by Load and Save,
 * decides whether Save inserts or updates.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using static DG.Environment.Common;
using DG.Utils;
namespace DG.EA.BL
{
	/// <summary>
	/// '@(#) POQuote.cls 1.2 (12/30/98)
	/// </summary>
	/// <remarks>
	/// Internal Details
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user
	/// </remarks>
	[ProgId("CoPOQuote_NET.CoPOQuote")]
	public class CoPOQuote : global::DG.EA.BL.IShipTo
	{
		/// <summary>
		/// IDNull means the quote is not yet stored; Save inserts while it holds IDNull and updates
		/// the matching row otherwise.
		/// </summary>
		private int _lQuoteID = DG.DB.Utils.Basic.IDNull;
		private CoPOQuoteDetails _Details;
		private const string ME_NAME = "CoPOQuote";
        /// <summary>
        /// Backing fields for the IShipTo members; Load reads and Save writes them through the
        /// ShipTo columns alongside the other header values.
        /// </summary>
        private int _nShipToTypeID = DG.DB.Utils.Basic.IDNull;
        private int _nShipToID = DG.DB.Utils.Basic.IDNull;
        private string _strShipToAttn = string.Empty;
        private string _strShipToName = string.Empty;
        private string _strShipToAddress = string.Empty;
        private string _strShipToCity = string.Empty;
        private string _strShipToState = string.Empty;
        private string _strShipToZip = string.Empty;
        private string _strShipToCountry = string.Empty;

        /// <summary>
        /// Quote number
        /// </summary>
        public string QuoteNumber { get; set; } = "(Next)";
        /// <summary>
        /// Vendor ID
        /// </summary>
        public int VendorID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Transaction date
        /// </summary>
        public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Branch ID
        /// </summary>
        public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Required date
        /// </summary>
        public DateTime ReqDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Term ID
        /// </summary>
        public int TermID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Reply date
        /// </summary>
        public DateTime ReplyDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Ship method ID
        /// </summary>
        public int ShipMethodID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Purchaser ID
        /// </summary>
        public int PurchaserID { get; set; } = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Order to name
        /// </summary>
        public string OrderToName { get; set; } = string.Empty;
        /// <summary>
        /// Order to address
        /// </summary>
        public string OrderToAddress { get; set; } = string.Empty;
        /// <summary>
        /// Order to city
        /// </summary>
        public string OrderToCity { get; set; } = string.Empty;
        /// <summary>
        /// Order to state
        /// </summary>
        public string OrderToState { get; set; } = string.Empty;
        /// <summary>
        /// Order to zip
        /// </summary>
        public string OrderToZip { get; set; } = string.Empty;
        /// <summary>
        /// Order to country
        /// </summary>
        public string OrderToCountry { get; set; } = string.Empty;
        /// <summary>
        /// Remarks
        /// </summary>
        public string Remarks { get; set; } = string.Empty;
        /// <summary>
        /// Active flag
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>
        /// Note ID
        /// </summary>
        public int NoteID { get; set; } = DG.DB.Utils.Basic.IDNull;

		#region "IShipTo Implement"
		/// <summary>
		/// The type of (Used by reports)
		/// </summary>
		public int ShipToTypeID { get { return _nShipToTypeID; } set { _nShipToTypeID = value; } }
		public int ShipToID { get { return _nShipToID; } set { _nShipToID = value; } }
		public string ShipToAttn { get { return _strShipToAttn; } set { _strShipToAttn = value; } }
		public string ShipToName { get { return _strShipToName; } set { _strShipToName = value; } }
		public string ShipToAddress { get { return _strShipToAddress; } set { _strShipToAddress = value; } }
		public string ShipToCity { get { return _strShipToCity; } set { _strShipToCity = value; } }
		public string ShipToState { get { return _strShipToState; } set { _strShipToState = value; } }
		public string ShipToZip { get { return _strShipToZip; } set { _strShipToZip = value; } }
		public string ShipToCountry { get { return _strShipToCountry; } set { _strShipToCountry = value; } }
		#endregion
        // <summary>
        // Details
        // </summary>
        public CoPOQuoteDetails Details
		{
			// Creates an empty list on first read, so callers never see null through this getter;
			// a null assigned through the setter is replaced by a new empty list on the next read.
			get
			{ 		if (_Details == null)
					_Details = new CoPOQuoteDetails();
				return _Details;	}
			set {_Details = value;}
		}
        /// <summary>
        /// Note flag for UI
        /// </summary>
        public int NoteFlag { get; set; }

        // <summary>
        // Calculates totals for this PO
        // </summary>
        // <param name="curDetailTotal"> A 'by reference' variable, for performance reasons.</param>
        private void CalcTotals(ref DG.DB.currency curDetailTotal)
        {
            // The total is reset before summing, so whatever value the caller passes in is
            // discarded.
            curDetailTotal = 0;
            for (int i = 0; i < Details.Count; i++)
            {
                // Each line adds Quantity times Price, reduced by the fractional Discount, plus
                // Freight; for example Quantity 2, Price 10.00, Discount 0.1 and Freight 5.00 give
                // 2 × 10 × 0.9 + 5 = 23.00.
                curDetailTotal = curDetailTotal + (DG.DB.currency)(Details[i].Quantity * (double)Details[i].Price * (1 - Details[i].Discount)) + Details[i].Freight;
            }
        }

        // <summary>
        // Returns CoPOQuoteDetail
        // </summary>
        // <returns></returns>
        public CoPOQuoteDetail CreateQuoteDetail()
        {
            // Returns a new, empty detail that is not yet in Details; the caller must Add it for
            // Save to store it.
            return new CoPOQuoteDetail();
        }

        /// <summary>
        /// Read-only; it changes only when Load finds a header row or Save inserts a new quote.
        /// </summary>
        public int QuoteID
        {
            get { return _lQuoteID; }
        }

        public void Load(int lQuoteID)
        {
            Results m_rs = null;
            string strSQL = string.Empty;
            CoPOQuoteDetail m_Detail = null;

            // An IDNull argument does nothing at all, leaving every property as it was.
            if (lQuoteID != DG.DB.Utils.Basic.IDNull)
            {
                strSQL = "SELECT * FROM POQuotes WHERE QuoteID = " + lQuoteID.ToString();
                if (Connection.GetResults(strSQL, out m_rs))
                {
                    // The ID is taken only when GetResults finds the header row; if none is found
                    // the quote stays unsaved and its properties are untouched, yet the detail
                    // query below still runs.
                    _lQuoteID = lQuoteID;
                    QuoteNumber = m_rs.FieldValueString("QuoteNumber");
                    VendorID = m_rs.FieldValueInt("VendorID");
                    BranchID = m_rs.FieldValueInt("BranchID");
                    TransDate = m_rs.FieldValueDateTime("Date");
                    Description = m_rs.FieldValueString("Description");
                    // The NZ readers are used for the columns that Save writes through addZN
                    // methods, and for ReplyDate, which Save writes with a fallback date; the
                    // other columns use the plain readers.
                    ReqDate = m_rs.NZFieldValueDateTime("ReqDate");
                    TermID = m_rs.NZFieldValueInt("TermID");
                    ReplyDate = m_rs.NZFieldValueDateTime("ReplyDate");
                    ShipMethodID = m_rs.NZFieldValueInt("ShipMethodID");
                    PurchaserID = m_rs.NZFieldValueInt("PurchaserID");
                    OrderToName = m_rs.FieldValueString("OrderToName");
                    OrderToAddress = m_rs.FieldValueString("OrderToAddress");
                    OrderToCity = m_rs.FieldValueString("OrderToCity");
                    OrderToState = m_rs.FieldValueString("OrderToState");
                    OrderToZip = m_rs.FieldValueString("OrderToZip");
                    OrderToCountry = m_rs.FieldValueString("OrderToCountry");
                    ShipToTypeID = m_rs.NZFieldValueInt("ShipToTypeID");
                    ShipToID = m_rs.NZFieldValueInt("ShipToID");
                    ShipToName = m_rs.FieldValueString("ShipToName");
                    ShipToAttn = m_rs.FieldValueString("ShipToAttn");
                    ShipToAddress = m_rs.FieldValueString("ShipToAddress");
                    ShipToCity = m_rs.FieldValueString("ShipToCity");
                    ShipToState = m_rs.FieldValueString("ShipToState");
                    ShipToZip = m_rs.FieldValueString("ShipToZip");
                    ShipToCountry = m_rs.FieldValueString("ShipToCountry");
                    Remarks = m_rs.FieldValueString("Remarks");
                    Active = m_rs.FieldValueBool("Active");
                    NoteID = m_rs.NZFieldValueInt("NoteID");
                    NoteFlag = m_rs.FieldValueInt("NoteFlag");
                }
                Connection.CloseResults(m_rs);

                // The join on ICItems supplies the item code and item description for each line; a
                // detail row whose ItemID has no ICItems row is not returned and so is not loaded.
                strSQL = "SELECT qd.*, i.Item, ItemDesc = i.Description FROM POQuoteDetails qd, ICItems i WHERE qd.QuoteID = " + lQuoteID.ToString() + "  AND qd.ItemID = i.ItemID";

                if (Connection.GetResults(strSQL, out m_rs))
                {
                    // Each result row becomes one detail; the query has no ORDER BY, so Details
                    // follows the order in which the database returns the rows.
                    while (m_rs.HasMoreRecords())
                    {
                        m_Detail = CreateQuoteDetail();
                        m_Detail.ItemID = m_rs.FieldValueInt("ItemID");
                        m_Detail.Item = m_rs.FieldValueString("Item");
                        m_Detail.ItemDesc = m_rs.FieldValueString("ItemDesc");
                        m_Detail.Description = m_rs.FieldValueString("Description");
                        m_Detail.Quantity = m_rs.FieldValueDouble("Quantity");
                        m_Detail.UM = m_rs.FieldValueString("UM");
                        m_Detail.ConvFactor = m_rs.FieldValueDouble("ConvFactor");
                        m_Detail.Price = m_rs.FieldValueCurrency("Price");
                        m_Detail.Discount = m_rs.FieldValueDouble("Discount");
                        m_Detail.Freight = m_rs.FieldValueCurrency("Freight");
                        m_Detail.Stocked = m_rs.FieldValueBool("Stocked");
                        // Details are appended without clearing the list first, so Load expects an
                        // instance whose Details are still empty.
                        this.Details.Add(m_Detail);
                        m_Detail = null;
                        m_rs.MoveNext();
                    }
                }
                Connection.CloseResults(m_rs);
            }
        }

        public void Delete(int lQuoteID)
        {
            bool success = false;
            string strSQL = string.Empty;

            try
            {
                // Details are deleted before the header in one batch inside a single transaction,
                // so both deletions are committed together.
                Connection.BeginTrans("CoPOQuoteDelete", ref success);

                strSQL = "DELETE FROM POQuoteDetails WHERE QuoteID = " + lQuoteID.ToString();
                strSQL = strSQL + "\r\nDELETE FROM POQuotes WHERE QuoteID = " + lQuoteID.ToString();

                Connection.Execute(strSQL);
                Connection.CommitTrans("CoPOQuoteDelete", ref success);
            }
            finally
            {
                if (success)
                {
                    Connection.RollbackTrans("CoPOQuoteDelete", success);
                }
            }
        }

        public int Save()
        {
            bool success = false;
            try
            {
                DG.DB.currency curTotal = 0;
                Results m_rs = null;
                bool find_next = false;
                int lQuoteID = DG.DB.Utils.Basic.IDNull;
                SQLStatement m_SQLStmt = null;
                SQLString m_SQLStr = null;
                // The total is computed before the transaction opens, from Details as they stand
                // at this moment.
                CalcTotals(ref curTotal);

                Connection.BeginTrans("CoPOQuoteSave", ref success);
                m_SQLStmt = new SQLStatement();
                m_SQLStmt.Reset("POQuotes");
                m_SQLStmt.addInt("VendorID", VendorID);
                m_SQLStmt.addInt("BranchID", BranchID);
                m_SQLStmt.addDateTime("Date", TransDate);
                m_SQLStmt.addString("Description", Description);
                m_SQLStmt.addZNDateTime("ReqDate", ReqDate);
                m_SQLStmt.addZNInt("TermID", TermID);
                // A null ReplyDate is written as SqlDateTime.MinValue, the smallest value a SQL
                // Server datetime column accepts, rather than as a database null.
                m_SQLStmt.addDateTime("ReplyDate", (!DG.DB.Utils.Basic.IsDateNull(this.ReplyDate)) ? this.ReplyDate : System.Data.SqlTypes.SqlDateTime.MinValue.Value);
                m_SQLStmt.addZNInt("ShipMethodID", ShipMethodID);
                m_SQLStmt.addZNInt("PurchaserID", PurchaserID);
                m_SQLStmt.addString("OrderToName", OrderToName);
                m_SQLStmt.addString("OrderToAddress", OrderToAddress);
                m_SQLStmt.addString("OrderToCity", OrderToCity);
                m_SQLStmt.addString("OrderToState", OrderToState);
                m_SQLStmt.addString("OrderToZip", OrderToZip);
                m_SQLStmt.addString("OrderToCountry", OrderToCountry);
                m_SQLStmt.addZNInt("ShipToTypeID", ShipToTypeID);
                m_SQLStmt.addZNInt("ShipToID", ShipToID);
                m_SQLStmt.addString("ShipToAttn", ShipToAttn);
                m_SQLStmt.addString("ShipToName", ShipToName);
                m_SQLStmt.addString("ShipToAddress", ShipToAddress);
                m_SQLStmt.addString("ShipToCity", ShipToCity);
                m_SQLStmt.addString("ShipToState", ShipToState);
                m_SQLStmt.addString("ShipToZip", ShipToZip);
                m_SQLStmt.addString("ShipToCountry", ShipToCountry);
                m_SQLStmt.addString("Remarks", Remarks);
                // Total is the sum from CalcTotals, so it equals the sum of the Amount values
                // written for the lines below.
                m_SQLStmt.addCurrency("Total", curTotal);
                m_SQLStmt.addBool("Active", Active);
                m_SQLStmt.addZNInt("NoteID", NoteID);
                m_SQLStmt.addInt("NoteFlag", NoteFlag);
                // UpdatorID is written on the insert path as well as on the update path.
                m_SQLStmt.addString("UpdatorID", AppUserName);

                m_SQLStr = null;
                // New quote: a quote number may be drawn first, then a QuoteID is taken from
                // GetCounter and supplied explicitly in the insert together with CreatorID.
                if (_lQuoteID == DG.DB.Utils.Basic.IDNull)
                {
                    // When QuoteNumber is a next-counter key, counter values are drawn one at a
                    // time until one is not already in POQuotes; the loop stops when the existence
                    // query returns false for the drawn number.
                    if (DG.Utils.Consts.IsNextRegCounterKey(QuoteNumber))
                    {
                        find_next = true;
                        m_SQLStr = new SQLString();
                        m_SQLStr.Append("SELECT 1 FROM POQuotes WHERE QuoteNumber = [@QuoteNumber]");
                        while (find_next)
                        {
                            QuoteNumber = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.kwPOQUOTENUM, "Q");
                            // Validates actual value returned by GetRegCounterEZ
                            m_SQLStr.ResetParams();
                            m_SQLStr.addString("@QuoteNumber", QuoteNumber);

                            if (!Connection.ExecuteSQLStringWithRs(m_SQLStr, out m_rs))
                            {
                                find_next = false;
                            }
                            // Close recordset
                            Connection.CloseResults(m_rs);
                        }
                        m_SQLStr = null;
                    }

                    // The QuoteID comes from a counter rather than from the insert; it is held in
                    // a local and copied to the object only after the commit.
                    lQuoteID = DG.DB.Utils.Core.GetCounter("POQuotes", "QuoteID");
                    m_SQLStmt.addString("QuoteNumber", QuoteNumber);
                    m_SQLStmt.addInt("QuoteID", lQuoteID);
                    m_SQLStmt.addString("CreatorID", AppUserName);
                    Connection.ExecuteStatement(m_SQLStmt, SQLStatement.StatementType.STMT_INSERT, false);
                }
                else
                {
                    // Existing quote: the server sets LastUpdate and QuoteNumber is rewritten,
                    // while CreatorID is left as stored.
                    lQuoteID = _lQuoteID;
                    m_SQLStmt.addPreparedString("LastUpdate", "GETDATE()");
                    m_SQLStmt.addString("QuoteNumber", QuoteNumber);
                    m_SQLStmt.Where.Append("QuoteID = [@QuoteID]");
                    m_SQLStmt.Where.addInt("@QuoteID", _lQuoteID);
                    Connection.ExecuteStatement(m_SQLStmt, SQLStatement.StatementType.STMT_UPDATE);
                }

                // Remove details
                if (_lQuoteID != DG.DB.Utils.Basic.IDNull)
                {
                    m_SQLStmt.Reset("POQuoteDetails");
                    m_SQLStmt.Where.Append("QuoteID=[@QuoteID]");
                    m_SQLStmt.Where.addInt("@QuoteID", _lQuoteID);
                    Connection.ExecuteStatement(m_SQLStmt, SQLStatement.StatementType.STMT_DELETE);
                }
                // Every line is reinserted with a DetailID numbered from 1 in list order, so three
                // details become DetailIDs 1, 2 and 3 whatever IDs they had before; an empty
                // Details list leaves the quote with no lines.
                for (int i = 0; i < Details.Count; i++)
                {
                    m_SQLStmt.Reset("POQuoteDetails");
                    m_SQLStmt.addInt("QuoteID", lQuoteID);
                    m_SQLStmt.addInt("DetailID", i + 1);
                    m_SQLStmt.addInt("ItemID", Details[i].ItemID);
                    m_SQLStmt.addString("Description", Details[i].Description);
                    m_SQLStmt.addDouble("Quantity", Details[i].Quantity);
                    m_SQLStmt.addString("UM", Details[i].UM);
                    m_SQLStmt.addDouble("ConvFactor", Details[i].ConvFactor);
                    m_SQLStmt.addCurrency("Price", Details[i].Price);
                    m_SQLStmt.addDouble("Discount", Details[i].Discount);
                    m_SQLStmt.addCurrency("Freight", Details[i].Freight);
                    m_SQLStmt.addBool("Stocked", Details[i].Stocked);
                    // Amount uses the same formula as CalcTotals, so each stored Amount is that
                    // line's share of the header Total.
                    m_SQLStmt.addCurrency("Amount", (DG.DB.currency)(Details[i].Quantity * (double)Details[i].Price * (1 - Details[i].Discount)) + Details[i].Freight);
                    m_SQLStmt.addString("CreatorID", AppUserName);
                    m_SQLStmt.addString("UpdatorID", AppUserName);
                    Connection.ExecuteStatement(m_SQLStmt, SQLStatement.StatementType.STMT_INSERT, false);
                }

                Connection.CommitTrans("CoPOQuoteSave", ref success);
                // The new ID is stored only after the commit, so a failure before this point
                // leaves the object marked as unsaved and the next Save inserts again.
                if (_lQuoteID == DG.DB.Utils.Basic.IDNull)
                {
                    this._lQuoteID = lQuoteID;
                }
                // Returns the stored QuoteID; for a new quote this is the counter value just
                // assigned.
                return QuoteID;
            }
            finally
            {
                if (success)
                {
                    Connection.RollbackTrans("CoPOQuoteSave", success);
                }
            }
        }




	}
}
