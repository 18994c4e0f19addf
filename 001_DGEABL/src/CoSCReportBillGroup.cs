/*
 * Posts a service-report bill group and its reports to the database, or voids a posted group. Post
 * checks every material's bin distribution, then opens one transaction in which it saves the
 * receivable, inserts the bill group row and, for each report, its report row and child rows, and
 * finally runs SC_PostReport. Void reworks an existing receivable into a void entry, invalidates
 * the given meter readings and recalculates tax for the work order's calls, then runs the same
 * procedure with the void flag set. Both methods share the ReceivablePayable object and
 * ReceivablePayableID, and both roll back in finally whenever the transaction is still open.
 */
using System;
using System.Collections.Generic;
using DG.DB.Utils;
using D = DG.DB;
using System.Data;
using DG.Common;
using DG.Common.Diagnostics;
using DG.Utils;
using DG.Utils.Conversion;
using General = DG.Utils.Conversion.General;
using DG.DB;
using DG.Exceptions;
using System.Runtime.InteropServices;

#pragma warning disable 0219

namespace DG.EA.BL
{
    using DG.Environment;
#region Class Code
	/// <summary>
	/// Summary description for CoSCReportBillGroup.
	/// </summary>
	[ProgId("CoSCReportBillGroup_NET.CoSCReportBillGroup")]
	public class CoSCReportBillGroup
	{

		/// <summary>
		/// Used as the prefix of the transaction names, such as "CoSCReportBillGroup.Post". Begin,
		/// commit and rollback in one method all pass the same name.
		/// </summary>
		private const string ME_NAME = "CoSCReportBillGroup";
		/// <summary>
		/// Rights area checked at the start of both methods: report rights for Void and report-add
		/// rights for Post.
		/// </summary>
		private const string RIGHTS_KEY = "SCReports";
		/// <summary>
		/// Post gives this transaction type to the receivable, and passes it to
		/// ExecuteDelayedTransactionFinalPost after the commit.
		/// </summary>
		private const int TRANSACTION_TYPE_INVOICE = 7;
		/// <summary>
		/// Void gives this transaction type to the reloaded receivable, and passes it to
		/// ExecuteDelayedTransactionFinalPost after the commit.
		/// </summary>
		private const int TRANSACTION_TYPE_VOID = 8;

		/// <summary>
		/// When Consts.IsNextRegCounterKey accepts this value, Post replaces it with a fresh
		/// counter value that is not yet in SCReportBillGroups. Any other value is inserted exactly
		/// as given.
		/// </summary>
		public string ReportBillGroupNumber { get; set; } = string.Empty;
		public int CustomerID { get; set; }
		public int BillToID { get; set; }
		/// <summary>
		/// Post copies this to the receivable's Date and writes it to the bill group's Date column.
		/// It defaults to Basic.DateNull.
		/// </summary>
		public DateTime TransDate { get; set; } = Basic.DateNull;
		public int DatePeriod { get; set; }
		public string Description { get; set; } = string.Empty;
		public string PONumber { get; set; } = string.Empty;
		/// <summary>
		/// Public field rather than property. Post writes it to the receivable's Amount, OpenAmount
		/// and OrigUnappliedAmount, and to the bill group's Amount column, so all four start equal.
		/// </summary>
		public currency Total = 0;
		public currency Due { get; set; } = 0;
		/// <summary>
		/// Written unchanged to the bill group's Tax column; Post does not recompute it from the
		/// reports.
		/// </summary>
		public currency Tax = 0;
		public int TermID { get; set; }
		/// <summary>
		/// A nonzero rate makes Post write TermDiscountDate. A zero rate writes Basic.DateNull in
		/// its place, whatever TermDiscountDate holds.
		/// </summary>
		public double TermDiscountRate { get; set; }
		/// <summary>
		/// Held as object and turned into a DateTime by Convert.ToDateTime, only when
		/// TermDiscountRate is nonzero. A value that cannot be converted throws inside the
		/// transaction, and the finally block then rolls the transaction back.
		/// </summary>
		public object TermDiscountDate { get; set; }
		public DateTime DueDate { get; set; } = Basic.DateNull;
		public int SalesRepID { get; set; }
		public string MailToAttn { get; set; } = string.Empty;
		public string MailToName { get; set; } = string.Empty;
		public string MailToAddress { get; set; } = string.Empty;
		public string MailToCity { get; set; } = string.Empty;
		public string MailToState { get; set; } = string.Empty;
		public string MailToZip { get; set; } = string.Empty;
		public string MailToCountry { get; set; } = string.Empty;
		public int ShipToID { get; set; }
		public string ShipToAttn { get; set; } = string.Empty;
		public string ShipToName { get; set; } = string.Empty;
		public string ShipToAddress { get; set; } = string.Empty;
		public string ShipToCity { get; set; } = string.Empty;
		public string ShipToState { get; set; } = string.Empty;
		public string ShipToZip { get; set; } = string.Empty;
		public string ShipToCountry { get; set; } = string.Empty;
		public int TaxCodeID { get; set; }
		public int TaxExemptCodeID { get; set; }
		/// <summary>
		/// Post writes this group-level flag to the bill group row and also to every report row.
		/// The reports' own flags are not used for that column.
		/// </summary>
		public bool Taxable { get; set; }
		public bool Consolidate { get; set; }
		public int GLID { get; set; }
		public int BranchID { get; set; }
		public int ARBranchID { get; set; }
		public int PartnerID { get; set; }
		public string PartnerReference { get; set; } = string.Empty;
		private int _lngChargeMethodID;
		private string _strChargeAccountInfo = string.Empty;
		private CoARChargeAccount _objChargeAccount;
		/// <summary>
		/// Post writes 1 in place of 0 and any other value unchanged. The default Basic.IDNull is
		/// therefore written as is.
		/// </summary>
		public int SendMethodID { get; set; } = Basic.IDNull;
		public int SendContactID { get; set; } = Basic.IDNull;

		private int ReceivablePayableID;

		private int _lngID;
		/// <summary>
		/// Created empty on first read of Reports and cleared by InitData, so the next read starts
		/// a new, empty collection.
		/// </summary>
		private CoSCReports _objReports;
		private CoARAPReceivablePayable _objReceivablePayable;


		/// <summary>
		/// Created on first read and kept afterwards. Post and Void both change this same instance,
		/// so values set by one call stay on the object unless a new instance is assigned.
		/// </summary>
		public CoARAPReceivablePayable ReceivablePayable
		{
			get
			{
				if (_objReceivablePayable == null)
				{
					_objReceivablePayable = new CoARAPReceivablePayable();
				}
				return _objReceivablePayable;
			}
			set { _objReceivablePayable = value; }
		}

		#region Initializations

		private void Load(D.Results rs)
		{
			rs.HasMoreRecords();
		}

		/// <summary>
		/// Loads from the result set, then drops any cached report collection so later reads of
		/// Reports start over.
		/// </summary>
		internal void InitData(D.Results rs)
		{
			Load(rs);
			_objReports = null;
		}
		#endregion

		#region Properties
		public int ID
		{
			get { return _lngID; }
		}

		/// <summary>
		/// Post walks this collection three times: to validate bins before the transaction, to
		/// insert rows, and to stamp the returned invoice number.
		/// </summary>
		public CoSCReports Reports
		{
			get
			{
				if (_objReports == null)
				{
					_objReports = new CoSCReports();
				}
				
				return _objReports;
			}
		}

		public int ChargeMethodID
		{
			get { return _lngChargeMethodID; }
			set { _lngChargeMethodID = value; }
		}

		public string ChargeAccountInfo
		{
			get { return _strChargeAccountInfo; }
			set { _strChargeAccountInfo = value; }
		}

