using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	// <summary>
	// POQReceiptDetail.
	// </summary>
	// <remarks>
	// Internal Details :
	// Methods of interfacing to this object; VBA references, other
	// direct references, Lists POQReceiptDetails
	// External Inputs: Description and purpose of inputs from other
	// objects, forms and user
	// External Outputs: Description and purpose of outputs to other
	// objects, forms and user
	// </remarks>
	[ProgId("CoPOQReceiptDetail_NET.CoPOQReceiptDetail")]
    public class CoPOQReceiptDetail : DG.Utils.ICoCollectable
    {
		private const string ME_NAME = "CoPOQReceiptDetail";
        private int _lItemID;
        private int _iQty;
        private bool _bSerialized;
        /// <summary>
        /// Created only when SerialNumbers is first read.
        /// </summary>
        private System.Collections.Generic.List<string> _colSerialNumbers;

        // <summary>
        // Item ID
        // </summary>
        public int ItemID
        {
            set
            {
                _lItemID = value;
            }
            get
            {
                return _lItemID;
            }
        }
        // <summary>
        // Quantity
        // </summary>
        public int Qty
        {
            set
            {
                _iQty = value;
            }
            get
            {
                return _iQty;
            }
        }
        // <summary>
        //  <b>Deprecated</b>  - Use <see cref="SerialNumbers"/> instead.  
        // </summary>
        public bool Serialized
        {
            set
            {
                _bSerialized = value;
            }
            get
            {
                return _bSerialized;
            }
        }

        /// <summary>
        /// Contains one of more serial numbers if item is serialized.
        /// </summary>
        public System.Collections.Generic.List<string> SerialNumbers
        {
            // Lazy creation: callers can Add serial numbers without a null check.
            get
            {
                if (_colSerialNumbers == null)
                {
                    _colSerialNumbers = new System.Collections.Generic.List<string>();
                }
                return _colSerialNumbers;
            }
        }

        /// <summary>
        /// The finalizer only empties the list; it releases no database resources.
        /// </summary>
        ~CoPOQReceiptDetail()
        {
            if (_colSerialNumbers != null)
            {
                _colSerialNumbers.Clear();
            }
        }
	}
}
