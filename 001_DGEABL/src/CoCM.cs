using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL {

	/// <summary>
	/// The root CRM business object.
	/// </summary>
	[ProgId("CoCM_NET.CoCM")]
	public class CoCM {

		#region "Variables"

		private CoCMActivities? _objActivities;
		private const string ME_NAME = "CoCM";

		#endregion

		/// <summary>
		/// Creates a new object of type CoCMActivities.
		/// </summary>
		public CoCMActivities Activities {
			get {
				// The activities object is created on first access and then reused, so every
				// caller of this CoCM shares one instance.
				return _objActivities ??= new();
			}
		}

		/// <summary>
		/// Creates a new object of type CoCMContact.
		/// </summary>
		/// <returns></returns>
		public CoCMContact CreateContact() {
			return new CoCMContact();
		}

		/// <summary>
		/// Deletes a CoCMContact.
		/// </summary>
		/// <param name="lContactID">The Contact ID.</param>
		public void DeleteContact(int lContactID) {
			CoCMContact objContact = null;

			// A fresh contact object is built only to run its Delete. No state from this CoCM is
			// passed to it.
			objContact = CreateContact();
			objContact.Delete(lContactID);
			objContact = null;
		}

		/// <summary>
		/// Creates a new object of type CoCMCategory.
		/// </summary>
		/// <returns></returns>
		public CoCMCategory CreateCategory() {
			return new CoCMCategory();
		}

		/// <summary>
		/// Deletes a CoCMCategory.
		/// </summary>
		/// <param name="lCategoryID">The Category ID.</param>
		public void DeleteCategory(int lCategoryID) {
			CoCMCategory objCategory = null;

			// The category is deleted the same way, through a new object that exists only for this
			// call.
			objCategory = CreateCategory();
			objCategory.Delete(lCategoryID);
			objCategory = null;
		}

		/// <summary>
		/// Creates a new object of type CoCMContactType.
		/// </summary>
		/// <returns></returns>
		public CoCMContactType CreateContactType() {
			return new CoCMContactType();
		}

		/// <summary>
		/// Deletes a CoCMContactType.
		/// </summary>
		/// <param name="lContactTypeID">The ContactType ID.</param>
		public void DeleteContactType(int lContactTypeID) {
			CoCMContactType objContactType = null;

			// Whatever rules the contact type's own Delete applies are the only rules applied
			// here.
			objContactType = CreateContactType();
			objContactType.Delete(lContactTypeID);
			objContactType = null;
		}

	}
}
