using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
	#region CoSCEqWarrantyConsumer
    ///<summary>This class will hold the available and used quantities of a given
    ///warranty group for each part. This is used by the equipment warranty,
    ///so they can count up the usages of an item group etc.</summary>
    [ProgId("CoSCEqWarrantyConsumer_NET.CoSCEqWarrantyConsumer")]
	public class CoSCEqWarrantyConsumer : ICoCollectable
	{
		private const string ME_NAME = "CoSCEqWarrantyConsumer";

		private int _lTransactionWarrantyGroupID = 0;
		private int _lAvailable = 0;
		private int _lUsed = 0;
		// Private item id because we only want to use it internally.
		private int _lItemID = 0;

		#region Properties

		/// <summary>
		/// The warranty group of the item on the warranty consumer.
		/// </summary>
		/// <returns>This is the unique key to the warranty group of the item specified.</returns>
		public int TransactionWarrantyGroupID
		{
			get { return _lTransactionWarrantyGroupID; }
		}
		#endregion Properties
		#region Functions

		/// <summary>
		/// This function is used to check if there are still some warranty 
		/// items availalbe.
		/// </summary>
		/// <returns>
		/// Return the number of warranty items still available.
		/// </returns>
		public int Available()
		{
			// This can go negative, because AddUsed does not cap at the available quantity.
			// Example: with 5 available, AddUsed(2) and then AddUsed(4) give -1.
			return _lAvailable - _lUsed;
		}

		/// <summary>
		/// This subroutine is used to increase the warranty items used.
		/// </summary>
		/// <param name="lQuantity">The quantity to add to the used warranty items.</param>
        public void AddUsed(int lQuantity)
        {
            // A negative quantity lowers the used count.
            _lUsed += lQuantity;
        }

        public void Init(CoICTransactionWarrantyGroup oTransactionWarrantyGroup)
        {
            // Store the items available from the file.
            _lAvailable = oTransactionWarrantyGroup.QuantityAvaliable;
            _lTransactionWarrantyGroupID = oTransactionWarrantyGroup.TransactionWarrantyGroupID;
            _lItemID = oTransactionWarrantyGroup.ItemID;
            // The available quantity is a snapshot taken here, and re-initializing resets the used
            // count; later changes to the group are not seen.
            _lUsed = 0;
        }

        public CoSCEqWarrantyConsumer()
        {
        }
        ~CoSCEqWarrantyConsumer()
        {
        }
        #endregion Functions
    }
    #endregion CoSCEqWarrantyConsumer

}
