/*
 * Holds one device type's values. CoTM writes every property except DeviceTypeID into its insert
 * and update statements, and UpdateDeviceType takes the row id as a separate argument.
 */
using System.Data.SqlClient;
using DG.Resources;
using DG.Utils;
using DG.DB;
namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTMDeviceType_NET.CoTMDeviceType")]
	public class CoTMDeviceType
	{
		public int DeviceTypeID { get; set; }

		public string Description { get; set; } = string.Empty;

		public string Address { get; set; } = string.Empty;

		public bool CheckMaxLength { get; set; }
		
		public bool CheckMaxSubjectLength { get; set; }

		public bool CheckMaxMessageLength { get; set; }

		public int MaxSubjectLength { get; set; }

		public int MaxMessageLength { get; set; }

		public bool Active { get; set; }

	} // class CoTMDeviceType
}
