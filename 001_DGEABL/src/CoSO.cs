/*
 * Exposes sales-order operations through a COM-visible facade. Each quote, picket and on-hold call
 * first asks Core.CheckRights for the matching table and right, then hands the work to SOLibrary
 * or to a fresh CoSOOrder. Orders are created through a CoSOOrders collection and fulfills are
 * reached through a CoSOFulfills collection; each is created on first use and kept for the life of
 * the instance. PostCorrectingFulfill is the one method that groups two steps in a database
 * transaction.
 */
using System;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSO_NET.CoSO")]
    public class CoSO
    {
        private const string ME_NAME = "CoSO";

        /// <summary>
        /// Created on first read of SalesOrders or RMAOrders and shared by both, so the two
        /// properties return the same collection.
        /// </summary>
        private CoSOOrders _objSOOrders;
        /// <summary>
        /// Created on first read of Fulfills and reused afterwards.
        /// </summary>
        private CoSOFulfills _objSOFulfills;

        // Public Methods
        ~CoSO()
        {
        }

        /// <summary>
        /// Returns an empty quote without a rights check; rights are checked when it is later
        /// posted or updated.
        /// </summary>
        public CoSOQuote CreateQuote()
        {
            return new CoSOQuote();
        }

        public int PostQuote(CoSOQuote q)
        {
            Core.CheckRights("SOQuotes", Core.CO_RIGHTS_ENUM.coAdd);
            return SOLibrary.SO_PostQuote(q);
        }

        public void DeleteQuote(int lQuoteID)
        {
            Core.CheckRights("SOQuotes", Core.CO_RIGHTS_ENUM.coDelete);
            SOLibrary.SO_DeleteQuote(lQuoteID);
        }

        public CoSOOrder CreateOrder()
        {
            // Both order kinds are built by the shared SalesOrders collection; only the mode
            // passed to Create differs, SO here and RMA in CreateRMAOrder.
            return SalesOrders.Create(CoSOOrder.SOOrderModes.SO);
        }

        public CoSOOrder CreateRMAOrder()
        {
            return SalesOrders.Create(CoSOOrder.SOOrderModes.RMA);
        }

        public int GetSOBaseTypeID(int lSOID)
        {
            // Reads BaseTypeID from the SOOrders row whose SOID equals the given ID; the filter
            // text comes from an integer, so it holds only digits and an optional minus sign.
            return Connection.GetSingleDBValueNZInt("BaseTypeID", "SOOrders", "SOID = " + lSOID.ToString());
        }

        public int PostPicket(string strPicketNumber, CoLongs lSOID, int lWarehouseID, ref string strBatch, DateTime dt)
        {
            Core.CheckRights("SOPickets", Core.CO_RIGHTS_ENUM.coAdd);
            // strPicketNumber is a by-value parameter here, so any change SO_PostPicket makes
            // through its ref argument stays local, while strBatch is passed on by reference and
            // does reach the caller.
            return SOLibrary.SO_PostPicket(ref strPicketNumber, lSOID, lWarehouseID, ref strBatch, dt);
        }

        public void VoidPicket(int lPicketID)
        {
            Core.CheckRights("SOPickets", Core.CO_RIGHTS_ENUM.coDelete);
            SOLibrary.SO_VoidPicket(lPicketID);
        }

        public void PostCorrectingFulfill(
            CoSOFulfill objFulfill,
            CoSOFulfill objVoidFulfill,
            int lngVoidPeriod,
            string sVoidNotes,
            string sVoidRemarks
        )
        {
            // BeginTrans and CommitTrans take this flag by reference, and the finally block
            // decides from it whether to roll back.
            bool bTrans = false;
            try
            {
                Connection.BeginTrans("PostCorrectingFulfill", ref bTrans);
				// The old fulfill is voided first, in the given period and dated with its own
				// TransDate, and the new fulfill is saved afterwards; both steps share the one
				// transaction.
				objVoidFulfill.Void(lngVoidPeriod, objVoidFulfill.TransDate, sVoidNotes, sVoidRemarks);
                //After void is done, save the new one entered.
                objFulfill.Save();
                Connection.CommitTrans("PostCorrectingFulfill", ref bTrans);
            }
            finally
            {
                // Runs on success and on failure; an exception from Void or Save skips
                // CommitTrans, so the flag reaches this test as BeginTrans left it.
                if (bTrans)
                    Connection.RollbackTrans("PostCorrectingFulfill", bTrans);
            }
        }

        public void UpdateQuote(int lQuoteID, CoSOQuote q)
        {
            Core.CheckRights("SOQuotes", Core.CO_RIGHTS_ENUM.coUpdate);
            SOLibrary.SO_UpdateQuote(lQuoteID, q);
        }

        // Public Properties
        public CoSOOrders SalesOrders
        {
            get
            {
                if (_objSOOrders == null)
                {
                    _objSOOrders = new CoSOOrders();
                }
                return _objSOOrders;
            }
        }

        /// <summary>
        /// Returns the same cached CoSOOrders object as SalesOrders, not a separate collection.
        /// </summary>
        public CoSOOrders RMAOrders
        {
            get
            {
                if (_objSOOrders == null)
                {
                    _objSOOrders = new CoSOOrders();
                }
                return _objSOOrders;
            }
        }

        public CoSOFulfills Fulfills
        {
            get
            {
                if (_objSOFulfills == null)
                {
                    _objSOFulfills = new CoSOFulfills();
                }
                return _objSOFulfills;
            }
        }

        /// <summary>
        /// Builds a new CoSOShip on every read, so two reads give two distinct objects.
        /// </summary>
        public CoSOShip CreateShipment
        {
            get { return new CoSOShip(); }
        }

        public void OnHoldSetOrder(int lSOID, int lBaseTypeID, int lOnHoldCodeID)
        {
            CoSOOrder objSO = null;
            Core.CheckRights("SOOrders", Core.CO_RIGHTS_ENUM.coUpdate);
            // A fresh CoSOOrder is created for each call, and the order is identified only by the
            // IDs passed through.
            objSO = new CoSOOrder();
            objSO.OnHoldSetOrder(lSOID, lBaseTypeID, lOnHoldCodeID);
            objSO = null;
        }

        public void OnHoldReleaseOrder(
            int lSOID,
            int lBaseTypeID,
            string strReleaserID,
            DateTime dtmReleaseDate,
            DateTime dtmResponseTimeCalcDate,
            bool bUseForResponseTimeCalcs
        )
        {
            CoSOOrder objSO = null;
            Core.CheckRights("SOOrders", Core.CO_RIGHTS_ENUM.coUpdate);
            objSO = new CoSOOrder();
            objSO.OnHoldReleaseOrder(lSOID, lBaseTypeID, strReleaserID, dtmReleaseDate, dtmResponseTimeCalcDate, bUseForResponseTimeCalcs);
            objSO = null;
        }
    }
}
