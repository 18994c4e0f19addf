/*
 * Queues automatic billings for a list of contract IDs on a billing date. The IDs are written to a
 * global temp table named for the user and company database, and the stored procedure
 * SC_ContractsBilling reads that table and returns contract rows. The rows are walked in order:
 * consecutive rows sharing bill-to, customer, terms, send and mailing values build up one header
 * in ch, and InsertAutoQBilling is called for each grouped set or single contract. The return
 * value counts inserts that returned an ID other than Basic.IDNull, and a raised command timeout
 * is set back to 240 in the finally block.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;
namespace DG.EA.BL
{
	using DG.Environment;
	internal partial class SCBillings
	{
		/// <summary>
		/// Returns 0 at once for an empty ID list; oProgressListener may be null, which turns off
		/// progress reporting.
		/// </summary>
		public static int SC_InsertAutoQBillings(DateTime dtBilling, int lGLID, List<int> colContractIDs, Consts.enumBilling_Q_Modes qMode, IProgressIndicator oProgressListener, int iSizeOfProgressSteps)
		{
			int num = 0;
			Results r = null;
			CoSCQBilling ch = null;
			CoSCBillingContract cs = null;
			CoSCBillingContracts colContracts = new CoSCBillingContracts();
			CoSCBillingContracts colContractsGrpCyc = new CoSCBillingContracts();
			string SQL;
			int num2 = 0;
			string text;
			string text4;
			int num3;
			bool flag = false;
			bool bGrouEscr = false;
			int num4 = 0;
			DateTime dtExprDate = Basic.DateNull;
			bool flag2 = false;
			int groupedRenewedID = 0;
			int previousContractID = Basic.IDNull;
			if (colContractIDs.Count == 0)
			{
				return num;
			}
			// The registry value is in minutes and becomes seconds; it is applied only above 240,
			// so 5 gives 300 seconds while 4 gives 240 and leaves the timeout as it is.
			num3 = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY_SEARCH, "BillingTimeout");
			num3 *= 60;
			if (num3 > 240)
			{
				flag = true;
				Connection.SetCommandTimeout(num3);
			}
			ch = new CoSCQBilling();
			ch.BillToID = 0;
			ch.CustomerID = 0;
			ch.Description = "";
			ch.GLID = lGLID;
			// The ## prefix makes a global temp table, and spaces are removed so the name stays
			// one token once bracketed; any leftover table with this name is dropped first.
			text4 = ("##SCQBillingContractIDs_" + Basic.PrepareStringSQL(Common.AppUserName.Trim()) + "_" + Basic.PrepareStringSQL(Common.CompanyDatabase.Trim())).Replace(" ", "");
			text = "[" + text4 + "]";
			SQL = "IF EXISTS(SELECT name FROM tempdb..sysobjects WHERE  name = N'" + text4 + "' AND type = 'U') DROP TABLE " + text;
			Connection.Execute(SQL);
			try
			{
				SQL = "CREATE TABLE " + text + " (ContractID INTEGER NOT NULL)";
				Connection.Execute(SQL);
				// num3 starts at 1 and restarts at 1 after each flush, so inserts go out in
				// batches of 100; for 250 IDs, batches run at 100 and 200, and the last 50 are
				// sent by the check after the loop.
				num3 = 1;
				SQL = "";
				for (int i = 0; i < colContractIDs.Count; i++)
				{
					SQL = SQL + "\nINSERT INTO " + text + " (ContractID) Values(" + colContractIDs[i].ToString() + ") ";
					if (num3 == 100)
					{
						Connection.Execute(SQL);
						num3 = 0;
						SQL = "";
					}
					num3++;
				}
				if (SQL.Length > 0)
				{
					Connection.Execute(SQL);
				}
				SQLString sQLString = new SQLString();
				sQLString.Append("EXEC SC_ContractsBilling [@dtBilling], [@tmpTableName]");
				sQLString.addDate("@dtBilling", dtBilling);
				sQLString.addString("@tmpTableName", text);
				_bNoContractBilled = false;
				int num5 = 0;
				bGrouEscr = false;
				bool flag3 = false;
				num2 = 1;
				num4 = 0;
				num3 = 0;
				if (Connection.GetNestedResults(sQLString.getSQLString(), out r))
				{
					int num6 = r.RecordCount();
					int num7 = iSizeOfProgressSteps;
					// When there are more rows than IDs, the step size is rescaled to keep the
					// step count computed from the IDs; for 50 IDs and steps of 10 there are 6
					// steps, so 91 rows give 91/6 = 15, rounded up to 16.
					if (num6 > colContractIDs.Count && oProgressListener != null && iSizeOfProgressSteps > 0)
					{
						int num8 = colContractIDs.Count / iSizeOfProgressSteps + 1;
						iSizeOfProgressSteps = num6 / num8;
						if (iSizeOfProgressSteps * num8 < num6)
						{
							iSizeOfProgressSteps++;
						}
					}
					do
					{
						// Progress is reported on the first row of each step, using the original
						// step size capped at the ID count; with steps of 10 and 50 IDs, the
						// fourth report shows 30 of 50.
						if (oProgressListener != null && num2 == 1)
						{
							int num8 = num7 * num4;
							num4++;
							if (num8 > colContractIDs.Count)
							{
								num8 = colContractIDs.Count;
							}
							oProgressListener.AdvanceStep(Strings.MessageStringGet(ME_NAME, "MovingContractsToTheBillingQueue") + Strings.MessageStringGet(ME_NAME, "XofY", num8.ToString(), colContractIDs.Count.ToString()), num4);
						}
						if (num2 == iSizeOfProgressSteps)
						{
							num2 = 1;
						}
						else
						{
							num2++;
						}
						num3++;
						flag3 = false;
						num5 = r.FieldValueInt("BillToID");
						// flag2 forces a new header when GroupInvoices changes from the previous
						// row, or when a renewal chain remembered in groupedRenewedID is not
						// continued by this row.
						if (!flag2 && (bGrouEscr != r.FieldValueBool("GroupInvoices") || (groupedRenewedID != r.FieldValueInt("ContractID") && groupedRenewedID > 0 && !bGrouEscr && bGrouEscr == r.FieldValueBool("GroupInvoices"))))
						{
							flag2 = true;
							groupedRenewedID = 0;
						}
						// A second row for the same contract also starts a new header.
						if (previousContractID == r.FieldValueInt("ContractID"))
						{
							flag2 = true;
						}
						// A header break first flushes any pending group, then reloads all header
						// fields from this row.
						if (ch.BillToID != num5 || ch.CustomerID != r.FieldValueInt("CustomerID") || ch.TermID != r.NZFieldValueInt("TermID") || ch.ChargeMethodID != r.NZFieldValueInt("ChargeMethodID") || ch.ChargeAccountID != r.NZFieldValueInt("ChargeAccountID") || ch.ContractStatusID != r.FieldValueInt("ContractStatusID") || ch.ReportDefinitionGroupID != r.FieldValueInt("ReportDefinitionGroupID") || ch.SendMethodID != r.FieldValueInt("SendMethodID") || ch.SendContactID != r.NZFieldValueInt("SendContactID") || ch.MailToAttn != r.FieldValueString("BillToAttn").Trim() || ch.MailToName != r.FieldValueString("BillToName").Trim() || ch.MailToAddress != r.FieldValueString("BillToAddress").Trim() || ch.MailToZip != r.FieldValueString("BillToZip").Trim() || flag2)
						{
							if (colContractsGrpCyc.Count != 0)
							{
								ch.Contracts = colContractsGrpCyc;
								if (InsertAutoQBilling(ch, qMode) != Basic.IDNull)
								{
									num++;
								}
								ch.BillToID = Basic.IDNull;
								colContractsGrpCyc.Clear();
							}
							ch.PONumber = r.FieldValueString("PONumber").Trim();
							ch.BillToID = num5;
							ch.MailToAttn = r.FieldValueString("BillToAttn").Trim();
							ch.MailToName = r.FieldValueString("BillToName").Trim();
							ch.MailToAddress = r.FieldValueString("BillToAddress").Trim();
							ch.MailToCity = r.FieldValueString("BillToCity").Trim();
							ch.MailToState = r.FieldValueString("BillToState").Trim();
							ch.MailToZip = r.FieldValueString("BillToZip").Trim();
							ch.MailToCountry = r.FieldValueString("BillToCountry").Trim();
							ch.CustomerID = r.FieldValueInt("CustomerID");
							ch.ShipToAttn = r.FieldValueString("ShipToAttn").Trim();
							ch.ShipToName = r.FieldValueString("ShipToName").Trim();
							ch.ShipToAddress = r.FieldValueString("ShipToAddress").Trim();
							ch.ShipToCity = r.FieldValueString("ShipToCity").Trim();
							ch.ShipToState = r.FieldValueString("ShipToState").Trim();
							ch.ShipToZip = r.FieldValueString("ShipToZip").Trim();
							ch.ShipToCountry = r.FieldValueString("ShipToCountry").Trim();
							ch.SalesRepID = r.NZFieldValueInt("SalesRepID");
							ch.ContractStatusID = r.FieldValueInt("ContractStatusID");
						}
						// These fields are refreshed on every row, so the comparison above checks
						// each row against the values of the row before it.
						ch.BranchID = r.FieldValueInt("BranchID");
						ch.ARBranchID = r.FieldValueInt("DefaultARBranchID");
						ch.TermID = r.NZFieldValueInt("TermID");
						ch.ChargeMethodID = r.NZFieldValueInt("ChargeMethodID");
						ch.ChargeAccountID = r.NZFieldValueInt("ChargeAccountID");
						ch.ReportDefinitionGroupID = r.FieldValueInt("ReportDefinitionGroupID");
						ch.SendMethodID = r.FieldValueInt("SendMethodID");
						ch.SendContactID = r.NZFieldValueInt("SendContactID");
						// A missing expiration date becomes the SQL Server maximum date; the date
						// comparisons below only run when ExpDate is present.
						dtExprDate = (Basic.IsDateNull(r.NZFieldValueDateTime("ExpDate")) ? Consts.SQLSERVER_MAX_DATE : r.FieldValueDateTime("ExpDate"));
						bGrouEscr = r.FieldValueBool("GroupInvoices");
						previousContractID = r.FieldValueInt("ContractID");
						// Only rows that BillOrAccrueContract marks for base, overage or service
						// billing are queued; other rows are skipped.
						cs = BillOrAccrueContract(r, dtBilling, 1);
						if (cs.BillBaseCycles || cs.BillOverageCycles || cs.BillForServices)
						{
							flag3 = r.FieldValueBool("GroupInvoices");
							flag2 = false;
							// An ungrouped contract with an expiry and no service billing may
							// still be grouped with its renewal: when base billing is off and
							// expiry falls on or before both billing dates, or when a credit is
							// issued. The renewal's ID is kept so that its row joins the group.
							if (!flag3 && !Basic.IsDateNull(r.NZFieldValueDateTime("ExpDate")) && !cs.BillForServices)
							{
								if (!cs.BillBaseCycles && r.NZFieldValueInt("RenewedID") != Basic.IDNull && dtExprDate <= r.NZFieldValueDateTime("BaseLastBillingDate") && !Basic.IsDateNull(r.NZFieldValueDateTime("BaseLastBillingDate")) && dtExprDate <= r.NZFieldValueDateTime("OverageNextBillingDate"))
								{
									flag3 = true;
									groupedRenewedID = r.FieldValueInt("RenewedID");
								}
								else if (r.FieldValueBool("IssueCredit") && r.NZFieldValueInt("RenewedID") != Basic.IDNull)
								{
									flag3 = true;
									groupedRenewedID = r.FieldValueInt("RenewedID");
								}
								else if (cs.BaseFromDate == r.FieldValueDateTime("StartDate") && groupedRenewedID == r.FieldValueInt("ContractID"))
								{
									flag3 = true;
									flag2 = true;
									groupedRenewedID = Basic.IDNull;
								}
								else
								{
									flag3 = false;
									groupedRenewedID = Basic.IDNull;
								}
							}
							if (flag3)
							{
								colContractsGrpCyc.Add(cs);
							}
							else
							{
								// An ungrouped contract first flushes any pending group, then is
								// inserted on its own with its own PO number.
								if (colContractsGrpCyc.Count != 0)
								{
									ch.Contracts = colContractsGrpCyc;
									if (InsertAutoQBilling(ch, qMode) != Basic.IDNull)
									{
										num++;
									}
									colContractsGrpCyc.Clear();
								}
								colContracts.Add(cs);
								ch.PONumber = r.FieldValueString("PONumber").Trim();
								ch.Contracts = colContracts;
								if (InsertAutoQBilling(ch, qMode) != Basic.IDNull)
								{
									num++;
								}
								// Setting BillToID to IDNull makes the next row always fail the
								// header comparison and reload the header.
								ch.BillToID = Basic.IDNull;
								colContracts.Clear();
							}
						}
						cs = null;
						r.MoveNext();
					}
					while (r.HasMoreRecords());
				}
				Connection.CloseResults(r);
				// The last pending group has no later row to flush it, so it is inserted here.
				if (colContractsGrpCyc.Count != 0)
				{
					ch.Contracts = colContractsGrpCyc;
					if (InsertAutoQBilling(ch, qMode) != Basic.IDNull)
					{
						num++;
					}
					colContractsGrpCyc.Clear();
				}
				SQL = "DROP TABLE " + text;
				Connection.Execute(SQL);
				ch = null;
				return num;
			}
			finally
			{
				// The timeout is restored only when it was raised above.
				if (flag)
				{
					Connection.SetCommandTimeout(240);
				}
			}
		}
	}
}
