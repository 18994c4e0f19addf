/*
 * Holds one tax exception row from ShTaxExceptions and applies it to tax figures. Load fills the
 * fields from that table, and Save inserts when the ID is zero or less or updates otherwise;
 * inserts, updates and deletes each run inside their own named transaction. The three Calc methods
 * take a line, tax-flag or invoice amount. When UsesProc is set they hand the amount to the stored
 * procedure named in ProcName; otherwise they apply the stored tax limit or basis range
 * themselves. They report through a ref flag whether the amount changed. inUse checks whether
 * authority or tax-flag rows still refer to this exception.
 */
using DG.Utils;
using System;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoShTaxException_NET.CoShTaxException")]
    public class CoShTaxException
    {
        private const string ME_NAME = "CoShTaxException";

        private string _sExceptionCode = string.Empty;
        private string _sExceptionDescription = string.Empty;
        private string _sProcName = string.Empty;
        /// <summary>
        /// Zero or less marks an exception not yet saved: Save inserts in that case, and inUse
        /// skips its query and reports false.
        /// </summary>
        private int _lExceptionCodeID = 0;
        private int _iExceptionType = 0;
        private string _sState = string.Empty;
        /// <summary>
        /// When true, every Calc method passes the amount to the stored procedure in _sProcName
        /// instead of using the limit and range fields.
        /// </summary>
        private bool _bUsesProc = false;
        /// <summary>
        /// A value of 1 selects tax-limit mode in CalcItemUnitBasis and CalcTaxFlagBasis; any other
        /// value selects basis-range mode there.
        /// </summary>
        private int _iLimitType = 0;  //Basis or Limit
        /// <summary>
        /// Used as a per-unit tax cap in CalcItemUnitBasis, as a cap on the computed tax in
        /// CalcTaxFlagBasis, and as the magnitude cap on invoice tax in CalcInvoiceTaxLimit.
        /// </summary>
        private double _dTaxLimit = 0; //Tax Limit / Dollar Limit
        /// <summary>
        /// The two range fields bound the taxable part of a basis: amounts below the begin value
        /// contribute nothing, and amounts past the end contribute only end minus begin.
        /// </summary>
        private double _dBasisRangeBegin = 0;
        private double _dBasisRangeEnd = 0;
        private bool _bActive = false;

        /// <summary>
        /// Determines if the CoSHTaxException is in use
        /// held be any objects
        /// </summary>
        /// 
        public bool inUse()
        {
            bool bInUse;
            int nNum;

            bInUse = false; //Init Variables

            DG.DB.Results results = null;
            string sSql = string.Empty;

            // Without a saved ID nothing can reference this exception, so no query runs and the
            // result stays false.
            if (_lExceptionCodeID > 0)
            {
                // Any nonzero count over the three reference columns means in use; the count
                // itself is not reported to the caller.
                sSql = "SELECT [Number] = Count(*) " +
                       "FROM ShTaxAuthorityTaxFlags tf,ShTaxAuthorities a WHERE " +
                       "tf.ItemUnitExceptionID = " + _lExceptionCodeID.ToString() + " OR " +
                       "tf.TaxFlagExceptionID = " + _lExceptionCodeID.ToString() + " OR " +
                       "a.InvoiceExceptionID = " + _lExceptionCodeID.ToString();

                if (DG.DB.Connection.GetResults(sSql, out results))
                {
                    nNum = System.Convert.ToInt32(results.FieldValue("Number"));

                    if (nNum > 0)
                    {
                        bInUse = true;
                    }
                }

                // Results are closed whether or not the query succeeded.
                DG.DB.Connection.CloseResults(results);
            }

            return bInUse;
        }

        /// <summary>
        /// Load a Tax Exception based on a given exceptioncodeid
        /// </summary>
        public void Load(int lExceptionCodeID)
        {
            DG.DB.Results results = null;
            string sSql = string.Empty;

            sSql = "SELECT * FROM ShTaxExceptions " +
                   "WHERE ExceptionCodeID = " + lExceptionCodeID.ToString();

            // Fields are assigned only when GetResults returns true; otherwise the object keeps
            // the values it already held, including its ID.
            if (DG.DB.Connection.GetResults(sSql, out results))
            {
                //Load the tax Exceptions
                _lExceptionCodeID = results.FieldValueInt("ExceptionCodeID");
                _sExceptionCode = results.FieldValueString("ExceptionCode");
                _sExceptionDescription = results.FieldValueString("ExceptionDescription");
                _sProcName = results.FieldValueString("ProcName");
                _iExceptionType = results.FieldValueInt("ExceptionType");
                _bUsesProc = results.FieldValueBool("UsesProc");
                _iLimitType = results.NZFieldValueInt("LimitType");
                _dTaxLimit = results.NZFieldValueDouble("TaxLimit");
                _dBasisRangeBegin = results.NZFieldValueDouble("BasisRangeBegin");
                _dBasisRangeEnd = results.NZFieldValueDouble("BasisRangeEnd");
                _sState = results.FieldValueString("State");
                _bActive = results.FieldValueBool("Active");

            }
            DG.DB.Connection.CloseResults(results);
        }

        /// <summary>
        /// Save a Tax Exception
        /// </summary>
        public int Save()
        {
            bool bIsNew = false;

            // Set if the exception is new
            bIsNew = _lExceptionCodeID <= 0;

            // for updating
            if (bIsNew)
            {
                return InsertRecord();
            }
            else
            {
                UpdateRecord(_lExceptionCodeID);

                return _lExceptionCodeID;
            }
        }

        /// <summary>
        /// Do the database update
        /// </summary>
        private void UpdateRecord(int lExceptionCodeID)
        {
            bool bND = false;

            try
            {
                string sSql = string.Empty;

                //start the transaction
                DG.DB.Connection.BeginTrans("SHTaxExceptionsUpdate", ref bND);

                sSql = "UPDATE ShTaxExceptions SET ExceptionCode = " + DG.DB.Utils.Basic.SQLQuotedString(_sExceptionCode);
                sSql = sSql + ", ExceptionDescription = " + DG.DB.Utils.Basic.SQLQuotedString(_sExceptionDescription);
                sSql = sSql + ", ProcName = " + DG.DB.Utils.Basic.SQLQuotedString(_sProcName);
                sSql = sSql + ", ExceptionType = " + _iExceptionType.ToString();
                // Booleans are written as -1 for true and 0 for false, the same encoding
                // InsertRecord uses.
                sSql = sSql + ", UsesProc = " + (_bUsesProc ? -1 : 0).ToString();
                sSql = sSql + ", LimitType = " + _iLimitType.ToString();
                sSql = sSql + ", TaxLimit = " + _dTaxLimit.ToString();
                sSql = sSql + ", BasisRangeBegin = " + _dBasisRangeBegin.ToString();
                sSql = sSql + ", BasisRangeEnd = " + _dBasisRangeEnd.ToString();
                sSql = sSql + ", Active = " + (_bActive ? -1 : 0).ToString();
                sSql = sSql + ", State = " + DG.DB.Utils.Basic.SQLQuotedString(_sState);
                sSql = sSql + " Where ExceptionCodeID = " + lExceptionCodeID.ToString();

                DG.DB.Connection.Execute(sSql);

                // commit the transaction
                DG.DB.Connection.CommitTrans("SHTaxExceptionsUpdate", ref bND);
            }
            finally
            {
                // The named transaction is rolled back only when bND is true as the finally block
                // runs; there is no catch, so an exception from the SQL still reaches the caller.
                if (bND)
                {
                    DG.DB.Connection.RollbackTrans("SHTaxExceptionsUpdate", bND);
                }
            }
        }

        /// <summary>
        /// Insert a new record into the datatbase
        /// </summary>
        private int InsertRecord()
        {
            bool bND = false;

            try
            {
                string sSql = string.Empty;
                DG.DB.Results results = null;

                //start the transaction
                DG.DB.Connection.BeginTrans("SHTaxExceptionInsert", ref bND);

                // The INSERT takes its values from a SELECT of aliased literals, so the order of
                // the column list must match the order of the selected expressions; the aliases do
                // not place the values.
                sSql = "INSERT INTO SHTaxExceptions(ExceptionCode,ExceptionDescription,ProcName,State,ExceptionType,UsesProc,LimitType,TaxLimit,BasisRangeBegin,BasisRangeEnd,Active) " +
                       " SELECT  ExceptionCode = " + DG.DB.Utils.Basic.SQLQuotedString(_sExceptionCode) +
                       ", ExceptionDescription = " + DG.DB.Utils.Basic.SQLQuotedString(_sExceptionDescription) +
                       ", ProcName = " + DG.DB.Utils.Basic.SQLQuotedString(_sProcName) +
                       ", State = " + DG.DB.Utils.Basic.SQLQuotedString(_sState) +
                       ", ExceptionType = " + _iExceptionType.ToString() +
                       ", UsesProc = " + (_bUsesProc ? -1 : 0).ToString() +
                       ", LimitType = " + _iLimitType.ToString() +
                       ", TaxLimit = " + _dTaxLimit.ToString() +
                       ", BasisRangeBegin = " + _dBasisRangeBegin.ToString() +
                       ", BasisRangeEnd = " + _dBasisRangeEnd.ToString() +
                       ", Active = " + (_bActive ? -1 : 0).ToString();


                DG.DB.Connection.Execute(sSql);

                // Get the Identity 
                sSql = "SELECT @@IDENTITY AS 'Identity'";

                if (DG.DB.Connection.GetResults(sSql, out results))
                {
                    _lExceptionCodeID = results.FieldValueForceInt("Identity");
                }
                DG.DB.Connection.CloseResults(results);

                // commit the transaction
                DG.DB.Connection.CommitTrans("SHTaxExceptionInsert", ref bND);

                return _lExceptionCodeID;
            }
            finally
            {
                if (bND)
                {
                    DG.DB.Connection.RollbackTrans("SHTaxExceptionInsert", bND);
                }
            }
        }

        /// <summary>
        /// Delete a Tax Exception based on a given exceptioncodeid
        /// </summary>
        public bool Delete(int lExceptionCodeID)
        {
            bool bND = false;

            try
            {
                string sSql = string.Empty;

                //start the transaction
                DG.DB.Connection.BeginTrans("SHTaxExceptionsDelete", ref bND);

                sSql = "DELETE FROM ShTaxExceptions ";
                sSql = sSql + " Where ExceptionCodeID = " + lExceptionCodeID.ToString();

                DG.DB.Connection.Execute(sSql);

                // commit the transaction
                DG.DB.Connection.CommitTrans("SHTaxExceptionsDelete", ref bND);

                // Returns true once the delete has executed and committed; a failure surfaces as
                // an exception rather than as false.
                return true;

            }
            finally
            {
                if (bND)
                {
                    DG.DB.Connection.RollbackTrans("SHTaxExceptionsDelete", bND);
                }
            }
        }

        /// <summary>
        /// Delete a Tax Exception based on the current exceptioncodeid
        /// </summary>
        public bool Delete()
        {

            // Uses the ID currently held by the object; its fields are left as they were after the
            // row is deleted.
            return Delete(_lExceptionCodeID);
        }

        /// <summary>
        /// Calculate the basis used in calculating tax for the line item. (Either Limits the basis or the Limits the taxsable amount)
        /// </summary>
        public DG.DB.currency CalcItemUnitBasis(int lTaxFlag, string strModule, double dQuantity, DG.DB.currency cLineBasis, double dRate, ref bool bAlteredByException)
        {
            DG.DB.currency cLineBasisWithLimit = (DG.DB.currency)0, cReturnLineBasis = (DG.DB.currency)0;
            int lPositive = 0;
            // The unaltered extended amount, per-unit basis times quantity. The result is compared
            // with it to set bAlteredByException, and it is returned as is when no cap applies.
            double dOriginalLineBasis = (double)cLineBasis * dQuantity;
            if (_bUsesProc)
            {
                //Exception Uses a Stored Procedure to determine Exceptions to this code.
                cReturnLineBasis = GetDetailProcBasis(lTaxFlag, strModule, dQuantity, cLineBasis);
            }
            else
            {

                // Tax-limit mode compares the extended tax with a cap of TaxLimit per unit; above
                // the cap, the basis is scaled so basis times rate equals the cap. Example:
                // quantity 2, unit basis 100, rate 0.05, TaxLimit 3 gives tax 10 against a cap of
                // 6, so the basis becomes 6 / 0.05 = 120 instead of 200.
                lPositive = 1;
                // Using limits to determine the calculation
                if (_iLimitType == 1)
                {
                    // Using limits Calulate the tax and determine if it is over the limit, If it is then Calulate a limit for the basis. 
                    cLineBasisWithLimit = (DG.DB.currency)(dQuantity * (double)cLineBasis * dRate);

                    // Convert to positive
                    if ((double)cLineBasisWithLimit < 0)
                    {
                        // A negative tax, from a negative quantity or basis, is made positive and
                        // its sign kept in lPositive, so the capped basis comes back with that
                        // sign; quantity -2 in the example above yields -120.
                        lPositive = -1;
                        cLineBasisWithLimit = (DG.DB.currency)Math.Abs((double)cLineBasisWithLimit);
                        dQuantity = Math.Abs(dQuantity);
                    }

                    // The rate check keeps the division below from running with a zero rate; such
                    // lines keep their original extended basis.
                    if ((double)cLineBasisWithLimit > _dTaxLimit * dQuantity && dRate != 0)
                    {
                        cReturnLineBasis = (DG.DB.currency)(_dTaxLimit * dQuantity / dRate * lPositive);
                    }
                    else
                    {
                        cReturnLineBasis = (DG.DB.currency)dOriginalLineBasis;
                    }
                }
                else
                {
                    // Using limits determine if needed to adjust the basis and determine basis based on ranges
                    if ((double)cLineBasis < 0)
                    {
                        // Range mode works on the per-unit basis: only the basis sign is
                        // normalized here, and quantity is applied afterwards as given.
                        lPositive = -1;
                        cLineBasis = (DG.DB.currency)Math.Abs((double)cLineBasis);
                    }

                    // Example with range 100 to 500 and quantity 2: a unit basis of 100 or less
                    // gives 0, 300 gives (300 - 100) * 2 = 400, 700 gives (500 - 100) * 2 = 800,
                    // and -300 gives -400.
                    if ((double)cLineBasis <= this.BasisRangeBegin)
                    {
                        cReturnLineBasis = (DG.DB.currency)0;

                    }
                    else if ((double)cLineBasis > this.BasisRangeEnd)
                    {
                        cReturnLineBasis = (DG.DB.currency)((this.BasisRangeEnd - this.BasisRangeBegin) * dQuantity * lPositive);
                    }
                    else
                    {
                        cReturnLineBasis = (DG.DB.currency)((double)(cLineBasis - (DG.DB.currency)this.BasisRangeBegin) * dQuantity * lPositive);
                    }
                }
            }

            // Check if the exception changed the basis. 
            bAlteredByException = !((double)cReturnLineBasis == dOriginalLineBasis);

            return cReturnLineBasis;
        }

        /// <summary>
        /// Determine the impact of the invoice total
        /// </summary>
        public DG.DB.currency CalcInvoiceTaxLimit(string strModule, DG.DB.currency cTax, string strTaxFlagValues, ref bool bAlteredByException)
        {
            DG.DB.currency cReturnTax = (DG.DB.currency)0;

            if (this.UsesProc)
            {
                cReturnTax = GetInvoiceTotalProcLimit(strModule, cTax, strTaxFlagValues);
            }
            else
            {
                // Without a procedure the tax is clamped to TaxLimit in magnitude while keeping
                // its sign, whatever LimitType holds. Example: with TaxLimit 50, -80 becomes -50
                // and 30 stays 30.
                if (Math.Abs((double)cTax) > this.TaxLimit)
                {
                    cReturnTax = (DG.DB.currency)this.TaxLimit;

                    if ((double)cTax < 0)
                    {
                        cReturnTax = (DG.DB.currency)(-(double)cReturnTax);
                    }

                }
                else
                {
                    cReturnTax = cTax;
                }

            }

            // Any difference between the returned and the input tax counts as altered, including a
            // procedure result that differs from the input.
            bAlteredByException = cReturnTax != cTax;

            return cReturnTax;
        }

        /// <summary>
        /// Determine the impact of a TaxFlag total per code
        /// 
        /// </summary>
        public DG.DB.currency CalcTaxFlagBasis(int lTaxFlag, string strModule, DG.DB.currency cbasis, double dRate, ref bool bAlteredByException)
        {
            DG.DB.currency cReturnBasis = (DG.DB.currency)0;
            DG.DB.currency cReturnTax = (DG.DB.currency)0;

            // A zero basis returns at once, before bAlteredByException is assigned, so the
            // caller's flag keeps whatever value it had.
            if (cbasis == (DG.DB.currency)0)
            {
                return (DG.DB.currency)0;
            }

            if (this.UsesProc)
            {
                cReturnBasis = GetTaxFlagProcBasis(ref lTaxFlag, ref strModule, ref cbasis, ref dRate);
            }
            else
            {
                // Using limits to determine the calculation
                if (_iLimitType == 1)
                {
                    // Here the cap applies to the total tax of the basis, not to a per-unit tax.
                    // Example: basis 1000 at rate 0.06 is tax 60, and with TaxLimit 45 the basis
                    // becomes 45 / 0.06 = 750, or -750 for a negative basis.
                    cReturnTax = (DG.DB.currency)Math.Abs((double)cbasis * dRate);

                    // Calulate the tax and determine if it is over the limit, If it is then Calulate a limit for the basis. 
                    if ((double)cReturnTax > this.TaxLimit)
                    {
                        cReturnBasis = (DG.DB.currency)(this.TaxLimit / dRate);

                        // Check for negative
                        if ((double)cbasis < 0)
                        {
                            cReturnBasis = (DG.DB.currency)(-(double)cReturnBasis);
                        }
                    }
                    else
                    {
                        cReturnBasis = cbasis;
                    }
                }
                else
                {
                    // Using limits determine if needed to adjust the basis and determine basis based on ranges
                    if (Math.Abs((double)cbasis) < this.BasisRangeBegin)
                    {
                        cReturnBasis = (DG.DB.currency)0;
                    }
                    else if (Math.Abs((double)cbasis) > this.BasisRangeEnd)
                    {

                        cReturnBasis = (DG.DB.currency)(this.BasisRangeEnd - this.BasisRangeBegin);
                        if ((double)cbasis < 0)
                        {
                            cReturnBasis = (DG.DB.currency)(-(double)cReturnBasis);
                        }
                    }
                    else
                    {
                        cReturnBasis = (DG.DB.currency)(Math.Abs((double)cbasis) - this.BasisRangeBegin);
                        if ((double)cbasis < 0)
                        {
                            cReturnBasis = (DG.DB.currency)(-(double)cReturnBasis);
                        }
                    }
                }
            }

            bAlteredByException = cReturnBasis != cbasis;// Determine if the basis was altered after looking at the exception. 

            return cReturnBasis;
        }

        /// <summary>
        /// Run the the exception procedure for the Tax Flag calculation
        /// </summary>
        private DG.DB.currency GetTaxFlagProcBasis(ref int lTaxFlag, ref string strModule, ref DG.DB.currency cbasis, ref double dRate)
        {
            DG.DB.currency cReturnBasis = (DG.DB.currency)0;
            DG.DB.Results results = null;
            DG.DB.Command command = null;

            //Start a new command;
            command = new DG.DB.Command();
            // The procedure named in _sProcName receives the module, basis, tax flag and rate, and
            // the replacement basis is read from its CalcBasis column.
            command.SetProcedure(_sProcName, 4);

            // add parameters
            command.AddString("@vs_Module", strModule, 32);
            command.AddCurrency("@vm_CalcBasis", cbasis);
            command.AddInt("@vi_TaxFlag", lTaxFlag);
            command.AddDouble("@vf_TaxRate", dRate);

            if (DG.DB.Connection.ExecuteCommandWithRs(command, out results))
            {
                cReturnBasis = results.FieldValueCurrency("CalcBasis");
            }
            else
            {
                // On failure a message is shown and a zero basis is returned, which
                // CalcTaxFlagBasis then reports as altered, since a zero input never reaches this
                // call.
                DG.Utils.ErrMod.DisplayInfo("Error running tax exception proc in: CoShTaxException.GetInvoiceProcBasis");
                return cReturnBasis;
            }

            DG.DB.Connection.CloseResults(results);
            command = null;

            return cReturnBasis;
        }

        /// <summary>
        /// Run the exception procedure for the Invoice Total return of the Calculated Tax
        /// </summary>
        private DG.DB.currency GetInvoiceTotalProcLimit(string strModule, DG.DB.currency cTax, string strTaxFlagValues)
        {
            DG.DB.currency cReturnValue = (DG.DB.currency)0;
            DG.DB.Results results = null;
            DG.DB.Command command = null;

            //Start a new command;
            command = new DG.DB.Command();
            // The procedure receives the module, the computed tax and the tax flag values string,
            // and the replacement tax is read from its Tax column.
            command.SetProcedure(_sProcName, 3);

            // add parameters
            command.AddString("@vs_Module", strModule, 32);
            command.AddCurrency("@vm_CalcTax", cTax);
            command.AddString("@vs_TaxFlagValues", strTaxFlagValues, 1012);

            if (DG.DB.Connection.ExecuteCommandWithRs(command, out results))
            {
                cReturnValue = results.FieldValueCurrency("Tax");
            }
            else
            {
                // On failure a message is shown and zero tax is returned, so CalcInvoiceTaxLimit
                // reports it as altered whenever the input tax was nonzero.
                DG.Utils.ErrMod.DisplayInfo("Error running tax exception proc in: CoShTaxException.GetInvoiceTotalProcLimit");
                return cReturnValue;
            }

            DG.DB.Connection.CloseResults(results);
            command = null;

            return cReturnValue;
        }

        /// <summary>
        /// Run the exception procedure for the Line Item Unit Calculation 
        /// </summary>
        private DG.DB.currency GetDetailProcBasis(int lTaxFlag, string strModule, double dQuantity, DG.DB.currency cLineBasis)
        {
            DG.DB.currency cReturnValue = (DG.DB.currency)0;
            DG.DB.Results results = null;
            DG.DB.Command command = null;

            // Unlike the other two procedure runners, this one throws when no procedure name is
            // set or the call fails, so CalcItemUnitBasis passes the error on instead of returning
            // a zero basis.
            if (_sProcName.Length > 0)
            {
                //Start a new command;
                command = new DG.DB.Command();

                command.SetProcedure(_sProcName, 4);

                // add parameters
                command.AddString("@vs_Module", strModule, 30);
                // Quantity and per-unit price go in separately; the Basis column comes back as is,
                // and CalcItemUnitBasis compares it with unit basis times quantity.
                command.AddDouble("@vf_QuantityAtThisPrice", dQuantity);
                command.AddCurrency("@vc_SellingPricePerUnit", cLineBasis);
                command.AddInt("@vi_TaxFlag", lTaxFlag);

                if (DG.DB.Connection.ExecuteCommandWithRs(command, out results))
                {
                    cReturnValue = results.NZFieldValueCurrency("Basis");
                }
                else
                {
                    throw new ApplicationException("Error Running Procedure: \r\n" + _sProcName);
                }

                DG.DB.Connection.CloseResults(results);
                command = null;
            }
            else
            {
                throw new ApplicationException("GetDetailProcBasis when Exception is not of Procedure type.");
            }

            return cReturnValue;
        }

        // Exception Code
        public string ExceptionCode
        {
            get { return _sExceptionCode; }
            set { _sExceptionCode = value; }
        }

        // Exception Name
        public string ExceptionDescription
        {
            get { return _sExceptionDescription; }
            set { _sExceptionDescription = value; }
        }

        //Procname
        public string ProcName
        {
            get { return _sProcName; }
            set { _sProcName = value; }
        }

        //ExceptionType
        public int ExceptionType
        {
            get { return _iExceptionType; }
            set { _iExceptionType = value; }
        }

        //ExceptionID
        public int ExceptionID
        {
            // Setting this changes which row Save updates and which row Delete() removes; a value
            // of zero or less makes Save insert a new row.
            get { return _lExceptionCodeID; }
            set { _lExceptionCodeID = value; }
        }

        //LimitType
        public int LimitType
        {
            get { return _iLimitType; }
            set { _iLimitType = value; }
        }

        //State
        public string State
        {
            get { return _sState; }
            set { _sState = value; }
        }

        //UsesProc
        public bool UsesProc
        {
            get { return _bUsesProc; }
            set { _bUsesProc = value; }
        }

        //Active 
        public bool Active
        {
            get { return _bActive; }
            set { _bActive = value; }
        }

        //TaxLimit
        public double TaxLimit
        {
            get { return _dTaxLimit; }
            set { _dTaxLimit = value; }
        }

        //BasisRangeBegin
        public double BasisRangeBegin
        {
            get { return _dBasisRangeBegin; }
            set { _dBasisRangeBegin = value; }
        }

        //BasisRangeEnd
        public double BasisRangeEnd
        {
            get { return _dBasisRangeEnd; }
            set { _dBasisRangeEnd = value; }
        }
    }
}
