/*
 * Represents one quote line on top of CoSalesItemDetail. It adds a return code, return remarks, a
 * cost-override flag and an item code read by CoSOQuote.Load.
 */
using System;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOQuoteDetail_NET.CoSOQuoteDetail")]
	public class CoSOQuoteDetail : CoSalesItemDetail, ICoCollectable
	{
		private const string ME_NAME = "CoSOQuoteDetail";

		private int _lReturnCodeID;

		private string _strReturnRemarks = string.Empty;

		private bool _bOverriddenCost;

        /// <summary>
        /// Quote lines carry no bins: both reading and writing throw.
        /// </summary>
        public override CoICDetailBins Bins
        {
            get
            {
                throw new NotImplementedException("Bins is not implemented.");
            }

            set
            {
                throw new NotImplementedException("Bins is not implemented.");
            }
        }

        /// <summary>
        /// A quote line never reports a canceled quantity.
        /// </summary>
        public double Canceled => 0.0;

        public int ReturnCodeID
		{
			get
			{
				return _lReturnCodeID;
			}

			set
			{
				_lReturnCodeID = value;
			}
		}

		public string ReturnRemarks
		{
			get
			{
				return _strReturnRemarks;
			}

			set
			{
				_strReturnRemarks = value;
			}
		}
        public bool OverriddenCost
        {
            get
            {
                return _bOverriddenCost;
            }

            set
            {
                _bOverriddenCost = value;
            }
        }

        public string Item { get; set; } = string.Empty;

        /// <summary>
        /// Sets inherited flags so GL IDs are refreshed on save and the line is billed. StockTypeID
        /// starts at 1 until Load overwrites it.
        /// </summary>
        public CoSOQuoteDetail()
		{
			_bRefreshGLIDsOnSave = true;
			_bToBill = true;
			StockTypeID = 1;
		}

		~CoSOQuoteDetail()
		{
			Dispose();
		}

		/// <summary>
		/// Hides rather than overrides the base Dispose, so a call through a CoSalesItemDetail
		/// reference runs the base version. This one drops the price manager and warehouse
		/// references and disposes the item.
		/// </summary>
		public new void Dispose()
		{
			_oICPriceManager = null;
			_oItemWarehouse = null;
            
			if (_oItem != null)
			{
				_oItem.Dispose();
				_oItem = null;
			}
		}
    }
}
