using System;
using System.Linq;
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    /// <summary>
    /// Holds one APOrderTos row in memory. It is filled only through InitNew or InitData, and Save
    /// writes it back. An OrderToID of zero marks a record not yet stored.
    /// </summary>
    [ProgId("CoAPOrderTo_NET.CoAPOrderTo")]
    public class CoAPOrderTo : CoObject, ICoCollectable

    {
        #region Declarations
        private const string ME_NAME = "CoAPOrderTo";

        /// <summary>
        /// These properties map one-to-one to the APOrderTos columns that Load reads and Save
        /// writes. Adding a column means changing Load, the INSERT and the UPDATE together.
        /// </summary>
        public string OrderTo { get; set; } = string.Empty;
        public int OrderToID { get; set; }
        public int VendorID { get; set; }
        public string Attn { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public bool Active { get; set; }
        public bool Preferred { get; set; }
        private string _Description = string.Empty;
        #endregion

        #region Properties

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        #endregion Properties

        #region ICoCollectable Interface Implementation
        /// <summary>
        /// The collection key is OrderToID. It stays zero for an unsaved object until Save assigns
        /// a counter value.
        /// </summary>
        public int ID  // ICoCollectable
        {
            get { return OrderToID; }
        }

        /// <summary>
        /// The text key is the OrderTo code, trimmed by Load.
        /// </summary>
        public string TextID
        {
            get { return OrderTo; }
        }
        #endregion ICoCollectable Interface Implementation

        #region Private Methods
        /// <summary>
        /// Load with a null result set gives the defaults for a new record. Note that Active
        /// becomes true there, while the property initializer leaves it false. Otherwise it reads
        /// each column by name.
        /// </summary>
        private void Load(Results rs)
        {
            if (rs == null)
            {
                OrderToID = 0;
                OrderTo = "";
                Description = "";
                VendorID = 0;
                Attn = "";
                Address = "";
                City = "";
                State = "";
                Zip = "";
                Country = "";
                Active = true;
                Preferred = false;
                return;
            }

            OrderToID = rs.FieldValueInt("OrderToID");
            // Only OrderTo and Description are trimmed; the address fields keep whatever spacing
            // the column returns.
            OrderTo = rs.FieldValueString("OrderTo").Trim();
            Description = rs.FieldValueString("Description").Trim();
            VendorID = rs.FieldValueInt("VendorID");
            Attn = rs.FieldValueString("Attn");
            Address = rs.FieldValueString("Address");
            City = rs.FieldValueString("City");
            State = rs.FieldValueString("State");
            Zip = rs.FieldValueString("Zip");
            Country = rs.FieldValueString("Country");
            Active = rs.FieldValueBool("Active");
            Preferred = rs.FieldValueBool("Preferred");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Called by CoAPOrderTos.Create, so new objects start active and not preferred.
        /// </summary>
        internal void InitNew()
        {
            Load(null);
        }

        /// <summary>
        /// Called by CoAPOrderTos.getItem with the result set of a single-row select.
        /// </summary>
        internal void InitData(Results rs)
        {
            Load(rs);
        }

        /// <summary>
        /// Save first checks rights, then opens a transaction and runs either an INSERT or an
        /// UPDATE. If the record is preferred, it then clears the flag on the vendor's other rows
        /// and commits. Exceptions are not caught here; they reach the caller after the finally
        /// block has rolled back.
        /// </summary>
        public void Save()
        {
            bool bTransActive = false;
            bool bNewID = false;
            string SQL = String.Empty;
            SQLStatement stmt = null;
            try
            {
                // A zero ID selects the create right and the INSERT path; any other value selects
                // the update right and the UPDATE path.
                if (this.OrderToID == 0)
                {
                    DG.DB.Utils.Core.CheckRights("APOrderTos", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_CREATE);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("APOrderTos", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
                }

                // bTransActive is passed by reference so the finally block can tell whether the
                // transaction is still open when the method exits.
                DG.DB.Connection.BeginTrans("APOrderTosSave", ref bTransActive);

                if (this.OrderToID == 0)
                {
                    // The new ID is taken from the counter before the INSERT text is built; it is
                    // cleared again if the transaction is rolled back.
                    this.OrderToID = DG.DB.Utils.Core.GetCounter("APOrderTos", "OrderToID");
                    bNewID = true;
                    SQL = "INSERT INTO APOrderTos (OrderToID, OrderTo, Description, VendorID, Attn, Address, City, State, Zip, Country,";
                    SQL += " Active, Preferred, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (";
                    SQL += this.OrderToID.ToString() + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.OrderTo) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.Description) + ",";
                    SQL += this.VendorID.ToString() + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.Attn) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.Address) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.City) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.State) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.Zip) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(this.Country) + ",";
                    // Booleans are written as -1 for true and 0 for false; the same mapping is used
                    // in the UPDATE, so both paths must change together.
                    SQL += (this.Active ? -1 : 0).ToString() + ",";
                    SQL += (this.Preferred ? -1 : 0).ToString() + ",";
                    // CreatorID and UpdatorID both take the application user name. Both dates use
                    // the server's getdate() rather than the client clock.
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
                    SQL += DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
                    SQL += "getdate(),";
                    SQL += "getdate()); ";
                }
                else
                {
                    // The UPDATE leaves CreatorID and CreateDate untouched and refreshes only
                    // UpdatorID and LastUpdate.
                    SQL = "UPDATE APOrderTos SET ";
                    SQL += " OrderTo = " + DG.DB.Utils.Basic.SQLQuotedString(this.OrderTo) + ",";
                    SQL += " Description = " + DG.DB.Utils.Basic.SQLQuotedString(this.Description) + ",";
                    SQL += " VendorID = " + this.VendorID.ToString() + ",";
                    SQL += " Attn = " + DG.DB.Utils.Basic.SQLQuotedString(this.Attn) + ",";
                    SQL += " Address = " + DG.DB.Utils.Basic.SQLQuotedString(this.Address) + ",";
                    SQL += " City = " + DG.DB.Utils.Basic.SQLQuotedString(this.City) + ",";
                    SQL += " State = " + DG.DB.Utils.Basic.SQLQuotedString(this.State) + ",";
                    SQL += " Zip = " + DG.DB.Utils.Basic.SQLQuotedString(this.Zip) + ",";
                    SQL += " Country = " + DG.DB.Utils.Basic.SQLQuotedString(this.Country) + ",";
                    SQL += " Active = " + (Active ? -1 : 0).ToString() + ",";
                    SQL += " Preferred = " + (Preferred ? -1 : 0).ToString() + ",";
                    SQL += "UpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(DG.Environment.Common.AppUserName) + ",";
                    SQL += "LastUpdate = getdate() ";
                    SQL += "WHERE OrderToID = " + this.OrderToID.ToString() + "; ";
                }

                DG.DB.Connection.Execute(SQL);

                // This keeps at most one preferred row per vendor. It runs after the INSERT or
                // UPDATE, so OrderToID already holds the new counter value and the row can exclude
                // itself. For example, if vendor 7 has rows 3 (preferred) and 5, saving row 5 as
                // preferred sets row 3 to not preferred. Both changes commit or roll back
                // together.
                if (this.Preferred)
                {
                    stmt = new SQLStatement();
                    stmt.Reset("APOrderTos");
                    stmt.addBool("Preferred", false);
                    // The bracketed @ names are placeholders filled by the addInt calls below, not
                    // concatenated values.
                    stmt.Where.Append("OrderToID <> [@OrderToID] AND VendorID = [@VendorID]");
                    stmt.Where.addInt("@VendorID", this.VendorID);
                    stmt.Where.addInt("@OrderToID", this.OrderToID);
                    DG.DB.Connection.ExecuteStatement(stmt, SQLStatement.StatementType.stUpdate);
                    stmt = null;
                }

                DG.DB.Connection.CommitTrans("APOrderTosSave", ref bTransActive);
            }
            finally
            {
                // bTransActive is still set on exit here, so the transaction is rolled back. A
                // freshly assigned ID is reset to zero so that a later Save takes the INSERT path
                // again.
                if (bTransActive)
                {
                    DG.DB.Connection.RollbackTrans("APOrderTosSave", bTransActive);
                    if (bNewID)
                    {
                        this.OrderToID = 0;
                    }
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Acts as a factory and accessor for CoAPOrderTo records. It can create a blank record, load
    /// one by ID, or delete one by ID. It keeps no list of items itself.
    /// </summary>
    [ProgId("CoAPOrderTos_NET.CoAPOrderTos")]
    public class CoAPOrderTos
    {
        #region Declarations
        private const string ME_NAME = "CoAPOrderTos";
        #endregion

        #region Public Methods
        /// <summary>
        /// The returned object exists only in memory until its Save is called.
        /// </summary>
        public CoAPOrderTo Create()
        {
            CoAPOrderTo oOrderTo = new CoAPOrderTo();
            oOrderTo.InitNew();
            return oOrderTo;
        }

        /// <summary>
        /// The index is an OrderToID, not a position. The result is null when no row has that ID.
        /// </summary>
        public CoAPOrderTo this[int i]
        {
            get { return getItem(i); }
        }

        /// <summary>
        /// getItem checks read rights before querying. An object is built only when GetResults
        /// returns true; otherwise null is returned. CloseResults is called in both cases.
        /// </summary>
        private CoAPOrderTo getItem(int iOrderToID)
        {
            CoAPOrderTo rt = null;
            CoAPOrderTo oOrderTo = null;
            Results rs = null;
            string SQL = String.Empty;

            DG.DB.Utils.Core.CheckRights("APOrderTos", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_READ);

            SQL = "SELECT * FROM APOrderTos WHERE OrderToID = " + iOrderToID.ToString();

            if (DG.DB.Connection.GetResults(SQL, out rs))
            {
                oOrderTo = new CoAPOrderTo();
                oOrderTo.InitData(rs);
            }
            DG.DB.Connection.CloseResults(rs);
            rt = oOrderTo;
            oOrderTo = null;
            return rt;
        }

        /// <summary>
        /// Delete checks the delete right before the transaction begins, so a refused call never
        /// opens one. The row is removed by ID inside its own transaction, which is rolled back if
        /// Execute throws. The method does not touch the Preferred flags of the vendor's remaining
        /// rows.
        /// </summary>
        public void Delete(int iOrderToID)
        {
            bool bTransActive = false;
            string SQL = String.Empty;

            DG.DB.Utils.Core.CheckRights("APOrderTos", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE);
            try
            {
                DG.DB.Connection.BeginTrans("COAPOrderTosDelete", ref bTransActive);
                SQL = SQL + "DELETE FROM APOrderTos WHERE OrderToID = " + iOrderToID.ToString() + "; ";
                DG.DB.Connection.Execute(SQL);
                DG.DB.Connection.CommitTrans("COAPOrderTosDelete", ref bTransActive);
            }
            finally
            {
                if (bTransActive)
                {
                    DG.DB.Connection.RollbackTrans("COAPOrderTosDelete", bTransActive);
                }
            }
        }
        #endregion

    }
}
