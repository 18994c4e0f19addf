/*
 * Keeps the ordered distribution lines for one overage type. Load reads every detail row for a
 * type ID and adds each one through Add. Add sets the line's Parent to this collection and marks
 * the collection dirty. A true dirty flag is passed up to the owning CoSCContractOvgDistCode,
 * whose Save calls DeleteGroup and then saves each line in index order.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
	[ProgId("CoSCContractOvgTypeDists_NET.CoSCContractOvgTypeDists")]
	public class CoSCContractOvgDists
	{

		// --- Data Dictionary ---

		private CoCollection<CoSCContractOvgDist> _m_col;
		private bool _bIsDirty;

		private CoSCContractOvgDistCode _oParent;

		// class name for error handler
		private const string ME_NAME = "CoSCContractOvgTypeDists";

		// * _col - CoCollection<CoSCContractOvgDist> *
		private CoCollection<CoSCContractOvgDist> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractOvgDist>();
				}

				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}

		// * Parent (for Save method)
		public CoSCContractOvgDistCode Parent
		{
			set
			{
				_oParent = value;

				// If changes were made before attaching, the parent is told at once.
				if (IsDirty)
					_oParent.SetIsDirty(true);
			}
		}

		// * Count - Integer *
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		// * IsDirty - Boolean *
		public bool IsDirty
		{
			get
			{
				return _bIsDirty;
			}
			set
			{
				_bIsDirty = value;

				// if dirty, set parent's dirty flag
				if (value && _oParent != null)
					_oParent.SetIsDirty(true);

			}
		}


		// * Load - Void *
		public void Load(ref int lContractOvgTypeID)
		{
			Command oCmd = null;
			Results oRes = null;

			try
			{
				CoSCContractOvgDist oGLDist = null;

				oCmd = new Command();
				oCmd.SetProcedure("SC_ContractOverageTypeDetails_Load", 1);
				oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);

				if (Connection.ExecuteCommandWithRs(oCmd, out oRes))
				{
					while (oRes.HasMoreRecords())
					{
						oGLDist = new CoSCContractOvgDist();
						oGLDist.ContractOvgTypeID = lContractOvgTypeID;
						// The stored DetailID is loaded, but the owning code's Save renumbers it
						// by position before writing.
						oGLDist.DetailID = oRes.FieldValueInt("ContractOverageTypeDetailID");
						oGLDist.Description = oRes.FieldValueString("Description");
						oGLDist.BillingGLID = oRes.FieldValueInt("BillingGLID");
						oGLDist.BillingAcctNumber = oRes.FieldValueString("AccountNumber");
						oGLDist.BillingAcctName = oRes.FieldValueString("AccountName");

						oGLDist.BillingDeptID = oRes.NZFieldValueInt("BillingDeptID");
						oGLDist.BillingDeptNumber = oRes.NZFieldValueString("DeptNumber");
						oGLDist.BillingDeptName = oRes.NZFieldValueString("DeptName");

						oGLDist.Distribution = oRes.FieldValueDouble("Distribution");
						oGLDist.DistributionMethodID = oRes.FieldValueInt("DistributionMethodID");
						oGLDist.TaxFlagID = oRes.FieldValueInt("TaxFlagID");
						oGLDist.TaxFlag = oRes.FieldValueInt("TaxFlag");

						Add(oGLDist);

						// Add marks the collection dirty, so the flag is reset after each row; a
						// fresh load therefore counts as unchanged.
						IsDirty = false;

						oGLDist = null;
						oRes.MoveNext();
					}
				}

				Connection.CloseResults(oRes);
				oCmd = null;
			}
			catch (Exception ex)
			{
				// Results are closed on the error path as well, before the exception is wrapped
				// and thrown again.
				Connection.CloseResults(oRes);
				oCmd = null;

				throw (Exceptions.Utils.ReissuedException(ex));
			}
		}


		// * Item - CoSCContractOvgDist: *
		public CoSCContractOvgDist this[int i]
		{
			get
			{
				// The owning code's Save reads the lines with indexes 0 to Count-1.
				return _col[i];
			}
		}

		// * Add - Integer or CoSCContractOvgDist: *
		public int Add(CoSCContractOvgDist detail)
		{			
			int lRetVal = 0;

			this._col.Add(detail);
			// Returns the count after adding; for example, adding a third line returns 3.
			lRetVal = _col.Count;

			// set the parent
			detail.Parent = this;

			IsDirty = true;

			return lRetVal;
		}

		// * Remove - Void *
		public void Remove(object vIndex)
		{

			// vIndex is converted with Convert.ToInt32, so a boxed number or a numeric string is
			// accepted.
			_col.Remove(Convert.ToInt32(vIndex));

			IsDirty = true;

		}

		// * Clear - Void *
		public void Clear()
		{			
			// Unlike Add and Remove, Clear leaves IsDirty unchanged.
			this._col.Clear();
		}


		// * DeleteGroup - Void * 
		public void DeleteGroup(ref int lContractOvgTypeID)
		{
			// Called by the owning code's Save before it reinserts every line in the collection.
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractOverageTypeDetails_Delete", 2);
			oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);
			oCmd.AddID("@vi_ContractOverageTypeDetailID", -1);

			Connection.ExecuteCommand(oCmd);
		}


	}
}
