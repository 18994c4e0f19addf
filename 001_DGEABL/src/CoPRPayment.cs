/*
 * Builds, stores, posts and voids payroll payments held in PRPayments, with their line items in
 * PRPaymentDetails. Load reads a header and its ordered details into the properties and the
 * Details collection. Save first fills in intercompany accounts through ValidateForSave, then
 * inserts a new header and all details in one transaction and runs the PR_PostPayment procedure
 * for the new payment. Void reloads an existing payment, re-dates it, negates its amounts with
 * SetForVoid and saves it as a new payment, linked to the original through VoidID in both rows.
 */
using System;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;


namespace DG.EA.BL
{
	using DG.Environment;
	[System.Runtime.InteropServices.ProgId("CoPRPayment_NET.CoPRPayment")]
	public class CoPRPayment
	{
		public string PaymentNumber { get; set; } = string.Empty;
        public int DatePeriod { get; set; }
		public int Period { get; set; }
		public string PaymentType { get; set; } = string.Empty;
		public int EmployeeID { get; set; }
		
		public DateTime CheckDate { get; set; } = Basic.DateNull;
		string _sCheckNumber = string.Empty;

		public string CheckNumber
		{
			get { return _sCheckNumber; }
			set { _sCheckNumber = value; }
		}
		
		public int GLID { get; set; }
		public int VoidID { get; set; }
		public string Description { get; set; } = string.Empty;
		public string Method { get; set; } = string.Empty;
		public currency Amount { get; set; } = 0M;
		/// <summary>
		/// The detail lines, which are saved in list order and numbered from 1 as DetailID.
		/// </summary>
		public CoPRPaymentDetails Details { get; set; } = new CoPRPaymentDetails();
		/// <summary>
		/// Balance sheet group of the cash account; IDNull turns off the intercompany lookup in
		/// ValidateForSave.
		/// </summary>
		public int CashbookBalanceSheetGroupID { get; set; } = Basic.IDNull;

		public CoPRPayment()
		{
		}

		public CoPRPaymentDetail CreatePaymentDetail()
		{
			return new CoPRPaymentDetail();
		}

		public void Load(int iPaymentID)
		{
			CoPRPaymentDetail objDetail = null;
			Results RS = null;
			var SQL = new SQLString();

			// Both queries go in one batch: the first result set is the header, and the second
			// holds the details in DetailID order.
			SQL.Append("SELECT * FROM PRPayments WHERE PaymentID = [@PaymentID] ");
			SQL.Append("\r\n");
			SQL.Append("SELECT * FROM PRPaymentDetails WHERE PaymentID = [@PaymentID]  ORDER BY DetailID ");
			SQL.addInt("@PaymentID", iPaymentID);

			if (Connection.ExecuteSQLStringWithRs(SQL, out RS) == true)
			{
				PaymentNumber = RS.FieldValueString("PaymentNumber");
				PaymentType = RS.FieldValueString("Type").Trim();
				EmployeeID = RS.FieldValueInt("EmployeeID");
				CheckDate = RS.FieldValueDateTime("Date");
				DatePeriod = RS.FieldValueInt("DatePeriod");
				Period = RS.FieldValueInt("Period");
				Method = RS.FieldValueString("Method").Trim();
				CheckNumber = RS.FieldValueString("CheckNumber");
				GLID = RS.FieldValueInt("GLID");
				Description = RS.NZFieldValueString("Description");
			}

			// Details are cleared and rebuilt from the second result set, so any lines added
			// before Load are replaced.
			RS.NextResults();
			Details.Clear();
			while (RS.HasMoreRecords() == true)
			{
				objDetail = CreatePaymentDetail();
				objDetail.Description = RS.FieldValueString("Description").Trim();
				objDetail.GLID = RS.FieldValueInt("GLID");
				objDetail.DeptID = RS.NZFieldValueInt("DeptID");
				
				objDetail.BranchID = RS.FieldValueInt("BranchID");
				objDetail.DivisionID = RS.FieldValueInt("DivisionID");
				
				objDetail.Amount = RS.FieldValueCurrency("Amount");
				Details.Add(objDetail);
				objDetail = null;

				RS.MoveNext();
			}

			Connection.CloseResults(RS);
		}

		public int Save()
		{
			return Save(true);
		}

