/*
 * Plain data holder for one device: a description, an identification, a device type id and its
 * description, and a default flag. It implements ICoCollectable and is the item type that
 * CoTMDevices stores.
 */
using System.Data.SqlClient;
using DG.Resources;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoTMDevice_NET.CoTMDevice")]
	public class CoTMDevice: DG.Utils.ICoCollectable
	{
		public bool DefaultDevice { get; set; }

		public string Description { get; set; } = string.Empty;

		public int DeviceTypeID { get; set; }

		public string Identification { get; set; } = string.Empty;

		public string DeviceTypeDescription { get; set; } = string.Empty;
	} // class CoTMDevice
}
