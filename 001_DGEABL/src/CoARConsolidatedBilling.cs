/*
 * Represents one consolidated billing: a header that groups a customer's invoices for one branch,
 * plus its list of invoice details. The details come from one of three entry points: InitNew
 * selects open consolidatable invoices up to a date, InitBatch consumes a shared result set one
 * customer and branch group at a time, and InitData loads a stored header and its linked invoices.
 * CalcTotals sums the details into the header amounts. Save then writes a new header row and its
 * checked details inside a transaction, voiding and replacing a billing saved earlier instead of
 * updating it in place.
 */
using System;
using System.Data;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoARConsolidatedBilling_NET.CoARConsolidatedBilling")]
	public class CoARConsolidatedBilling : ICoCollectable
	{
		private const string ME_NAME = "CoARConsolidatedBilling";
        /// <summary>
        /// Null until InitNew, InitBatch or InitData (through LoadDetails) assigns it; IsDirty,
        /// CalcTotals, AddInvoice and Save all read it, so one of those must run first.
        /// </summary>
        private CoARConsolidatedBillingDetails _objDetails;
        private int _lConsolidatedBillingID = 0;
        private int _lCustomerID = 0;
        private int _lARBranchID = 0;
        private string _sCustomer = "";
        private string _sBillingNumber = "";
        private string _sBillingMajor = "";
        private string _sBillingMinor = "";
        private string _sBatch = "";
        private string _sDescription = "";
        private DateTime _dtBillingDate = DG.DB.Utils.Basic.DateNull;
        private string _sPONumber = "";
        private DateTime _dtDueDate = DG.DB.Utils.Basic.DateNull;
        private currency _cFreight = (currency)0;
        private currency _cDiscount = (currency)0;
        private currency _cAmount = (currency)0;
        private currency _cTax = (currency)0;
        private currency _cTotal = (currency)0;
        private bool _bVoid = false;
        private bool _bRevised = false;
        /// <summary>
        /// Set by the string, date and bool setters only when the value actually changes; the
        /// currency and ID setters leave it alone, so changing totals alone does not make Save
        /// write anything.
        /// </summary>
        private bool _bIsDirty = false;
        /// <summary>
        /// Lets PotentialInvoiceCount run its query once; nothing here clears it, so the first
        /// result is kept for the life of the object.
        /// </summary>
        private bool _bPotentialInvoiceCountCalculated = false;
        private int _iPotentialInvoiceCount = 0;

        public int BillingCycleID { get; set; } = 0;

        private void LoadDetails()
        {
            string sql = "";
            Results rs = null;

            // The list is rebuilt before the ID check, so a header with ID 0 still ends up with an
            // empty, usable detail list.
            _objDetails = new CoARConsolidatedBillingDetails();
            _objDetails.Init();

            if (_lConsolidatedBillingID != 0)
            {
                // ItemsTotal and SubTotal are computed in SQL, e.g. Total 110, Tax 10, Discount 3,
                // Freight 5 gives ItemsTotal 110 - 10 + 3 - 5 = 98 and SubTotal 110 - 10 - 5 = 95.
                sql = "SELECT cbd.InvoiceID,cbd.ConsolidatedBillingID, cbd.Void,i.InvoiceNumber,c.customerName, InvoiceDate = i.Date,tt.TransactionType, " +
                      " i.Total,i.Tax,ItemsTotal = i.Total - i.Tax + i.Discount - i.Freight ,SubTotal = i.Total - i.Tax - i.Freight,i.Discount,i.Freight " +
                      " FROM ARConsolidatedBillingDetails cbd " +
                      " INNER JOIN ARInvoices i ON i.InvoiceID = cbd.InvoiceID " +
                      " INNER JOIN ARCustomers c ON c.CustomerID = i.CustomerID " +
                      " INNER JOIN SHTransactionTypes tt ON tt.TransactionTypeID = i.TransactionTypeID " +
                      " WHERE cbd.ConsolidatedBillingID = " + _lConsolidatedBillingID.ToString() +
                      " ORDER BY cbd.InvoiceID";
                if (Connection.GetResults(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        _objDetails.Load(ref rs);
                        rs.MoveNext();
                    }
                }
                Connection.CloseResults(rs);
            }
        }
        

		public int CustomerID
		{
			get { return _lCustomerID; }
			set { _lCustomerID = value; }
		}

		public string PONumber
		{
			get { return _sPONumber; }
			set
			{
				if (_sPONumber != value)
				{
					_bIsDirty = true;
					_sPONumber = value;
				}
			}
		}

        public string BillingMajor
		{
			get { return _sBillingMajor; }
			set
			{
				if (_sBillingMajor != value)
				{
					_bIsDirty = true;
					_sBillingMajor = value;
				}
			}
		}

        public string BillingMinor
		{
			get { return _sBillingMinor; }
			set
			{
				if (_sBillingMinor != value)
				{
					_bIsDirty = true;
					_sBillingMinor = value;
				}
			}
		}

		public string BillingNumber
		{
			get { return _sBillingNumber; }
			set
			{
				if (_sBillingNumber != value)
				{
					_bIsDirty = true;
					_sBillingNumber = value;
				}
			}
		}

		public string Description
		{
			get { return _sDescription; }
			set
			{
				if (_sDescription != value)
				{
					_bIsDirty = true;
					_sDescription = value;
				}
			}
		}

		public string Customer
		{
			get { return _sCustomer; }
			set
			{
				if (_sCustomer != value)
				{
					_bIsDirty = true;
					_sCustomer = value;
				}
			}
		}

		public string Batch
		{
			get { return _sBatch; }
			set
			{
				if (_sBatch != value)
				{
					_bIsDirty = true;
					_sBatch = value;
				}
			}
		}


		public DateTime NextBillingDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public int PotentialInvoiceCount
		{
			get
			{
				SQLString ss;
				Results rs;
				// Counts unconsolidated, unvoided invoices billed to this customer that are dated
				// on or before the customer's next billing date; a failed query stores 0, and
				// either way the flag is set so later reads skip the query.
				if (!_bPotentialInvoiceCountCalculated)
				{
					ss = new SQLString();
					rs = new Results();
					ss.Reset();
					ss.Append("SELECT COUNT(*) [Count] FROM ARInvoices i INNER JOIN ARCustomers c ON c.CustomerID = i.BillToID ");
					ss.Append("WHERE i.ConsolidatedBillingID IS NULL AND i.VoidID = 0 ");
					ss.Append("AND i.Consolidate = 1 AND (i.Date <= c.ConsolidatedBillingNextBillingDate");
					ss.Append(") AND i.BillToID = [@CustomerID]");
					ss.addInt("@CustomerID", _lCustomerID);
					if (Connection.ExecuteSQLStringWithRs(ss, out rs))
					{
						_iPotentialInvoiceCount = rs.NZFieldValueInt("Count");
					}
					else
					{
						_iPotentialInvoiceCount = 0;
					}
					_bPotentialInvoiceCountCalculated = true;
				}
				return _iPotentialInvoiceCount;
			}
		}

		public DateTime BillingDate
		{
			get { return _dtBillingDate; }
			set
			{
				if (_dtBillingDate != value)
				{
					_bIsDirty = true;
					_dtBillingDate = value;
				}
			}
		}

		public DateTime DueDate
		{
			get { return _dtDueDate; }
			set
			{
				if (_dtDueDate != value)
				{
					_bIsDirty = true;
					_dtDueDate = value;
				}
			}
		}

		public currency Freight
		{
			get { return _cFreight; }
			set { _cFreight = value; }
		}

		public currency Discount
		{
			get { return _cDiscount; }
			set { _cDiscount = value; }
		}
		public currency Amount
		{
			get { return _cAmount; }
			set { _cAmount = value; }
		}
		public currency Tax
		{
			get { return _cTax; }
			set { _cTax = value; }
		}
		public currency Total
		{
			get { return _cTotal; }
			set { _cTotal = value; }
		}

        public currency MinBillingAmount { get; set; } = (currency)0;

		public int ARBranchID
		{
			get { return _lARBranchID; }
			set { _lARBranchID = value; }
		}

		public bool Revised
		{
			get { return _bRevised; }
			set
			{
				if (_bRevised != value)
				{
					_bIsDirty = true;
					_bRevised = value;
				}
			}
		}

		public bool Void
		{
			get { return _bVoid; }
			set
			{
				if (_bVoid != value)
				{
					_bIsDirty = true;
					_bVoid = value;
				}
			}
		}

		internal bool IsDirty
		{
			get
			{
				// Once the header or any detail is found dirty, the flag is cached as true and
				// stays true until the setter clears it.
				if (_bIsDirty)
				{
					return _bIsDirty;
				}

				for (var i = 0; i < Details.Count; i++)
				{
					if (Details[i].GetIsDirty())
					{
						_bIsDirty = true;
						break;
					}
				}

				return _bIsDirty;
			}

			set { _bIsDirty = value; }
		}

        public CoARConsolidatedBillingDetails Details
        {
            get { return _objDetails; }
        }
        public void InitNew(int lCustomerID, int lARBranchID, DateTime dtDate)
		{
			Results rs = null;
			string sql = "";
			// Any earlier details are discarded. The query takes invoices for this bill-to
			// customer and branch dated on or before dtDate, and leaves out those already
			// consolidated, those carrying a VoidID and any invoice that another invoice names as
			// its VoidID.
			_objDetails = new CoARConsolidatedBillingDetails();
			_objDetails.Init();

			sql = "SELECT i.InvoiceID,i.InvoiceNumber,c.CustomerName,c.BlanketPO, InvoiceDate = i.Date, tt.TransactionType, " +
			      " i.Total,i.Tax,ItemsTotal = i.Total - i.Tax + i.Discount - i.Freight ,SubTotal = i.Total - i.Tax - i.Freight," +
			      "i.Discount,i.Freight,ConsolidatedBillingID =0,Void = 0 " + " FROM ARInvoices i " +
			      " INNER JOIN ARCustomers c ON c.CustomerID = i.CustomerID " +
			      " INNER JOIN SHTransactionTypes tt ON tt.TransactionTypeID = i.TransactionTypeID " +
			      " WHERE i.Consolidate = 1 AND i.ConsolidatedBillingID IS NULL AND i.VoidID IS NULL" +
			      " AND i.InvoiceID NOT IN (SELECT VoidID FROM ARInvoices WHERE VoidID IS NOT NULL) AND i.BillToID = " +
			      lCustomerID.ToString() + " AND i.ARBranchID = " + lARBranchID.ToString() + " AND i.Date <= " +
			      DG.Utils.Obsolete.AuSQL.Au_ExpDate(dtDate);
			if (Connection.GetResults(sql, out rs))
			{
				while (rs.HasMoreRecords())
				{
					_objDetails.Load(ref rs);
					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);
		}

		/// <summary>
		/// Precondition: rs must sit on a record, since the first row's BillToID and ARBranchID are
		/// read before HasMoreRecords is checked.
		/// </summary>
		public void InitBatch(ref Results rs)
		{
            int lCustomerID = 0;
			int lBranchID = 0;

			lCustomerID = rs.FieldValueInt("BillToID");
			lBranchID = rs.FieldValueInt("ARBranchID");
			_objDetails = new CoARConsolidatedBillingDetails();
			_objDetails.Init();
			// Reads rows until the bill-to customer or branch changes and leaves rs on the first
			// row of the next group, so the caller can hand the same result set to another
			// instance; rows (7,1),(7,1),(8,1) give this instance two details and stop on (8,1).
			while (rs.HasMoreRecords())
			{
				if (lCustomerID != rs.FieldValueInt("BillToID") || lBranchID != rs.FieldValueInt("ARBranchID"))
				{
					break;
				}

				_objDetails.Load(ref rs);
				rs.MoveNext();
			}
		}

		public void InitData(int lConsolidatedBillingID)
		{
			string sql = "";
			Results rs = null;

			// The ID is stored before the query, so it stays set even if no header row is found;
			// in that case LoadDetails is skipped and Details keeps its earlier value.
			_lConsolidatedBillingID = lConsolidatedBillingID;

			sql = "SELECT cb.*,c.ConsolidatedBillingCycleID,c.ConsolidatedBillingNextBillingDate," +
			      "c.CustomerName, c.CustomerNumber " +
			      " FROM ARConsolidatedBillings cb " +
			      " INNER JOIN ARCustomers c ON c.CustomerID = cb.CustomerID " +
			      " WHERE cb.ConsolidatedBillingID = " + _lConsolidatedBillingID.ToString();
			if (Connection.GetResults(sql, out rs))
			{
				this._sPONumber = rs.FieldValueString("PONumber");
				this._sBillingNumber = rs.FieldValueString("BillingNumber");
				this._sBillingMajor = rs.FieldValueString("BillingMajor");
				this._sBillingMinor = rs.FieldValueString("BillingMinor");
				this._lCustomerID = rs.FieldValueInt("CustomerID");
				// Customer is built as "number / name" from the joined customer row.
				this._sCustomer = rs.FieldValueString("CustomerNumber") + " / " + rs.FieldValueString("CustomerName");
				this._sDescription = rs.FieldValueString("Description");
				this._dtBillingDate = rs.FieldValueDateTime("Date");
				this._dtDueDate = rs.FieldValueDateTime("DueDate");
				this._cFreight = rs.FieldValueCurrency("Freight");
				this._cDiscount = rs.FieldValueCurrency("Discount");
				this._cAmount = rs.FieldValueCurrency("Amount");
				this._cTax = rs.FieldValueCurrency("Tax");
				this._cTotal = rs.FieldValueCurrency("Total");
				this._lARBranchID = rs.FieldValueInt("ARBranchID");
				this._bRevised = rs.FieldValueBool("Revised");
				this.NextBillingDate = rs.NZFieldValueDateTime("ConsolidatedBillingNextBillingDate");
                this.BillingCycleID = rs.NZFieldValueInt("ConsolidatedBillingCycleID");

                // Runs after the header fields so the details query uses the ID just assigned.
                LoadDetails();
			}

			Connection.CloseResults(rs);
		}
        
		/// <summary>
		/// Advances the customer's next billing date by its cycle: months plus years times 12 are
		/// added first, then days, so a cycle of 1 year, 0 months and 15 days moves 1 March to 16
		/// March of the next year.
		/// </summary>
		public void RollNextBillingDate(int lCustomerID)
		{
			SQLString ss = new SQLString();

			ss.Append(
				"UPDATE c SET ConsolidatedBillingNextBillingDate = DATEADD(d,bc.days,DATEADD(m,bc.Months + (bc.Years *12), ConsolidatedBillingNextBillingDate)) ");
			ss.Append("FROM ARCustomers c ");
			ss.Append("INNER JOIN SCBillingCycles bc ON bc.BillingCycleID = c.ConsolidatedBillingCycleID ");
			ss.Append("WHERE c.CustomerID = [@CustomerID]");
			ss.addInt("@CustomerID", lCustomerID);
			Connection.ExecuteSQLString(ss);
		}
        
		public void CalcTotals()
		{
			// Totals are rebuilt from zero over every detail, checked or not; Amount sums the
			// details' SubTotal, not their ItemsTotal.
			_cDiscount = (currency) 0;
			_cFreight = (currency) 0;
			_cTax = (currency) 0;
			_cTotal = (currency) 0;
			_cAmount = (currency) 0;
			for (var i = 0; i < Details.Count; i++)
			{
				_cDiscount += Details[i].Discount;
				_cFreight += Details[i].Freight;
				_cTax += Details[i].Tax;
				_cTotal += Details[i].Total;
				_cAmount += Details[i].SubTotal;
			}
		}

		/// <summary>
		/// Marks the stored header and all its detail rows revised and void, then flags each
		/// in-memory detail dirty with ConsolidatedBillingID -1 so detail Save takes its insert
		/// path and links the invoice to the new header that Save writes next.
		/// </summary>
		private void SetAsRevised()
		{
			SQLStatement ss = new SQLStatement();
			string sql = "";
			ss.Reset("ARConsolidatedBillings");
			ss.addBool("Revised", true);
			ss.addBool("Void", true);
			ss.Where.Append(" ConsolidatedBillingID = [@ConsolidatedBillingID]");
			ss.Where.addInt("@ConsolidatedBillingID", _lConsolidatedBillingID);
			Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update, false);

			sql = "UPDATE ARConsolidatedBillingDetails SET Void = 1 WHERE ConsolidatedBillingID = " +
			      _lConsolidatedBillingID.ToString();
			Connection.Execute(sql);
			for (var i = 0; i < Details.Count; i++)
			{
				Details[i].SetIsDirty(true);
				Details[i].ConsolidatedBillingID = -1;
			}

			ss = null;
		}
        
		public void AddInvoice(int lInvoiceID)
		{
			CoARConsolidatedBillingDetail detail = null;
			Results rs = null;
			string sql;

      // Invoices already on a consolidated billing or not marked to consolidate are filtered out;
      // when no row matches, nothing is added.
      sql = "SELECT i.InvoiceID,i.InvoiceNumber,c.CustomerName, InvoiceDate = i.Date, tt.TransactionType, " +
            " i.Total,i.Tax,ItemsTotal = i.Total - i.Tax + i.Discount - i.Freight ,SubTotal = i.Total - i.Tax - i.Freight," +
            "i.Discount,i.Freight,ConsolidatedBillingID =0,Void = 0 " + " FROM ARInvoices i " +
            " INNER JOIN ARCustomers c ON c.CustomerID = i.CustomerID " +
            " INNER JOIN SHTransactionTypes tt ON tt.TransactionTypeID = i.TransactionTypeID " +
            " WHERE i.InvoiceID = " + lInvoiceID.ToString() + 
            " AND i.Consolidate = 1 AND i.ConsolidatedBillingID IS NULL  ";
      
      if (Connection.GetResults(sql, out rs))
			{
                detail = new CoARConsolidatedBillingDetail(); 
				// The detail is built here rather than through Details.Load, and Details.Add still
				// marks it dirty.
				detail.InitData(Details, rs);
				Details.Add(detail);
			}

			Connection.CloseResults(rs);
			detail = null;
		}
        

		public int Save()
		{
			int lRetVal = 0;
			SQLStatement ss = new SQLStatement();
			bool bChanged = false;
			string sql = "";
			Results rs = null;
			bool bBeganTran = false;

			try
			{
				// A clean billing skips the rights check and the transaction and just returns the
				// current ID.
				if (IsDirty)
				{
					if (_lConsolidatedBillingID == 0)
					{
						DG.DB.Utils.Core.CheckRights("ARInvoices", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_INSERT);
					}
					else
					{
						DG.DB.Utils.Core.CheckRights("ARInvoices", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
					}

					Connection.BeginTrans("CoARConsolidatedBilling.Save", ref bBeganTran);

					// Below a positive minimum nothing is written but the transaction is still
					// committed, e.g. MinBillingAmount 50 with Total 40 saves nothing and returns
					// the current ID; a minimum of 0 turns the check off.
					if (!((double)MinBillingAmount > 0 && (double)Total < (double)MinBillingAmount))
					{

						// A saved billing is voided and replaced by a new row with the next minor
						// number, e.g. ID 12 with minor "2" becomes a new insert with minor "3"; a
						// first save uses minor "0".
						if (_lConsolidatedBillingID > 0)
						{
							SetAsRevised();
							_lConsolidatedBillingID = 0;
							_sBillingMinor = (int.Parse(BillingMinor) + 1).ToString();
						}
						else
						{
							_sBillingMinor = "0";
						}

						// When the major number is the counter key, new numbers are drawn until
						// the combined "major-minor" number is not already in
						// ARConsolidatedBillings.
						if (DG.Utils.Consts.IsNextRegCounterKey(_sBillingMajor))
						{
							bChanged = true;
							while (bChanged)
							{
								_sBillingMajor = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.CO_SUBKEY_CONSOLIDATEDBILLING,
									"ConsolidatedBillingNumber");
								sql = "SELECT 1 FROM ARConsolidatedBillings WHERE BillingNumber = " +
								      DG.DB.Utils.Basic.SQLQuotedString(_sBillingMajor + "-" + _sBillingMinor);
								if (!Connection.GetResults(sql, out rs))
								{
									bChanged = false;
								}

								Connection.CloseResults(rs);
							}
						}

						ss.Reset("ARConsolidatedBillings");
						ss.addInt("CustomerID", _lCustomerID);
						ss.addString("BillingNumber", _sBillingMajor + "-" + _sBillingMinor);
						ss.addString("BillingMajor", _sBillingMajor);
						ss.addString("BillingMinor", _sBillingMinor);
						ss.addString("Batch", _sBatch);
						ss.addString("PONumber", _sPONumber);
						ss.addString("Description", _sDescription);
						ss.addDateTime("Date", _dtBillingDate);
						ss.addDateTime("DueDate", _dtDueDate);
						ss.addCurrency("Freight", _cFreight);
						ss.addCurrency("Discount", _cDiscount);
						ss.addCurrency("Amount", _cAmount);
						ss.addCurrency("Tax", _cTax);
						ss.addCurrency("Total", _cTotal);
						ss.addInt("ARBranchID", _lARBranchID);
						ss.addBool("Void", false);
						ss.addBool("Revised", false);
						ss.addString("UpdatorID", DG.Environment.Common.AppUserName);
						ss.addDateTime("LastUpdate", DG.DB.Utils.General.GetServerDate());

						if (_lConsolidatedBillingID > 0)
						{
							Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update,false);

							for (var i = 0; i < _objDetails.Count; i++)
							{
								_objDetails[i].Save(_lConsolidatedBillingID);
							}
						}
						else
						{
							ss.addString("CreatorID", DG.Environment.Common.AppUserName);
							ss.addDateTime("CreateDate", DG.DB.Utils.General.GetServerDate());
							// The insert returns the new header ID, which each detail Save needs
							// as the parent ID for its own insert.
							_lConsolidatedBillingID = Connection.ExecuteStatement(ss, SQLStatement.StatementType.Insert, true);

							for (var i = 0; i < _objDetails.Count; i++)
							{
								_objDetails[i].Save(_lConsolidatedBillingID);
							}
						}
					}

					// CommitTrans takes bBeganTran by ref; the finally block rolls back only if
					// the flag is still set, which covers exceptions thrown before the commit.
					Connection.CommitTrans("CoARConsolidatedBilling.Save", ref bBeganTran);
				}

				lRetVal = _lConsolidatedBillingID;
				ss = null;
			}
			finally
			{
				if (bBeganTran)
				{
					Connection.RollbackTrans("CoARConsolidatedBilling.Save", bBeganTran);
				}
			}

			return lRetVal;
		}

		/// <summary>
		/// Voids the details and then the header for the given ID in one transaction; it works on
		/// the database only and leaves this object's fields and details unchanged.
		/// </summary>
		public void VoidBilling(int lBillingID)
		{
			bool bBeganTran = false;
			try
			{
				string sql = "";
				Connection.BeginTrans("CoARConsolidatedBilling.Save", ref bBeganTran);

				sql = "UPDATE ARConsolidatedBillingDetails SET Void = 1 WHERE ConsolidatedBillingID = " +
				      lBillingID.ToString();
				Connection.Execute(sql);

				sql = "UPDATE ARConsolidatedBillings SET Void = 1 WHERE ConsolidatedBillingID = " + lBillingID.ToString();
				Connection.Execute(sql);

				Connection.CommitTrans("CoARConsolidatedBilling.Save", ref bBeganTran);
			}
			finally
			{
				if (bBeganTran)
				{
					Connection.RollbackTrans("CoARConsolidatedBilling.Save", bBeganTran);
				}
			}
		}

	}
}
