using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL {

	/// <summary> 
	///     The CoSecuredObject class provides the structure for the Secured Object properties
	/// </summary>
	[ProgId("CoSecuredObject_NET.CoSecuredObject")]
	public class CoSecuredObject {
		/// <summary> 
		///     ID that is used, matches the ID in the Secure Links collection
		/// </summary>
		public string SecuredObjectID { get; set; } = string.Empty;

		/// <summary> 
		///     The name of the object
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary> 
		///     This property holds the Rights that the current user has.
		/// </summary>
		public int Rights { get; set; }
	}
}
