/*
 * Loads one row of SCTechnicians and uses its warehouse, bin and BinDefaultFlag to pick where an
 * item's stock should come from. GetDetailBin and GetDefaultWarehouseID rely on TechnicianID being
 * above 0, and only a successful Load sets it. GetIDForNumber is a separate static lookup that
 * turns an agent number into a technician ID.
 */
using DG.DB;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCTechnician_NET.CoSCTechnician")]
    public class CoSCTechnician
    {
        private const string ME_NAME = "CoSCTechnician";

        public int TechnicianID { get; set; } = 0;
        public int WarehouseID { get; set; } = 0;
        public int BinID { get; set; } = 0;
        public string PagerNumber { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
        public int TerritoryID { get; set; } = 0;
        public int BinDefaultFlag { get; set; } = 0;
        public int BackupTechnicianID { get; set; } = 0;
        public bool Active { get; set; } = false;
        public int DeliveryMethodID { get; set; } = 0;

        /// <summary>
        /// TechnicianID and the other properties are set only when a row is found; otherwise the
        /// object is unchanged, so a new instance keeps TechnicianID 0.
        /// </summary>
        public void Load(int lngID)
        {
            SQLString oSQLString = null;
            Results oRs = null;
            string sSQL = string.Empty;

            oSQLString = new SQLString();
            oSQLString.Reset();
            oSQLString.Append("SELECT t.* FROM SCTechnicians t WHERE TechnicianID = [@TechnicianID]");
            oSQLString.addInt("@TechnicianID", lngID);
            if (Connection.ExecuteSQLStringWithRs(oSQLString, out oRs))
            {
                this.TechnicianID = lngID;
                this.WarehouseID = oRs.FieldValueInt("WarehouseID");
                this.BackupTechnicianID = oRs.NZFieldValueInt("BackupTechnicianID");
                this.BinID = oRs.FieldValueInt("BinID");
                this.TerritoryID = oRs.FieldValueInt("TerritoryID");
                this.PagerNumber = oRs.NZFieldValueString("PagerNumber");
                this.Remarks = oRs.NZFieldValueString("Remarks");
                this.BinDefaultFlag = oRs.FieldValueInt("BinDefaultFlag");
                this.Active = oRs.FieldValueBool("Active");
                this.DeliveryMethodID = oRs.FieldValueInt("DeliveryMethodID");
            }
            Connection.CloseResults(oRs);
            oSQLString = null;
        }

        /// <summary>
        /// Returns null unless a technician is loaded and both the chosen bin and the chosen
        /// warehouse are nonzero. An on-site warehouse above 0 overrides BinDefaultFlag. Flag 2
        /// returns the bin from the lookup directly and skips the checks and Populate. A flag other
        /// than 0, 1 or 2 leaves both IDs at 0, so the result is null.
        /// </summary>
        public CoICDetailBin GetDetailBin(int lItemID, int lStockTypeID, int lOnSiteWarehouseID)
        { 
            CoICDetailBin GetDetailBinRet = null;

            CoICDetailBin oICDetailBin = null;
            int lWarehouseID = 0;
            int lBinID = 0;
            CoIC oIC = null;

            oIC = new CoIC();

            if ((this.TechnicianID > 0)) 
            {
                if ((lOnSiteWarehouseID <= 0))
                {
                    switch (this.BinDefaultFlag)
                    {
                        case 0:
                            lWarehouseID = this.WarehouseID;

                            switch (lStockTypeID)
                            {
                                // Stock type 1 uses the technician's own bin. Types 2 and 3 come
                                // from the lookup, which can also change lWarehouseID through ref.
                                // Any other type leaves the bin at 0, so the method returns null.
                                case 1:
                                    lBinID = this.BinID;
                                    break;
                                case 2:
                                case 3:
                                    lBinID = oIC.FindItemDefaultBinID_ByStockType(lStockTypeID, "", lItemID, ref lWarehouseID);
                                    break;
                            }

                            break;
                        case 1:
                            lWarehouseID = this.WarehouseID;
                            // Flag 1 tries the lookup first and falls back to the technician's bin
                            // only when nothing was found and the stock type is 1.
                            lBinID = oIC.FindItemDefaultBinID_ByStockType(lStockTypeID, "SOF", lItemID, ref lWarehouseID);

                            if ((lBinID == 0) & (lStockTypeID == 1))
                            {
                                lBinID = this.BinID;
                            }

                            break;
                        case 2:
                            // The lookup starts from IDNull rather than the technician's
                            // warehouse.
                            int l1 = DG.DB.Utils.Basic.IDNull;
                            return oIC.FindItemDefaultBin_ByStockType(lStockTypeID, "SOF", lItemID, ref l1);
                    }
                }
                else
                {
                    // The on-site warehouse is the starting warehouse, and the lookup may change
                    // it through ref.
                    lWarehouseID = lOnSiteWarehouseID;
                    lBinID = oIC.FindItemDefaultBinID_ByStockType(lStockTypeID, "SOF", lItemID, ref lWarehouseID);
                }

                if ((lBinID != 0 & lWarehouseID != 0))
                {
                    // The bin object starts with quantity 0 and the chosen warehouse and bin, then
                    // Populate is called on it.
                    oICDetailBin = new CoICDetailBin();
                    oICDetailBin.WarehouseID = lWarehouseID;
                    oICDetailBin.BinID = lBinID;
                    oICDetailBin.Quantity = 0;
                    oICDetailBin.Populate();
                    GetDetailBinRet = oICDetailBin;
                    oICDetailBin = null;
                }
            }

            return GetDetailBinRet;
        }

        /// <summary>
        /// lTechID is loaded only when no technician is loaded yet; if TechnicianID is already
        /// above 0, the argument is ignored. Flags 0 and 1 give the technician's own warehouse, and
        /// flag 2 gives the client registry default. Any other flag, or a failed load, returns 0.
        /// </summary>
        public int GetDefaultWarehouseID(int lTechID)
        { 
            int GetDefaultWarehouseIDRet = 0;

            if ((TechnicianID <= 0)) { Load(lTechID); }

            if ((TechnicianID > 0)) 
            {
                switch (this.BinDefaultFlag)
                {
                    case 0:
                    case 1:
                        GetDefaultWarehouseIDRet = this.WarehouseID;
                        break;
                    case 2:
                        GetDefaultWarehouseIDRet = CoDBUtilities.ClientRegistry.DefWarehouseID;
                        break;
                }
            }

            return GetDefaultWarehouseIDRet;
        }

        /// <summary>
        /// Passes 0, so on an object that has not been loaded it calls Load(0).
        /// </summary>
        public int GetDefaultWarehouseID()
        {
            return GetDefaultWarehouseID(0);
        }

        /// <summary>
        /// Returns the TechnicianID matched through the SHAgents agent number, or IDNull when no
        /// row is found. The finally block closes the results after either return.
        /// </summary>
        public static int GetIDForNumber(string sTechnician)
        {
            Results oRs = null;
            try
            {
                SQLString oSQLString = new SQLString();
                oSQLString.Append(@"SELECT t.TechnicianID
                            FROM SCTechnicians t
                            INNER JOIN SHAgents a ON t.TechnicianID = a.AgentID
                            WHERE a.AgentNumber = [@Technician]");
                oSQLString.addString("@Technician", sTechnician);
                if (Connection.ExecuteSQLStringWithRs(oSQLString, out oRs))
                {
                    return oRs.FieldValueInt("TechnicianID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oRs);
            }
        }
    }
}
