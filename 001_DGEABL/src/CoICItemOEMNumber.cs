using System;
using DG.DB;
using DG.Utils;



namespace DG.EA.BL
{
	/// <summary>
	/// Summary description for ICItemOEMNumber.
	/// </summary>
	public class CoICItemOEMNumber : ICoCollectable
	{
		
		/// <summary>
		/// The ID of the OEM Number.
		/// </summary>
        public int NumberID
        {
            get;
            set;
        }

		/// <summary>
		/// The ID of the Inventory item the OEM Number is for.
		/// </summary>
        public int ItemID
        {
            get;
            set;
		}

		/// <summary>
		/// The ID of the Vendor the OEM Number is for.
		/// </summary>
        public int VendorID
        {
            get;
            set;
        }

		/// <summary>
		/// The date the OEM Number was added.
		/// </summary>
        public DateTime DateAdded
        {
            get;
            set;
        }

		/// <summary>
		/// The OEM Number.
		/// </summary>
        public string Number
        {
            get;
            set;
		}

		/// <summary>
		/// Set the data for the returned object.
		/// </summary>
		/// <param name="rs"></param>
		/// <param name="lngItemID"></param>
		internal void InitData(Results rs, int lngItemID)
		{
			
            // Set before Load because the result rows carry no item ID column.
            ItemID = lngItemID;
			//load the data for this object
			Load(rs);
		}


		/// <summary>
		/// Loads an Inventory Item OEM Number detail
		/// </summary>
		/// <param name="rs">Results object containing the desired data</param>
		public void Load(Results rs) 
		{

			// A null result set resets every field to its empty value.
			if(rs != null)
			{
                NumberID = rs.FieldValueInt("MfgNumberID");
				VendorID = rs.NZFieldValueInt("VendorID");
				DateAdded = rs.NZFieldValueDateTime("DateAdded");
				Number = rs.FieldValueString("MfgNumber");
			}
			else
			{
                VendorID = 0;
                NumberID = 0;
				VendorID = 0;
				Number = "";
				DateAdded = DateTime.MinValue;
			}
		}

	}
}
