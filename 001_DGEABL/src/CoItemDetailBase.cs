using System;
using System.Collections.Generic;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Base for an order line that carries an item, quantities, local-currency display values and
	/// kit structure: a kit line holds its parts in KitComponents and each part points back through
	/// KitParent.
	/// </summary>
	public abstract class CoItemDetailBase : ICoCollectable
	{
		private int __lngItemID			= Basic.IDNull;
		protected string _strUM			= string.Empty;
		protected currency _curPrice	= 0;
		protected currency _curAmount	= 0;
		protected currency _cFreight	= 0;
		protected currency _curDisplayPrice = 0;
		protected currency _curDisplayAmount = 0;
		protected currency _curDisplayAmountUnDiscounted = 0;
		protected double _dDisplayDiscount = 0;
		protected bool _bPriceIsDirty	= false;
		protected double _dblQuantity		= 0;
		protected double _dblTempQuantity	= 0;
		protected string _strSerialNumber	= string.Empty;
		protected int _branchID			= Basic.IDNull;

		public string ItemDesc   { get; set; } = string.Empty;
		public string Description  { get; set; } = string.Empty;

		public int GLID { get; set; } = Basic.IDNull;
		public int DeptID { get; set; } = Basic.IDNull;
		public int BranchID { get; set; } = Basic.IDNull;
		public int DivisionID { get; set; } = Basic.IDNull;
		public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
		public int IntercompanyGLID { get; set; } = Basic.IDNull;
		public int StockTypeID { get; set; } = Basic.IDNull;
		public string PreventMessage { get; set; } = "";

		protected int _lngDetailID			= Basic.IDNull;
		protected CoICItem _oItem			= null;
		public abstract CoICDetailBins Bins { get; set; }

		protected virtual int _lngItemID { get { return this.__lngItemID; } set { this.__lngItemID = value; } }

		public double ConvFactor	 { get; set; }
		public double Discount		 { get; set; }
		public bool Stocked			 { get; set; }
		public bool InitializingObject { get; set; }

		public double BackOrdered	 { get; set; }
		public double Canceled		 { get; set; }
		public double Received		 { get; set; }
		public bool IsRTVReturn		 { get; set; }
		public bool ChildrenHaveRollupPricing { get; set; }

		public virtual string SerialNumber { get { return _strSerialNumber; } set { _strSerialNumber = value; } }
		/// <summary>
		/// Changing the item drops the cached item object, so Item_obj reloads for the new ID on
		/// its next read.
		/// </summary>
		public int ItemID { get { return this._lngItemID; } set { if (this._lngItemID != value) { this._oItem = null; } this._lngItemID = value; } }
		public int DetailID { get { return this._lngDetailID; } set { this._lngDetailID = value; } }

		/// <summary>
		/// Loaded once and cached. With no item ID this returns an empty CoICItem, not null.
		/// </summary>
		public CoICItem Item_obj {
			get {
				if (this._oItem == null) {
					CoIC oIC = new CoIC();
					_oItem = new CoICItem();
					if (this._lngItemID != Basic.IDNull) {
						_oItem = oIC.Items[this._lngItemID];
					}
					oIC = null;
				}
				return _oItem;
			}
		}

		public virtual string UM { get { return _strUM; } set { _strUM = value; } }

		/// <summary>
		/// The dirty flag is only raised, never cleared here, and only when the new price differs
		/// from the current one.
		/// </summary>
		public currency Price {
			get { return _curPrice; }
			set {
				currency newValue = value;

				if (newValue != this._curPrice) {
					this._bPriceIsDirty = true;
				}

				_curPrice = newValue;
			}
		}

		/// <summary>
		/// Distrbutes the user's desired price of a kit on a sales order across the prices of the kit's components, so that
		/// </summary>
		/// <returns>The amount not distributed across the kit's components, based on weightings (only occurs if less than 1/2 cent) - used by hacks for serial costing kits</returns>
		public currency DistributePriceToKitComponents(currency cNewKitPrice, double dblDiscount) {
			// Spreads the kit price over the parts by weight. It returns what rounding left over,
			// which CalculateNewKitPurchasePrice stores as the kit line's own Price.
			CoItemDetailBase oDetail;
			// When the kit discount is tracked, the price stays on the kit line and is not spread,
			// so nothing is left over.
			if (TrackKitDiscount) {
				return 0;
			}
			
			DisplayPrice = cNewKitPrice;
			// Calculate the price of the components, given the new price of the kit
			currency newKitPrice = Numeric.RoundCurrency(DisplayPrice * (1 - dblDiscount));
			
			// Check the total of the new prices of the components and compare to the kit price
			double dblKitCompsTotal = 0;
			oDetail = null;
			// Part prices are rounded to as many decimals as the kit price carries, at least cents.
			int roundPrecision = Numeric.GetDecimalPrecision(DisplayPrice, 2);
			// A fulfil line prices its unsplit details and then copies those prices onto the
			// matching kit parts. Any other line prices its kit parts directly.
			if (!(this is CoSOFulfillDetail)) {
				for (int i = 0; i < this.KitComponents.Count; i++) {
					oDetail = (CoItemDetailBase)(this.KitComponents[i]);

					if (oDetail.KitComponentQuantity != 0) {
						// Unit price = weight share of the kit total / quantity per kit. With
						// total 100.00, weighting 0.3 and quantity 4, the unit price is 7.50.
						// Parts with zero quantity are skipped, so this division never runs on
						// zero.
						oDetail.Price = Math.Round((oDetail.KitComponentWeighting * newKitPrice) / oDetail.KitComponentQuantity, roundPrecision);
						dblKitCompsTotal += Numeric.RoundCurrency(oDetail.Price * oDetail.KitComponentQuantity);
					}
				}
			} else if (((CoSOFulfillDetail)this).UnSplitDetails != null) {
				for (int i = 0; i < ((CoSOFulfillDetail)this).UnSplitDetails.Count; i++) {
					oDetail = ((CoSOFulfillDetail)this).UnSplitDetails[i];

					if (oDetail.KitComponentQuantity != 0) {
						oDetail.Price = Math.Round((oDetail.KitComponentWeighting * newKitPrice) / oDetail.KitComponentQuantity, roundPrecision);
						dblKitCompsTotal += Numeric.RoundCurrency(oDetail.Price * oDetail.KitComponentQuantity);
					}
				}
				// Parts are matched to unsplit details by ComponentIdentifier, not by position,
				// because the two lists need not line up.
				int iSplitCompindex = Consts.INDEX_INVALID;
				for (int i = 0; i < this.KitComponents.Count; i++) {
					oDetail = (CoItemDetailBase)(this.KitComponents[i]);
					iSplitCompindex = ((CoSOFulfillDetail)this).UnSplitDetails.Find(delegate (CoSOFulfillDetail fd) {
						return ((CoSOFulfillDetail)oDetail).ComponentIdentifier == fd.ComponentIdentifier;
					});
					if (iSplitCompindex != Consts.INDEX_INVALID) {
						oDetail.Price = ((CoSOFulfillDetail)this).UnSplitDetails[iSplitCompindex].Price;
					}
				}			
			}
			
			// A positive value means the rounded parts add up to more than the kit price, and a
			// negative value means less.
			currency cPriceRemaining = dblKitCompsTotal - newKitPrice;
			currency cReturnVal = 0;
			if (cPriceRemaining != 0) {
				// There is an amount left over due to rounding
				// Determine the kit component with the highest price that can divided and bring the total in line
				int lMaxIndex = Consts.INDEX_INVALID;
				// The rounding gap goes to the highest-priced part whose share of the gap per unit
				// is a whole currency amount. For a 0.02 gap, a part of quantity 2 takes 0.01 off
				// each unit, but a part of quantity 3 cannot take it.
				currency curMaxPrice = 0;
				currency cRemainingPricePer = 0;

				
				if (!(this is CoSOFulfillDetail)) {
					for (int i = 0; i < this.KitComponents.Count; i++) {
						oDetail = (CoItemDetailBase)(this.KitComponents[i]);

						// Zero-quantity parts are skipped, so the division never runs on zero.
						if (oDetail.KitComponentQuantity == 0) continue;
						cRemainingPricePer = cPriceRemaining / oDetail.KitComponentQuantity;
						if (oDetail.Price > curMaxPrice && Numeric.RoundCurrency((currency)cRemainingPricePer) == cRemainingPricePer) {
							lMaxIndex = i;
							curMaxPrice = oDetail.Price;
						}
						oDetail = null;
					}

					if (lMaxIndex != Consts.INDEX_INVALID) {
						cRemainingPricePer = cPriceRemaining / this.KitComponents[lMaxIndex].KitComponentQuantity;
						this.KitComponents[lMaxIndex].Price -= cRemainingPricePer;
					} else {
						// Store and return the amount that could not be distributed due to rounding
						cReturnVal = -(cPriceRemaining * (1 + dblDiscount));
					}
				} else if (((CoSOFulfillDetail)this).UnSplitDetails != null) {
					for (int i = 0; i < ((CoSOFulfillDetail)this).UnSplitDetails.Count; i++) {
						oDetail = ((CoSOFulfillDetail)this).UnSplitDetails[i];

						if (oDetail.KitComponentQuantity == 0) continue;
						cRemainingPricePer = cPriceRemaining / oDetail.KitComponentQuantity;
						if (oDetail.Price > curMaxPrice && Numeric.RoundCurrency((currency)cRemainingPricePer) == cRemainingPricePer) {
							lMaxIndex = i;
							curMaxPrice = oDetail.Price;
						}
						oDetail = null;
					}

					if (lMaxIndex != Consts.INDEX_INVALID) {
						cRemainingPricePer = cPriceRemaining / ((CoSOFulfillDetail)this).UnSplitDetails[lMaxIndex].KitComponentQuantity;
						oDetail = KitComponents.Find(delegate (CoItemDetailBase fd) {
							return ((CoSOFulfillDetail)this).UnSplitDetails[lMaxIndex].ComponentIdentifier == ((CoSOFulfillDetail)fd).ComponentIdentifier;
						});
						// The unsplit detail and its matching kit part both get the adjusted
						// price.
						oDetail.Price = (((CoSOFulfillDetail)this).UnSplitDetails[lMaxIndex].Price -= cRemainingPricePer);
					} else {
						// Store and return the amount that could not be distributed due to rounding
						cReturnVal = -(cPriceRemaining * (1 + dblDiscount));
					}
				}
			}
			
			return cReturnVal;
		}

		public double Quantity { get { return _dblQuantity; } set { _dblQuantity = value; TempQuantity = value; } }
		public virtual double TempQuantity { get { return this._dblTempQuantity; } set { this._dblTempQuantity = value; } }
		public currency Amount { get { return _curAmount; } set { _curAmount = value; } }
		public currency Freight { get { return _cFreight; } set { _cFreight = value; } }
		public virtual CoICItemWarehouse get_ItemWarehouse_obj() { throw new NotImplementedException("get_ItemWarehouse_obj not implemented on " + this.GetType().Name); }

		//
		// Display values are used to display information in local currency, and associate with a particular currency	
		//
		/// <summary>
		/// This property is the price of the item in the local currency, Amount / Quantity must equal
		/// </summary>
		public currency DisplayPrice { get { return _curDisplayPrice; } set { _curDisplayPrice = value; } }
		/// <summary>
		/// This property is the discounted amount of the item in the local currency
		/// </summary>
		public currency DisplayAmount { get { return _curDisplayAmount; } set { _curDisplayAmount = value; } }
		/// <summary>
		/// This property is the un-discounted amount of the item in the local currency	
		/// </summary>
		public currency DisplayAmountUnDiscounted { get { return _curDisplayAmountUnDiscounted; } set { _curDisplayAmountUnDiscounted = value; } }
		/// <summary>
		/// This property is the discount of the item, if one is calculated separately
		/// </summary>
		public double DisplayDiscount { get { return _dDisplayDiscount; } set { _dDisplayDiscount = value; } }


		/// <summary>
		/// This property is the quantity of the child record that comprises a kit that kit pricing is contained on
		/// </summary>
		public double KitComponentQuantity { get; set; }
		/// <summary>
		/// This property is the weighting percent of kit children that defines the parents pricing (range from 0.00000 - 100.0000)
		/// </summary>
		public double KitComponentWeighting { get; set; }
		/// <summary>
		/// True if kit discount is tracked, false otherwise
		/// </summary>
		public bool TrackKitDiscount { get; set; }
		/// <summary>
		/// This property defines the line number of the detail and all children
		/// </summary>
		string _strLineNumber = string.Empty;
		public string LineNumber {
			get { return _strLineNumber; }
			// Anything past 100 characters is cut off.
			set { _strLineNumber = (value.Length > 100 ? value.Remove(100) : value); }
		}
		/// <summary>
		/// This property defines the parents line number AND is the reference for the initial line number
		/// </summary>
		public string ParentLineNumber {
			get { if (KitParent != null) { return KitParent.LineNumber; } else { return string.Empty; } }
		}

		/// <summary>
		/// This property is the ID of the kit parent
		/// </summary>
		int _iParentKitID = Basic.IDNull;
		public int ParentKitID { get { return _iParentKitID; } set { _iParentKitID = value; } }
		/// <summary>
		/// This property is used to point to the parent kit when a child within a parent
		/// </summary>
		public CoItemDetailBase KitParent { get; set; }
		/// <summary>
		/// This property is a collection of kit component objects that define the users item(s) selected and their children
		/// </summary>
		public List<CoItemDetailBase> KitComponents = new List<CoItemDetailBase>();

		/// <summary>
		/// A line is a kit only when its item's MfgType is "SK"; reading this loads the item
		/// through Item_obj.
		/// </summary>
		public bool IsItemAKit { get { return Item_obj.MfgType == "SK"; } }
		public bool IsItemAKitComponent { get { return KitParent != null; } }

		/// <summary>
		/// This method calculates the new purchase price of a kit
		/// </summary>
		/// <param name="newKitPrice">New price of the kit</param>
		/// <param name="dblDiscount">The discount of the kit</param>
		public void CalculateNewKitPurchasePrice(currency newKitPrice, double dblDiscount) {
			if (this.DisplayPrice != newKitPrice || Discount != dblDiscount) {
				this.DisplayPrice = newKitPrice;
				if (TrackKitDiscount) {
					// With a tracked discount, the kit line keeps the discounted kit price minus
					// the rounded cost of its parts.
					this.Price = Numeric.RoundCurrency(newKitPrice * (1 - dblDiscount)) - this.KitComponentCosts;
				} else {
					Price = DistributePriceToKitComponents(newKitPrice, dblDiscount);
				}
			}
		}

		protected currency KitComponentCosts {
			get {
				currency cKitCost = 0;
				foreach (CoItemDetailBase oItemDetailBase in this.KitComponents) {
					cKitCost += Numeric.RoundCurrency(oItemDetailBase.Price * oItemDetailBase.KitComponentQuantity);
				}
				return cKitCost;
			}
		}

		/// <summary>
		/// This method sets a lines line number
		/// </summary>
		public void SetLineNumber() {
			if (KitParent != null) {
				// The suffix is the parent's current part count, so calling this right after
				// adding the part numbers parts 1, 2, 3 in the order they were added.
				LineNumber = ParentLineNumber + "." + (KitParent.KitComponents.Count).ToString();
			}
		}

		/// <summary>
		/// This method updates a kit and its children
		/// </summary>
		public virtual void UpdateKittingSubcomponentQuantities() {
			foreach (CoItemDetailBase oItemDetailBase in this.KitComponents) {
				// Each part's quantity and canceled quantity are multiples of the kit's, scaled by
				// the part quantity per kit.
				oItemDetailBase.Quantity = Quantity*oItemDetailBase.KitComponentQuantity;

				oItemDetailBase.Canceled = Canceled*oItemDetailBase.KitComponentQuantity;
				double blBinTotal = 0;
				double dblCanceledBinTotal = 0;
				if (oItemDetailBase.Bins.Count > 0) {
					for (int p = 0; p <= oItemDetailBase.Bins.Count - 1; p++) {
						CoICDetailBin newBin = oItemDetailBase.Bins[p];
						blBinTotal += newBin.Quantity;
						dblCanceledBinTotal += newBin.CanceledQty;
					}
					// The first bin takes up any difference so the bins add up to the line's
					// quantity and canceled quantity. The other bins stay as they are.
					oItemDetailBase.Bins[0].Quantity += oItemDetailBase.Quantity - blBinTotal;
					oItemDetailBase.Bins[0].CanceledQty += oItemDetailBase.Canceled - dblCanceledBinTotal;
				}
			}
		}

		#region BRANCHING
		public int SODBranchID { 
			get { 
				return _branchID; 
			} 
			set { 
				// Setting the ID also looks up and caches the branch name from GLBranches.
				SODBranchName = Connection.GetSingleDBValueNZString("BranchName", "GLBranches", string.Format("BranchID = {0}", value)); 
				_branchID = value; 
			} 
		}
		public string SODBranchName { get; set; }
		/// <summary>
		/// This method calculates and sets the branch ID
		/// </summary>
		public int CalculateBranchId(int contractID, int equipmentID, int headerID) {
			int returnValue = Basic.IDNull;
			if (!CoConnection.Instance.GL.Branches.get_ShowBranching())
				return returnValue;

			returnValue = headerID;
			if (contractID != DG.DB.Utils.Basic.IDNull && equipmentID != DG.DB.Utils.Basic.IDNull) {
				//In the scenario where both the Contract and the Equipment is provided attempt to find the branch from Contract Detail
				int branchFromContractAndEquipment = Connection.GetSingleDBValueNZInt(string.Format(@"
					SELECT cd.BranchID
					FROM SCContracts c
						LEFT JOIN SCContractDetails cd ON c.ContractID = cd.ContractID
					LEFT JOIN SCEquipments e ON cd.EquipmentID = e.EquipmentID
					WHERE c.ContractID = {0} AND e.EquipmentID = {1}", contractID, equipmentID));
				// When contract and equipment are both given, a branch found by the lookup replaces
				// the header branch.
				if (branchFromContractAndEquipment != 0)
					returnValue = branchFromContractAndEquipment;
			} else if (contractID != DG.DB.Utils.Basic.IDNull) {
				//In the scenario where only the Contract is provided attempt to get the branch from the contract
				returnValue = Connection.GetSingleDBValueNZInt("BranchID", "SCContracts", string.Format("ContractID = {0}", contractID));
			} else if (equipmentID != DG.DB.Utils.Basic.IDNull) {
				//In the scenario where only the Equipment is provided attempt to get the branch from the Equipment
				returnValue = Connection.GetSingleDBValueNZInt("BranchID", "SCEquipments", string.Format("EquipmentID = {0}", equipmentID));
			}

			// Only assigns when the value changes, because each set runs a database lookup for the
			// branch name.
			if (this.SODBranchID != returnValue) {
				this.SODBranchID = returnValue;
			}

			return returnValue;
	}
	#endregion
	}
}