		/// <summary>
		/// True once ChargeAccount has been read or assigned a non-null value. Reading
		/// ChargeAccount creates an instance, so any read turns this true, and Post will then save
		/// the charge account link.
		/// </summary>
		public bool ChargeAccountExists => _objChargeAccount != null;

		/// <summary>
		/// Returns the assigned account, or creates and keeps a new one on first read.
		/// </summary>
		public CoARChargeAccount ChargeAccount
		{
			get
			{
				if (_objChargeAccount == null)
				{
					_objChargeAccount = new CoARChargeAccount();
				}

				return _objChargeAccount;
			}
			set { _objChargeAccount = value; }
		}

		#endregion

		#region Transaction Methods

		/// <summary>
		/// Voids a posted bill group and returns the invoice id from SC_PostReport.
		/// lReceivablePayableID selects the AR invoice receivable to reverse. lPeriod and
		/// iVoidDatePeriod set the posting and date periods. dtVoidDate dates the reversal, and
		/// arMeterReadingGroups may be null or empty.
		/// </summary>
		public int Void(int lReportBillGroupID, int lPeriod, DateTime dtVoidDate, int iVoidDatePeriod, int lReceivablePayableID, CoMTMeterReadingGroup[] arMeterReadingGroups)
		{
			// Passed by reference to BeginTrans and CommitTrans. The finally block rolls back only
			// while it is still true, so any exception after BeginTrans undoes the database work.
			bool bTransaction = false;

			try
			{
				// Checked before the receivable is loaded or any tax work begins.
				Core.CheckRights(RIGHTS_KEY, Core.CO_RIGHTS_ENUM.CO_RIGHTS_REPORT);

				Command Cmd = null;

				// Loading, distributing the amount and preparing the open-amount updates all run
				// before BeginTrans. Only the later Save writes inside the transaction.
				ReceivablePayable.Load(lReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btARInvoice);
				ReceivablePayable.DistributeAmountOnVoidOrApply(lReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btARInvoice, true, true);
				ReceivablePayable.PrepareAppliedToSqlUpdateStatementForOpenAmounts();
				
				// The same receivable is then turned into the void entry. Date and DueDate change
				// together, and only when the stored date differs from the void date. The periods
				// are always replaced.
				ReceivablePayable.TransactionTypeID = TRANSACTION_TYPE_VOID;
				if (ReceivablePayable.Date != dtVoidDate)
				{
					ReceivablePayable.Date = dtVoidDate;
					ReceivablePayable.DueDate = dtVoidDate;
				}
				ReceivablePayable.Period = lPeriod;
				ReceivablePayable.DatePeriod = iVoidDatePeriod;

				// Every reading in each given group is marked invalid and not valid for billing,
				// with Actual set to -1. These changes stay in memory until the groups are saved
				// inside the transaction after SC_PostReport.
				if (arMeterReadingGroups != null && arMeterReadingGroups.Length > 0)
				{
					foreach (CoMTMeterReadingGroup readingGroup in arMeterReadingGroups)
					{
						for (int i = 0; i < readingGroup.Count; i++)
						{
							readingGroup[i].IsValid = false;
							readingGroup[i].Actual = -1;
							readingGroup[i].InvalidateMode = true;
							readingGroup[i].IsValidForBilling = false;
						}
					}
				}

				// Follows the bill group's reports to their calls to read a WorkOrderID. That work
				// order is then loaded together with the bill group id, and its calls drive the
				// tax reversal below.
				SQLString sqlMain = new SQLString(@"
SELECT c.WorkOrderID FROM SCReportBillGroups bg
	INNER JOIN SCReports r ON r.ReportBillGroupID = bg.ReportBillGroupID
	INNER JOIN SCCalls c ON c.CallID = r.CallID 
WHERE bg.ReportBillGroupID =[@BillGroupID]");
				sqlMain.addInt("@BillGroupID", lReportBillGroupID);
				int iWorkOrderID = D.Connection.GetSingleDBValueInt(sqlMain.getSQLString());
				CoSCWorkOrder oWO = CoConnection.Instance.SC.WorkOrders.Item(iWorkOrderID, lReportBillGroupID);

				//Preload all voiding credits to determine if any were calculated by delayed tax engine
				//These will be committed by after commit and after rollback event handlers below
				bool bCalcDelayed = false;
				for (int i = 0; i < oWO.Calls.Count; i++)
				{
					CoSCCall oCall = oWO.Calls[i];
					if (!bCalcDelayed)
					{
						if (TaxEngine.EngineCalcDelayed(oCall.Report) == false)
						{
							break;
						}
						else
						{
							bCalcDelayed = true;
						}
					}
					// Each reached call's report is reversed for the void date. curOriginalTax is
					// the report's TaxAmount read after that reversal and before CalcTax runs.
					oCall.Report.ReverseForVoid(dtVoidDate);
					currency curOriginalTax = oCall.Report.TaxAmount;
					currency curDifferenceWarning = 0;
					// Tax is recalculated only when the report has TaxDetails; otherwise the
					// difference stays 0. For example, a recalculated total of 12.35 against an
					// original of 12.34 gives 0.01. That exceeds 0.001 and logs a warning without
					// stopping the void.
					if (oCall.Report.TaxDetails != null)
					{
						TaxEngine.CalcTax(oCall.Report);
						curDifferenceWarning = (currency)System.Math.Abs((double)(oCall.Report.TaxDetails.TotalTax - curOriginalTax));
					}
					if ((double)curDifferenceWarning > 0.001)
					{
						EventLog.ActivityLogEntry(
							System.Diagnostics.EventLogEntryType.Warning, 
							$"Voiding tax calculated did not match original tax calculated for 3rd party tax integration.  Service work order {oWO.WorkOrderNumber}, difference: {(curDifferenceWarning).ToString()}",
							"");
					}
				}

				// The transaction starts only after the tax preparation, so the tax engine calls
				// above run outside it.
				Connection.BeginTrans(ME_NAME + ".Void", ref bTransaction);
				
				// When the commit happens, each call's report is sent to CommitTax with false. An
				// exception from one report is traced and logged, not rethrown, so the remaining
				// reports are still processed.
				Connection.AfterCommit_HandlerAdd(new EventHandler((sender, args) => 				
				{
					for (int i = 0; i < oWO.Calls.Count; i++)
					{
						CoSCQReport oReport = oWO.Calls[i].Report;
						try
						{
							TaxEngine.CommitTax(oReport, false);
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex.ToString());
							EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", ex.ToString());
						}
					}
				}));

				// When a rollback happens, each call's report goes to CommitTax with true instead,
				// with the same per-report error logging. Both handlers capture oWO, so they use
				// the reports prepared above.
				Connection.AfterRollback_HandlerAdd(new EventHandler((sender, args) => 				
				{
					for (int i = 0; i < oWO.Calls.Count; i++)
					{
						CoSCQReport oReport = oWO.Calls[i].Report;
						try
						{
							TaxEngine.CommitTax(oReport, true);
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex.ToString());
							EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.Error, "An error occurred while attempting to commit tax record with 3rd party.", ex.ToString());
						}
					}
				}));
				
