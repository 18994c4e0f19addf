/*
 * Describes one group of sales-order fulfill lines tied to a shipment and fills in its ship-to
 * display data. Once TypeID and ShipmentID are set, Populate attaches a CoSOFulfillShipTo and acts
 * by TypeID. It either shows the shipment number as "(Next)", or loads the shipment and copies its
 * dates, numbers, freight, total, sales order and ship method description onto the group and the
 * ship-to.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOFulfillDetailGroup_NET.CoSOFulfillDetailGroup")]
    public class CoSOFulfillDetailGroup : ICoCollectable
    {
        private const string ME_NAME = "CoSOFulfillDetailGroup";

        //Decided not to go with a member variable field style, rather, 
        //use properties that are automatically created with getter/setter logic
        public System.DateTime TransDate { get; set; } = DB.Utils.Basic.DateNull;
        public System.DateTime DeliveryDate { get; set; } = DB.Utils.Basic.DateNull;
        public int TypeID { get; set; }
        public int PicketID { get; set; }
        public int ShipmentID { get; set; }
        public string SONumber { get; set; } = "";
        public bool FreightBilled { get; set; }
        public CoSOFulfillShipTo ShipTo { get; set; }

        #region Public Subs
        public void Populate(CoSOFulfillShipTo oShipTo)
        {
            ShipTo = oShipTo;

            // TypeID values other than InDesign and Shipped only attach the ship-to and change
            // nothing else; a null oShipTo throws in either handled case.
            switch (TypeID)
            {
                case (int)CoSOFulfillShipTo.ShipState.InDesign:
                    ShipTo.ShipmentNumber = "(Next)";
                    break;

                case (int)CoSOFulfillShipTo.ShipState.Shipped:
                    CoSOShip oShip = new CoSOShip();
                    oShip.Load(ShipmentID, false);

                    TransDate = oShip.TransDate;
                    ShipTo.ShipmentNumber = oShip.ShipmentNumber;
                    DeliveryDate = oShip.DeliveryDate;
                    ShipTo.TrackingNumbers = oShip.TrackingNumbers;                    
                    ShipTo.FreightCost = oShip.FreightCost;
                    ShipTo.Freight = oShip.Freight;

                    string conditions = " ShipQuantityFulfilled <> 0 AND ShipmentID =" + ShipmentID.ToString();
                    // FreightBilled becomes true when at least one SOFulFillDetails row on this
                    // shipment has a nonzero ShipQuantityFulfilled, found by counting such rows.
                    FreightBilled = Connection.GetSingleDBValueDouble("COUNT(*)", "SOFulFillDetails ", conditions) != 0;

                    ShipTo.TotalShipAmount = (currency)oShip.Total;
                    ShipTo.SOID = oShip.SOID;

                    // Without a positive ship method id, ShipMethod keeps whatever value the
                    // ship-to already had.
                    if (oShip.ShipMethodID > 0)
                    {
                        ShipTo.ShipMethod =
                            Connection.GetSingleDBValueNZString("Description", "ShShipMethods", "ShipMethodID =" + oShip.ShipMethodID);
                    }

                    oShip = null;
                    break;
            }
        }
        #endregion
    }
}
