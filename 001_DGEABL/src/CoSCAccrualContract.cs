/*
 * Holds the accrual data for one contract: base amounts, a base date range, and branch, job and
 * sales rep IDs. It also holds three child collections for distributions, equipment and meter
 * groups. The collections are created with the object, so they start empty rather than null. The
 * Create methods return new items that are not attached to anything; the caller fills each one and
 * adds it to the matching collection.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.EA.BL;
using DG.Utils;

// CoSCAccrualContract_NET.CoSCAccrualContract
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualContract_NET.CoSCAccrualContract")]
	public class CoSCAccrualContract : DG.Utils.ICoCollectable
	{
		#region Properties:
		public int ContractID { get; set; }
		public int BaseAccrualCycleID { get; set; }
		public DB.currency BaseAmount { get; set; } = (DB.currency)0;
		public DB.currency MGBaseAmount { get; set; } = (DB.currency)0;
		public DateTime BaseFromDate { get; set; } = Basic.DateNull;
		public DateTime BaseToDate { get; set; } = Basic.DateNull;
		public bool SumIndividualBaseRates { get; set; }

		public int BranchID { get; set; }

		public int JobID { get; set; }

		public int SalesRepID { get; set; }
		#endregion

		#region Objects:
		public CoSCAccrualDistributions Bases { get; set; } = new CoSCAccrualDistributions();
		public CoSCAccrualEquipments Equipments { get; set; } = new CoSCAccrualEquipments();
		public CoSCAccrualMeterGroups MeterGroups { get; set; } = new CoSCAccrualMeterGroups();
		#endregion

		#region Methods:
		/// <summary>
		/// Each call returns a fresh object, and MeterGroups stays unchanged until the caller adds
		/// it.
		/// </summary>
		public CoSCAccrualMeterGroup CreateAccrualMeterGroup()
		{
			return new CoSCAccrualMeterGroup();
		}
		public CoSCAccrualDistribution CreateAccrualDistribution()
		{
			return new CoSCAccrualDistribution();
		}
		public CoSCAccrualEquipment CreateAccrualEquipment()
		{
			return new CoSCAccrualEquipment();
		}
		#endregion
	}
}