		public int Save(bool bValidateFirst)
		{
			int iPaymentID = 0;
			bool bBeganTrans = false;
			
			SQLStatement objStatement = null;
			
			try
			{
				// Any save with VoidID set counts as reversing; if validation fails, nothing is
				// written and IDNull is returned.
				if (bValidateFirst &&
					ValidateForSave(VoidID != Basic.IDNull) == false)
				{
					// Validation failed
					return Basic.IDNull;
				}

				Connection.BeginTrans("PR_PostPayment", ref bBeganTrans);

				Results RS = null;
				bool bKeyExists = false;
				SQLString SQL1 = null;

				// When IsNextRegCounterKey accepts the current number, new numbers with prefix "P"
				// are drawn from the counter until one is found that is not yet in PRPayments; any
				// other number is stored as given.
				if (Consts.IsNextRegCounterKey(this.PaymentNumber) == true)
				{
					bKeyExists = true;

					SQL1 = new SQLString();
					SQL1.Append("SELECT 1 FROM PRPayments WHERE PaymentNumber = [@PaymentNumber]");
					while (bKeyExists == true)
					{
						this.PaymentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.rsPRPaymentNumber, "P");
						// Parameters are reset on each pass so the query checks only the newest
						// candidate.
						SQL1.ResetParams();
						SQL1.addString("@PaymentNumber", this.PaymentNumber);

						if (Connection.ExecuteSQLStringWithRs(SQL1, out RS) == false)
						{
							bKeyExists = false;
						}

						Connection.CloseResults(RS);
					}
					SQL1 = null;
				}

				iPaymentID = Core.GetCounter("PRPayments", "PaymentID");

				objStatement = new SQLStatement();
				objStatement.Reset("PRPayments");
				objStatement.addInt("PaymentID", iPaymentID);
				objStatement.addString("PaymentNumber", PaymentNumber);
				objStatement.addString("Type", PaymentType);
				objStatement.addZNInt("EmployeeID", EmployeeID);
				objStatement.addDateTime("Date", CheckDate);
				objStatement.addInt("DatePeriod", DatePeriod);
				objStatement.addInt("Period", Period);
				objStatement.addString("Method", Method);
				objStatement.addString("CheckNumber", CheckNumber);
				objStatement.addString("Description", Description);
				objStatement.addZNInt("GLID", GLID);
				objStatement.addZNInt("VoidID", VoidID);
				// The header amount column is written as 0; the amounts stored are those of the
				// detail lines.
				objStatement.addCurrency("Amount", 0);
				objStatement.addZNInt("CashbookBalanceSheetGroupID", CashbookBalanceSheetGroupID);
				objStatement.addString("CreatorID", Common.AppUserName);
				objStatement.addString("UpdatorID", Common.AppUserName);
				Connection.ExecuteStatement(objStatement, DB.SQLStatement.StatementType.eInsert, false);

				// Details ...
				for (int i = 0; i < Details.Count; i++)
				{
					objStatement.Reset("PRPaymentDetails");
					objStatement.addInt("PaymentID", iPaymentID);
					objStatement.addInt("DetailID", i + 1);
					objStatement.addString("Description", Details[i].Description);
					objStatement.addInt("GLID", Details[i].GLID);
					objStatement.addZNInt("DeptID", Details[i].DeptID);
					objStatement.addInt("BranchID", Details[i].BranchID);
					objStatement.addInt("DivisionID", Details[i].DivisionID);
					objStatement.addInt("BalanceSheetGroupID", Details[i].BalanceSheetGroupID);
					objStatement.addZNInt("IntercompanyGLID", Details[i].IntercompanyGLID);
					objStatement.addZNInt("CashbookIntercompanyGLID", Details[i].CashbookIntercompanyGLID);
					// Each line amount is passed through RoundCurrency before it is stored.
					objStatement.addCurrency("Amount", Numeric.RoundCurrency(Details[i].Amount));
					objStatement.addString("CreatorID", Common.AppUserName);
					objStatement.addString("UpdatorID", Common.AppUserName);
					Connection.ExecuteStatement(objStatement, DB.SQLStatement.StatementType.eInsert, false);
				}
				objStatement = null;

				DG.DB.Command objCommand = new DG.DB.Command();

				// Post Paymant 
				objCommand.SetProcedure("PR_PostPayment", 1);
				// The posting procedure is only set up here with the new payment ID; it runs
				// further down, after the original payment's VoidID update, and still inside the
				// transaction.
				objCommand.AddID("@vi_PaymentID", iPaymentID);

				// Update VoidID field of original record
				if (VoidID != Basic.IDNull)
				{
					// For a void, the original row's VoidID is pointed at the new payment, so each
					// of the two rows names the other.
					objStatement = new SQLStatement();
					objStatement.Reset("PRPayments");
					objStatement.addInt("VoidID", iPaymentID);
					objStatement.Where.Append("PaymentID = [@PaymentID]");
					objStatement.Where.addID("@PaymentID", VoidID);
					Connection.ExecuteStatement(objStatement, DB.SQLStatement.StatementType.eUpdate);
					objStatement = null;
				}

				// Make G/L entries
				Connection.ExecuteCommand(objCommand);
				objCommand = null;

				// The commit comes last, so the header, the details, the void link and the posting
				// are kept or rolled back together.
				Connection.CommitTrans("PR_PostPayment", ref bBeganTrans);
				return iPaymentID;
			}
			finally
			{
				if (bBeganTrans == true)
				{
					Connection.RollbackTrans("PR_PostPayment", bBeganTrans);
				}
			}
		}

