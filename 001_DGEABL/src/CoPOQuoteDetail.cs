using System;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	/// <summary>
    /// A specific Quote Detail.
	/// </summary>
	/// <remarks>
	/// Internal Details:
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user
	/// </remarks>
	[ProgId("CoPOQuoteDetail_NET.CoPOQuoteDetail")]
	public class CoPOQuoteDetail : CoItemDetailBase
    {
        /// <summary>
		/// Items
		/// </summary>
        public string Item { get; set; } = string.Empty;
        /// <summary>
        /// Only the setter is overridden; the value is cut to 4 characters, so "EACH5" is stored as
        /// "EACH". A null value throws.
        /// </summary>
        public override string UM
        {
            set
            { _strUM = value.Substring(0, Math.Min(value.Length, 4)); }
        }
        // <summary>
        // No Bins as of yet
        // </summary>
        public override CoICDetailBins Bins
        {
            // Quote lines have no bins, so both accessors throw; code that walks base-class
            // details must not touch Bins here.
            get
            {
                throw new System.NotImplementedException("Bins is not implemented.");
            }
            set
            {
                throw new System.NotImplementedException("Bins is not implemented.");
            }
        }

    }
}
