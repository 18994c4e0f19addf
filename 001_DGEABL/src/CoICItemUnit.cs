/*
 * Holds one unit of measure for an item, with its ID, text code, description and conversion
 * factor, read from the current Results record.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Resources;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoICItemUnit_NET.CoICItemUnit")]
	public class CoICItemUnit : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoICItemUnit";

		public int UMID { get; set; }
		public string TextID { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public double ConvFactor { get; set; }

		/// <summary>
		/// A null row leaves every field unchanged.
		/// </summary>
		public void Load(DG.DB.Results rs)
		{
			if (rs != null)
			{
				UMID = rs.FieldValueInt("UMID");
				TextID = rs.FieldValueString("TextID");
				Description = rs.FieldValueString("Description");
				ConvFactor = rs.FieldValueDouble("ConvFactor");
			}
		}
	}
}
