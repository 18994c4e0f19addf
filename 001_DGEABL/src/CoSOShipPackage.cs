/*
 * Represents one package of a shipment, with its tracking number, weight and delivery date, and
 * writes itself to the SOShipmentPackages table. Load fills it from a result row or resets it to
 * blank values, and Copy duplicates it field by field. Save deletes, inserts or updates the row
 * depending on the Deleted flag and on whether ShipmentPackageID is still 0.
 */
namespace DG.EA.BL
{
    using System;
    using System.Data;
    using System.Runtime.InteropServices;
    using DG.Utils;
    using DG.DB;
    using DG.Environment;    

    [ProgId("CoSOShipPackage_NET.CoSOShipPackage")]
    public class CoSOShipPackage : ICoCollectable
    {
        private const string ME_NAME = "CoSOShipPackage";

        public int ShipmentPackageID { get; set; } = 0;
        public int ShipmentID { get; set; }
        public string TrackingNumber { get; set; } = String.Empty;
        public double Weight { get; set; } = 0;
        public DateTime DeliveryDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        public bool Deleted { get; set; } = false;

        /// <summary>
        /// Copies every property, including ShipmentPackageID and Deleted, so saving the copy
        /// writes to the same database row as the original.
        /// </summary>
        internal CoSOShipPackage Copy()
        {
            var lpCopy = new CoSOShipPackage();
            lpCopy.ShipmentPackageID = ShipmentPackageID;
            lpCopy.ShipmentID = ShipmentID;
            lpCopy.TrackingNumber = TrackingNumber;
            lpCopy.Weight = Weight;
            lpCopy.DeliveryDate = DeliveryDate;
            lpCopy.Deleted = Deleted;

            return lpCopy;
        }

        /// <summary>
        /// A null row resets the package to a new one with ID 0; ShipmentID and Deleted keep
        /// whatever values they had.
        /// </summary>
        private void Load(Results rs)
        {
            if (rs == null)
            {
                ShipmentPackageID = 0;
                TrackingNumber = "";
                Weight = 0;
                DeliveryDate = DG.DB.Utils.Basic.DateNull;
                return;
            }

            ShipmentPackageID = rs.FieldValueInt("ShipmentPackageID");
            ShipmentID = rs.FieldValueInt("ShipmentID");
            TrackingNumber = rs.FieldValueString("TrackingNumber");
            Weight = rs.FieldValueDouble("Weight");
            DeliveryDate = rs.NZFieldValueDateTime("DeliveryDate");
        }
        
        internal void InitNew(int lngShipmentID)
        {
            Load(null);
        }
        
        internal void InitData(Results rs, int lngShipmentID)
        {
            Load(rs);
        }

        /// <summary>
        /// The row is written with the lngShipmentID argument, not the ShipmentID property. A
        /// deleted package returns 0, and its row is removed only if it had been saved before; an
        /// unsaved deleted package is never written.
        /// </summary>
        internal int Save(ref int lngShipmentID)
        {

            int lngResultID = 0;
            SQLStatement lpSQL = new SQLStatement();

            // init the type of save we need
            lpSQL.Reset("SOShipmentPackages");

            // if the detail line has been deleted then we either
            // need to delete an existing line or just not add it
            if (Deleted)
            {
                // if this detail has been marked as do delete
                // and exists in the database already
                if (ShipmentPackageID > 0)
                {
                    lpSQL.Where.Append("ShipmentPackageID = [@ShipmentPackageID]");
                    lpSQL.Where.addInt("@ShipmentPackageID", ShipmentPackageID);
                    Connection.ExecuteStatement(lpSQL, SQLStatement.StatementType.stDeleteRecord);
                }

                // get out of the save loop
                return 0;
            }

            // add the fields
            lpSQL.addInt("ShipmentID", lngShipmentID);
            lpSQL.addDouble("Weight", Weight);
            lpSQL.addString("TrackingNumber", TrackingNumber);
            lpSQL.addZNDateTime("DeliveryDate", DeliveryDate);
            lpSQL.addString("UpdatorID", Common.AppUserName);

            // exec the save
            if (ShipmentPackageID == 0)
            {
                lpSQL.addString("CreatorID", Common.AppUserName);
                lngResultID = Connection.ExecuteStatement(lpSQL, SQLStatement.StatementType.stInsertRecord);
                ShipmentPackageID = lngResultID;
            }
            else
            {
                lpSQL.addPreparedString("LastUpdate", "GETDATE()");
                lpSQL.Where.Append("ShipmentPackageID = [@ShipmentPackageID]");
                lpSQL.Where.addInt("@ShipmentPackageID", ShipmentPackageID);
                Connection.ExecuteStatement(lpSQL, SQLStatement.StatementType.stUpdateRecords);
                lngResultID = ShipmentPackageID;
            }

            lpSQL = null;

            return lngResultID;
        }

        /// <summary>
        /// Two packages count as equal when their tracking numbers match exactly; ID, weight,
        /// delivery date and Deleted are ignored.
        /// </summary>
        public bool Equal(CoSOShipPackage obj)
        {
            var result = false;

            result = false;

            if (obj.TrackingNumber == TrackingNumber)
                result = true;

            return result;
        }
    }
}
