/*
 * Hands out new purchase order, quote, receipt and voucher objects, and looks up a purchase
 * order's base type. CreateRTVOrder differs from CreateOrder only in calling SetToRTVMode on the
 * new order before returning it.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using DG.Exceptions;
using DG.Resources;

namespace DG.EA.BL
{
    /// <summary>
    /// This is a wrapper global created object created for PO related objects
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoPO_NET.CoPO")]
    public class CoPO
    {
        private const string ME_NAME = "CoPO";

        public CoPOOrder CreateOrder()
        {
            return (new CoPOOrder());
        }

        public CoPOOrder CreateRTVOrder()
        {
            CoPOOrder oOrder = null;
            oOrder = new CoPOOrder();
            oOrder.SetToRTVMode();
            return (oOrder);
        }

        public CoPOQuote CreateQuote()
        {
            return (new CoPOQuote());
        }

        public CoPOReceipt CreateReceipt()
        {
            return (new CoPOReceipt());
        }

        public CoAPVoucher CreateVoucher()
        {
            return (new CoAPVoucher());
        }

        public int GetPOBaseTypeID(int lPOID)
        {
            // Reads BaseTypeID from the POOrders row whose POID equals the argument; the integer
            // is written into the condition text.
            return DG.DB.Connection.GetSingleDBValueNZInt("BaseTypeID", "POOrders", "POID = " + lPOID.ToString());
        }
    }
}
