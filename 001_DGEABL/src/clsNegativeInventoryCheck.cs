/*
 * Decides whether proposed stock withdrawals from a service report, a sales shipment or a sales
 * fulfillment would drive on-hand bin quantity or warehouse availability below zero, using two
 * client options. Each public Validate method turns the document's bins into negative-quantity
 * moves and passes the collection to CheckInventory. CheckInventory consolidates the moves and
 * optionally verifies serial numbers against their bins. For each outgoing move it gets the
 * resulting quantity and availability from ResultingInventoryQuantity. The options are loaded
 * lazily, once per instance, by Init. Results are a bool plus messageText and messageType, where
 * -1 blocks, 1 warns and 0 means no issue.
 */
using DG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("clsNegativeInventoryCheck_NET.clsNegativeInventoryCheck")]
    public class clsNegativeInventoryCheck
    {
        private const string ME_NAME = "NegativeInventoryCheck";

        private bool _blnCheckQuantity;  // client option for negative inventory check
        private bool _blnDoNotAllowNegInv; //client option for negative inventory check
        private bool _blnCheckNegativeAvailability; //client option for negative inventory check
        private bool _blnDoNotAllowNegativeAvailability; //client option for negative inventory check
        private bool _bInitialized; //whether the client option has been checked
        /// <summary>
        /// Loads both option pairs and sets _bInitialized so the lookups run only once per
        /// instance. Both properties below call this method, and so does CheckInventory through
        /// CheckQuantity.
        /// </summary>
        private void Init()
        {
            int iVal = 0;

            // checks the option for CheckQuantity and DoNotAllowNegInv
            iVal = CoDBUtilities.ClientRegistry.NegativeInventoryFlag;
            // The flag value 1 means warn, 2 means block, and any other value, including 0, turns
            // the quantity check off.
            switch (iVal)
            {
                case 1:	//Display a Warning
                    _blnCheckQuantity = true;
                    _blnDoNotAllowNegInv = false;
                    break;
                case 2: //Do Not Allow
                    _blnCheckQuantity = true;
                    _blnDoNotAllowNegInv = true;
                    break;
                default: //Do not check
                    _blnCheckQuantity = false;
                    _blnDoNotAllowNegInv = false;
                    break;
            }

            // checks the options for CheckNegativeAvailability and DoNotAllowNegativeAvailability
            iVal = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.IN_CLIENT, "InventoryOverAllocationWarning");
            // Same mapping for the over-allocation setting: 1 warns, 2 blocks, and anything else
            // disables the availability check.
            switch (iVal)
            {
                case 1: //Display a Warning
                    _blnCheckNegativeAvailability = true;
                    _blnDoNotAllowNegativeAvailability = false;
                    break;
                case 2: //Do Not Allow
                    _blnCheckNegativeAvailability = true;
                    _blnDoNotAllowNegativeAvailability = true;
                    break;
                default: //Do not check
                    _blnCheckNegativeAvailability = false;
                    _blnDoNotAllowNegativeAvailability = false;
                    break;
            }
            _bInitialized = true;
        }

        /// <summary>
        /// Reading this property is what triggers Init. The raw fields are only valid after some
        /// property access or an Init call.
        /// </summary>
        private bool CheckQuantity
        {
            get
            {
                if (!_bInitialized) Init();
                return _blnCheckQuantity;
            }
        }
        private bool DoNotAllowNegInv
        {
            get
            {
                if (!_bInitialized) Init();
                return _blnDoNotAllowNegInv;
            }
        }

        /// <summary>
        /// The first failure that blocks returns false with messageType -1. A warning sets
        /// messageType 1 but lets the loop continue, so a later warning replaces messageText, and a
        /// later blocking case still returns false.
        /// </summary>
        private bool CheckInventory(clsICValidateMoves oMoves, out string messageText, out int messageType, bool verifySerialNumbersExistence, bool onlyCheckAvailability)
        {
            double dblRemainingQuantity = 0;
            double dblRemainingAvailability = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Empty);
            CoICInventorySerialized objSerial = null;
            bool bFail = false;
            Dictionary<string, double> oPendingAvailability = new Dictionary<string, double>();

            messageType = 0;
            messageText = string.Empty;

            //'Consolidate items
            if (!oMoves.ConsolidateItems(out messageText))
            {
                // ConsolidateItems supplies messageText itself; any failure there blocks.
                messageType = -1;
                return false;
            }

            //' verify serial numbers
            sb = new StringBuilder("");

            // Only moves of exactly -1 unit that carry a serial number are checked. A move fails
            // if no serialized record exists or if the record sits in a different bin. All
            // failures are listed together before returning false.
            if (verifySerialNumbersExistence)
            {
                for (int iX = 0; iX < oMoves.Count; iX++)
                {
                    if (oMoves[iX].Quantity == -1 && oMoves[iX].SerialNumber.Length > 0)
                    {
                        objSerial = CoDBUtilities.cocn.IC.RetrieveInventorySerialized(oMoves[iX].ItemID, oMoves[iX].SerialNumber);
                        bFail = false;
                        if (objSerial == null)
                        {
                            bFail = true;
                        }
                        else if (objSerial.BinID != oMoves[iX].BinID)
                        {
                            bFail = true;
                        }
                        if (bFail)
                        {
                            sb.Append("   - " + oMoves[iX].ItemDesc + " : " + oMoves[iX].SerialNumber + "\r\n");
							
                        }
                        objSerial = null;
                    }

                }
                if (sb.ToString().Length > 0)
                {
                    messageText = "The following Item/SerialNumber combinations do not exist in their specified bins:\r\n\r\n" + sb.ToString();
                    messageType = -1;
                    return false;
                }
            }

			//'Record snapshots
			sb = new StringBuilder("");
            // CheckQuantity is evaluated first and runs Init, so _blnCheckNegativeAvailability and
            // the other raw fields are set before they are read. Reversing this order would read
            // them uninitialized.
            if (CheckQuantity || _blnCheckNegativeAvailability)
            {
                for (int iX = 0; iX < oMoves.Count; iX++)
                {
                    // Only outgoing moves are tested; receipts (positive quantities) cannot make
                    // stock negative.
                    if (oMoves[iX].Quantity < 0)
                    {
						// The two remaining values are shared across iterations. When the move's
						// StockTypeID is not 1, availability is not recalculated and keeps an
						// older value. When onlyCheckAvailability is true, quantity keeps an older
						// value.
						ResultingInventoryQuantity(oMoves[iX].ItemID, oMoves[iX].WarehouseID, oMoves[iX].BinID, oMoves[iX].StockTypeID, oMoves[iX].Quantity, oMoves[iX].DBAllocated, ref dblRemainingQuantity, ref dblRemainingAvailability, onlyCheckAvailability);
						// Earlier moves of this document from the same item and warehouse also draw on availability.
						if (oMoves[iX].StockTypeID == 1)
						{
							// Accumulates this document's earlier draws per item and warehouse.
							// With 10 available, a first move of -6 leaves 4 and stores -6. A
							// second move of -6 then computes 4, adds the prior -6 and ends at -2,
							// which is reported.
							string sKey = oMoves[iX].ItemID.ToString() + "|" + oMoves[iX].WarehouseID.ToString();
							double dblPrior = 0;
							oPendingAvailability.TryGetValue(sKey, out dblPrior);
							dblRemainingAvailability += dblPrior;
							oPendingAvailability[sKey] = dblPrior + oMoves[iX].Quantity + oMoves[iX].DBAllocated;
						}
						//check the proposed quantity on hand against the options set
                        if (_blnCheckQuantity)
                        {
                            // Remaining quantity is the bin's current quantity plus the move; for
                            // example, 3 on hand and a move of -5 gives -2.
                            if (dblRemainingQuantity < 0)
                            {
                                sb = new StringBuilder("This will cause the inventory for '" + oMoves[iX].ItemDesc + "' in bin '" + oMoves[iX].BinDesc + "' of warehouse '" + oMoves[iX].WarehouseDesc + "' to be " + dblRemainingQuantity.ToString() + ".");
                                if (DoNotAllowNegInv)
                                {
                                    // "Do Not Allow" case
                                    messageText = sb.ToString() + "\r\n\r\nNegative inventory is not currently allowed in the system, thus you cannot continue!";
                                    messageType = -1;
                                    return false;
                                }
                                else
                                {
                                    // "Display a Warning" case
                                    messageText = sb.ToString();
                                    // Warning only: the method will still return true unless a
                                    // later move blocks.
                                    messageType = 1;
                                }
                            }
                        }
						//check the proposed available quantity against the options set
                        if (_blnCheckNegativeAvailability)
                        {
                            //only display issue if remaining is negative AND StockTypeID=1
                            if (dblRemainingAvailability < 0 && oMoves[iX].StockTypeID == 1)
                            {
                                // The message reports the accumulated availability, including
                                // earlier moves of the same item and warehouse in this document.
                                sb = new StringBuilder("This will cause the availability for '" + oMoves[iX].ItemDesc + "' in warehouse '" + oMoves[iX].WarehouseDesc + "' to be " + dblRemainingAvailability.ToString() + ".");
                                if (_blnDoNotAllowNegativeAvailability)
                                {
                                    // "Do Not Allow" case
                                    messageText = sb.ToString() + "\r\n\r\nOver allocation of inventory is not currently allowed in the system, thus you cannot continue!";
                                    messageType = -1;
                                    return false;
                                }
                                else
                                {
                                    // "Display a Warning" case
                                    messageText = sb.ToString();
                                    messageType = 1;
                                }
                            }
                        }
                    }
                }
            }
            // Also reached when both checks are off, with messageType 0, or 1 when a warning was
            // recorded.
            return true;
        }

		/// <summary>
		/// Every overload shown passes false for onlyCheckAvailability, so both quantity and
		/// availability are computed.
		/// </summary>
		private bool CheckInventory(clsICValidateMoves oMoves, out string sMsg, out int iMsgType, bool bVerifySerialNumbersExistence)
		{
			return CheckInventory(oMoves, out sMsg, out iMsgType, bVerifySerialNumbersExistence, false);
        }


        /// <summary>
        /// Used by sales fulfillment; no serial-number verification.
        /// </summary>
        private bool CheckInventory(clsICValidateMoves oMoves, out string sMsg, out int iMsgType)
        {
            return CheckInventory(oMoves, out sMsg, out iMsgType, false, false);
        }

        /// <summary>
        /// Availability is calculated only for StockTypeID 1, and bin quantity only when
        /// bOnlyCheckAvailability is false. Each result is written through its ref parameter, and a
        /// result that is skipped keeps its incoming value.
        /// </summary>
        private void ResultingInventoryQuantity(int lngItemID, int lngWarehouseID, int lngBinID, int lStockTypeID, double dblQuantity, double dblDBAllocated, ref double dblRemainingQuantity, ref double dblRemainingAvailability, bool bOnlyCheckAvailability)
        {
            double curQuantity = 0;
            double curAvaialble = 0;

			//'Get standard quantity
			if (lStockTypeID == 1)
			{
				// For example, StandardQty 20 and allocations totalling 15 give 5. A move of -8
				// with DBAllocated 4 then leaves 5 - 8 + 4 = 1.
				curAvaialble = DG.DB.Connection.GetSingleDBValueNZDouble("StandardQty - (Allocated + TransferAllocated + PendingAllocated)", "ICItemWarehouses", "ItemID = " + lngItemID.ToString() + " And WarehouseID = " + lngWarehouseID.ToString());
				dblRemainingAvailability = curAvaialble + dblQuantity + dblDBAllocated;
			}

			if (!bOnlyCheckAvailability)
			{
                //'Get current qty
                curQuantity = DG.DB.Connection.GetSingleDBValueNZDouble("Quantity", "ICInventory", "ItemID = " + lngItemID.ToString() + " And BinID = " + lngBinID.ToString());
				// Quantity is read per item and bin, whereas availability above is read per item
				// and warehouse.
				dblRemainingQuantity = curQuantity + dblQuantity;
			}
        }
		/// <summary>
		/// Validate prospective Service Reports
		/// </summary>
        public bool ValidateServiceReports(CoSCWorkOrder objWO, out string messageText, out int messageType)
        {
            bool bOk = false;

            messageType = 0;
            messageText = string.Empty;

			clsICValidateMoves oMoves = null;
			clsICValidateMove oMove = null;
            CoICDetailBin objVerifyBin = null; 

            oMoves = new clsICValidateMoves();

            // Only calls whose TempStatus is "OKB" contribute material moves.
            for (int iX = 0; iX < objWO.Calls.Count; iX++)
            {
                if (objWO.Calls[iX].TempStatus == "OKB")
                {
                    for (int iC = 0; iC < objWO.Calls[iX].Report.Materials.Count; iC++)
                    {
                        for (int iB = 0; iB < objWO.Calls[iX].Report.Materials[iC].Bins.Count; iB++)
                        {
							oMove = new clsICValidateMove();
                            objVerifyBin = objWO.Calls[iX].Report.Materials[iC].Bins[iB];
							oMove.ItemID = objWO.Calls[iX].Report.Materials[iC].ItemID;
                            // ItemDesc is set only when the item code is non-empty, so messages
                            // for items without a code use whatever default clsICValidateMove
                            // holds.
                            if(objWO.Calls[iX].Report.Materials[iC].Item != "")
                            {
                                oMove.ItemDesc = objWO.Calls[iX].Report.Materials[iC].Item + " : " + objWO.Calls[iX].Report.Materials[iC].ItemDesc;
                            }
							oMove.SerialNumber = objWO.Calls[iX].Report.Materials[iC].SerialNumber;
							oMove.DBAllocated = objVerifyBin.DBAllocated;
							// Bin quantities are negated to represent withdrawals and scaled by
							// ConvFactor only when it exceeds 1. For example, 3 units at a factor
							// of 12 become -36, while a factor of 0.5 leaves -3.
							oMove.Quantity = -objVerifyBin.Quantity;
							if (objVerifyBin.ConvFactor > 1)
							{
								oMove.Quantity = oMove.Quantity * objVerifyBin.ConvFactor;
							}
							oMove.WarehouseID = objVerifyBin.WarehouseID;
							oMove.WarehouseDesc = objVerifyBin.WarehouseDesc;
							oMove.BinID = objVerifyBin.BinID;
							oMove.BinDesc = objVerifyBin.BinDesc;
							oMove.StockTypeID = objVerifyBin.StockTypeID;
							oMoves.Add(ref oMove);
							objVerifyBin = null;
							oMove = null;
                        }
                    }
                }
            }

            messageText = "";
            //to verify that serial numbers belong to their bins
            //since last addition with purchase receipts does not have serial number assigned to the bins they belong
            bOk = CheckInventory(oMoves, out messageText, out messageType, true);
            oMoves = null;

            return bOk;
        }

		/// <summary>
		/// Validate prospective Sales Ship
		/// </summary>
        public bool ValidateSalesShipment(CoSOShip oShip, out string messageText, out int messageType)
        {
            bool bOk = false;

            messageType = 0;
            messageText = string.Empty;

			clsICValidateMoves oMoves = null;
			clsICValidateMove oMove = null;
			CoICDetailBin objVerifyBin = null;

            oMoves = new clsICValidateMoves();

            for (int iX = 0; iX < oShip.Details.Count; iX++)
            {
				// Return lines are skipped, so only shipped quantities are checked.
				if (!oShip.Details[iX].IsReturn)
				{
				    for (int iB = 0; iB < oShip.Details[iX].ShipBins.Count; iB++)
                    {
						oMove = new clsICValidateMove();
						objVerifyBin = oShip.Details[iX].ShipBins[iB];
						oMove.ItemID = oShip.Details[iX].ItemID;
                        if(oShip.Details[iX].Item != "")
                        {
                        	oMove.ItemDesc = oShip.Details[iX].Item + " : " + oShip.Details[iX].ItemDesc;
                        }
						oMove.SerialNumber = oShip.Details[iX].SerialNumber;
						oMove.DBAllocated = objVerifyBin.DBAllocated;
						oMove.Quantity = -objVerifyBin.Quantity;
						if (objVerifyBin.ConvFactor > 1)
						{
							oMove.Quantity = oMove.Quantity * objVerifyBin.ConvFactor;
						}
						oMove.WarehouseID = objVerifyBin.WarehouseID;
						oMove.WarehouseDesc = objVerifyBin.WarehouseDesc;
						oMove.BinID = objVerifyBin.BinID;
						oMove.BinDesc = objVerifyBin.BinDesc;
						oMove.StockTypeID = objVerifyBin.StockTypeID;
						oMoves.Add(ref oMove);
						objVerifyBin = null;
						oMove = null;
                    }
				}
            }

            messageText = "";
            // Serial numbers are verified against their bins for shipments as well.
            bOk = CheckInventory(oMoves, out messageText, out messageType, true);
            oMoves = null;

            return bOk;
        }

		/// <summary>
		/// Validate prospective Sales Fulfill
		/// </summary>
        public bool ValidateSalesFulfillment(CoSOFulfill objFulfill, out string messageText, out int messageType)
        {
            bool bOk = false;

			clsICValidateMove oMove = null;
			CoICDetailBin objVerifyBin = null;


			clsICValidateMoves oMoves = new clsICValidateMoves();

            for (int iX = 0; iX < objFulfill.Details.Count; iX++)
            {
                for (int iB = 0; iB < objFulfill.Details[iX].Bins.Count; iB++)
                {
					oMove = new clsICValidateMove();
					objVerifyBin = objFulfill.Details[iX].Bins[iB];
					oMove.ItemID = objFulfill.Details[iX].ItemID;
                    if (objFulfill.Details[iX].Item != "")
                    {
                        oMove.ItemDesc = objFulfill.Details[iX].Item + " : " + objFulfill.Details[iX].ItemDesc;
                    }
					oMove.SerialNumber = objFulfill.Details[iX].SerialNumber;
					// DBAllocated is carried only for lines tied to a sales order (SOID > 0);
					// otherwise it stays at the move's default.
					if (objFulfill.Details[iX].SOID > 0)
                    {
						oMove.DBAllocated = objVerifyBin.DBAllocated;
                    };
					oMove.Quantity = -objVerifyBin.Quantity;
					if (objVerifyBin.ConvFactor > 1)
					{
						oMove.Quantity = oMove.Quantity * objVerifyBin.ConvFactor;
					}
					oMove.WarehouseID = objVerifyBin.WarehouseID;
					oMove.WarehouseDesc = objVerifyBin.WarehouseDesc;
					oMove.BinID = objVerifyBin.BinID;
					oMove.BinDesc = objVerifyBin.BinDesc;
					oMove.StockTypeID = objVerifyBin.StockTypeID;
					oMoves.Add(ref oMove);
					objVerifyBin = null;
					oMove = null;
                }
            }

            // Calls the overload without serial-number verification.
            bOk = CheckInventory(oMoves, out messageText, out messageType);
            oMoves = null;

            return bOk;
        }
    }
}
