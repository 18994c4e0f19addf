/*
 * Represents one meter slot of a formula template: the template it belongs to, the placeholder
 * position it fills (Sequence) and the meter type filling it. Load reads it by ID or from the
 * caller's current result-set row, Save inserts or updates it through stored procedures, and
 * MeterType loads the meter type on first access.
 */
using System;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoMTFormulaTemplateDetail_NET.CoMTFormulaTemplateDetail")]
	public class CoMTFormulaTemplateDetail : ICoCollectable
	{
		#region Declarations
		private const string ME_NAME = "CoMTFormulaTemplateDetail";
		private int _lID;
		private int _lFormulaTemplateID;
		private int _lSequence;
		private int _lMeterTypeID;
		private CoMTMeterType _oMeterType;
		#endregion

		#region Core Members
		public bool Load(int lFormulaTemplateDetailID, Results oRsIN)
		{
			Command oCmd = null;
			Results rs = null;

			// If we're given a negative ID, we're creating a new instance
			// of a detail.  We're done.
			if (lFormulaTemplateDetailID < 0)
			{
				// Negative IDs return false with no state touched, while zero still goes to the
				// database.
				return false;
			}

			// If we're passed a RecordSet, we don't have
			// to re-read the data.
			if (oRsIN != null)
			{
				// With a supplied result set, fields come from its current row, and the set is
				// neither advanced nor closed; the caller's loop owns both.
				rs = oRsIN;
			}
			else
			{
				oCmd = new Command();
				oCmd.SetProcedure("MT_FormulaTemplateDetails_Load", 1);
				oCmd.AddID("@vi_FormulaTemplateDetailID", lFormulaTemplateDetailID);

				// Error loading detail.  Return false.
				if (!Connection.ExecuteCommandWithRs(oCmd, out rs))
				{
					rs = null;
					return false;
				}

				oCmd = null;
			}

			// Load up the actual data out of the Results
			ID = rs.FieldValueInt("FormulaTemplateDetailID");
			FormulaTemplateID = rs.FieldValueInt("FormulaTemplateID");
			Sequence = rs.FieldValueInt("Sequence");
			MeterTypeID = rs.FieldValueInt("MeterTypeID");

			if (oRsIN == null)
			{
				Connection.CloseResults(rs);
			}

			return true;
		}

		public bool Load(int lFormulaTemplateDetailID)
		{
			return Load(lFormulaTemplateDetailID, null);
		}

		public int Save()
		{
			Command oCmd = null;
			bool	bInsert = false;
			string	sProcedure = string.Empty;

			// A zero or negative ID inserts and takes the new ID from the output parameter.
			// FormulaTemplateID is sent as it stands, and CoMTFormulaTemplate.Save sets it first.
			bInsert = (ID <= 0);

			if (bInsert)
			{
				sProcedure = "MT_FormulaTemplateDetails_Insert";
			}
			else
			{
				sProcedure = "MT_FormulaTemplateDetails_Update";
			}

			oCmd = new Command();

			oCmd.SetProcedure(sProcedure, 5);

			if (bInsert)
			{
				oCmd.AddID("@vi_FormulaTemplateDetailID", 0, Command.ParameterDirection.pdOutput);
			}
			else
			{
				oCmd.AddID("@vi_FormulaTemplateDetailID", ID);
			}

			oCmd.AddID("@vi_FormulaTemplateID", FormulaTemplateID);
			oCmd.AddInt("@vi_Sequence", Sequence);
			oCmd.AddID("@vi_MeterTypeID", MeterTypeID);
			oCmd.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

			Connection.ExecuteCommand(oCmd);

			if (bInsert)
			{
				ID = oCmd.ParameterID("@vi_FormulaTemplateDetailID");
			}

			oCmd = null;

			return ID;
		}
		#endregion

		#region Properties
		public int ID 
		{
			get
			{
				return _lID;
			}
			set
			{
				_lID = value;
			}
		}
		public int FormulaTemplateID
		{
			get
			{
				return _lFormulaTemplateID;
			}
			set
			{
				_lFormulaTemplateID = value;
			}
		}
		public int Sequence
		{
			get
			{
				return _lSequence;
			}
			set
			{
				_lSequence = value;
			}
		}
		public int MeterTypeID
		{
			get
			{
				return _lMeterTypeID;
			}
			set
			{
				_lMeterTypeID = value;
			}
		}
		public CoMTMeterType MeterType
		{
			get
			{
				// Loaded once and then reused, so a later change to MeterTypeID does not reload
				// it; when MeterTypeID is zero or below, the result is null.
				if (_oMeterType == null)
				{
					if (this.MeterTypeID > 0)
					{
						_oMeterType = new CoMTMeterType();
						_oMeterType.Load(this.MeterTypeID);
					}
				}
				return _oMeterType;
			}
		}
		#endregion
	}
}
