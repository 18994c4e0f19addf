/*
 * Holds one overage distribution line, which is a billing GL account and department split with
 * distribution and tax settings. The members used in Save but not declared here come from
 * CoSCContractGLDistParent. Setting IsDirty passes the flag to the owning CoSCContractOvgDists,
 * which is attached by that collection's Add. Save inserts this single line as a detail row under
 * the overage type ID it is given. It relies on the caller to set DetailID and to have removed the
 * old rows first.
 */
using System;
using System.Runtime.InteropServices;


using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;

using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("CoSCContractOvgTypeDist_NET.CoSCContractOvgTypeDist")]
	public class CoSCContractOvgDist : CoSCContractGLDistParent, ICoCollectable
	{
		#region *** Data Dictionary ***

		public int ContractOvgTypeID;
		public int DistributionMethodID;

		private int _lContractOverageTypeDetailID;
		private bool _bIsDirty;

		/// <summary>
		/// Cached per instance; it is created and loaded only on the first read of
		/// AcctProtection_DistributionGLID and reused afterwards.
		/// </summary>
		private CoGLAcctProtection _objAcctProtection_BillingGLID = null;

		private CoSCContractOvgDists _oParent;

		// class name for error handler
		private const string ME_NAME = "CoSCContractOvgTypeDist";
		#endregion

		#region *** Properties ***

		// *** Parent (for Save method) ***
		public CoSCContractOvgDists Parent
		{
			set
			{
				_oParent = value;
			}
		}

		// *** AcctProtection_BillingGLID ***
		public override CoGLAcctProtection AcctProtection_DistributionGLID
		{
			get
			{
				if (_objAcctProtection_BillingGLID == null)
				{
					_objAcctProtection_BillingGLID = new CoGLAcctProtection();
					_objAcctProtection_BillingGLID.Load("SCContractCodeOverages", "BillingGLID");
				}

				return _objAcctProtection_BillingGLID;
			}
		}

		

		public int DetailID
		{
			// *** DetailID ***
			get
			{
				return _lContractOverageTypeDetailID;
			}
			set
			{
				_lContractOverageTypeDetailID = value;
			}
		}

		public bool IsDirty
		{
			// *** IsDirty ***
			get
			{
				return _bIsDirty;

			}
			set
			{
				// Both true and false are forwarded, so clearing one line's flag also clears the
				// whole collection's flag.
				_bIsDirty = value;

				// pass to parent
				if (_oParent != null)
					_oParent.IsDirty = value;
			}

		}


		#endregion

		#region *** Public Methods ***

		// * Save - Void *
		public void Save(ref int lContractOvgTypeID)
		{
			Command oCmd = null;
			string sMessage = string.Empty;

			oCmd = new Command();
			// The count given matches the ten parameters added below.
			oCmd.SetProcedure("SC_ContractOverageTypeDetails_Insert", 10);
			oCmd.AddID("@vi_ContractOverageTypeDetailID", this.DetailID);
			// Passed by reference but only read here, so the caller's ID is never changed.
			oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);
			oCmd.AddString("@vs_Description", this.Description, 64);
			oCmd.AddID("@vi_BillingGLID", this.BillingGLID);
			oCmd.AddZNID("@vi_BillingDeptID", this.BillingDeptID);
			oCmd.AddDouble("@vf_Distribution", this.Distribution);
			oCmd.AddID("@vi_DistributionMethodID", this.DistributionMethodID);
			oCmd.AddInt("@vi_TaxFlagID", this.TaxFlagID);
			oCmd.AddInt("@vi_TaxFlag", this.TaxFlag);
			oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);

			Connection.ExecuteCommand(oCmd);

			oCmd = null;
		}
		#endregion
	}
}
