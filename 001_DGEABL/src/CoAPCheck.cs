/*
 * Holds one check as an APChecks row plus a linked ReceivablePayable record, and carries it
 * through loading, saving, deleting and posting. Load reads the check with its vendor fields, then
 * loads the linked record; LoadInvoicesDueForVendor and LoadInvoice fill that record's
 * Applications with open vouchers and their term discounts. Save merges the applications'
 * distributions into the linked record through PopulateReceivablePayableDistributions, saves it,
 * then writes the check row, all between one BeginTrans and CommitTrans. PostToPayment builds a
 * payment from a saved check, posts it and then deletes the check. The lazily created
 * ReceivablePayable object is the state all these methods share.
 */
using System;
using DG;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoAPCheck_NET.CoAPCheck")]
	public class CoAPCheck : DG.Utils.ICoCollectable
	{
		/// <summary>
		/// IDNull here means the check has no row yet; Save chooses between INSERT and UPDATE by
		/// this value, and DeleteCheck loads the check first when it still holds it.
		/// </summary>
		public int CheckID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int VendorID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string VendorNumber { get; set; } = "";
		public string VendorName { get; set; } = "";
		public string VendorPhone { get; set; } = "";
		public bool VendorEFTEnabled { get; set; }
		public bool VendorPendingPrenote { get; set; }
		public DateTime VendorActivePrenoteDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public string Name { get; set; } = string.Empty;
		public string Address { get; set; } = string.Empty;
		public string City { get; set; } = string.Empty;
		public string State { get; set; } = string.Empty;
		public string Zip { get; set; } = string.Empty;
		public string Country { get; set; } = string.Empty;
		/// <summary>
		/// Check total; LoadInvoice adds each voucher's payable amount onto whatever value is
		/// already here rather than resetting it.
		/// </summary>
		public currency Amount { get; set; } = currency.ConvertTo(0);
		/// <summary>
		/// Part of the check not applied to vouchers; Save writes it as the linked record's
		/// OpenAmount, and when nonzero it becomes its own distribution.
		/// </summary>
		public currency Unapplied { get; set; } = currency.ConvertTo(0);
		public int UnappliedGLID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int ReceivablePayableID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string Description { get; set; } = string.Empty;
		public bool EFT { get; set; }
		/// <summary>
		/// Backing object for ReceivablePayable; PopulateReceivablePayableDistributions reads it
		/// directly, so it relies on the property having been read first.
		/// </summary>
		public CoARAPReceivablePayable _objReceivablePayable { get; set; }

		public CoARAPReceivablePayable ReceivablePayable
		{
			get
			{
				// Lazy creation means reading ReceivablePayable never returns null unless null was
				// assigned through the setter.
				if (_objReceivablePayable == null)
				{
					_objReceivablePayable = new CoARAPReceivablePayable();
					_objReceivablePayable.QMode = true;
				}
				return _objReceivablePayable;
			}
			set
			{
				_objReceivablePayable = value;
			}
		}

		public int PagesPrinted { get; set; }

		public CoAPCheck()
		{
		}

		public CoShDepositDetail CreateDepositDetail()
		{
			return new CoShDepositDetail();
		}

		~CoAPCheck()
		{
		}

		public void Load(int iCheckID)
		{
			Results objResults = null;
			SQLString sqlString = new SQLString();
			string sSql = string.Empty;

			// The inner join means a check whose VendorID matches no vendor row returns nothing,
			// so no fields are set.
			sqlString.Append("SELECT c.*, v.VendorID, v.VendorNumber, v.VendorName, v.Phone [VendorPhone], v.EFTEnabled [VendorEFTEnabled], v.PendingPrenote [VendorPendingPrenote], v.ActivePrenoteDate [VendorActivePrenoteDate] FROM APChecks c " + " INNER JOIN APVendors v ON v.VendorID = c.VendorID WHERE c.CheckID = [@CheckID]");
			sqlString.addID("@CheckID", iCheckID);

			// When the query returns no row, every property keeps its previous value, including
			// ReceivablePayableID used below.
			if (DG.DB.Connection.ExecuteNestedSQLStringWithRs(sqlString, out objResults) == true)
			{
				CheckID = iCheckID;

				ReceivablePayableID = objResults.FieldValueInt("ReceivablePayableID");
				VendorID = objResults.FieldValueInt("VendorID");
				VendorName = objResults.FieldValueString("VendorName");
				VendorNumber = objResults.FieldValueString("VendorNumber");
				VendorPhone = objResults.FieldValueString("VendorPhone");
				VendorPendingPrenote = objResults.FieldValueBool("VendorPendingPrenote");
				VendorActivePrenoteDate = objResults.NZFieldValueDateTime("VendorActivePrenoteDate");
				VendorEFTEnabled = objResults.FieldValueBool("VendorEFTEnabled");
				Amount = objResults.FieldValueCurrency("Amount");
				Unapplied = objResults.FieldValueCurrency("Unapplied");
				Description = objResults.NZFieldValueString("Description");
				EFT = objResults.FieldValueBool("EFT");
				UnappliedGLID = objResults.NZFieldValueID("UnappliedGLID");
				BranchID = objResults.NZFieldValueID("BranchID");
				DivisionID = objResults.NZFieldValueID("DivisionID");
				BalanceSheetGroupID = objResults.NZFieldValueID("BalanceSheetGroupID");
				Name = objResults.FieldValueString("Name");
				Address = objResults.FieldValueString("Address");
				City = objResults.FieldValueString("City");
				State = objResults.FieldValueString("state");
				Zip = objResults.FieldValueString("Zip");
				Country = objResults.FieldValueString("Country");
			}

			// Results are closed on both paths, including when the query failed and objResults may
			// still be null.
			DG.DB.Connection.CloseResults(objResults);

			// The linked record is loaded as a payment base type only when the check row carried a
			// ReceivablePayableID.
			if (ReceivablePayableID != DG.DB.Utils.Basic.IDNull)
			{
				ReceivablePayable.Load(ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPPayment);
			}
		}

		public int Save()
		{
			DG.DB.Command objCommand = null;
			int iCheckID = 0;
			string sSql2 = string.Empty;
			bool bTransStarted = false;
			SQLStatement objSQLStatement = null;

			try
			{
				// Everything up to CommitTrans runs inside this transaction; an exception skips
				// the commit and the finally block rolls back when bTransStarted is still true.
				DG.DB.Connection.BeginTrans("AP_InsertCheck", ref bTransStarted);

				// For an existing check, the old stored-procedure state and the old application
				// and distribution rows are removed before they are written again.
				if (CheckID != DG.DB.Utils.Basic.IDNull)
				{
					iCheckID = CheckID;

					objCommand = new DG.DB.Command();
					objCommand.SetProcedure("AP_DeleteCheck");
					objCommand.AddID("@vi_CheckID", iCheckID);
					DG.DB.Connection.ExecuteCommand(objCommand);
					objCommand = null;

					objSQLStatement = new DG.DB.SQLStatement();
					objSQLStatement.Reset("ARAPQReceivablePayableApplications");
					objSQLStatement.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
					objSQLStatement.Where.addInt("@ReceivablePayableID", ReceivablePayableID);
					DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.DELETE);

					objSQLStatement = new DG.DB.SQLStatement();
					objSQLStatement.Reset("ARAPQReceivablePayableDistributions");
					objSQLStatement.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
					objSQLStatement.Where.addInt("@ReceivablePayableID", ReceivablePayableID);
					DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.DELETE);
				}
				else
				{
					// A new check takes its ID from the APChecks counter before any row exists, so
					// the ID can be used as the linked record's Reference.
					iCheckID = Core.GetCounter("APChecks", "CheckID");
				}

				ReceivablePayable.VendorID = VendorID;
				// Both the date and the due date are today's date without a time part, whatever
				// the check's own dates.
				ReceivablePayable.Date = DateTime.Now.Date;
				ReceivablePayable.DueDate = DateTime.Now.Date;
				ReceivablePayable.TransactionTypeID = 111;
				// Reference ties the linked record to the check, e.g. check ID 4021 gives the
				// reference "4021".
				ReceivablePayable.Reference = iCheckID.ToString();
				ReceivablePayable.Amount = Amount;
				// OpenAmount equals Unapplied, so only the unapplied part stays open on the linked
				// record.
				ReceivablePayable.OpenAmount = Unapplied;
				ReceivablePayable.QMode = true;
				// Distributions are cleared first because PopulateReceivablePayableDistributions
				// adds to matching distribution amounts; without the clear, a second Save would
				// count every amount twice.
				ReceivablePayable.Distributions.Clear();

				PopulateReceivablePayableDistributions();
				
				// The linked record is saved before the check row so the row can store the ID it
				// returns.
				ReceivablePayableID = ReceivablePayable.Save();

				objSQLStatement = new DG.DB.SQLStatement();
				objSQLStatement.Reset("APChecks");
				objSQLStatement.addInt("CheckID", iCheckID);
				objSQLStatement.addInt("ReceivablePayableID", ReceivablePayableID);
				objSQLStatement.addInt("VendorID", VendorID);
				objSQLStatement.addString("Name", Name);
				objSQLStatement.addString("Address", Address);
				objSQLStatement.addString("City", City);
				objSQLStatement.addString("State", State);
				objSQLStatement.addString("Zip", Zip);
				objSQLStatement.addString("Country", Country);
				objSQLStatement.addCurrency("Amount", Amount);
				objSQLStatement.addCurrency("UnApplied", Unapplied);
				objSQLStatement.addInt("UnappliedGLID", UnappliedGLID);
				objSQLStatement.addZNInt("BranchID", BranchID);
				objSQLStatement.addZNInt("DivisionID", DivisionID);
				objSQLStatement.addZNInt("BalanceSheetGroupID", BalanceSheetGroupID);
				objSQLStatement.addString("Description", Description);
				objSQLStatement.addBool("EFT", EFT);
				objSQLStatement.addString("UpdatorID", Common.AppUserName);

				// The branch tests the CheckID property, not iCheckID; this method does not assign
				// CheckID, so callers get a new ID only from the return value.
				if (CheckID == DG.DB.Utils.Basic.IDNull)
				{
					objSQLStatement.addString("CreatorID", Common.AppUserName);
					DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.INSERT, false);
				}
				else
				{
					// LastUpdate is set through GetDate() only on update; an insert records
					// CreatorID instead.
					objSQLStatement.addPreparedString("LastUpdate", "GetDate()");
					objSQLStatement.Where.addInt("@CheckID", iCheckID);
					objSQLStatement.Where.Append("CheckID = [@CheckID]");
					DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.UPDATE);
				}
				objSQLStatement = null;

				// AP_InsertCheck runs after the row is written, pairing with the AP_DeleteCheck
				// call made for existing checks above.
				objCommand = new DG.DB.Command();
				objCommand.SetProcedure("AP_InsertCheck");
				objCommand.AddID("@vi_CheckID", iCheckID);
				DG.DB.Connection.ExecuteCommand(objCommand);
				objCommand = null;

				DG.DB.Connection.CommitTrans("AP_InsertCheck", ref bTransStarted);
			}
			finally
			{
				if (bTransStarted == true)
				{
					DG.DB.Connection.RollbackTrans("AP_InsertCheck", bTransStarted);
				}
			}
			return iCheckID;
		}

		public void DeleteCheck(int iCheckID)
		{
			DG.DB.Command objCommand = new DG.DB.Command();
			string sSql = string.Empty;
			bool bTransStarted = false;
			SQLStatement objSQLStatement = null;

			try
			{
				// Loading fills ReceivablePayableID, which the deletes below need; an object that
				// already holds a check keeps its current ReceivablePayableID.
				if (CheckID == DG.DB.Utils.Basic.IDNull)
				{
					Load(iCheckID);
				}

				// The load runs before the transaction starts, so only the deletes are inside it.
				DG.DB.Connection.BeginTrans("AP_DeleteCheck", ref bTransStarted);

				// The stored procedure runs first, then the check row, then the linked
				// applications, distributions and record, all within one transaction.
				objCommand.SetProcedure("AP_DeleteCheck");
				objCommand.AddID("@vi_CheckID", iCheckID);
				DG.DB.Connection.ExecuteCommand(objCommand);
				objCommand = null;

				sSql = "DELETE APChecks WHERE CheckID = " + iCheckID.ToString();
				DG.DB.Connection.Execute(sSql);

				objSQLStatement = new DG.DB.SQLStatement();
				objSQLStatement.Reset("ARAPQReceivablePayableApplications");
				objSQLStatement.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
				objSQLStatement.Where.addInt("@ReceivablePayableID", ReceivablePayableID);
				DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.DELETE);

				objSQLStatement = new DG.DB.SQLStatement();
				objSQLStatement.Reset("ARAPQReceivablePayableDistributions");
				objSQLStatement.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
				objSQLStatement.Where.addInt("@ReceivablePayableID", ReceivablePayableID);
				DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.DELETE);

				objSQLStatement = new DG.DB.SQLStatement();
				objSQLStatement.Reset("ARAPQReceivablePayables");
				objSQLStatement.Where.Append("ReceivablePayableID = [@ReceivablePayableID]");
				objSQLStatement.Where.addInt("@ReceivablePayableID", ReceivablePayableID);
				DG.DB.Connection.ExecuteStatement(objSQLStatement, SQLStatement.StatementType.DELETE);
				DG.DB.Connection.CommitTrans("AP_DeleteCheck", ref bTransStarted);
			}
			finally
			{
				if (bTransStarted == true)
				{
					DG.DB.Connection.RollbackTrans("AP_DeleteCheck", bTransStarted);
				}
			}
		}

		public void LoadInvoicesDueForVendor(int iVendorID, DateTime dCheckRunDate)
		{
			// Existing applications are dropped, so the list holds only the vouchers this call
			// finds.
			ReceivablePayable.Applications.Clear();

			// Department and GL for term discounts are read once and copied onto every application
			// built below.
			int iTermDiscountDeptID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_AP_GLOBALS, "APTermDiscountDeptID");
			int iTermDiscountGLID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SUBKEY_AP_GLOBALS, "APTermDiscountGLID");

			Results objResults = null;
			SQLString sqlString = new SQLString();

			// Selects the vendor's vouchers with a nonzero Due that are not on hold and not
			// already in any check's details, oldest due date first; DiscBaseAmt is the sum of the
			// voucher's distribution discount bases.
			sqlString.Append(@"
                SELECT v.*, 
                    pd.Amt [DiscBaseAmt],
                    tt.TransactionType
				FROM APVouchers v 
				INNER JOIN (SELECT ReceivablePayableID, SUM(TermDiscountBaseAmount)[Amt] FROM ARAPReceivablePayableDistributions GROUP BY ReceivablePayableID) pd ON pd.ReceivablePayableID = v.ReceivablePayableID 
                INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = v.ReceivablePayableID
                INNER JOIN SHTransactionTypes tt ON tt.TransactionTypeID = rp.TransactionTypeID
				WHERE  Due <> 0 
				    AND v.VendorID = [@VendorID] AND v.OnHoldCodeID IS NULL
					AND v.VoucherID NOT IN (SELECT VoucherID FROM APCheckDetails)
				ORDER BY DueDate ASC");
			sqlString.addID("@VendorID", iVendorID);

			if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out objResults) == true)
			{
				CoARAPReceivablePayableApplication objApp = null;

				while (objResults.HasMoreRecords())
				{
					// db negates the summed discount base, and td stays 0 unless the run date
					// falls within the discount window.
					currency td = 0, d = objResults.FieldValueDouble("Due"), db = -objResults.NZFieldValueDouble("DiscBaseAmt"), t = objResults.FieldValueDouble("Total"),
						tdr = objResults.FieldValueDouble("TermDiscountRate"), tdtd = objResults.FieldValueDouble("TermDiscount");

					// A missing discount date comes through NZFieldValueDateTime, so whether such
					// a voucher gets a discount depends on the value that call returns.
					if (dCheckRunDate <= objResults.NZFieldValueDateTime("TermDiscountDate"))
					{
						// A partly paid voucher has its discount base prorated by Due over Total;
						// e.g. Due 50, Total 100, db 100, rate 0.02 and 0 discount already taken
						// give td = 50/100*100*0.02 - 0 = 1.00.
						if (d != t)
						{
							td = Utils.Numeric.RoundCurrency((d / t * db) * tdr - tdtd);
						}
						else
						{
							td = Utils.Numeric.RoundCurrency(db * tdr - tdtd);
						}

						// A discount whose sign is opposite to the base's is dropped to zero, e.g.
						// td -0.50 with db 100 becomes 0; a zero base is never clamped.
						if ((td < 0 && db > 0) || (td > 0 && db < 0))
						{
							td = 0;
						}
					}

					// Applications start with Amount 0, so only the term discount is spread over
					// distributions until a payment amount is set.
					objApp = new CoARAPReceivablePayableApplication()
					{
						ApplyToID = objResults.NZFieldValueInt("VoucherID"),
						ApplyToReferenceNumber = objResults.FieldValueString("VoucherNumber"),
						ApplyToReferenceNumber2 = objResults.FieldValueString("InvoiceNumber"),
						ApplyToType = objResults.FieldValueString("TransactionType"),
						ApplyToTermDiscDate = objResults.NZFieldValueDateTime("TermDiscountDate"),
						TermDiscount = td,
						TermDiscountDeptID = iTermDiscountDeptID,
						TermDiscountGLID = iTermDiscountGLID,
						ApplyToDueDate = objResults.FieldValueDateTime("DueDate"),
						ApplyToOpenAmount = Utils.Numeric.RoundCurrency(objResults.FieldValueDouble("Due")),
						ApplyToGLID = objResults.FieldValueInt("GLID"),
						Amount = 0,
						ApplyToReceivablePayableID = objResults.FieldValueInt("ReceivablePayableID"),
						ApplyToTransactionTypeID = objResults.FieldValueInt("TransactionTypeID"),
						ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher
					};

					objApp.DistributeAmountToDistributions(null, objApp.Amount, objApp.TermDiscount, db, false, true);

					bool isInstallmentCalculationValid;
					objApp.CalcInstallmentAmountsFromApplyToReceivablePayable(out isInstallmentCalculationValid);

					//Don't add it to the list if the installment calculation is not valid
					if (isInstallmentCalculationValid == true)
					{
						ReceivablePayable.Applications.Add(objApp);
					}

					objApp = null;
					objResults.MoveNext();
				}
			}
			// Closes the results even when the query failed and nothing was read.
			Connection.CloseResults(objResults);
		}

		public void LoadInvoice(int iInvoiceID, int iTermDiscountGLID, int iTermDiscountDeptID, DateTime dCheckRunDate, out int iOnHoldCodeID)
		{
			Results objResults = null;
			SQLString sqlString = new SQLString();

			// Unlike the vendor query, this one does not exclude on-hold vouchers or vouchers
			// already in check details; on-hold is tested per row below.
			sqlString.Append(@"
                SELECT v.*, 
                    pd.Amt [DiscBaseAmt],
                    tt.TransactionType 
				FROM APVouchers v
				INNER JOIN (SELECT ReceivablePayableID, SUM(TermDiscountBaseAmount)[Amt] 
                            FROM ARAPReceivablePayableDistributions 
                            GROUP BY ReceivablePayableID) pd ON pd.ReceivablePayableID = v.ReceivablePayableID 
                INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = v.ReceivablePayableID
                INNER JOIN ShTransactionTypes tt ON tt.TransactionTypeID = v.TransactionTypeID
                WHERE  Due <> 0 
                    AND v.VoucherID = [@VoucherID] 
				ORDER BY DueDate ASC");

			sqlString.addID("@VoucherID", iInvoiceID);

			if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out objResults) == true)
			{
				CoARAPReceivablePayableApplication objApp = null;

				while (objResults.HasMoreRecords())
				{
					// A voucher with an on-hold code stops the load: the code is returned, results
					// closed, and no application or amount is added.
					if (!Convert.IsDBNull(objResults.FieldValue("OnHoldCodeID")))
					{
						iOnHoldCodeID = objResults.FieldValueInt("OnHoldCodeID");
						Connection.CloseResults(objResults);
						return;
					}

					currency td = 0, d = objResults.FieldValueDouble("Due"), db = -objResults.NZFieldValueDouble("DiscBaseAmt"), t = objResults.FieldValueDouble("Total"),
						tdr = objResults.FieldValueDouble("TermDiscountRate"), tdtd = objResults.FieldValueDouble("TermDiscount");

					// Same discount window, prorating and sign rule as in
					// LoadInvoicesDueForVendor.
					if (dCheckRunDate <= objResults.NZFieldValueDateTime("TermDiscountDate"))
					{
						if (d != t)
						{
							td = Utils.Numeric.RoundCurrency((d / t * db) * tdr - tdtd);
						}
						else
						{
							td = Utils.Numeric.RoundCurrency(db * tdr - tdtd);
						}

						if ((td < 0 && db > 0) || (td > 0 && db < 0))
						{
							td = 0;
						}
						
						// Each voucher loaded adds its due less discount to the check amount.
						Amount += currency.ConvertTo(d - td);
					}
					else
					{
						// Outside the discount window the check total grows by Due less the
						// discount already recorded on the voucher.
						Amount += currency.ConvertTo(d - tdtd);
					}

					// Unlike LoadInvoicesDueForVendor, the application carries a payable amount of
					// Due less td, and ApplyToOpenAmount is Due without rounding.
					objApp = new CoARAPReceivablePayableApplication()
					{
						ApplyToID = objResults.FieldValueID("VoucherID"),
						ApplyToReferenceNumber = objResults.FieldValueString("VoucherNumber"),
						ApplyToReferenceNumber2 = objResults.FieldValueString("InvoiceNumber"),
						ApplyToType = objResults.FieldValueString("TransactionType"),
						TermDiscountGLID = iTermDiscountGLID,
						TermDiscountDeptID = iTermDiscountDeptID,
						TermDiscount = td,
						ApplyToDueDate = objResults.FieldValueDateTime("DueDate"),
						ApplyToOpenAmount = d,
						ApplyToGLID = objResults.FieldValueID("GLID"),
						ApplyToTermDiscDate = objResults.NZFieldValueDateTime("TermDiscountDate"),
						ApplyToReceivablePayableID = objResults.FieldValueInt("ReceivablePayableID"),
						ApplyToTransactionTypeID = objResults.FieldValueInt("TransactionTypeID"),
						ApplyToBaseTypeID = CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher,
						Amount = currency.ConvertTo(d - td)
					};

					objApp.DistributeAmountToDistributions(null, objApp.Amount, objApp.TermDiscount, db, false, true);

					bool isInstallmentCalculationValid;
					objApp.CalcInstallmentAmountsFromApplyToReceivablePayable(out isInstallmentCalculationValid);
					// The application is added whatever the installment check reports.
					ReceivablePayable.Applications.Add(objApp);
					objApp = null;

					objResults.MoveNext();
				}
			}

			Connection.CloseResults(objResults);
			// IDNull tells the caller nothing was on hold, including when the query failed or
			// found no row.
			iOnHoldCodeID = Basic.IDNull;
		}

		public int PostToPayment(int iCheckID, DateTime dt, int lDatePeriod, int lPeriod, string sCheckNumber, int lGLID, int iCashbookBalanceSheetGroupID, string sBatch)
		{
			int iPaymentID = 0;
			bool bTransStarted = false;

			try
			{
				// Rights are checked before any data is read, so a user without insert rights gets
				// no side effects.
				Core.CheckRights("APPayments", Core.CO_RIGHTS_ENUM.CO_AR_APPS_INSERT);

				// The check is reloaded from the database, replacing whatever this object held.
				Load(iCheckID);

				CoAPPayment objPayment = new CoAPPayment();
				// "(Next)" is passed as the payment number.
				objPayment.PaymentNumber = "(Next)";
				objPayment.PaymentType = "P";
				objPayment.VendorID = VendorID;
				objPayment.Description = Description;
				objPayment.TransDate = dt.Date;
				objPayment.Period = lPeriod;
				objPayment.DatePeriod = lDatePeriod;
				// The EFT flag on the check selects "EFT" as the method; otherwise "CH" is used.
				objPayment.Method = EFT == true ? "EFT" : "CH";
				objPayment.CheckNumber = sCheckNumber;
				objPayment.CheckDate = dt.Date;
				objPayment.GLID = lGLID;
				objPayment.UnappliedGLID = UnappliedGLID;
				objPayment.Amount = Amount;
				objPayment.Batch = sBatch;
				objPayment.BranchID = BranchID;
				objPayment.DivisionID = DivisionID;
				// The payment's balance sheet group is looked up from branch and division, not
				// taken from the check's stored BalanceSheetGroupID.
				objPayment.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objPayment.BranchID, objPayment.DivisionID, "PostPayment");
				objPayment.CashbookBalanceSheetGroupID = iCashbookBalanceSheetGroupID;

				ReceivablePayable.CashbookBalanceSheetGroupID = objPayment.CashbookBalanceSheetGroupID;
				// The loaded linked record is prepared with SetForCopy and QMode off, then handed
				// to the payment as its own ReceivablePayable.
				ReceivablePayable.SetForCopy();
				ReceivablePayable.QMode = false;
				objPayment.ReceivablePayable = ReceivablePayable;
				
				// Walking from the last application to the first means Details receive the
				// applications in reverse order.
				for(int i = objPayment.ReceivablePayable.Applications.Count - 1; i >= 0; i--)
				{
					CoARAPReceivablePayableApplication objApp = objPayment.ReceivablePayable.Applications[i];
					CoShDepositDetail objDepositDetail = objPayment.CreateDepositDetail(true);

					// Each deposit detail is set from the application's amount and term discount
					// for its voucher, then keeps the application and spreads it over
					// distributions again.
					objDepositDetail.SetFromAPVoucher(objPayment.PaymentType, objApp.Amount, objApp.TermDiscount, objApp.ApplyToID, objPayment.TransDate, false);
					objDepositDetail.ReceivablePayableApplication = objApp;
					objDepositDetail.ReceivablePayableApplication.DistributeAmountToDistributions(null);
					objPayment.Details.Add(objDepositDetail);
				}

				// Once the details hold the applications, the payment's record has its lists
				// emptied so they are not carried twice into posting.
				objPayment.ReceivablePayable.Distributions.Clear();
				objPayment.ReceivablePayable.Applications.Clear();

				// The transaction starts only after the payment is built, so the steps above are
				// outside it.
				DG.DB.Connection.BeginTrans("PostCheckToPayment", ref bTransStarted);
				
				iPaymentID = APLibrary.AP_PostPayment(new CoAPPayment[] { objPayment }, 0);
				
				// The check is deleted only after AP_PostPayment returns, within the same
				// PostCheckToPayment transaction, which has DeleteCheck's own BeginTrans nested
				// inside it.
				DeleteCheck(iCheckID);
				DG.DB.Connection.CommitTrans("PostCheckToPayment", ref bTransStarted);
			}
			finally
			{
				if (bTransStarted == true)
				{
					DG.DB.Connection.RollbackTrans("PostCheckToPayment", bTransStarted);
				}
			}
			return iPaymentID;
		}
		
		/// <summary>
		/// Merges every application distribution into the linked record's distributions, one per
		/// combination of GLTypeID, BalanceSheetGroupID, BranchID and DivisionID, and adds up
		/// amounts and term discounts.
		/// </summary>
		public void PopulateReceivablePayableDistributions()
		{
			int iIndex = Consts.INDEX_INVALID;
			currency tdm = 0;
			
			// The loop condition reads the ReceivablePayable property first, which creates the
			// backing object, so the later direct uses of _objReceivablePayable do not meet null.
			for (int i = 0; i < ReceivablePayable.Applications.Count; i++)
			{
				iIndex = Consts.INDEX_INVALID;
				for (int i1 = 0; i1 < ReceivablePayable.Applications[i].Distributions.Count; i1++)
				{
					CoARAPReceivablePayableApplicationDist objDist = ReceivablePayable.Applications[i].Distributions[i1];
					iIndex = Consts.INDEX_INVALID;
					// Linear search for a matching distribution; e.g. two application
					// distributions with the same four keys and amounts 30 and 20 end up in one
					// distribution with amount 50.
					for (int i2 = 0; i2 < _objReceivablePayable.Distributions.Count; i2++)
					{
						if (_objReceivablePayable.Distributions[i2].GLTypeID == objDist.GLTypeID
							&& _objReceivablePayable.Distributions[i2].BalanceSheetGroupID == objDist.BalanceSheetGroupID
							&& _objReceivablePayable.Distributions[i2].BranchID == objDist.BranchID
							&& _objReceivablePayable.Distributions[i2].DivisionID == objDist.DivisionID)
						{
							iIndex = i2;
							break;
						}
					}
					
					// With no match, a new distribution copies the keys and the GL, group,
					// division and branch details from the application distribution and is
					// appended at the end.
					if (iIndex == Consts.INDEX_INVALID)
					{
						CoARAPReceivablePayableDist objPayableDist = new CoARAPReceivablePayableDist();
						objPayableDist.BalanceSheetGroupID = objDist.BalanceSheetGroupID;
						objPayableDist.BalanceSheetGroupNumber = objDist.BalanceSheetGroupNumber;
						objPayableDist.BalanceSheetGroupName = objDist.BalanceSheetGroupName;
						objPayableDist.DivisionID = objDist.DivisionID;
						objPayableDist.DivisionNumber = objDist.DivisionNumber;
						objPayableDist.DivisionName = objDist.DivisionName;
						objPayableDist.BranchID = objDist.BranchID;
						objPayableDist.BranchNumber = objDist.BranchNumber;
						objPayableDist.BranchName = objDist.BranchName;
						objPayableDist.GLTypeID = objDist.GLTypeID;
						objPayableDist.GLID = objDist.GLID;
						
						iIndex = _objReceivablePayable.Distributions.Count;
						_objReceivablePayable.Distributions.Add(objPayableDist);
						objPayableDist = null;
					}

					// Each application distribution is linked to its merged distribution, and its
					// master IDs are cleared.
					objDist.ReceivablePayableDistribution = _objReceivablePayable.Distributions[iIndex];
					objDist.MasterReceivablePayableDistributionID = Basic.IDNull;
					objDist.MasterReceivablePayableID = Basic.IDNull;
					_objReceivablePayable.Distributions[iIndex].TermDiscount += objDist.TermDiscount;
					_objReceivablePayable.Distributions[iIndex].Amount += objDist.Amount;
					// OpenAmount is zero on every merged distribution.
					_objReceivablePayable.Distributions[iIndex].OpenAmount = currency.ConvertTo(0);
					tdm += objDist.TermDiscount;
				}
			}
			// The record's term discount is the sum over all application distributions, not over
			// merged distributions.
			_objReceivablePayable.TermDiscount = tdm;
			
			// A nonzero unapplied amount becomes one extra distribution on UnappliedGLID, open for
			// its full amount; it is never merged with the others.
			if (Unapplied != 0)
			{
				CoARAPReceivablePayableDist objPayableDist = new CoARAPReceivablePayableDist();
				objPayableDist.BalanceSheetGroupID = BalanceSheetGroupID;
				objPayableDist.DivisionID = DivisionID;
				objPayableDist.BranchID = BranchID;
				objPayableDist.GLTypeID = 2;
				objPayableDist.DistTypeID = 2;
				objPayableDist.GLID = UnappliedGLID;
				objPayableDist.Amount = Unapplied;
				objPayableDist.OpenAmount = Unapplied;
				iIndex = _objReceivablePayable.Distributions.Count;
				ReceivablePayable.Distributions.Add(objPayableDist);
				objPayableDist = null;
			}
		}
	}
}