        /// <summary>
        /// For each detail, sets BalanceSheetGroupID from its branch and division. When the cash
        /// account's group is set and differs from that, it also asks for the intercompany cash and
        /// intercompany GL accounts. On any pass that completes, it returns true.
        /// </summary>
        public bool ValidateForSave(bool bReversing)
		{
			for (int i = 0; i < Details.Count; i++)
			{
				CoPRPaymentDetail objDetail = Details[i];
				objDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objDetail.BranchID, objDetail.DivisionID, "PRPaymentDetail");
				
				if (CashbookBalanceSheetGroupID != objDetail.BalanceSheetGroupID && 
					CashbookBalanceSheetGroupID != Basic.IDNull)
				{
					int iCashGLID = Basic.IDNull;
					int iIntercompanyGLID = Basic.IDNull;
					// A line is a debit when a positive line is paid or a negative line is
					// reversed. A line of 100 gives true; after SetForVoid the same line is -100
					// with bReversing true, which also gives true, so the void makes the same
					// request as the original.
					bool bDebit = (objDetail.Amount > 0 && ! bReversing) ||
						(objDetail.Amount < 0 && bReversing);
					CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(bDebit, 
						CashbookBalanceSheetGroupID,
						objDetail.BalanceSheetGroupID,
						ref iCashGLID,
						ref iIntercompanyGLID);
					
					objDetail.CashbookIntercompanyGLID = iCashGLID;
					objDetail.IntercompanyGLID = iIntercompanyGLID;
				}
			}

			return true;
		}

		public void SetForVoid()
		{
			// Negates the header and every line, so 250 becomes -250.
			Amount = - Amount;

			for (int i = 0; i < Details.Count; i++)
				Details[i].Amount = - Details[i].Amount;
		}

		public int Void(int iPaymentID, CoGLPeriod lperiod, DateTime dtVoidDate)
		{
			Load(iPaymentID); 

			CheckDate = dtVoidDate;
			// DatePeriod comes from the payroll module period and the void date; Period uses
			// lperiod when one is given, otherwise the payroll module period.
			DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(
				CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.PR),
				dtVoidDate);

			if (lperiod == null)
				Period = GLLibrary.GL_MakePostPeriod(
					CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.PR),
					DatePeriod);
			else
				Period = GLLibrary.GL_MakePostPeriod(lperiod, DatePeriod);

			// The prefix and number together are cut to at most 255 characters.
			Description = ("[Void] Pmt.: " + PaymentNumber).
				Substring(0, Math.Min(("[Void] Pmt.: " + PaymentNumber).Length, 255));
			
			// The original number is replaced with "(Next)" before saving; Save decides through
			// IsNextRegCounterKey whether to draw a new one.
			PaymentNumber = "(Next)";
			// The cash account's balance sheet group is read from CBAccounts using the loaded
			// GLID, for the intercompany step in ValidateForSave.
			CashbookBalanceSheetGroupID = Connection.GetSingleDBValueNZInt(
				"BalanceSheetGroupID",
				"CBAccounts",
				"AccountID = " + GLID.ToString()); 

			VoidID = iPaymentID;

			SetForVoid();

			// Saves with validation on and, since VoidID is set, as a reversing entry; returns the
			// new payment ID.
			return Save();
		}
	}

	/// <summary>
	/// One payment line; every ID starts as IDNull, and the two intercompany IDs are filled by
	/// ValidateForSave.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoPRPaymentDetail_NET.CoPRPaymentDetail")]
	public class CoPRPaymentDetail : ICoCollectable							
	{
        #region Public Properties
		public int GLID { get; set; } = Basic.IDNull;
		public int DeptID { get; set; } = Basic.IDNull;
		public  int BranchID { get; set; } = Basic.IDNull;
		public int DivisionID { get; set; } = Basic.IDNull;
		public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
		public int IntercompanyGLID { get; set; } = Basic.IDNull;
		public int CashbookIntercompanyGLID { get; set; } = Basic.IDNull;
		public string Description { get; set; } = string.Empty;
		public currency Amount { get; set; } = 0M;

        #endregion  Public Properties
	}

	/// <summary>
	/// Wraps a CoCollection of detail lines that is created on first use.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoPRPaymentDetails_NET.CoPRPaymentDetails")]
    public class CoPRPaymentDetails
    {
		#region Private Data Members
		private CoCollection<CoPRPaymentDetail> _m_col;

		private CoCollection<CoPRPaymentDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoPRPaymentDetail>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		#endregion Private Data Members
		
		public int Count 
		{
			get { return _col.Count; }
		}

		public CoPRPaymentDetail this[int i] 
		{
			get { return this._col[(i)]; }
		}
		
		/// <summary>
		/// Returns the count after adding, so 1 for the first line.
		/// </summary>
		public int Add(CoPRPaymentDetail detail)
		{
			this._col.Add(detail);
			return this._col.Count;
		}
		
		public void Remove(int i) 
		{
			this._col.Remove(i);
		}

		public void Clear()
		{
			this._col.Clear();
		}
	}
}
