/*
 * Declares the option enumerations used by the contract class and saves the contract's overage
 * minimum details together with their meter groups. ContractOverageMinimumDetailsSave first
 * deletes whatever minimum details are stored for the contract. When a minimum type is set, it
 * saves each detail that has a positive amount and at least one meter group. For each saved detail
 * it calls ContractOverageMinimumMeterGroupsSave, which matches every included meter group against
 * the contract's live meter groups in _oContractMeterGroups before saving it. The two
 * distribution-code methods pass straight through to _distributionCodeService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using Utils = DG.DB.Utils.Basic;
using EnvCommon = DG.Environment.Common;
using Conn = DG.DB.Connection;
using WorkOrders = DG.EA.BL;
using DG.EA.BL.Interfaces;
using Microsoft.VisualBasic;
using DG.Utils;
using static DG.Utils.Consts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static Microsoft.VisualBasic.Interaction;

namespace DG.EA.BL
{
	public partial class CoSCContract : WorkOrders.ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
	{
		/// <summary>
		/// Numbering starts at 1, so Asset is 2 and UserDefined is 3, and 0 is not a member.
		/// </summary>
		public enum ContractOverageMinimumTypes
		{
			Contract = 1,	 	
			Asset,      
			UserDefined,
		}
         
		public enum enmRenewalTypes
		{
			OnlyNONRenewalSchedules = 0,
			OnlyRenewalSchedules = 1,
			/// <summary>
			/// -1 selects schedules of both kinds, while 0 and 1 each select one kind.
			/// </summary>
			AllShedules = -1
		}

		public enum enumBaseRatePeriodType
		{
			btNotSet = 0,
			btMonth = 1,
			btDay = 2,
		}

		public enum enumValidateAndSetForFinalBillingAndOrRenewalMode
		{
			enNotSet = 0,
			enRenewal = 1,
			enExpByCopyFinalizeForOvgBilling = 2,
			enEarlyExpirationIssueCredit = 3
		}

		/// <summary>A contract detail's ContractDetailTypeID.</summary>
		public static class enumDetailType
		{
			/// <summary>
			/// Both constants are taken from CONTRACTDETAILTYPES, so the numbers stay the same as
			/// that enumeration's values.
			/// </summary>
			public const int enBase = (int)CONTRACTDETAILTYPES.EQUIPMENT;
			public const int enSublease = (int)CONTRACTDETAILTYPES.SUBLEASE;
		}

		public enum enumContractType { enService = CONTRACTDETAILTYPES.EQUIPMENT }

		/// <summary>ExtendedTypeID: 3 and 4 bill the lease payment; 5 sums its sublease lines.</summary>
		public enum enumExtendedTypeID
		{
			etLease = CoSCContractExtendedTypes.Type.Lease,
			etLeaseRental = CoSCContractExtendedTypes.Type.MasterLease,
			etEasternAL = CoSCContractExtendedTypes.Type.PerExposureLease
		}

		public enum enumExtendedType
		{
			enPostSale = CoSCContractExtendedTypes.Type.Lease,
			enPreSalePostSale = CoSCContractExtendedTypes.Type.MasterLease
		}

		/// <summary>A rate schedule's CycleMethod: 1 takes the new rate from its begin date, 0 from the next cycle.</summary>
		public enum enumBaseBillingCycleMethodType { EnteredRate = 0, RateScheduleBilledThroughDate = 1 }

		/// <summary>BSARebillType: 2 rebills the unearned balance.</summary>
		public enum enumBSARebillTypeID { btUnearnedRateBalance = 2 }

		/// <summary>
		/// Replaces the stored minimum details for contractID with the valid entries in
		/// OverageMinimumDetails.
		/// </summary>
		void ContractOverageMinimumDetailsSave(
			CoCollection<CoSCContractOverageMinimumDetails> OverageMinimumDetails,
			int contractID)
		{
			var saveDeatil = new CoSCContractOverageMinimumDetails();
			// The delete runs before the minimum type is checked, so a MinimumTypeID of 0 or less
			// clears the stored details and writes nothing back.
			if (saveDeatil.IsDetailExists(contractID))
			{
				saveDeatil.DeleteMinimumDetails(contractID);
			}

			if (_oContractOverageMinimums.MinimumTypeID > 0)
			{
				// Entries with an amount of 0 or less, or with no meter groups, are dropped. For
				// example, amounts 50, 0 and 20, where the 20 has no groups, save only the 50.
				IEnumerable<CoSCContractOverageMinimumDetails> validDetails = OverageMinimumDetails
				.Where(omd => omd.Amount > 0
									&& omd.OverageMinimumMeterGroups.Count > 0);

				foreach (CoSCContractOverageMinimumDetails overageMinimumDetail in validDetails)
				{
					if (overageMinimumDetail.Amount > 0
									&& overageMinimumDetail.OverageMinimumMeterGroups.Count > 0)
					{
						overageMinimumDetail.ContractID = contractID;
						overageMinimumDetail.Save();
						// This runs after the detail's Save, so the meter groups receive the
						// DetailID the detail holds once it has been saved.
						ContractOverageMinimumMeterGroupsSave(overageMinimumDetail.OverageMinimumMeterGroups, overageMinimumDetail.DetailID, contractID);
					}
				}
			}
		}

		/// <summary>
		/// Saves the included, non-deleted meter groups of one detail, but only those that can be
		/// resolved to a contract meter group flagged ApplyToMinimumBilling.
		/// </summary>
		void ContractOverageMinimumMeterGroupsSave(CoCollection<CoSCContractOverageMinimumMeterGroups> OverageMinimumMeterGroups, int detailID, int contractID)
		{
			var v_items = OverageMinimumMeterGroups.Where(omg => !omg.IsDeleted && omg.IncludeInMinimumBilling);
			using (IEnumerator<CoSCContractOverageMinimumMeterGroups> enumerator = v_items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					CoSCContractOverageMinimumMeterGroups overageMeterGroup = enumerator.Current;
					// The first lookup is by ID and skips deleted groups and groups not applied to
					// minimum billing.
					CoSCContractMeterGroup meterGroup = _oContractMeterGroups.FirstOrDefault(cmg => cmg.ID == overageMeterGroup.MeterGroupID && !cmg.Deleted
						  && cmg.ApplyToMinimumBilling);

					// A row with no positive MeterGroupID is looked up again by name, and the ID
					// found is written back onto the row.
					if (overageMeterGroup.MeterGroupID <= 0)
					{
						meterGroup = _oContractMeterGroups.FirstOrDefault(cmg => cmg.ContractMeterGroup == overageMeterGroup.MeterGroupName && !cmg.Deleted && cmg.ApplyToMinimumBilling);
						if (meterGroup != null)
						{
							overageMeterGroup.MeterGroupID = meterGroup.ID;
						}
					}
					// A row that matches no qualifying contract meter group is skipped without
					// being saved.
					if (meterGroup != null && meterGroup.ApplyToMinimumBilling && overageMeterGroup.MeterGroupID > 0)
					{
						overageMeterGroup.DetailID = detailID;
						overageMeterGroup.ContractID = contractID;
						overageMeterGroup.Save();
					}
				}
			}
		}
		void ReplaceCustomDistributionCodeNames(string oldContractNumber, string newContractNumber)
		{
			_distributionCodeService.ReplaceDistributionCodeNames(oldContractNumber, newContractNumber);
		}

		/// <summary>
		/// Builds the name from ContractNumberPlaceHolder, and ReplaceCustomDistributionCodeNames
		/// can later swap one contract number for another.
		/// </summary>
		public string CreateCustomDistributionCodeName(enumCustomDistributionType eForType)
		{
			return _distributionCodeService.GenerateDistributionCode(eForType, ContractNumberPlaceHolder);
		}

	}

}
