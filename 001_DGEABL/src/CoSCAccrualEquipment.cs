/*
 * Describes one piece of equipment under an accrual contract: its IDs, descriptive text, unearned
 * balance, base rate and amount, and base date range. Strings start empty and dates start at
 * Basic.DateNull, so unset values are never null. The ForGUI fields are separate display strings,
 * and nothing here derives them from the typed values.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.Utils;

// CoSCAccrualEquipment_NET.CoSCAccrualEquipment
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualEquipment_NET.CoSCAccrualEquipment")]
	public class CoSCAccrualEquipment : DG.Utils.ICoCollectable
	{
		#region Properties:
		public DB.currency BaseAmount { get; set; } = (DB.currency)0;
		public int EquipmentID { get; set; }

		public int SCContractDetailID { get; set; }

		public int DistCodeID { get; set; }

		public string EquipmentNumberForGUI { get; set; } = string.Empty;

		public string SerialNumber { get; set; } = string.Empty;

		public string ItemDesc { get; set; } = string.Empty;

		public string Make { get; set; } = string.Empty;

		public string Model { get; set; } = string.Empty;
		public DB.currency UnearnedBalance { get; set; } = (DB.currency)0;

		public DB.currency BaseRate { get; set; } = (DB.currency)0;

		public DateTime BaseFromDate { get; set; } = Basic.DateNull;

		public DateTime BaseToDate { get; set; } = Basic.DateNull;

		public string StartDateForGUI { get; set; } = string.Empty;

		public string EndDateForGUI { get; set; } = string.Empty;
		#endregion
	}
}
