/*
 * Holds one customer's row of queued finance-charge details and that customer's per-document
 * distribution rows, and writes a changed charge back. CoARQFinChargeDetails fills each instance
 * from a result row through InitData, or InitNew resets it to empty values. Distributions are read
 * on first access by customer ID, and Save throws them away after writing so the next read reloads
 * them from the database. Save writes Amount and Forgiven to the detail row, spreads Amount over
 * the distribution rows in proportion to their calculated amounts, and puts any rounding remainder
 * on a single row.
 */
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    [ProgId("CoARQFinChargeDetail_NET.CoARQFinChargeDetail")]
	public class CoARQFinChargeDetail : ICoCollectable
	{
        public CoARInvoice Invoice { get; set; }
		
		/// <summary>
		/// Set by InitNew and InitData; no other member of this class reads it.
		/// </summary>
		private CoARCustomers _objCustomers;
        private int			  _lngCustomerID;
		/// <summary>
		/// The currency fields start at zero and are overwritten by every call to Load.
		/// </summary>
		private currency	  _curAverageDaily=0;
		private currency	  _curCalcAmount=0;
		private currency	  _curAmount=0;
		private currency	  _curConstrainedAmount=0;
        private bool		  _blnForgiven;
        private bool		  _blnDoFinCharges;
        private const string  ME_NAME = "CoARQFinChargeDetail";

		/// <summary>
		/// A null result set resets every field to zero, false or empty, which is how InitNew
		/// builds a blank detail; otherwise every field comes from the current row.
		/// </summary>
		private void Load(Results rs)
		{
			if(rs == null)
			{
                _lngCustomerID          = 0;
				_curAverageDaily		= 0;
				_curCalcAmount			= 0;
                _curAmount              = 0;
				_curConstrainedAmount   = 0;
                _blnForgiven            = false;
                _blnDoFinCharges        = false;
                CustomerNumber          = "";
                CustomerName            = "";
                Notes                   = "";
			}
			else
			{
				_lngCustomerID          = rs.FieldValueInt("CustomerID");
				_curAverageDaily		= rs.FieldValueCurrency("AverageDaily");
				_curCalcAmount			= rs.FieldValueCurrency("CalcAmount");
				_curAmount				= rs.FieldValueCurrency("Amount");
				// ConstrainedAmount also comes from the Amount column, and the Amount setter does
				// not change it later, so it keeps the value as loaded.
				_curConstrainedAmount	= rs.FieldValueCurrency("Amount");
				_blnForgiven			= rs.FieldValueBool("Forgiven");
				_blnDoFinCharges		= rs.FieldValueBool("DoFinCharges");
                CustomerNumber          = rs.FieldValueString("CustomerNumber");
                CustomerName            = rs.FieldValueString("CustomerName");
                Notes                   = rs.FieldValueString("Notes");
			}
		}

        private CoCollection<CoARQFinChargeDetailDistribution> _Distributions;
        public  CoCollection<CoARQFinChargeDetailDistribution> Distributions
        {
			get
			{ 
				// Loads on first access only. Setting _Distributions to null, as Save does, makes
				// the next read query the database again.
				if (_Distributions == null)
				{
					_Distributions = new CoCollection<CoARQFinChargeDetailDistribution>();
					LoadDistributions();
				}
                return _Distributions; 
			}
		}

        private void LoadDistributions()
        {
            SQLString sql = new SQLString();
            Results rs = null;

            sql.Append("SELECT rp.ReceivablePayableID, rp.CustomerID, rp.Date, rp.DueDate, rp.Reference, tt.TransactionType, fcdd.Due, fcdd.AvgDaily, fcdd.CalcAmount, fcdd.Amount, b.BranchNumber + ' - ' + b.BranchName [Branch], d.DivisionNumber + ' - ' + d.DivisionName [Division] ");
            sql.Append("FROM ARQFinChargeDetailDistributions fcdd ");
            sql.Append("INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = fcdd.ReceivablePayableID ");
            sql.Append("INNER JOIN ShTransactionTypes tt ON tt.TransactionTypeID = rp.TransactionTypeID ");
            sql.Append("INNER JOIN GLBranches b ON b.BranchID = fcdd.BranchID ");
            sql.Append("INNER JOIN GLDivisions d ON d.DivisionID = fcdd.DivisionID ");
            // Keyed only by the customer ID, so all distribution rows for the customer are
            // returned, ordered by document date, due date and then ID.
            sql.Append(" WHERE fcdd.CustomerID = [@CustomerID] ");
            sql.Append("ORDER BY rp.Date, rp.DueDate, rp.ReceivablePayableID ");

            sql.addID("@CustomerID", _lngCustomerID);

            // The results are closed after this block even when the query fails, and the
            // collection then stays empty.
            if (Connection.ExecuteNestedSQLStringWithRs(sql, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CoARQFinChargeDetailDistribution Distribution = new CoARQFinChargeDetailDistribution();

                    Distribution.ReceivablePayableID = rs.FieldValueID("ReceivablePayableID");
                    Distribution.Reference = rs.FieldValueString("Reference");
                    Distribution.TransactionType = rs.FieldValueString("TransactionType");
                    Distribution.Branch = rs.FieldValueString("Branch");
                    Distribution.Division = rs.FieldValueString("Division");
                    Distribution.Due = rs.FieldValueCurrency("Due");
                    Distribution.AverageDaily = rs.FieldValueCurrency("AvgDaily");
                    Distribution.CalcAmount = rs.FieldValueCurrency("CalcAmount");
                    Distribution.Amount = rs.FieldValueCurrency("Amount");
                    Distribution.TransDate = rs.FieldValueDateTime("Date");
                    Distribution.DueDate = rs.FieldValueDateTime("DueDate");

                    _Distributions.Add(Distribution);

                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

        }

		/// <summary>
		/// Builds a blank detail with zero amounts for the given customers object.
		/// </summary>
		internal void InitNew(CoARCustomers objCustomers)
		{
			_objCustomers = objCustomers;
			Load(null);
		}

		internal void InitData(CoARCustomers objCustomers, Results rs)
		{
            _objCustomers = objCustomers;
			Load(rs);
		}

		public void Save()
		{
			bool blnLocalTrans = false;
			
			try
			{
				// Checks update rights on ARFinCharges before the transaction is started.
				Core.CheckRights("ARFinCharges", Core.CO_RIGHTS_ENUM.CO_UPDATE);

				// BeginTrans sets blnLocalTrans by reference. The finally block rolls back while
				// the flag is still true, for example when ExecuteSQLString throws before the
				// commit.
				Connection.BeginTrans("CoARQFinChargeDetail.Save", ref blnLocalTrans);

				SQLString sql = new SQLString();
				sql.Append("UPDATE fcd SET ");
				sql.Append("Amount = [@Amount], ");
				sql.Append("Forgiven = [@Forgiven] ");
                sql.Append("FROM ARQFinChargeDetails fcd ");
                sql.Append("WHERE fcd.CustomerID = [@CustomerID] ");
                sql.Append(" \r\n");
		        
                // Skipped when CalcAmount is zero, which keeps the SQL from dividing by zero. The
                // rows then keep their old amounts, and the next statement alone adjusts one row.
                if (CalcAmount != 0.0)
                {
                    sql.Append("UPDATE fcdd SET ");
                    // Each row gets its share of Amount by its CalcAmount. For example, Amount
                    // 10.00 over CalcAmounts 1, 1, 1 (total 3) gives 3.33 to each row, 9.99 in
                    // all.
                    sql.Append("Amount = ROUND([@Amount] * fcdd.CalcAmount/[@CalcAmount], 2) ");
                    sql.Append("FROM ARQFinChargeDetailDistributions fcdd ");
                    sql.Append("WHERE fcdd.CustomerID = [@CustomerID] ");
                    sql.Append(" \r\n\t");
                    sql.addDouble("@CalcAmount", (double)CalcAmount);
                }

                sql.Append("UPDATE fcdd SET ");
                // Adds the gap between Amount and the sum of the rows to one row. In the example
                // above, the 0.01 that is missing moves that row from 3.33 to 3.34, so the rows
                // add up to exactly 10.00.
                sql.Append("Amount = fcdd.Amount + ([@Amount] - der.SumAmount) ");
                sql.Append("FROM ARQFinChargeDetailDistributions fcdd ");
                sql.Append("\t  INNER JOIN (SELECT CustomerID,  ");
                // Takes the lowest distribution ID, despite the alias, so the remainder always
                // goes to the lowest-numbered row for the customer.
                sql.Append("\t\t\t\t\t\tMIN(QFinChargeDetailDistributionID) [MaxQFinChargeDetailDistributionID], ");
                sql.Append("\t\t\t\t\t\tSUM(Amount) [SumAmount] ");
                sql.Append("\t\t\t\tFROM ARQFinChargeDetailDistributions ");
                sql.Append("\t\t\t\tWHERE CustomerID = [@CustomerID] ");
                sql.Append("\t\t        GROUP BY CustomerID) der ON der.CustomerID = fcdd.CustomerID ");
                // Leaves the rows untouched when they already sum to Amount.
                sql.Append("WHERE der.SumAmount <> [@Amount] ");
                sql.Append("AND fcdd.QFinChargeDetailDistributionID = der.MaxQFinChargeDetailDistributionID ");

				sql.addID("@CustomerID", _lngCustomerID);
				sql.addDouble("@Amount", (double)Amount);
				sql.addBool("@Forgiven",  _blnForgiven);
				Connection.ExecuteSQLString(sql);
                // Drops the cached distributions, because the UPDATEs above changed their amounts
                // in the database.
                _Distributions = null;

				Connection.CommitTrans("CoARQFinChargeDetail.Save", ref blnLocalTrans);
			}
			finally
			{
				if(blnLocalTrans)
				{
					Connection.RollbackTrans("CoARQFinChargeDetail.Save", blnLocalTrans);
				}
			}
		}

		public string Bookmark
		{
			// Used by CoARQFinChargeDetails as the collection key, so each customer ID has to be
			// unique within one load.
			get{ return _lngCustomerID.ToString(); }
		}
        public int CustomerID
        {
            get{ return _lngCustomerID;}
        }
        public currency AverageDaily
        {
            get{ return _curAverageDaily;}
        }
        public currency CalcAmount
        {
            get{ return _curCalcAmount;}
        }
		public currency Amount 
		{
            get
			{ return _curAmount;}
            set {
                // A negative value is rejected with an InformationalException and the stored
                // amount stays unchanged; zero is allowed.
                if ((double)value < 0)
                {
                    throw new InformationalException("Finance charges cannot be negative.");
                }
                _curAmount = value;
                }
        }
        public string CustomerNumber { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public currency ConstrainedAmount
        {
            get{ return _curConstrainedAmount;}
        }
        public bool Forgiven 
		{
            get{ return _blnForgiven;}
            set{_blnForgiven = value;}
        }
		public bool DoFinCharges
        {
            get{ return _blnDoFinCharges;}
        }
        public string Notes { get; set; } = "";
	}
}
