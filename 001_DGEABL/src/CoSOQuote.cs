/*
 * Represents a sales quote as a business object: its header fields, a CoSOQuoteDetails list of
 * lines and a tax detail set inherited from CoARInvoiceBase. The constructor sets branch and
 * freight tax defaults. Load then either applies new-quote defaults or reads the SOQuotes header
 * row and its SOQuoteDetails lines in one batched query, and in both cases finishes by calling
 * LoadTaxDetails. LoadTaxDetails merges saved tax rows with the tax code's remaining authority and
 * flag pairs into TaxDetails and a parallel Cache of copies. SetForCopy reuses the default logic
 * to prepare a loaded quote for saving as a new one, and Dispose releases the detail and tax
 * collections.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOQuote_NET.CoSOQuote")]
	public class CoSOQuote : CoARInvoiceBase
	{
		private const string ME_NAME = "CoSOQuote";

		public string QuoteNumber { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

        public string PONumber { get; set; } = string.Empty;

        public DateTime ReqDate { get; set; } = Basic.DateNull;

		public int TermID { get; set; } = Basic.IDNull;

		public double TermDiscountRate { get; set; }

		public DateTime TermDiscountDate { get; set; } = Basic.DateNull;

		public DateTime DueDate { get; set; } = Basic.DateNull;

		public int ShipMethodID { get; set; } = Basic.IDNull;

		public int SalesRepID { get; set; } = Basic.IDNull;

		public string MailToName { get; set; } = string.Empty;

        public string MailToAttn { get; set; } = string.Empty;

        public string MailToAddress { get; set; } = string.Empty;

        public string MailToCity { get; set; } = string.Empty;

        public string MailToState { get; set; } = string.Empty;

        public string MailToZip { get; set; } = string.Empty;

        public string MailToCountry { get; set; } = string.Empty;

        public string ShipToName { get; set; } = string.Empty;

        public string ShipToAttn { get; set; } = string.Empty;

        public string ShipToAddress { get; set; } = string.Empty;

        public string ShipToCity { get; set; } = string.Empty;

        public string ShipToState { get; set; } = string.Empty;

        public string ShipToZip { get; set; } = string.Empty;

        public string ShipToCountry { get; set; } = string.Empty;

		public string Remarks { get; set; } = string.Empty;

        public double DiscountRate { get; set; }

		public currency Freight { get; set; } = (currency)0;

		/// <summary>
		/// Bit value of the freight tax flag. The constructor derives it from FreightTaxFlagID
		/// through the tax flags cache, while Load reads both columns from the quote row as stored.
		/// </summary>
		public int FreightTaxFlag { get; set; }

		public int FreightTaxFlagID { get; set; } = Basic.IDNull;

		public int TaxCodeID { get; set; } = Basic.IDNull;

		public int ARBranchID { get; set; } = Basic.IDNull;

		public bool Active { get; set; } = true;

		public DateTime ExpireDate { get; set; } = Basic.DateNull;

		public int OriginationID { get; set; } = Basic.IDNull;

		public int NoteID { get; set; } = Basic.IDNull;

		public int NoteFlag { get; set; }

		public int OrderedByContactID { get; set; } = Basic.IDNull;

		private CoSOQuoteDetails _Details;

		public CoSOQuoteDetails Details
		{
			get
			{
				return _Details;
            }
			set
			{
				_Details = value;
            }
        }
        /// <summary>
        /// Exposes the quote lines to base-class code through IBaseDetails. It reads Details on
        /// each access, so replacing Details, or nulling it in Dispose, is seen there too.
        /// </summary>
        public override IBaseDetails BaseDetails => Details;

        /// <summary>
        /// Fixed transaction type for quotes. The setter throws, so callers must not assign it.
        /// </summary>
        public override int TransactionTypeID
		{
			get
			{
				return 107;
			}

			set
			{
				throw new NotImplementedException("TransactionTypeID Set is not implemented.");
			}
		}

		/// <summary>
		/// The quote number doubles as the reference number, so after SetDefaults this returns the
		/// literal "(Next)".
		/// </summary>
		public override string ReferenceNumber
		{
			get
			{
				return QuoteNumber;
			}
        }

		/// <summary>
		/// Sets defaults that apply before any Load: the default GL branch, an empty line list and
		/// the freight tax flag from the entry settings registry.
		/// </summary>
		public CoSOQuote() : base()
		{
			BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
			Details = new CoSOQuoteDetails();
			FreightTaxFlagID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.TrEntrySettingsDef, "DefaultTaxFlagFreight");
			// Must follow the line above, since the bit value is looked up from FreightTaxFlagID.
			// Load later overwrites both with the stored values.
			FreightTaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(FreightTaxFlagID);
		}

		/// <summary>
		/// Factory used by Load for each detail row. It only constructs a blank detail and does not
		/// add it to Details.
		/// </summary>
		public CoSOQuoteDetail CreateQuoteDetail()
		{
			return new CoSOQuoteDetail();
		}

		/// <summary>
		/// Applies new-quote defaults relative to the server date, not the client clock. With
		/// bIsCopy true, the ship method already on the object is kept. Customer, addresses,
		/// remarks, freight and lines are not touched in either case.
		/// </summary>
		private void SetDefaults(bool bIsCopy)
		{
			DateTime lDateNow = General.GetServerDate();

			// Literal placeholder rather than a real number; ReferenceNumber returns it as well.
			QuoteNumber = "(Next)";
			// Registry values are day offsets: if RequiredDate is 14, ReqDate is the server date
			// plus 14 days. ExpireDate below works the same way with QuoteExpireDate.
			ReqDate = lDateNow.AddDays(Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SalesQtinDef, "RequiredDate"));

			TransDate = lDateNow;
			DueDate = lDateNow;

			if (!bIsCopy)
			{
				ShipMethodID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SalesSettingsDef, "ARShipMethodID");
			}

			ExpireDate = lDateNow.AddDays(Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.SalesQtinDef, "QuoteExpireDate"));

            // Shipping notification options are cleared so a copied quote does not carry over the
            // source quote's notification recipients.
            SendShippingNotificationToOrderByContact = false;
            SendShippingNotifications = false;
            ShippingNotificationAdditionalEmails = String.Empty;

			// Note links are cleared so a copy does not point at the source quote's note.
			NoteID = Basic.IDNull;
			NoteFlag = Basic.IDNull;
		}

		/// <summary>
		/// A QuoteID equal to Basic.IDNull means a new quote. Defaults are applied and no quote
		/// rows are read, but LoadTaxDetails is still called with that id so TaxDetails is created
		/// or emptied.
		/// </summary>
		public void Load(int iQuoteID)
		{
			if (iQuoteID == Basic.IDNull)
			{
				SetDefaults(false);
				LoadTaxDetails(iQuoteID);
				return;
			}

			// Two SELECTs go in one batch. The first result set is the header row; the second is
			// the lines joined to their item for code and description and to an optional ship-to
			// contact, ordered by DetailID so Details keeps entry order.
			SQLString sqlString = new SQLString();
			sqlString.Append("SELECT q.* FROM SOQuotes q WHERE q. QuoteID = [@QuoteID]\r\n");
			sqlString.Append("SELECT qd.*,i.Item, ItemDesc = i.Description, c.Attn ShipToAttention  FROM SOQuoteDetails qd "
				+ " INNER JOIN ICItems i ON i.ItemID = qd.ItemID "
				+ " LEFT JOIN CMContacts c ON c.ContactID = qd.ShipToContactID "
				+ " WHERE QuoteID =[@QuoteID] ORDER BY DetailID ASC");
			sqlString.addInt("@QuoteID", iQuoteID);

			// Header fields are filled only when GetResults returns true; otherwise the properties
			// keep their current values.
			if (Connection.GetResults(sqlString.getSQLString(), out Results resResults))
			{
				QuoteNumber = resResults.FieldValueString("QuoteNumber");
				CustomerID = resResults.NZFieldValueInt("CustomerID");
				BillToID = resResults.NZFieldValueInt("BillToID");
				LocationID = resResults.NZFieldValueInt("LocationID");
				TransDate = resResults.FieldValueDateTime("Date");
				Description = resResults.FieldValueString("Description");
				PONumber = resResults.FieldValueString("PONumber");
				ReqDate = resResults.NZFieldValueDateTime("ReqDate");
				TermID = resResults.NZFieldValueInt("TermID");
				TermDiscountRate = resResults.FieldValueDouble("TermDiscountRate");
				TermDiscountDate = resResults.NZFieldValueDateTime("TermDiscountDate");
				DueDate = resResults.FieldValueDateTime("DueDate");
				ShipMethodID = resResults.NZFieldValueInt("ShipMethodID");
				SalesRepID = resResults.NZFieldValueInt("SalesRepID");
				MailToName = resResults.FieldValueString("MailToName");
				MailToAttn = resResults.FieldValueString("MailToAttn");
				MailToAddress = resResults.FieldValueString("MailToAddress");
				MailToCity = resResults.FieldValueString("MailToCity");
				MailToState = resResults.FieldValueString("MailToState");
				MailToZip = resResults.FieldValueString("MailToZip");
				MailToCountry = resResults.FieldValueString("MailToCountry");
				ShipToName = resResults.FieldValueString("ShipToName");
				ShipToAttn = resResults.FieldValueString("ShipToAttn");
				ShipToAddress = resResults.FieldValueString("ShipToAddress");
				ShipToCity = resResults.FieldValueString("ShipToCity");
				ShipToState = resResults.FieldValueString("ShipToState");
				ShipToZip = resResults.FieldValueString("ShipToZip");
				ShipToCountry = resResults.FieldValueString("ShipToCountry");
				Remarks = resResults.FieldValueString("Remarks");
				DiscountRate = resResults.NZFieldValueDouble("DiscountRate");
				Freight = resResults.FieldValueCurrency("Freight");
				FreightTaxFlag = resResults.NZFieldValueInt("FreightTaxFlag");
				FreightTaxFlagID = resResults.NZFieldValueInt("FreightTaxFlagID");
				TaxCodeID = resResults.NZFieldValueInt("TaxCodeID");
				Taxable = resResults.FieldValueBool("Taxable");
                TaxExemptCodeID = resResults.NZFieldValueInt("TaxExemptCodeID");
				BranchID = resResults.FieldValueInt("BranchID");
				ARBranchID = resResults.FieldValueInt("ARBranchID");
				Active = resResults.FieldValueBool("Active");
				ExpireDate = resResults.NZFieldValueDateTime("ExpirationDate");
				OriginationID = resResults.FieldValueInt("OriginationID");
				NoteID = resResults.NZFieldValueInt("NoteID");
				NoteFlag = resResults.FieldValueInt("NoteFlag");
				OrderedByContactID = resResults.NZFieldValueInt("OrderedByContactID");
                SendShippingNotifications = resResults.FieldValueBool("SendShippingNotifications");
                SendShippingNotificationToOrderByContact = resResults.FieldValueBool("SendShippingNotificationToOrderByContact");
                ShippingNotificationAdditionalEmails= resResults.FieldValueString("ShippingNotificationAdditionalEmails");
			}

			// NextResults moves from the header result set to the line rows. Each row becomes a
			// new detail appended to Details in DetailID order.
			if (resResults.NextResults())
            {
				while (resResults.HasMoreRecords())
                {
					CoSOQuoteDetail soQuoteDetail = CreateQuoteDetail();

					soQuoteDetail.ItemID = resResults.NZFieldValueInt("ItemID");
					soQuoteDetail.Item = resResults.FieldValueString("Item");
					soQuoteDetail.ItemDesc = resResults.FieldValueString("ItemDesc");
					soQuoteDetail.Description = resResults.FieldValueString("Description");
					soQuoteDetail.BackOrdered = resResults.FieldValueDouble("BackOrdered");
					soQuoteDetail.ConvFactor = resResults.FieldValueDouble("ConvFactor");
					soQuoteDetail.Cost = resResults.FieldValueCurrency("Cost");
					soQuoteDetail.DeptID = resResults.NZFieldValueInt("DeptID");
					soQuoteDetail.Discount = resResults.FieldValueDouble("Discount");
					soQuoteDetail.Price = resResults.FieldValueCurrency("Price");
					soQuoteDetail.Quantity = resResults.FieldValueDouble("Quantity");
					soQuoteDetail.Stocked = resResults.FieldValueBool("Stocked");
					soQuoteDetail.TaxFlagID = resResults.NZFieldValueInt("TaxFlagID");
					soQuoteDetail.TaxFlag = resResults.FieldValueInt("TaxFlag");
					soQuoteDetail.UM = resResults.FieldValueString("UM");
					soQuoteDetail.UMID = resResults.NZFieldValueInt("UMID");
					soQuoteDetail.EquipmentID = resResults.NZFieldValueInt("EquipmentID");
					soQuoteDetail.ContractID = resResults.NZFieldValueInt("ContractID");
					soQuoteDetail.Bill = resResults.FieldValueBool("Bill");
					// Stored pricing is written into the line's price manager rather than onto the
					// line itself.
					soQuoteDetail.PriceManager.PriceSourceID = resResults.FieldValueInt("PriceSourceID");
					soQuoteDetail.PriceManager.SystemComputedPrice = resResults.FieldValueCurrency("SystemComputedPrice");
					soQuoteDetail.StockTypeID = resResults.FieldValueInt("StockTypeID");
					soQuoteDetail.ReturnCodeID = resResults.NZFieldValueInt("ReturnCodeID");
					soQuoteDetail.ReturnRemarks = resResults.FieldValueString("ReturnRemarks");
					soQuoteDetail.OverriddenCost = resResults.FieldValueBool("OverriddenCost");
					soQuoteDetail.ShipToContactID = resResults.NZFieldValueInt("ShipToContactId");
					soQuoteDetail.ShipToAttention = resResults.NZFieldValueString("ShipToAttention");
					soQuoteDetail.DetailID = resResults.FieldValueInt("DetailID");
					soQuoteDetail.LineNumber = resResults.NZFieldValueString("LineNumber");
					Details.Add(soQuoteDetail);
                    soQuoteDetail= null;
					resResults.MoveNext();
				}
			}

			// The results are closed before LoadTaxDetails opens its own query.
			Connection.CloseResults(resResults);
			LoadTaxDetails(iQuoteID);
		}

		/// <summary>
		/// Rebuilds TaxDetails for the quote, clearing and reusing an existing collection or
		/// creating a new one. The UNION returns saved SOQuoteTaxDetails rows with their stored
		/// amounts and SaveMe = 1. It also returns each authority and tax flag pair from the
		/// quote's tax code that has no saved row, with zero amounts, DetailType 1 and SaveMe = 0.
		/// For those rows the rate is the flag's override rate when RateType is 1, otherwise the
		/// authority rate.
		/// </summary>
		public void LoadTaxDetails(int iQuoteID)
		{
			if (TaxDetails is null)
            {
				TaxDetails = new CoShTaxDetails();
            }
            else
            {
				TaxDetails.Clear();
            }

			string sTempKey = "";
			string sKey = "";
			SQLString sqlString = new SQLString(@"
SELECT td.TaxAuthorityID, o.TaxCodeID, o.TaxExemptCodeID, td.TaxFlags, td.TaxFlagID, td.DetailType, o.Taxable, a.Description AS [TaxAuthorityDescription], tf.TaxFlag AS [TaxFlagCode], 
td.GLID, td.Rate, td.InvoiceExceptionID, td.ItemUnitExceptionID, td.TaxFlagExceptionID, td.Amount, td.Taxed, td.NonTaxed, CAST(1 AS BIT) [SaveMe]
FROM SOQuoteTaxDetails td
	INNER JOIN SOQuotes o ON o.QuoteID = td.QuoteID
    INNER JOIN ShTaxAuthorities a ON td.TaxAuthorityID = a.TaxAuthorityID
	INNER JOIN ShTaxFlags tf ON tf.TaxFlagID = td.TaxFlagID
WHERE td.QuoteID = [@QuoteID]

UNION

SELECT tcd.TaxAuthorityID, q.TaxCodeID, q.TaxExemptCodeID, tf.BitValue, tf.TaxFlagID, 1, q.Taxable, a.Description AS [TaxAuthorityDescription], tf.TaxFlag AS [TaxFlagCode], 
a.LiabilityGLID [GLID], CASE WHEN atf.RateType = 1 THEN atf.OverrideRate ELSE a.Rate END [Rate], a.InvoiceExceptionID, atf.ItemUnitExceptionID, atf.TaxFlagExceptionID, 0, 0, 0, CAST(0 AS BIT) [SaveMe]
FROM SOQuotes q
	INNER JOIN ShTaxCodeDetails tcd ON tcd.TaxCodeID = q.TaxCodeID
	INNER JOIN ShTaxAuthorities a ON a.TaxAuthorityID = tcd.TaxAuthorityID
	INNER JOIN ShTaxAuthorityTaxFlags atf ON atf.TaxAuthorityID = a.TaxAuthorityID
	INNER JOIN ShTaxFlags tf ON tf.TaxFlagID = atf.TaxFlagID
	LEFT JOIN SOQuoteTaxDetails td ON td.TaxAuthorityID = a.TaxAuthorityID AND td.QuoteID = [@QuoteID] AND td.TaxFlagID = atf.TaxFlagID
WHERE q.QuoteID = [@QuoteID]
	AND td.QuoteID IS NULL
");
			sqlString.addInt("@QuoteID", iQuoteID);

			Connection.ExecuteSQLStringWithRs(sqlString, out Results resResults);

            CoShTaxDetail taxDetail = null;
            CoShTaxDetail aTaxDetail;

			// Rows are grouped by the key from GetKey on a throwaway detail filled with the row's
			// authority, code, flag and type fields. A new stored detail is built only when the
			// key differs from the previous row's, and it takes every value from that first row.
			// For keys A, A, B: row 1 starts detail A, row 2 is skipped, row 3 stores A and starts
			// B, and B is stored after the loop. Only adjacent equal keys merge.
			while (resResults.HasMoreRecords())
            {
				aTaxDetail = new CoShTaxDetail
				{
					TaxAuthorityID = resResults.FieldValueInt("TaxAuthorityID"),
					TaxCodeID = resResults.NZFieldValueInt("TaxCodeID"),
                    TaxExemptCodeID = resResults.NZFieldValueInt("TaxExemptCodeID"),
                    TaxFlags = resResults.FieldValueInt("TaxFlags"),
                    TaxFlagID = resResults.NZFieldValueInt("TaxFlagID"),
                    DetailType = resResults.FieldValueInt("DetailType"),
                    Taxable = resResults.FieldValueBool("Taxable"),
                    TaxAuthorityDescription = resResults.FieldValueString("TaxAuthorityDescription"),
                    TaxFlagCode = resResults.NZFieldValueString("TaxFlagCode"),
                    SaveMe = resResults.NZFieldValueBool("SaveMe")
                };
                sKey = aTaxDetail.GetKey;
				aTaxDetail = null;

				if (sKey != sTempKey)
                {
					if (taxDetail != null)
                    {
						// The finished group is stored under the previous row's key, which is that
						// group's key.
						TaxDetails.Add(taxDetail, sTempKey);
						// Each stored group also gets a copy in Cache, including the last group
						// added below.
						TaxDetails.Cache.Add(taxDetail.CopyOf());
					}

					sTempKey = "";
					taxDetail = new CoShTaxDetail
					{
						LiabilityGLID = resResults.FieldValueInt("GLID"),
						Rate = resResults.FieldValueDouble("Rate"),
						TaxAuthorityID = resResults.FieldValueInt("TaxAuthorityID"),
						TaxCodeID = resResults.NZFieldValueInt("TaxCodeID"),
						TaxExemptCodeID = resResults.NZFieldValueInt("TaxExemptCodeID"),
						TaxFlags = resResults.FieldValueInt("TaxFlags"),
						TaxFlagID = resResults.NZFieldValueInt("TaxFlagID"),
						InvoiceExceptionID = resResults.NZFieldValueInt("InvoiceExceptionID"),
						ItemUnitExceptionID = resResults.NZFieldValueInt("ItemUnitExceptionID"),
						TaxFlagExceptionID = resResults.NZFieldValueInt("TaxFlagExceptionID"),
						Amount = resResults.FieldValueCurrency("Amount"),
						Taxed = resResults.FieldValueCurrency("Taxed"),
						NonTaxed = resResults.FieldValueCurrency("NonTaxed"),
						DetailType = resResults.FieldValueInt("DetailType"),
						Taxable = resResults.FieldValueBool("Taxable"),
						TaxAuthorityDescription = resResults.FieldValueString("TaxAuthorityDescription"),
						TaxFlagCode = resResults.NZFieldValueString("TaxFlagCode"),
						SaveMe = resResults.NZFieldValueBool("SaveMe")
					};
				}

				sTempKey = sKey;
				resResults.MoveNext();
			}

			// Stores the last open group. When the query returned no rows, both keys are still
			// empty and nothing is added.
			if (sTempKey != "" && sKey != "" && taxDetail != null)
            {
				TaxDetails.Add(taxDetail, sKey);
				TaxDetails.Cache.Add(taxDetail.CopyOf());
			}

			Connection.CloseResults(resResults);
		}

		/// <summary>
		/// Prepares an already loaded quote to be saved as a new one. SetDefaults resets number,
		/// dates, notes and notification options but keeps the ship method, lines and other loaded
		/// fields.
		/// </summary>
		public void SetForCopy()
		{
			SetDefaults(bIsCopy: true);
		}

		/// <summary>
		/// The finalizer runs the same Dispose. Because Dispose nulls each collection after
		/// disposing it, a later call skips it.
		/// </summary>
		~CoSOQuote()
		{
			Dispose();
		}

		/// <summary>
		/// Disposes the lines and tax details and then drops both references.
		/// </summary>
		public void Dispose()
		{
			if (Details != null)
			{
				Details.Dispose();
				Details = null;
			}

			if (TaxDetails != null)
			{
				TaxDetails.Dispose();
				TaxDetails = null;
			}
		}
	}
}
