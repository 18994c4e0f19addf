/*
 * Writes sales-order quotes and pickets to the database, and each public method wraps its
 * statements in one transaction that its finally block rolls back if tranOpen is still true on
 * exit. SO_PostQuote and SO_UpdateQuote both go through SO_SaveQuote. That method inserts or
 * updates the SOQuotes header, rewrites the SOQuoteDetails and SOQuoteTaxDetails rows from the
 * quote object, then runs the SO_PostQuote procedure. SO_DeleteQuote removes the child rows before
 * the header. SO_PostPicket opens one picket per sales-order ID under a shared batch, and
 * SO_VoidPicket closes a picket through a stored procedure.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	internal class SOLibrary
	{
        //Module name used for error handling
        private const string ME_NAME = "SOLibrary";

        /// <summary>
        /// Passing 0 as the ID makes SO_SaveQuote take its insert path, so the value returned is
        /// the newly generated QuoteID.
        /// </summary>
        public static int SO_PostQuote(CoSOQuote q)
		{
			return SO_SaveQuote(0, q);
		}

        /// <summary>
        /// An lQuoteID of 0 or below inserts a new quote, and a positive ID updates that quote. In
        /// both cases every detail and tax-detail row is written fresh, so the object's collections
        /// replace whatever was stored. The single SQLStatement ss is reused: it is filled for the
        /// header first, then Reset for each detail and tax row.
        /// </summary>
        private static int SO_SaveQuote(int lQuoteID, CoSOQuote q)
		{
			Command cmd = null;
			bool tranOpen = false;
			int i = 0;
			int lCounter = 0;
			SQLStatement ss = null;

			try
			{
				// The header columns are collected before the insert/update branch; the insert
				// path adds the key, number and creator, and the update path adds LastUpdate and a
				// WHERE clause.
				ss = new SQLStatement();
				ss.Reset("SOQuotes");
				ss.addZNInt("CustomerID", q.CustomerID);
				ss.addZNInt("BillToID", q.BillToID);
				ss.addZNInt("LocationID", q.LocationID);
				ss.addDate("Date", q.TransDate);
				ss.addString("Description", q.Description);
				ss.addString("PONumber", q.PONumber);
				ss.addZNDate("ReqDate", q.ReqDate);
				ss.addZNInt("TermID", q.TermID);
				ss.addDouble("TermDiscountRate", q.TermDiscountRate);
				// With a zero term discount rate, the discount date is stored as Basic.DateNull
				// whatever date the quote carries.
				if (q.TermDiscountRate != 0)
				{
					ss.addZNDateTime("TermDiscountDate", q.TermDiscountDate);
				}
				else
				{
					ss.addZNDateTime("TermDiscountDate", Basic.DateNull);
				}
				ss.addDate("DueDate", q.DueDate);
				ss.addZNInt("ShipMethodID", q.ShipMethodID);
				ss.addZNInt("SalesRepID", q.SalesRepID);
				ss.addString("MailToAttn", q.MailToAttn);
				ss.addString("MailToName", q.MailToName);
				ss.addString("MailToAddress", q.MailToAddress);
				ss.addString("MailToCity", q.MailToCity);
				ss.addString("MailToState", q.MailToState);
				ss.addString("MailToZip", q.MailToZip);
				ss.addString("MailToCountry", q.MailToCountry);
				ss.addString("ShipToName", q.ShipToName);
				ss.addString("ShipToAttn", q.ShipToAttn);
				ss.addString("ShipToAddress", q.ShipToAddress);
				ss.addString("ShipToCity", q.ShipToCity);
				ss.addString("ShipToState", q.ShipToState);
				ss.addString("ShipToZip", q.ShipToZip);
				ss.addString("ShipToCountry", q.ShipToCountry);
				ss.addString("Remarks", q.Remarks);
				ss.addDouble("DiscountRate", q.DiscountRate);
				// Freight is rounded with Numeric.RoundCurrency before it is stored; the detail
				// Price and Cost below are stored as given.
				ss.addCurrency("Freight", Numeric.RoundCurrency(q.Freight));
				ss.addZNInt("FreightTaxFlag", q.FreightTaxFlag);
				ss.addZNInt("FreightTaxFlagID", q.FreightTaxFlagID);
				ss.addZNInt("TaxCodeID", q.TaxCodeID);
				ss.addBool("Taxable", q.Taxable);
				ss.addZNInt("TaxExemptCodeID", q.TaxExemptCodeID);
				ss.addInt("BranchID", q.BranchID);
				ss.addInt("ARBranchID", q.ARBranchID);
				ss.addBool("Active", q.Active);
				ss.addZNDate("ExpirationDate", q.ExpireDate);
				ss.addInt("OriginationID", q.OriginationID);
				ss.addZNInt("OrderedByContactID", q.OrderedByContactID);
				ss.addZNInt("NoteID", q.NoteID);
				ss.addInt("NoteFlag", q.NoteFlag);
				ss.addString("UpdatorID", Common.AppUserName);
				ss.addBool("SendShippingNotifications", q.SendShippingNotifications);
				ss.addBool("SendShippingNotificationToOrderByContact", q.SendShippingNotificationToOrderByContact);
				ss.addString("ShippingNotificationAdditionalEmails", q.ShippingNotificationAdditionalEmails);

				bool bSaveDetails = false;
				bSaveDetails = lQuoteID <= 0;

				// The transaction begins only after the header statement is assembled; tranOpen is
				// the flag the finally block checks.
				Connection.BeginTrans("SO_SaveQuote", ref tranOpen);

				Results rs = null;
				bool go = false;
				SQLString sq = null;

				SQLStatement sa = null;

				//If a new transaction, regenerate our key if "Next"

				if (bSaveDetails)
				{
					//Generate and assign newer key if wanted
					if (Consts.IsNextRegCounterKey(q.QuoteNumber))
					{
						// When Consts.IsNextRegCounterKey flags the quote number, a new number is
						// drawn from the SO registry counter and checked against SOQuotes. The
						// loop repeats until the existence query returns false, so a number
						// already in use is skipped and another one is drawn.
						go = true;
						sq = new SQLString();
						sq.Append("SELECT 1 FROM SOQuotes WHERE QuoteNumber = [@QuoteNumber]");
						while (go)
						{
							q.QuoteNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "QuoteNumber");
							// Parameters are cleared on each pass so that only the current
							// candidate number is bound.
							sq.ResetParams();
							sq.addString("@QuoteNumber", q.QuoteNumber);
							if (!Connection.ExecuteSQLStringWithRs(sq, out rs))
							{
								go = false;
							}
							// Results are closed on every pass, including the pass that ends the
							// loop.
							Connection.CloseResults(rs);
						}
						sq = null;
					}

					//Grab a new record/key
					lQuoteID = Core.GetCounter(ss.TableName, "QuoteID");

					//Fill in remaining fields
					ss.addInt("QuoteID", lQuoteID);
					// QuoteNumber and CreatorID are added only on insert, so the update path never
					// changes the quote's key, number or creator.
					ss.addString("QuoteNumber", q.QuoteNumber);
					ss.addString("CreatorID", Common.AppUserName);

					//Execute
					Connection.ExecuteStatement(ss);
				}
				else
				{
					//Delete existing detail rows

					sa = new SQLStatement();
					// On update the existing detail and tax-detail rows are deleted first, because
					// the loops below insert every row again with DetailIDs starting at 1; without
					// this step the old rows would remain alongside the new ones.
					sa.Reset("SOQuoteDetails");
					sa.Where.Append("QuoteID = [@QuoteID]");
					sa.Where.addInt("@QuoteID", lQuoteID);
					Connection.ExecuteStatement(sa, SQLStatement.StatementType.Delete);

					sa.Reset("SOQuoteTaxDetails");
					sa.Where.Append("QuoteID = [@QuoteID]");
					sa.Where.addInt("@QuoteID", lQuoteID);
					Connection.ExecuteStatement(sa, SQLStatement.StatementType.Delete);

					sa = null;

					//Add udpated fields (note also that date updated will always be now)
					ss.addPreparedString("LastUpdate", "GETDATE()");
					// The header update is limited by the QuoteID parameter, and LastUpdate is set
					// by the server's GETDATE() rather than by a client value.
					ss.Where.Append("QuoteID = [@QuoteID]");
					ss.Where.addInt("@QuoteID", lQuoteID);
					Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update);
				}

				System.Collections.Generic.Dictionary<string, int> idLookup = new System.Collections.Generic.Dictionary<string, int>();

				// An empty Details list writes no detail rows; on update the old rows are still
				// gone.
				for (i = 0; i < q.Details.Count; i++)
				{
					ss.Reset("SOQuoteDetails");
					ss.addInt("QuoteID", lQuoteID);
					// DetailID is reassigned from list position, so the third line gets 3, and the
					// value is written back into the quote object so the caller sees the stored
					// IDs.
					q.Details[i].DetailID = i + 1;
					ss.addInt("DetailID", q.Details[i].DetailID);
					ss.addZNInt("ItemID", q.Details[i].ItemID);
					ss.addString("Description", q.Details[i].Description);
					ss.addDouble("Quantity", q.Details[i].Quantity);
					ss.addInt("UMID", q.Details[i].UMID);
					ss.addString("UM", q.Details[i].UM);
					ss.addDouble("ConvFactor", q.Details[i].ConvFactor);
					ss.addCurrency("Price", q.Details[i].Price);
					ss.addDouble("Discount", q.Details[i].Discount);
					ss.addBool("Bill", q.Details[i].Bill);
					ss.addBool("Stocked", q.Details[i].Stocked);

					ss.addZNInt("DeptID", q.Details[i].DeptID);
					ss.addZNInt("TaxFlagID", q.Details[i].TaxFlagID);
					ss.addInt("TaxFlag", q.Details[i].TaxFlag);
					ss.addZNInt("EquipmentID", q.Details[i].EquipmentID);
					ss.addZNInt("ContractID", q.Details[i].ContractID);
					ss.addCurrency("Cost", q.Details[i].Cost);
					ss.addDouble("BackOrdered", q.Details[i].BackOrdered);

					//Pricing fields
					ss.addInt("PriceSourceID", q.Details[i].PriceManager.PriceSourceID);
					ss.addCurrency("SystemComputedPrice", q.Details[i].PriceManager.SystemComputedPrice);

					ss.addInt("StockTypeID", q.Details[i].StockTypeID);
					ss.addZNInt("ReturnCodeID", q.Details[i].ReturnCodeID);
					ss.addString("ReturnRemarks", q.Details[i].ReturnRemarks);
					ss.addBool("OverriddenCost", q.Details[i].OverriddenCost);
					ss.addZNInt("ShipToContactID", q.Details[i].ShipToContactID);
					ss.addZNString("LineNumber", q.Details[i].LineNumber);

					ss.addString("CreatorID", Common.AppUserName);
					ss.addString("UpdatorID", Common.AppUserName);
					// Each line row is inserted before its price is saved.
					Connection.ExecuteStatement(ss);

					//If pricing manager suggested there are price changes/additions that need to be made, then secede
					//these to the pricing manager to make changes happen accordingly.
					if (q.Details[i].PriceManager.SetToSave)
					{
						// Only lines whose price manager has SetToSave set call SavePrice, and
						// they pass the line's Price as stored above.
						q.Details[i].PriceManager.SavePrice(q.Details[i].Price);
					}
				}

				// A null TaxDetails collection writes no tax rows.
				if (q.TaxDetails != null)
				{
					for (i = 0; i < q.TaxDetails.Count; i++)
					{
						if (q.TaxDetails[i].SaveMe)
						{
							// Tax DetailIDs count only the entries being saved: with three tax
							// details where the second has SaveMe false, the rows get DetailIDs 1
							// and 2.
							lCounter = lCounter + 1;
							ss.Reset("SOQuoteTaxDetails");
							ss.addInt("QuoteID", lQuoteID);
							ss.addInt("DetailID", lCounter);
							ss.addInt("TaxAuthorityID", q.TaxDetails[i].TaxAuthorityID);
							ss.addDouble("Rate", q.TaxDetails[i].Rate);
							ss.addInt("TaxFlags", q.TaxDetails[i].TaxFlags);
							ss.addZNInt("TaxFlagID", q.TaxDetails[i].TaxFlagID);
							ss.addZNInt("InvoiceExceptionID", q.TaxDetails[i].InvoiceExceptionID);
							ss.addZNInt("ItemUnitExceptionID", q.TaxDetails[i].ItemUnitExceptionID);
							ss.addZNInt("TaxFlagExceptionID", q.TaxDetails[i].TaxFlagExceptionID);
							ss.addCurrency("Amount", q.TaxDetails[i].Amount);
							// UnShipped starts out equal to the tax Amount.
							ss.addCurrency("UnShipped", q.TaxDetails[i].Amount);
							ss.addInt("GLID", q.TaxDetails[i].LiabilityGLID);
							ss.addCurrency("Taxed", q.TaxDetails[i].Taxed);
							ss.addCurrency("NonTaxed", q.TaxDetails[i].NonTaxed);
							ss.addInt("DetailType", q.TaxDetails[i].DetailType);
							ss.addString("CreatorID", Common.AppUserName);
							ss.addString("UpdatorID", Common.AppUserName);
							Connection.ExecuteStatement(ss);
						}
					}
				}

				ss = null;

				//Post to Sales Order with QuoteID parameter
				cmd = new Command();
				// The procedure runs after all rows are written and before the commit; the 1
				// matches the single parameter added.
				cmd.SetProcedure("SO_PostQuote", 1);
				cmd.AddID("@vi_QuoteID", lQuoteID);
				Connection.ExecuteCommand(cmd);
				cmd = null;

				Connection.CommitTrans("SO_SaveQuote", ref tranOpen);

				return lQuoteID;
			}
			finally
			{
				// Rolls back when tranOpen is still true on exit, for example when any step above
				// throws before CommitTrans.
				if (tranOpen)
				{
					Connection.RollbackTrans("SO_SaveQuote", tranOpen);
				}
			}
		}

		/// <summary>
		/// Whether a quote is inserted or updated depends only on lQuoteID, so a value of 0 or
		/// below inserts a new quote; the returned ID is discarded.
		/// </summary>
		public static void SO_UpdateQuote(int lQuoteID, CoSOQuote q)
		{
			SO_SaveQuote(lQuoteID, q);
		}

		/// <summary>
		/// SOQuoteDetails and SOQuoteTaxDetails rows are removed before the SOQuotes header, all
		/// inside one transaction, so a failure part-way through is rolled back.
		/// </summary>
		public static void SO_DeleteQuote(int lQuoteID)
		{
			string sSQL = String.Empty;
			bool tranOpen = false;
			try
			{
				Connection.BeginTrans("SO_DeleteQuote", ref tranOpen);

				sSQL = "DELETE FROM SOQuoteDetails WHERE QuoteID = " + lQuoteID.ToString();
				Connection.Execute(sSQL);
				sSQL = "DELETE FROM SOQuoteTaxDetails WHERE QuoteID = " + lQuoteID.ToString();
				Connection.Execute(sSQL);
				sSQL = "DELETE FROM SOQuotes WHERE QuoteID = " + lQuoteID.ToString();
				Connection.Execute(sSQL);

				Connection.CommitTrans("SO_DeleteQuote", ref tranOpen);
			}
			finally
			{
				if (tranOpen)
				{
					Connection.RollbackTrans("SO_DeleteQuote", tranOpen);
				}
			}
		}

		//Places each given SO on a picket associated with the given batch.
		public static int SO_PostPicket(ref string strPicketNumber, CoLongs lSOIDs, int lWarehouseID, ref string strBatch, System.DateTime dt)
		{
			// Returns the PicketID of the last picket opened, or 0 when lSOIDs is empty. strBatch
			// and strPicketNumber are ref parameters, so the caller sees the values this method
			// leaves in them.
			int lPicketID = 0;
			Command cmd = null;
			bool tranOpen = false;
			bool go = false;
			Results rs = null;
            string sSQL = string.Empty;

			try
			{

				Connection.BeginTrans("SO_PostPicket", ref tranOpen);

				//Generate and assign newer batch numbers if wanted
				if (Consts.IsNextRegCounterKey(strBatch))
				{
					// The batch is drawn once, before the loop, so every picket opened in this
					// call shares one batch, which is passed back through strBatch. Draws repeat
					// until no SOPickets row has that batch.
					go = true;
					while (go)
					{
						strBatch = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "B");
						sSQL = "SELECT 1 FROM SOPickets WHERE Batch = " + Basic.SQLQuotedString(strBatch);
						if (!Connection.GetResults(sSQL, out rs))
						{
							go = false;
						}
						Connection.CloseResults(rs);
					}
				}

				//Generate and assign new picket numbers if wanted - one for each SO
				for (int i = 0; i < lSOIDs.Count; i++)
				{
					// The picket number is checked once for each sales order, so every flagged
					// number is drawn and tested for uniqueness against SOPickets; a number that
					// is not flagged is used as given for the first sales order.
					if (Consts.IsNextRegCounterKey(strPicketNumber))
					{
						go = true;
						while (go)
						{
							strPicketNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SO, "P");
							sSQL = "SELECT 1 FROM SOPickets WHERE PicketNumber = " + Basic.SQLQuotedString(strPicketNumber);
							if (!Connection.GetResults(sSQL, out rs))
							{
								go = false;
							}
							Connection.CloseResults(rs);
						}
					}

					cmd = new Command();
					// The 7 matches the seven parameters added below, including the output
					// PicketID.
					cmd.SetProcedure("SO_OpenPicket", 7);
					cmd.AddString("@vs_UserID", Common.AppUserName, 8);
					cmd.AddString("@vs_PicketNumber", strPicketNumber, 15);
					cmd.AddID("@vi_SOID", lSOIDs[i]);
					cmd.AddID("@vi_WarehouseID", lWarehouseID);
					cmd.AddString("@vs_Batch", strBatch, 15);
					cmd.AddDate("@vd_Date", dt);
					cmd.AddID("@ri_PicketID", 0, Command.ParameterDirection.OutputResult);
					Connection.ExecuteCommand(cmd);

					// Each iteration overwrites lPicketID, so only the last picket's ID survives
					// the loop.
					lPicketID = cmd.ParameterID("@ri_PicketID");
					cmd = null;

					// After each sales order the number is set to the literal "(Next)", so later
					// orders never reuse a number supplied by the caller, and the caller gets
					// "(Next)" back rather than a picket number.
					strPicketNumber = "(Next)";
				}

				Connection.CommitTrans("SO_PostPicket", ref tranOpen);
				return lPicketID;
			}
			finally
			{
				if (tranOpen)
				{
					Connection.RollbackTrans("SO_PostPicket", tranOpen);
				}
				// Also closes rs, which may still hold the results of the last uniqueness check.
				Connection.CloseResults(rs);
			}
		}

		//Closes the given picket.
		public static void SO_VoidPicket(int lPicketID)
		{
			Command cmd = null;
			bool tranOpen = false;

			try
			{

				Connection.BeginTrans("SO_VoidPicket", ref tranOpen);

				cmd = new Command();
				// Closing is done by SO_ClosePicket with status "C" and the current user; the 3
				// matches the three parameters added.
				cmd.SetProcedure("SO_ClosePicket", 3);
				cmd.AddString("@vs_UserID", Common.AppUserName, 8);
				cmd.AddID("@vi_PicketID", lPicketID);
				cmd.AddString("@vs_Status", "C", 2);
				Connection.ExecuteCommand(cmd);
				cmd = null;


				Connection.CommitTrans("SO_VoidPicket", ref tranOpen);
			}
			finally
			{
				if (tranOpen)
				{
					Connection.RollbackTrans("SO_VoidPicket", tranOpen);
				}
			}
		}
	}
}
