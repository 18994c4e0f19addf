/*
 * Manages point-of-sale registers, their shifts and shift details. CoPS checks rights through
 * Core.CheckRights, builds SQL and runs it through Connection against PSRegisters, PSRegisterShift
 * and PSRegisterDetails, and the three data classes at the end carry the values in and out. A
 * register is opened by OpenRegister, which inserts a shift and points the register at it with
 * Locks set to 1. CloseRegister stamps the shift closed and puts Locks back to 0. Insert methods
 * take new IDs from Core.GetCounter and write them back onto the passed object, so callers can
 * read them afterwards. Receipts are handed on to ARLibrary.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// ProgId gives the class a COM program identifier, so COM clients can create it by that name
    /// as well as from .NET.
    /// </summary>
    [ProgId("CoPS_NET.CoPS")]
    public class CoPS
    {
        /// <summary>
        /// Used to help callers when an error occurs
        /// </summary>
        private const string ME_NAME = "CoPS";

        /// <summary>
        /// These factory methods return new objects holding the property defaults, so callers get a
        /// ready data object without creating the classes directly.
        /// </summary>
        public CoPSRegister CreateRegister()
        {
            return new CoPSRegister();
        }

        public CoPSRegisterShift CreateShift()
        {
            return new CoPSRegisterShift();
        }

        public CoPSRegisterDetail CreateDetail()
        {
            return new CoPSRegisterDetail();
        }

        /// <summary>
        /// Create a new entry in the PSRegisters table based on the contents of the CoPSRegister object
        /// </summary>
        /// <param name="reg">holds register details to be inserted into the database</param>
        public void InsertRegister(CoPSRegister reg)
        {
            string strSQL = string.Empty;

            // The rights check comes first, so the counter and insert only run after it returns.
            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coAdd);

            // The new ID is written onto reg itself, so after the call the caller's object holds
            // the RegisterID that was inserted.
            reg.RegisterID = Core.GetCounter("PSRegisters", "RegisterID");

            // The column list fixes the order that the values appended below must follow.
            strSQL = "INSERT INTO PSRegisters " +
                "(" +
                "RegisterID, " +
                "Number, " +
                "Name, " +
                "ReceiptAccountID, " +
                "WarehouseID, " +
                "SalesBinID, " +
                "ReturnBinID, " +
                "UseBinDefaults, " +
                "Active, " +
                "CreatorID, " +
                "UpdatorID " +
                ") " +
                "VALUES (";

            // Numeric IDs are appended as their plain text, while Number and Name go through
            // Basic.SQLQuotedString.
            strSQL += reg.RegisterID + ",";
            strSQL += Basic.SQLQuotedString(reg.Number) + ",";
            strSQL += Basic.SQLQuotedString(reg.Name) + ",";
            strSQL += reg.ReceiptAccountID + ",";
            strSQL += reg.WarehouseID + ",";
            strSQL += reg.SalesBinID + ",";
            strSQL += reg.ReturnBinID + ",";
            // Booleans are written as -1 for true and 0 for false. UpdateRegister uses the same
            // convention, so keep the two in step.
            strSQL += (reg.UseBinDefaults ? -1 : 0) + ",";
            strSQL += (reg.Active ? -1 : 0) + ",";
            // CreatorID and UpdatorID both get the current application user name on insert.
            strSQL += Basic.SQLQuotedString(Common.AppUserName) + ",";
            strSQL += Basic.SQLQuotedString(Common.AppUserName) + "); ";

            Connection.Execute(strSQL);

        }

        /// <summary>
        /// Number is not written here, and RegisterID appears only in the WHERE clause. ShiftID and
        /// Locks are taken from reg, so reg must hold their current values, or this replaces what
        /// OpenRegister or CloseRegister stored.
        /// </summary>
        public void UpdateRegister(CoPSRegister reg)
        {
            string strSQL = string.Empty;

            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coChange);

            strSQL = "UPDATE PSRegisters SET ";

            strSQL += "Name = " + Basic.SQLQuotedString(reg.Name) + ",";
            strSQL += "ShiftID = " + reg.ShiftID + ",";
            strSQL += "Locks = " + reg.Locks + ",";
            strSQL += "ReceiptAccountID = " + reg.ReceiptAccountID + ",";
            strSQL += "WarehouseID = " + reg.WarehouseID + ",";
            strSQL += "SalesBinID = " + reg.SalesBinID + ",";
            strSQL += "ReturnBinID = " + reg.ReturnBinID + ",";
            strSQL += "UseBinDefaults = " + (reg.UseBinDefaults ? -1 : 0) + ",";
            strSQL += "Active = " + (reg.Active ? -1 : 0) + ",";
            strSQL += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            // getdate() takes the timestamp from the database server, not from the client clock.
            strSQL += "LastUpdate = getdate() ";

            // If no row has this RegisterID, for example the default 0, the statement changes
            // nothing.
            strSQL += "WHERE RegisterID = " + reg.RegisterID + "; ";

            Connection.Execute(strSQL);
        }

        /// <summary>
        /// Only the PSRegisters row is deleted; shift and detail rows for the register are not
        /// touched here.
        /// </summary>
        public void DeleteRegister(int lRegisterID)
        {
            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coDelete);

            Connection.Execute("DELETE FROM PSRegisters WHERE RegisterID = " + lRegisterID);


        }

        /// <summary>
        /// Any PSRegisterShift row for the register counts, so a register that was opened once
        /// returns true even with no details. The result set is closed whether or not a row was
        /// found.
        /// </summary>
        public bool RegisterHasTransactions(int lRegisterID)
        {
            bool functionReturnValue = false;
            Results rs = null;

            functionReturnValue = false;
            if (Connection.GetResults("SELECT 1 FROM PSRegisterShift WHERE RegisterID = " + lRegisterID, out rs))
            {
                functionReturnValue = true;
            }

            Connection.CloseResults(rs);

            return functionReturnValue;
        }

        public void OpenRegister(CoPSRegister reg, CoPSRegisterShift shift)
        {
            const string PROC_NAME = ME_NAME + ".OpenRegister";


            bool blnTransStarted = false;
            string strSQL = string.Empty;

            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coChange);

            try
            {
                // The flag is passed by ref to BeginTrans and CommitTrans. The finally block rolls
                // back whenever it is still true, so an exception raised before the commit undoes
                // both the shift insert and the register update.
                Connection.BeginTrans(PROC_NAME, ref blnTransStarted);

                // Create the PSRegisterShift record
                shift.ShiftID = Core.GetCounter("PSRegisterShift", "ShiftID");

                // Update close register and shift id properties
                reg.ShiftID = shift.ShiftID;
                // Locks = 1 marks the register as open; CloseRegister writes 0.
                reg.Locks = 1;

                // Create new PSRegisterShift
                strSQL = "INSERT INTO PSRegisterShift (ShiftID, RegisterID, CashierID, BeginningCash, CreatorID, UpdatorID ) VALUES (";
                strSQL += shift.ShiftID + ",";
                strSQL += reg.RegisterID + ",";
                strSQL += shift.CashierID + ",";
                // BeginningCash is rounded, cast to double and formatted with the invariant
                // culture, so the decimal point is always a period. For example, 125.5 is written
                // as 125.5 and not as 125,5 under a comma locale.
                strSQL += ((double)Numeric.RoundCurrency(shift.BeginningCash)).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                strSQL += Basic.SQLQuotedString(Common.AppUserName) + ",";
                strSQL += Basic.SQLQuotedString(Common.AppUserName) + "); ";

                Connection.Execute(strSQL);

                // Update the PSRegisters record
                strSQL = "UPDATE PSRegisters SET ";
                strSQL += "ShiftID = " + reg.ShiftID + ",";
                strSQL += "Locks = " + reg.Locks + ",";
                strSQL += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strSQL += "LastUpdate = getdate() ";
                strSQL += "WHERE RegisterID = " + reg.RegisterID + "; ";

                Connection.Execute(strSQL);

                Connection.CommitTrans(PROC_NAME, ref blnTransStarted);
            }
            finally
            {
                if (blnTransStarted)
                {
                    Connection.RollbackTrans(PROC_NAME, blnTransStarted);
                }
            }
        }

        /// <summary>
        /// CloseRegister takes plain IDs and leaves PSRegisters.ShiftID unchanged, so the register
        /// keeps pointing at its last shift after closing.
        /// </summary>
        public void CloseRegister(int RegID, int ShiftID)
        {
            const string PROC_NAME = ME_NAME + ".CloseRegister";

            bool blnTransStarted = false;
            string strSQL = string.Empty;

            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coChange);

            try
            {
                Connection.BeginTrans(PROC_NAME, ref blnTransStarted);

                // Update the shift record
                strSQL = "UPDATE PSRegisterShift SET ";
                // Closed is set from the server clock, in the same transaction as the unlock
                // below.
                strSQL += "Closed = getdate(), ";
                strSQL += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strSQL += "LastUpdate = getdate() ";
                strSQL += "WHERE ShiftID = " + ShiftID + "; ";

                Connection.Execute(strSQL);

                // Update the register record
                strSQL = "UPDATE PSRegisters SET ";
                strSQL += "Locks = 0, ";
                strSQL += "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                strSQL += "LastUpdate = getdate() ";
                strSQL += "WHERE RegisterID = " + RegID + "; ";

                Connection.Execute(strSQL);

                Connection.CommitTrans(PROC_NAME, ref blnTransStarted);
            }
            finally
            {
                if (blnTransStarted)
                {
                    Connection.RollbackTrans(PROC_NAME, blnTransStarted);
                }
            }
        }

        /// <summary>
        /// Create a new entry in the PSRegisterDetail table based on the contents of the CoPSRegisterDetail object
        /// </summary>
        /// <param name="Detail">holds register details to be inserted into the database</param>
        public void InsertDetail(CoPSRegisterDetail Detail)
        {
            // The detail insert uses the SQLStatement builder instead of string concatenation.
            // Reset names the target table, and each add call supplies one column.
            SQLStatement oSQL = new SQLStatement();

            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coAdd);

            // As with registers, the new DetailID is written back onto the caller's object.
            Detail.DetailID = Core.GetCounter("PSRegisterDetails", "DetailID");

            oSQL.Reset("PSRegisterDetails");

            // Add some basic fields
            oSQL.addInt("DetailID", Detail.DetailID);
            oSQL.addInt("ShiftID", Detail.ShiftID);
            oSQL.addInt("CustomerID", Detail.CustomerID);
            oSQL.addZNInt("InvoiceID", Detail.InvoiceID);
            // The ARReceiptID property is stored in the ReceiptID column, and Check is stored in
            // the chk column below.
            oSQL.addZNInt("ReceiptID", Detail.ARReceiptID);
            oSQL.addZNDateTime("Date", Detail.TransDate);
            // Each amount goes through Numeric.RoundCurrency before it is stored.
            oSQL.addCurrency("AR", Numeric.RoundCurrency(Detail.AR));
            oSQL.addCurrency("Cash", Numeric.RoundCurrency(Detail.Cash));
            oSQL.addCurrency("chk", Numeric.RoundCurrency(Detail.Check));
            oSQL.addCurrency("Credit", Numeric.RoundCurrency(Detail.Credit));
            oSQL.addString("Reference", Detail.Reference);
            oSQL.addString("CreatorID", Common.AppUserName);
            oSQL.addString("UpdatorID", Common.AppUserName);

            // Run it.
            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.coInsert, false);
            oSQL = null;

        }

        public void DeleteDetail(int lDetailID)
        {
            Core.CheckRights("PSRegisters", Core.CO_RIGHTS_ENUM.coDelete);

            Connection.Execute("DELETE FROM PSRegisterDetails WHERE DetailID = " + lDetailID);
        }

        /// <summary>
        /// Posts a receipt
        /// </summary>
        /// <param name="r">Receipt object</param>
        public int PostReceipt(CoARReceipt r)
        {
            CoARReceipts oRecs = default;
            string strRightsTable = string.Empty;

            // R and AD receipts need add rights on ARReceipts, and P needs add rights on
            // ARRefunds. Any other type, including null, throws before any rights check or
            // posting.
            switch (r.ReceiptType)
            {
                case "R":
                case "AD":
                    strRightsTable = "ARReceipts";
                    break;
                case "P":
                    strRightsTable = "ARRefunds";
                    break;
                default:
                    throw new ApplicationException("'" + r.ReceiptType + "' is not a valid receipt type.");
            }

            Core.CheckRights(strRightsTable, Core.CO_RIGHTS_ENUM.coAdd);

            oRecs = new CoARReceipts();

            // Module is set on the caller's own receipt object, so the change stays visible after
            // the call. The single receipt is wrapped in a CoARReceipts collection because
            // AR_PostReceipt takes a collection, and its integer result is returned unchanged.
            r.Module = "P/S";
            oRecs.Add(r);
            return ARLibrary.AR_PostReceipt(oRecs);
        }

    }
    /// <summary>
    /// Data holder for one register. IDs start at 0, strings start empty, and Opened and Closed
    /// start at Basic.DateNull.
    /// </summary>
    [ProgId("CoPSRegister_NET.CoPSRegister")]
    public class CoPSRegister
    {
        public int RegisterID { get; set; } = 0;
        public string Number { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int ShiftID { get; set; } = 0;
        public int ReceiptAccountID { get; set; } = 0;
        public int WarehouseID { get; set; } = 0;
        public int ReturnBinID { get; set; } = 0;
        public int SalesBinID { get; set; } = 0;
        public bool UseBinDefaults { get; set; } = false;
        public bool Active { get; set; } = false;
        public int Locks { get; set; } = 0;
        public string CashierName { get; set; } = string.Empty;
        public int CashierID { get; set; } = 0;
        public DateTime Opened { get; set; } = Basic.DateNull;
        public DateTime Closed { get; set; } = Basic.DateNull;
        public currency BeginningCash { get; set; } = (currency)0;
        /// <summary>
        /// Created and loaded on first read for PSRegisters.ReceiptAccountID, then cached in the
        /// field below, so later reads do not load it again.
        /// </summary>
        public Core.CoGLAcctProtection AcctProtection_ReceiptAccountID
        {
            get
            {
                if (_objAcctProtection_ReceiptAccountID == null)
                {
                    _objAcctProtection_ReceiptAccountID = new Core.CoGLAcctProtection();
                    _objAcctProtection_ReceiptAccountID.Load("PSRegisters", "ReceiptAccountID");
                }
                return _objAcctProtection_ReceiptAccountID;
            }
        }
        private Core.CoGLAcctProtection _objAcctProtection_ReceiptAccountID;
    }
    /// <summary>
    /// Data holder for one shift detail. Clear resets the amounts, Reference, InvoiceID, CustomerID
    /// and ARReceiptID, but leaves DetailID, ShiftID and TransDate as they were. Those values
    /// therefore survive between successive InsertDetail calls made with the same object.
    /// </summary>
    [ProgId("CoPSRegisterDetail_NET.CoPSRegisterDetail")]
    public class CoPSRegisterDetail
    {
        public int DetailID { get; set; }
        public int ShiftID { get; set; }
        public int ARReceiptID { get; set; }
        public DateTime TransDate { get; set; } = Basic.DateNull;
        public currency AR { get; set; } = (currency)0;
        public currency Cash { get; set; } = (currency)0;
        public currency Check { get; set; } = (currency)0;
        public currency Credit { get; set; } = (currency)0;
        public string Reference { get; set; } = string.Empty;
        public int CustomerID { get; set; }
        public int InvoiceID { get; set; }
        public void Clear()
        {
            Reference = "";
            Credit = (currency)0;
            Check = (currency)0;
            Cash = (currency)0;
            AR = (currency)0;
            InvoiceID = 0;
            CustomerID = 0;
            ARReceiptID = 0;
        }

    }
    /// <summary>
    /// Data holder for one shift. OpenRegister reads only CashierID and BeginningCash from it and
    /// writes ShiftID; the RegisterID stored with the shift comes from the register object. Closed
    /// is typed as object, unlike the DateTime Opened.
    /// </summary>
    [ProgId("CoPSRegisterShift_NET.CoPSRegisterShift")]
    public class CoPSRegisterShift
    {
        public int ShiftID { get; set; }
        public int RegisterID { get; set; }
        public object Closed { get; set; }
        public int CashierID { get; set; }
        public DateTime Opened { get; set; } = Basic.DateNull;
        public currency BeginningCash { get; set; } = (currency)0;
    }

}