				// Saved inside the transaction; the returned id is kept in the field and passed to
				// the procedure.
				ReceivablePayableID = ReceivablePayable.Save();
				Cmd = new Command();
				// Void call of SC_PostReport: the void flag is true, and the void date and its
				// period are added. The invoice id and the invoice number, up to 32 characters,
				// come back as output parameters.
				Cmd.SetProcedure("SC_PostReport", 9);
				Cmd.AddString("@vs_UserID", Common.AppUserName, 8);
				Cmd.AddID("@vi_ReportBillGroupID", lReportBillGroupID);
				Cmd.AddInt("@vi_Period", lPeriod);
				Cmd.AddBool("@vb_Void", true);
				Cmd.AddInt("@vi_ReceivablePayableID", ReceivablePayableID);
				Cmd.AddInt("@ri_InvoiceID", D.Utils.Basic.IDNull, Command.ParameterDirection.Out);
				Cmd.AddString("@rs_InvoiceNumber", "", 32, Command.ParameterDirection.Out);
				Cmd.AddDate("@vd_VoidDate", dtVoidDate);
				Cmd.AddInt("@vi_VoidDatePeriod", iVoidDatePeriod);
				Connection.ExecuteCommand(Cmd);
				int lnvoiceID = Cmd.ParameterInt("@ri_InvoiceID");
				string sInvoice = Cmd.ParameterString("@rs_InvoiceNumber");
				Cmd = null;

				// The returned invoice number is copied onto every call's report in memory. These
				// are the same reports the commit and rollback handlers pass to CommitTax.
				for (int i = 0; i < oWO.Calls.Count; i++)
				{
					oWO.Calls[i].Report.InvoiceNumber = sInvoice;
				}

				// Meter groups are saved after the procedure and before the commit, so a failing
				// save rolls back the void with them.
				if (arMeterReadingGroups != null && arMeterReadingGroups.Length > 0)
				{
					foreach (CoMTMeterReadingGroup readingGroup in arMeterReadingGroups)
					{
						readingGroup.Save(true, true, true);
					}
				}

				// Committing clears bTransaction, so the finally block does no rollback on the
				// normal path.
				Connection.CommitTrans(ME_NAME + ".Void", ref bTransaction);

				// Runs after the commit, outside the transaction. An exception here reaches the
				// caller, but the void stays committed.
				CoDBUtilities.ExecuteDelayedTransactionFinalPost(TRANSACTION_TYPE_VOID);
				
