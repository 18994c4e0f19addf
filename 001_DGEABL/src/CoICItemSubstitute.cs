/*
 * Holds one substitute item for an item, with its ID, item code and description, read by Load from
 * the current Results record.
 */
namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemSubstitute_NET.CoICItemSubstitute")]
	public class CoICItemSubstitute : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoICItemSubstitute";

        public int SubstituteID { get; set; }
		public string Substitute { get; set; } = string.Empty;
		public string SubstituteDesc { get; set; } = string.Empty;

		/// <summary>
		/// The Item and Description columns go to Substitute and SubstituteDesc; a null row resets
		/// all three fields.
		/// </summary>
		public void Load(DG.DB.Results rs)
		{
			if (rs != null)
			{
				SubstituteID = rs.FieldValueInt("SubstituteID");
				Substitute = rs.FieldValueString("Item");
				SubstituteDesc = rs.FieldValueString("Description");
			}
			else
			{
				SubstituteID = 0;
				Substitute = "";
				SubstituteDesc = "";
			}
		}
	}
}