				return lnvoiceID;
			}
			finally
			{
				if (bTransaction)
				{
					Connection.RollbackTrans(ME_NAME + ".Void", bTransaction);
				}
			}
		}

	
		/// <summary>
		/// Inserts the bill group, its reports and their child rows, posts them through
		/// SC_PostReport, and returns the new ReportBillGroupID. Bin validation failures throw
		/// before any transaction starts.
		/// </summary>
		public int Post(int lPeriod)
		{
			int iResult = 0;
			bool bTransaction = false;
			
			try
			{
				int lngReportID;
				// lngLaborDetailID restarts at 0 for each report. lngDetailID numbers tax detail
				// rows across the whole group and is never reset: if report one saves two tax rows
				// (1, 2), report two's first row gets 3.
				int lngLaborDetailID, lngDetailID = 0;
				Command Cmd = new Command();
				DG.DB.Results rs;
				CoSCReport vobjReport = null;
				int lngBillGroupID;
				int lngMeterReadingGroupID;
				SQLString sqlStr;
				double ldblTotalBinQty;
				int lngReportHoldID;
				DG.DB.SQLStatement sta;
								

				// Checked before the bin validation and before anything is written.
				Core.CheckRights(RIGHTS_KEY, Core.CO_RIGHTS_ENUM.CO_RIGHTS_REPORT_ADD);

				// Verify Bin distribution matches. --------------------------
				for (int i = 0; i < Reports.Count; i++)
				{
					// Validation pass, run entirely before BeginTrans, so a mismatch throws with
					// nothing written. Line Item in the messages is the zero-based material index
					// x.
					vobjReport = Reports[i];

					for (int x = 0; x < vobjReport.GetMaterials().Count; x++)
					{
						CoSCQReportMaterial vReportMaterial = vobjReport.GetMaterials()[x];

						// Only stocked materials, or materials that carry bins, are checked. A
						// non-stocked material with no bins passes without a quantity check.
						if (vReportMaterial.Stocked || vReportMaterial.Bins.Count != 0)
						{
							ldblTotalBinQty = 0.0;
							
							for (int y = 0; y < vReportMaterial.Bins.Count; y++)
							{
								// Each bin takes the material's ConvFactor before the check. The
								// bin rows written later carry that value.
								vReportMaterial.Bins[y].ConvFactor = vReportMaterial.ConvFactor;

								// The warehouse stored for the bin in ICBins must equal the bin's
								// WarehouseID, or the post stops with an InformationalException.
								double lnvWareHouse = Connection.GetSingleDBValueDouble("WarehouseID", "ICBins", "BinID = " + vReportMaterial.Bins[y].BinID.ToString());
								if (lnvWareHouse != vReportMaterial.Bins[y].WarehouseID)
								{
									throw new InformationalException("The source bin does not match the source warehouse.\r\n\r\n - Line Item: '" + x.ToString() + "' - Item number: '" + vReportMaterial.Item + "'");
								}

								ldblTotalBinQty += vReportMaterial.Bins[y].Quantity;

								//	Find intercompany accounts for each bin if necessary
								if (vReportMaterial.BalanceSheetGroupID != vReportMaterial.Bins[y].BalanceSheetGroupID)
								{
									int lngIntercompanyGLID1 = Basic.IDNull;
									int lngIntercompanyGLID2 = Basic.IDNull;
									bool blnIssue = vReportMaterial.Quantity > 0;
									CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(!blnIssue, vReportMaterial.BalanceSheetGroupID, vReportMaterial.Bins[y].BalanceSheetGroupID, ref lngIntercompanyGLID1, ref lngIntercompanyGLID2);
									vReportMaterial.IntercompanyGLID = lngIntercompanyGLID1;
									vReportMaterial.Bins[y].IntercompanyGLID = lngIntercompanyGLID2;
								}
							}
							
							// Bin quantities must add up to the material quantity. Both sides are
							// compared as decimals, so fractional sums such as 0.1 + 0.2 against
							// 0.3 match.
							if ((decimal)ldblTotalBinQty != (decimal)vReportMaterial.Quantity)
							{
								throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n - Line Item: '" + x.ToString() + "' - Item number: '" + vReportMaterial.Item + "'");
							}
						}
					}
				}
				
				// The receivable takes BillToID as its customer, not CustomerID, and takes the
				// posting period lPeriod.
				ReceivablePayable.CustomerID = BillToID;
				ReceivablePayable.Date = TransDate;
				ReceivablePayable.DatePeriod = DatePeriod;
				ReceivablePayable.DueDate = DueDate;
				ReceivablePayable.Period = lPeriod;
				ReceivablePayable.TransactionTypeID = TRANSACTION_TYPE_INVOICE;
				ReceivablePayable.Amount = (double)Total;
				ReceivablePayable.OpenAmount = (double)Total;
				ReceivablePayable.OrigUnappliedAmount = (double)Total;
				
				// The transaction starts after validation, so numbering, every insert and the
				// procedure call share one rollback.
				Connection.BeginTrans(ME_NAME + ".Post", ref bTransaction);
				
				// Each pass takes a new counter value and keeps looping while SCReportBillGroups
				// already has that number. Every pass uses up one counter value, and the result
				// set is closed before the next try.
				if (Consts.IsNextRegCounterKey(ReportBillGroupNumber))
				{
					bool retry = true;

					// verify uniqueness
					sqlStr = new SQLString();
					sqlStr.Append("SELECT 1 FROM SCReportBillGroups ");
					sqlStr.Append("WHERE ReportBillGroupNumber = [@ReportBillGroupNumber]");

					while (retry)
					{
						ReportBillGroupNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.REG_SUBKEY_SC, "SRBillGroups");

						sqlStr.ResetParams();
						sqlStr.addString("@ReportBillGroupNumber", ReportBillGroupNumber);

						if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
						{
							// bill group number already exists
						}
						else
						{
							// bill group number does not exist
							retry = false;
						}

						Connection.CloseResults(rs);
					}

					sqlStr = null;
				}
				// Bill Group
				lngBillGroupID = Core.GetCounter("SCReportBillGroups", "ReportBillGroupID");
				ReceivablePayableID = ReceivablePayable.Save();
				// This one statement object is reused for every insert, update and delete below;
				// each use starts with Reset on the target table.
				sta = new SQLStatement();

				sta.Reset("SCReportBillGroups");
				sta.addInt("ReportBillGroupID", lngBillGroupID);
				sta.addString("ReportBillGroupNumber", ReportBillGroupNumber);
				sta.addInt("CustomerID", CustomerID);
				sta.addInt("BillToID", BillToID);
				sta.addDate("Date", TransDate);
				sta.addInt("DatePeriod", DatePeriod);
				sta.addString("Description", Description);
				sta.addString("PONumber", PONumber);
				sta.addCurrency("Amount", Total);
				sta.addCurrency("Tax", Tax);
				sta.addZNInt("TermID", TermID);
				sta.addDouble("TermDiscountRate", TermDiscountRate);
				if (TermDiscountRate != 0)
				{
					sta.addZNDateTime("TermDiscountDate", Convert.ToDateTime(TermDiscountDate));
				} 
				else // no term discount, the discount date must be null
				{
					sta.addZNDateTime("TermDiscountDate", Basic.DateNull);
				}
				sta.addDate("DueDate", DueDate);
				sta.addZNInt("SalesRepID", SalesRepID);
				sta.addString("MailToAttn", MailToAttn);
				sta.addString("MailToName", MailToName);
				sta.addString("MailToAddress", MailToAddress);
				sta.addString("MailToCity", MailToCity);
				sta.addString("MailToState", MailToState);
				sta.addString("MailToZip", MailToZip);
				sta.addString("MailToCountry", MailToCountry);
				sta.addZNInt("ShipToID", ShipToID);
				sta.addString("ShipToAttn", ShipToAttn);
				sta.addString("ShipToName", ShipToName);
				sta.addString("ShipToAddress", ShipToAddress);
				sta.addString("ShipToCity", ShipToCity);
				sta.addString("ShipToState", ShipToState);
				sta.addString("ShipToZip", ShipToZip);
				sta.addString("ShipToCountry", ShipToCountry);
				sta.addZNInt("TaxCodeID", TaxCodeID);
				sta.addBool("Taxable", Taxable);
				sta.addZNInt("TaxExemptCodeID", TaxExemptCodeID);
				sta.addBool("Consolidate", Consolidate);
				sta.addInt("GLID", GLID);
				sta.addInt("BranchID", BranchID);
				sta.addInt("ARBranchID", ARBranchID);
				sta.addZNInt("PartnerID", PartnerID);
				sta.addString("PartnerReference", PartnerReference);
				sta.addZNInt("ChargeMethodID", _lngChargeMethodID);
				sta.addString("ChargeAccountInfo", _strChargeAccountInfo);
				sta.addZNInt("SendContactID", SendContactID);
				// A SendMethodID of 0 is written as 1.
				sta.addInt("SendMethodID", SendMethodID == 0 ? 1 : SendMethodID);
				sta.addString("CreatorID", Common.AppUserName);
				sta.addString("UpdatorID", Common.AppUserName);
				Connection.ExecuteStatement(sta);

				// For each report, the inserts follow one order: meter group, report number, the
				// report row, then codes, holds, labor, materials, taxes, the call update and
				// accrual bases.
				for (int i = 0; i < Reports.Count; i++)
				{
					vobjReport = Reports[i];

					// Save meter reading group.
					if (vobjReport.GetMeterReadingGroup() != null)
					{
						vobjReport.GetMeterReadingGroup().ReferenceID = vobjReport.CallID;
						vobjReport.GetMeterReadingGroup().Reference = vobjReport.CallNumber;
						vobjReport.GetMeterReadingGroup().ID = 0; // Force save/insert
						lngMeterReadingGroupID = vobjReport.GetMeterReadingGroup().Save(false, false,false);
					}
					else
					{
						lngMeterReadingGroupID = -1;
					}


					// Same numbering loop as the bill group, using the "SR" counter and
					// SCReports.ReportNumber.
					if (Consts.IsNextRegCounterKey(vobjReport.ReportNumber))
					{
						bool retry = true;

						// verify uniqueness
						sqlStr = new SQLString();
						sqlStr.Append("SELECT 1 FROM SCReports ");
						sqlStr.Append("WHERE ReportNumber = [@ReportNumber]");

						while (retry)
						{
							vobjReport.ReportNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.REG_SUBKEY_SC, "SR");

							sqlStr.ResetParams();
							sqlStr.addString("@ReportNumber", vobjReport.ReportNumber);

							if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
							{
								// report number already exists
							}
							else
							{
								// report number does not exist
								retry = false;
							}

							Connection.CloseResults(rs);
						}

						sqlStr = null;
					}
					// Report
					lngReportID = Core.GetCounter("SCReports", "ReportID");
					sta.Reset("SCReports");
					sta.addInt("ReportID", lngReportID);
					sta.addString("ReportNumber", vobjReport.ReportNumber);
					sta.addInt("ReportBillGroupID", lngBillGroupID);
					sta.addZNInt("EquipmentID", vobjReport.EquipmentID);
					sta.addZNInt("ItemID", vobjReport.ItemID);
					sta.addString("EquipDescription", vobjReport.EquipDescription);
					sta.addString("EquipSerialNumber", vobjReport.EquipSerialNumber);
					sta.addZNInt("EquipModelID", vobjReport.EquipModelID);
					sta.addInt("CustomerID", vobjReport.CustomerID);
					sta.addInt("BillToID", vobjReport.BillToID);
					sta.addZNInt("ContractID", vobjReport.ContractID);
					// The BSA discounts are written only when billing for services; otherwise both
					// columns get 0 through addZNDouble.
					sta.addBool("BSABillForServices", vobjReport.BSABillForServices);
					if (vobjReport.BSABillForServices)
					{
						sta.addDouble("BSALaborDiscount", vobjReport.BSALaborDisc);
						sta.addDouble("BSAMaterialsDiscount", vobjReport.BSAMaterialsDisc);
					}
					else
					{
						sta.addZNDouble("BSALaborDiscount", 0);
						sta.addZNDouble("BSAMaterialsDiscount", 0);
					}
					sta.addInt("BillCodeID", vobjReport.BillCodeID);
					sta.addZNInt("CallID", vobjReport.CallID);
					sta.addDate("Date", vobjReport.TransDate);
					sta.addInt("DatePeriod", vobjReport.DatePeriod);
					sta.addString("Description", vobjReport.Description);
					sta.addString("PONumber", vobjReport.PONumber);
					sta.addZNInt("TermID", vobjReport.TermID);
					sta.addDouble("TermDiscountRate", vobjReport.TermDiscountRate);
					if (vobjReport.TermDiscountRate != 0)
					{
						sta.addZNDate("TermDiscountDate", vobjReport.TermDiscountDate);
					}
					else // no term discount, the discount date must be null
					{
						sta.addZNDate("TermDiscountDate", Basic.DateNull);
					}
					sta.addDate("DueDate", vobjReport.DueDate);
					sta.addZNInt("SalesRepID", vobjReport.SalesRepID);
					sta.addString("MailToAttn", vobjReport.MailToAttn);
					sta.addString("MailToName", vobjReport.MailToName);
					sta.addString("MailToAddress", vobjReport.MailToAddress);
					sta.addString("MailToCity", vobjReport.MailToCity);
					sta.addString("MailToState", vobjReport.MailToState);
					sta.addString("MailToZip", vobjReport.MailToZip);
					sta.addString("MailToCountry", vobjReport.MailToCountry);
					sta.addString("ShipToAttn", vobjReport.ShipToAttn);
					sta.addString("ShipToName", vobjReport.ShipToName);
					sta.addString("ShipToAddress", vobjReport.ShipToAddress);
					sta.addString("ShipToCity", vobjReport.ShipToCity);
					sta.addString("ShipToState", vobjReport.ShipToState);
					sta.addString("ShipToZip", vobjReport.ShipToZip);
					sta.addString("ShipToCountry", vobjReport.ShipToCountry);
					sta.addZNInt("LocationID", vobjReport.LocationID);
					sta.addString("LocationNumber", vobjReport.LocationNumber);
					sta.addString("LocationName", vobjReport.LocationName);
					sta.addString("LocationAddress", vobjReport.LocationAddress);
					sta.addString("LocationCity", vobjReport.LocationCity);
					sta.addString("LocationState", vobjReport.LocationState);
					sta.addString("LocationZip", vobjReport.LocationZip);
					sta.addString("LocationCountry", vobjReport.LocationCountry);
					sta.addString("LocationContact", vobjReport.LocationContact);
					sta.addString("LocationPhone", vobjReport.LocationPhone);
					sta.addString("LocationFax", vobjReport.LocationFax);
					sta.addString("LocationNotes", vobjReport.LocationNotes);
					// NegOneToZero turns -1 into 0 for the meter group id, display and actual
					// before they are written.
					sta.addZNInt("MeterReadingGroupID", DG.Utils.Conversion.General.NegOneToZero(lngMeterReadingGroupID));
					sta.addZNDateTime("MeterDate", vobjReport.MeterDate);
					sta.addZNInt("MeterDisplay", DG.Utils.Conversion.General.NegOneToZero(vobjReport.MeterDisplay));
					sta.addZNInt("MeterActual", DG.Utils.Conversion.General.NegOneToZero(vobjReport.MeterActual));
					sta.addBool("MeterOverride", vobjReport.MeterOverride);
					sta.addInt("CopyCredits", vobjReport.CopyCredits);
					sta.addString("IncompleteDescription", vobjReport.IncompleteDescription);
					sta.addZNInt("IncompleteCodeID", vobjReport.IncompleteCodeID);
					sta.addDateTime("OpenDate", vobjReport.OpenDate);
					sta.addDouble("ResponseHours", vobjReport.ResponseHours);
					sta.addDouble("RepairHours", vobjReport.RepairHours);
					sta.addDouble("DownHours", vobjReport.DownHours);
					sta.addDouble("NetResolutionHours", vobjReport.NetResolutionHours);
					sta.addDateTime("CloseDate", vobjReport.CloseDate);
					sta.addCurrency("TravelBase", vobjReport.TravelBase);
					sta.addCurrency("TravelRate", vobjReport.TravelRate);
					sta.addCurrency("MileageRate", vobjReport.MileageRate);
					sta.addInt("TravelGLID", vobjReport.TravelGLID);
					sta.addZNInt("TravelDeptID", vobjReport.TravelDeptID);
					sta.addInt("MileageGLID", vobjReport.MileageGLID);
					sta.addZNInt("MileageDeptID", vobjReport.MileageDeptID);
					sta.addBool("UseBurdenRate", vobjReport.UseBurdenRate);
					sta.addCurrency("TravelCostPerHour", vobjReport.TravelCostPerHour);
					sta.addCurrency("TravelCostPerMile", vobjReport.TravelCostPerMile);
					sta.addInt("TravelCostGLID", vobjReport.TravelCostGLID);
					sta.addZNInt("TravelCostDeptID", vobjReport.TravelCostDeptID);
					sta.addInt("TravelCostAppliedGLID", vobjReport.TravelCostAppliedGLID);
					sta.addZNInt("TravelCostAppliedDeptID", vobjReport.TravelCostAppliedDeptID);
					sta.addDouble("TravelHours", vobjReport.TravelHours);
					sta.addCurrency("TravelAmount", vobjReport.TravelAmount);
					sta.addInt("MileageCostGLID", vobjReport.MileageCostGLID);
					sta.addZNInt("MileageCostDeptID", vobjReport.MileageCostDeptID);
					sta.addInt("MileageCostAppliedGLID", vobjReport.MileageCostAppliedGLID);
					sta.addZNInt("MileageCostAppliedDeptID", vobjReport.MileageCostAppliedDeptID);
					sta.addDouble("BillableMileage", vobjReport.BillableMileage);
					sta.addCurrency("MileageAmount", vobjReport.MileageAmount);
					sta.addString("MiscDescription", vobjReport.MiscDescription);
					sta.addInt("MiscGLID", vobjReport.MiscGLID);
					sta.addZNInt("MiscDeptID", vobjReport.MiscDeptID);
					// Billing for services writes a MiscAmount of 0 and keeps the earned amounts.
					// Otherwise MiscAmount is kept and every earned column is written as 0.
					if (vobjReport.BSABillForServices)
					{
						sta.addCurrency("MiscAmount", 0);
						sta.addCurrency("MiscEarnedAmount", vobjReport.MiscEarnedAmount);
						sta.addCurrency("MaterialEarnedAmount", vobjReport.MaterialEarnedAmount);
						sta.addCurrency("LaborEarnedAmount", vobjReport.LaborEarnedAmount);
						sta.addCurrency("TravelEarnedAmount", vobjReport.TravelEarnedAmount);
						sta.addCurrency("MileageEarnedAmount", vobjReport.MileageEarnedAmount);
						sta.addCurrency("EarnedAmount", vobjReport.EarnedAmount);
					}
					else
					{
						sta.addCurrency("MiscAmount", vobjReport.MiscAmount);
						sta.addCurrency("MiscEarnedAmount",0);
						sta.addCurrency("MaterialEarnedAmount", 0);
						sta.addCurrency("LaborEarnedAmount", 0);
						sta.addCurrency("TravelEarnedAmount", 0);
						sta.addCurrency("MileageEarnedAmount", 0);
						sta.addCurrency("EarnedAmount", 0);
					}
					sta.addInt("MiscTaxFlagID", vobjReport.MiscTaxFlagID);
					sta.addInt("MiscTaxFlag", vobjReport.MiscTaxFlag);
					sta.addBool("UseStandardAdjustment", vobjReport.UseStandardAdjustment);
					sta.addZNInt("CallTerritoryID", vobjReport.CallTerritoryID);
					// Remarks is passed with a length of 255.
					sta.addString("Remarks", vobjReport.Remarks, 255);
					sta.addZNInt("TaxCodeID", vobjReport.TaxCodeID);
					// Uses the bill group's Taxable value rather than a value from the report.
					sta.addBool("Taxable", Taxable);
					sta.addZNInt("TaxExemptCodeID", vobjReport.TaxExemptCodeID);
					sta.addDouble("Mileage", vobjReport.Mileage);
					sta.addCurrency("TravelCost", vobjReport.TravelCost);
					sta.addInt("TravelTaxFlagID", vobjReport.TravelTaxFlagID);
					sta.addInt("TravelTaxFlag", vobjReport.TravelTaxFlag);
					sta.addCurrency("MileageCost", vobjReport.MileageCost);
					sta.addCurrency("LaborCost", vobjReport.LaborCost);
					sta.addCurrency("LaborAmount", vobjReport.LaborAmount);
					sta.addCurrency("MaterialAmount", vobjReport.MaterialAmount);
					sta.addCurrency("TaxAmount", vobjReport.TaxAmount);
					sta.addInt("GLID", vobjReport.GLID);
					sta.addZNInt("JobID", vobjReport.JobID);
					sta.addInt("DivisionID", vobjReport.DivisionID);
					sta.addInt("BalanceSheetGroupID", vobjReport.BalanceSheetGroupID);
					sta.addBool("PreventativeMaintenance", vobjReport.PreventativeMaintenance);
					sta.addZNInt("DelayCodeID", vobjReport.DelayCodeID);
					sta.addString("CreatorID", Common.AppUserName);
					sta.addString("UpdatorID", Common.AppUserName);
					Connection.ExecuteStatement(sta);

					// Problem Codes
					for (int x = 0; x < vobjReport.ProblemCodes.Count; x++)
					{
						sta.Reset("SCReportProblemCodes");
						sta.addInt("ReportID", lngReportID);
						sta.addInt("ProblemCodeID", vobjReport.ProblemCodes[x].ProblemCodeID);
						sta.addString("CreatorID", Common.AppUserName);
						sta.addString("UpdatorID", Common.AppUserName);
						Connection.ExecuteStatement(sta);
					}

					// Repair Codes
					for (int x = 0; x < vobjReport.RepairCodes.Count; x++)
					{
						sta.Reset("SCReportRepairCodes");
						sta.addInt("ReportID", lngReportID);
						sta.addInt("RepairCodeID", vobjReport.RepairCodes[x].RepairCodeID);
						sta.addString("CreatorID", Common.AppUserName);
						sta.addString("UpdatorID", Common.AppUserName);
						Connection.ExecuteStatement(sta);
					}

					//Holds
					if (!(vobjReport.Holds is null))
					{
						for (int x = 0; x < vobjReport.Holds.Count; x++)
						{
							if (vobjReport.Holds[x].Deleted)
							{
								sta.Reset("SCReportHolds");
								sta.Where.Append("ReportID = [@ReportID]");
								sta.Where.addInt("@ReportID", lngReportID);
								sta.Where.Append("AND ReportHoldID = [@ReportHoldID]");
								sta.Where.addInt("@ReportHoldID", vobjReport.Holds[x].ReportHoldID);
								Connection.ExecuteStatement(sta, SQLStatement.StatementType.Delete);
							}
							else
							{
								sta.Reset("SCReportHolds");
								sta.addInt("ReportID", lngReportID);
								sta.addInt("OnHoldCodeID", vobjReport.Holds[x].OnHoldCodeID);
								sta.addZNDateTime("SetTime", vobjReport.Holds[x].SetTime);
								sta.addZNDateTime("ReleaseTime", vobjReport.Holds[x].ReleaseTime);
								sta.addBool("ExcludeFromResolutionTime", vobjReport.Holds[x].ExcludeFromResolutionTime);
								sta.addBool("ExcludeFromResponseTime", vobjReport.Holds[x].ExcludeFromResponseTime);
								sta.addString("UpdatorID", Common.AppUserName);
								sta.addPreparedString("LastUpdate", "GETDATE()");
								sta.addString("CreatorID", Common.AppUserName);
								sta.addPreparedString("CreateDate", "GETDATE()");
								lngReportHoldID = Connection.ExecuteStatement(sta,  SQLStatement.StatementType.Insert, true);
								vobjReport.Holds[x].ReportHoldID = lngReportHoldID;
							}
						}
					}

					// Labor
					lngLaborDetailID = 0;
					for (int x = 0; x < vobjReport.GetLabors().Count; x++)
					{
						var vReportLabor = vobjReport.GetLabors()[x];
						if (!vReportLabor.Deleted)
						{
							lngLaborDetailID += 1;
							sta.Reset("SCReportLabors");
							sta.addInt("ReportID", lngReportID);
							sta.addInt("DetailID", lngLaborDetailID);
							sta.addInt("TechnicianID", vReportLabor.TechnicianID);
							sta.addBool("Assist", vReportLabor.Assist);
							sta.addZNDateTime("DispatchDate", vReportLabor.DispatchDate);
							sta.addZNDateTime("ArrivalDate", vReportLabor.ArrivalDate);
							sta.addZNDateTime("DepartureDate", vReportLabor.DepartureDate);
							sta.addDouble("TravelHours", vReportLabor.TravelHours);
							// An odometer of -1 is written as SQL NULL, and any other value as its
							// number. Rollover is forced to false when either reading is negative.
							sta.addPreparedString("BeginOdometer", vReportLabor.BeginOdometer == -1 ? "NULL" : vReportLabor.BeginOdometer.ToString());
							sta.addPreparedString("EndOdometer", vReportLabor.EndOdometer == -1 ? "NULL" : vReportLabor.EndOdometer.ToString());
							if (vReportLabor.BeginOdometer < 0 || vReportLabor.EndOdometer < 0)
							{
								sta.addBool("Rollover", false);
							}
							else
							{
								sta.addBool("Rollover", vReportLabor.Rollover);
							}
							sta.addDouble("Mileage", vReportLabor.Mileage);
							sta.addDouble("BillableMileage", vReportLabor.BillableMileage);
							sta.addDouble("LaborHours", vReportLabor.LaborHours);
							sta.addCurrency("LaborRate", vReportLabor.LaborRate);
							sta.addDouble("ActualHours", vReportLabor.ActualHours);
							sta.addDouble("InterruptHours", vReportLabor.InterruptHours);
							sta.addDouble("OvertimeHours", vReportLabor.OvertimeHours);
							sta.addCurrency("OvertimeRate", vReportLabor.OvertimeRate);
							sta.addInt("GLID", vReportLabor.GLID);
							sta.addZNInt("DeptID", vReportLabor.DeptID);
							sta.addCurrency("BurdenRate", vReportLabor.BurdenRate);
							sta.addInt("TaxFlagID", vReportLabor.TaxFlagID);
							sta.addInt("TaxFlag", vReportLabor.TaxFlag);
							sta.addInt("ActivityCodeID", vReportLabor.ActivityCodeID);
							sta.addString("Remarks", vReportLabor.Remarks);
							sta.addCurrency("Amount", vReportLabor.Amount);
							sta.addCurrency("TravelAmount", vReportLabor.TravelAmount);
							sta.addCurrency("MileageAmount", vReportLabor.MileageAmount);
							sta.addCurrency("Cost", vReportLabor.Cost);
							// Earned amount columns are added only when billing for services;
							// otherwise they are left out of the insert.
							if (vobjReport.BSABillForServices)
							{
								sta.addCurrency("EarnedAmount", vReportLabor.EarnedAmount);
								sta.addCurrency("TravelEarnedAmount", vReportLabor.TravelEarnedAmount);
								sta.addCurrency("MileageEarnedAmount", vReportLabor.MileageEarnedAmount);
							}
							sta.addString("Notes", vReportLabor.Notes);
							sta.addInt("CostGLID", vReportLabor.CostGLID);
							sta.addZNInt("CostDeptID", vReportLabor.CostDeptID);
							sta.addInt("CostAppliedGLID", vReportLabor.CostAppliedGLID);
							sta.addZNInt("CostAppliedDeptID", vReportLabor.CostAppliedDeptID);
							sta.addZNInt("LaborGroupID", vReportLabor.LaborGroupID);
							sta.addBool("Responded", vReportLabor.Responded);
							sta.addString("CreatorID", Common.AppUserName);
							sta.addString("UpdatorID", Common.AppUserName);
							Connection.ExecuteStatement(sta);

							// Interrupts
							for (int y = 0; y < vReportLabor.GetInterrupts().Count; y++)
							{
								sta.Reset("SCReportInterrupts");
								sta.addInt("ReportID", lngReportID);
								sta.addInt("LaborDetailID", lngLaborDetailID);
								sta.addInt("DetailID", y + 1);
								sta.addString("Description", vReportLabor.GetInterrupts()[y].Description);
								sta.addInt("InterruptCodeID", vReportLabor.GetInterrupts()[y].InterruptCodeID);
								sta.addDouble("Hours", vReportLabor.GetInterrupts()[y].Hours);
								sta.addString("CreatorID", Common.AppUserName);
								sta.addString("UpdatorID", Common.AppUserName);
								Connection.ExecuteStatement(sta);
							}
						}
					}

					// Materials
					Dictionary<int, int> report_materials_detailids = new Dictionary<int, int>();
					// The seed entry maps Basic.IDNull to itself, so unlinked materials resolve to
					// Basic.IDNull.
					report_materials_detailids.Add(Basic.IDNull, Basic.IDNull);
					for (int x = 0; x < vobjReport.GetMaterials().Count; x++)
					{
						var vReportMaterial = vobjReport.GetMaterials()[x];
						// Adding the same DetailID twice, or one equal to Basic.IDNull, throws. A
						// link to a material that appears later in the list is not yet in the map,
						// so the lookup in the insert throws as well.
						report_materials_detailids.Add(vReportMaterial.DetailID, x + 1);

						sta.Reset("SCReportMaterials");
						sta.addInt("ReportID", lngReportID);
						// Material DetailIDs are simply positions 1..n; unlike labor, no entry is
						// skipped.
						sta.addInt("DetailID", x + 1);
						sta.addZNInt("ItemID", vReportMaterial.ItemID);
						sta.addString("SerialNumber", vReportMaterial.SerialNumber);
						sta.addString("Description", vReportMaterial.Description);
						sta.addDouble("Quantity", vReportMaterial.Quantity);
						sta.addInt("UMID", vReportMaterial.UMID);
						sta.addString("UM", vReportMaterial.UM);
						sta.addDouble("ConvFactor", vReportMaterial.ConvFactor);
						sta.addCurrency("Price", vReportMaterial.Price);
						sta.addDouble("Discount", vReportMaterial.Discount);
						sta.addCurrency("Amount", vReportMaterial.Amount);
						if (vobjReport.BSABillForServices)
						{
							sta.addCurrency("EarnedAmount", vReportMaterial.EarnedAmount);
						}
						sta.addBool("Bill", vReportMaterial.Bill);
						sta.addBool("Stocked", vReportMaterial.Stocked);
						sta.addZNInt("DeptID", vReportMaterial.DeptID);
						sta.addZNInt("GLID", vReportMaterial.GLID);
						sta.addZNInt("CostGLID", vReportMaterial.CostGLID);
						sta.addZNInt("CostDeptID", vReportMaterial.CostDeptID);
						sta.addZNInt("CostAppliedGLID", vReportMaterial.CostAppliedGLID);
						sta.addZNInt("CostAppliedDeptID", vReportMaterial.CostAppliedDeptID);
						sta.addInt("TaxFlag", vReportMaterial.TaxFlag);
						sta.addZNInt("TaxFlagID", vReportMaterial.TaxFlagID);
						sta.addCurrency("Cost", vReportMaterial.Cost);
						sta.addCurrency("UnitCost", vReportMaterial.UnitCost);
						sta.addZNInt("StockTypeID", vReportMaterial.StockTypeID);
						sta.addInt("PriceSourceID", vReportMaterial.PriceManager.PriceSourceID);
						sta.addCurrency("SystemComputedPrice", vReportMaterial.PriceManager.SystemComputedPrice);
						sta.addDouble("OutCostRate", vReportMaterial.OutCostRate);
						sta.addCurrency("CalculatedOutCost", vReportMaterial.CalculatedOutCost);
						sta.addCurrency("OutCost", vReportMaterial.OutCost);
						sta.addCurrency("OutCostExtended", vReportMaterial.OutCostExtended);
						sta.addBool("UseBaseOutCost", vReportMaterial.UseBaseOutCost);
						sta.addBool("OverrideOutCost", vReportMaterial.OverrideOutCost);
						sta.addBool("WarrantyStarted", vReportMaterial.WarrantyStarted);
						sta.addBool("IsWarrantied", vReportMaterial.IsWarrantied);
						sta.addZNInt("TransactionWarrantyID", vReportMaterial.TransactionWarrantyID);
						sta.addZNInt("ContractItemLimitID", vReportMaterial.ContractItemLimitID);
						sta.addInt("BranchID", vReportMaterial.BranchID);
						sta.addInt("DivisionID", vReportMaterial.DivisionID);
						sta.addInt("BalanceSheetGroupID", vReportMaterial.BalanceSheetGroupID);
						sta.addZNInt("IntercompanyGLID", vReportMaterial.IntercompanyGLID);
						sta.addString("UpdatorID", Common.AppUserName);
						sta.addPreparedString("LastUpdate", "GETDATE()");
						sta.addString("CreatorID", Common.AppUserName);
						sta.addBool("MoveOrderDetail", vReportMaterial.MoveOrderDetail);
						sta.addZNInt("MoveOrderLinkedDetailID", report_materials_detailids[vReportMaterial.MoveOrderLinkedDetailID]);
						sta.addZNString("MoveOrderLocation", vReportMaterial.MoveOrderLocationRemarks);
						Connection.ExecuteStatement(sta);

						// Bins
						for (int y = 0; y < vReportMaterial.Bins.Count; y++)
						{
							sta.Reset("SCReportMaterialBins");
							sta.addInt("ReportID", lngReportID);
							sta.addInt("DetailID", (x + 1));
							sta.addInt("WarehouseID", vReportMaterial.Bins[y].WarehouseID);
							sta.addInt("BinID", vReportMaterial.Bins[y].BinID);
							sta.addInt("StockTypeID", vReportMaterial.Bins[y].StockTypeID);
							sta.addDouble("ConvFactor", vReportMaterial.Bins[y].ConvFactor);
							sta.addDouble("Quantity", vReportMaterial.Bins[y].Quantity);
							sta.addZNInt("CallMaterialBinID", vReportMaterial.Bins[y].ID);
							sta.addString("Notes", vReportMaterial.Bins[y].Notes);
							sta.addZNInt("ReturnCodeID", vReportMaterial.Bins[y].ReturnCodeID);
							sta.addBool("OverriddenCost", vReportMaterial.Bins[y].ReturnOverriddenCost);
							sta.addCurrency("ReturnCost", vReportMaterial.Bins[y].ReturnUnitCost);
							sta.addCurrency("OrigCost", vReportMaterial.Bins[y].OrigUnitCost);
							sta.addZNInt("OrigVendorID", vReportMaterial.Bins[y].OrigVendorID);
							sta.addZNInt("OrigReceiptDetailBinID", vReportMaterial.Bins[y].OrigReceiptDetailBinID);
							sta.addCurrency("OrigReceiptCost", vReportMaterial.Bins[y].OrigReceiptCost);
							sta.addZNInt("OrigFulfillDetailBinID", vReportMaterial.Bins[y].OrigFulfillDetailBinID);
							sta.addZNInt("OrigReportMaterialBinID", vReportMaterial.Bins[y].OrigReportMaterialBinID);
							sta.addCurrency("OutCost", vReportMaterial.Bins[y].OutCost);
							sta.addCurrency("OutCostExtended", vReportMaterial.Bins[y].OutCostExtended);
							sta.addCurrency("CalculatedOutCost", vReportMaterial.Bins[y].CalculatedOutCost);
							sta.addBool("OverrideOutCost", vReportMaterial.Bins[y].OverrideOutCost);
							sta.addCurrency("DistAmount", vReportMaterial.Bins[y].DistAmount);
							sta.addInt("BranchID", vReportMaterial.Bins[y].BranchID);
							sta.addInt("DivisionID", vReportMaterial.Bins[y].DivisionID);
							sta.addInt("BalanceSheetGroupID", vReportMaterial.Bins[y].BalanceSheetGroupID);
							sta.addZNInt("IntercompanyGLID", vReportMaterial.Bins[y].IntercompanyGLID);
							sta.addString("UpdatorID", Common.AppUserName);
							sta.addPreparedString("LastUpdate", "GETDATE()");
							sta.addString("CreatorID", Common.AppUserName);
							Connection.ExecuteStatement(sta);
						}
						
						// The warranty group receives a copy of the zero-based index, not the
						// one-based DetailID written above, and the report id, both by reference.
						int iMaterialIndx = x;
						vReportMaterial.WarrantyGroup.Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation.WARRANTY_SAVELOCATION_SCREPORTMATERIALWARRANTIES, ref lngReportID, ref iMaterialIndx);

						// The price is saved only when the price manager is flagged to save it.
						if (vReportMaterial.PriceManager.SetToSave)
						{
							vReportMaterial.PriceManager.SavePrice(vReportMaterial.Price);
						}
					}

					// Taxes
					if (!(vobjReport.GetTaxDetails() is null))
					{
						for (int x = 0; x < vobjReport.GetTaxDetails().Count; x++)
						{
							CoShTaxDetail vTaxDetail = vobjReport.GetTaxDetails()[x];

							if (vobjReport.GetTaxDetails()[x].SaveMe)
							{
								lngDetailID += 1;
								sta.Reset("SCReportTaxDetails");
								sta.addInt("ReportID", lngReportID);
								sta.addInt("DetailID", lngDetailID);
								sta.addInt("TaxAuthorityID", vTaxDetail.TaxAuthorityID);
								sta.addInt("TaxCodeID", vTaxDetail.TaxCodeID);
								sta.addZNInt("TaxExemptCodeID", vTaxDetail.TaxExemptCodeID);
								sta.addBool("Taxable", vTaxDetail.Taxable);
								sta.addDouble("Rate", vTaxDetail.Rate);
								sta.addInt("TaxFlags", vTaxDetail.TaxFlags);
								sta.addZNInt("TaxFlagID", vTaxDetail.TaxFlagID);
								sta.addZNInt("InvoiceExceptionID", vTaxDetail.InvoiceExceptionID);
								sta.addZNInt("ItemUnitExceptionID", vTaxDetail.ItemUnitExceptionID);
								sta.addZNInt("TaxFlagExceptionID", vTaxDetail.TaxFlagExceptionID);
								sta.addCurrency("Taxed", vTaxDetail.Taxed);
								sta.addCurrency("NonTaxed", vTaxDetail.NonTaxed);
								sta.addInt("DetailType", vTaxDetail.DetailType);
								sta.addCurrency("Amount", vTaxDetail.Amount);
								sta.addInt("GLID", vTaxDetail.LiabilityGLID);
								sta.addInt("BranchID", BranchID);
								sta.addInt("DivisionID", vobjReport.DivisionID);
								sta.addInt("BalanceSheetGroupID", vobjReport.BalanceSheetGroupID);
								sta.addString("CreatorID", Common.AppUserName);
								sta.addString("UpdatorID", Common.AppUserName);
								Connection.ExecuteStatement(sta);
							}
						}
					}

					// Update Call Item and Equipment
					sta.Reset("SCCalls");
					sta.addZNInt("EquipmentID", vobjReport.EquipmentID);
					sta.addZNInt("ItemID", vobjReport.ItemID);
					sta.Where.Append("CallID = [@CallID]");
					sta.Where.addInt("@CallID", vobjReport.CallID);
					Connection.ExecuteStatement(sta, SQLStatement.StatementType.Update);

					// Report Accrual Bases
					for (int x = 0; x < vobjReport.GetReportAccrualBases().Count; x++)
					{
						sta.Reset("SCReportAccrualBases");
						sta.addInt("ReportID", lngReportID);
						sta.addInt("DetailID", x + 1);
						sta.addString("Description", vobjReport.GetReportAccrualBases()[x].Description);
						sta.addInt("BillingGLID", vobjReport.GetReportAccrualBases()[x].DistributionGLID);
						sta.addZNInt("BillingDeptID", vobjReport.GetReportAccrualBases()[x].DistributionDeptID);
						sta.addInt("AccrualGLID", vobjReport.GetReportAccrualBases()[x].AccrualGLID);
						sta.addZNInt("AccrualDeptID", vobjReport.GetReportAccrualBases()[x].AccrualDeptID);
						sta.addZNInt("BillingDiscGLID", vobjReport.GetReportAccrualBases()[x].BillingDiscGLID);
						sta.addZNInt("AccrualDiscGLID", vobjReport.GetReportAccrualBases()[x].AccrualDiscGLID);
						sta.addDouble("Distribution", vobjReport.GetReportAccrualBases()[x].Distribution);
						sta.addInt("TaxFlagID", vobjReport.GetReportAccrualBases()[x].TaxFlagID);
						sta.addInt("TaxFlag", vobjReport.GetReportAccrualBases()[x].TaxFlag);
						sta.addInt("BranchID", vobjReport.GetReportAccrualBases()[x].BranchID);
						sta.addInt("DivisionID", vobjReport.GetReportAccrualBases()[x].DivisionID);
						sta.addInt("BalanceSheetGroupID", vobjReport.GetReportAccrualBases()[x].BalanceSheetGroupID);
						sta.addString("CreatorID", Common.AppUserName);
						sta.addString("UpdatorID", Common.AppUserName);
						Connection.ExecuteStatement(sta);
					}
				}

				// Runs only when a charge account was created or assigned. It always gets the new
				// bill group id, but SaveTransaction runs only when ChargeMethodID is 1.
				if (ChargeAccountExists == true)
				{
					ChargeAccount.ReportBillGroupID = lngBillGroupID;
					if (ChargeMethodID == 1)
					{
						ChargeAccount.SaveTransaction();
					}
				}
				
				// Post Report Results to GL
				Cmd.SetProcedure("SC_PostReport", 7);
				Cmd.AddString("@vs_UserID", Common.AppUserName, 8);
				Cmd.AddID("@vi_ReportBillGroupID", lngBillGroupID);
				Cmd.AddInt("@vi_Period", lPeriod);
				Cmd.AddBool("@vb_Void", false);
				Cmd.AddInt("@vi_ReceivablePayableID", ReceivablePayableID);
				Cmd.AddInt("@ri_InvoiceID", D.Utils.Basic.IDNull, Command.ParameterDirection.Out);
				Cmd.AddString("@rs_InvoiceNumber", "", 32, Command.ParameterDirection.Out);
				Connection.ExecuteCommand(Cmd);
				int lnvoiceID = Cmd.ParameterInt("@ri_InvoiceID");
				string sInvoice = Cmd.ParameterString("@rs_InvoiceNumber");
				Cmd = null;

				vobjReport = null;

				// The invoice number is copied onto each report's QReport in memory.
				for (int i = 0; i < Reports.Count; i++)
				{
					Reports[i].QReport.InvoiceNumber = sInvoice;
				}
				

				// iResult is set only after the commit, and the delayed final post runs after it
				// outside the transaction.
				Connection.CommitTrans(ME_NAME + ".Post", ref bTransaction);
				iResult = lngBillGroupID;
				sta = null;
                CoDBUtilities.ExecuteDelayedTransactionFinalPost(TRANSACTION_TYPE_INVOICE);
            }
			finally
			{
				// Still true only when an exception escaped between BeginTrans and CommitTrans.
				if (bTransaction)
				{
					Connection.RollbackTrans(ME_NAME + ".Post", bTransaction);
				}
			}
			return iResult;
		}
		#endregion
	}
    #endregion
}
