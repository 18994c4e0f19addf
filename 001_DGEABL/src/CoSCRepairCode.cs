/*
 * Holds one repair code record: its ID, code text, description, active flag, and dirty and deleted
 * flags. Load fills it from the SCRepairCodes row with the given ID, and Clone returns an
 * independent copy with every field, flags included.
 */
using System.Runtime.InteropServices;
using DG.Environment;
using DG.DB;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
	[ProgId("CoSCRepairCode_NET.CoSCRepairCode")]
	public class CoSCRepairCode
	{
		private const string ME_NAME = "CoSCRepairCode";


		/// <summary>
		/// Starts at DG.DB.Utils.Basic.IDNull rather than 0; a Load that finds no row leaves it
		/// unchanged.
		/// </summary>
		private int _iRepairCodeID = DG.DB.Utils.Basic.IDNull;
		private string _sRepairCode = string.Empty;
		private string _sDescription = string.Empty;
		private bool _bActive;
		private bool _bIsDirty;
		private bool _bDeleted;

		/// <summary>
		/// When a row is found, every field except Deleted is set, and IsDirty takes bSetDirty,
		/// which defaults to false; when none is found, all fields keep their previous values.
		/// </summary>
		public void Load(int lngRepairCodeID, bool bSetDirty = false)
		{
			Results rs = null;
			string sSQL = string.Empty;

			sSQL = "SELECT * FROM SCRepairCodes WHERE RepairCodeID = " + lngRepairCodeID;
			if (Connection.GetResults(sSQL, out rs))
			{
				RepairCodeID = lngRepairCodeID;
				RepairCode = ConvertNull.Zns(rs.FieldValueString("RepairCode"));
				Description = ConvertNull.Zns(rs.FieldValueString("Description"));
				Active = rs.FieldValueBool("Active");
				IsDirty = bSetDirty;
			}
			Connection.CloseResults(rs);


		}

		public bool Deleted

		{
			get
			{
				return _bDeleted;
			}
			set
			{
				_bDeleted = value;
			}
		}

		public bool IsDirty

		{
			get
			{
				return _bIsDirty;
			}
			set
			{
				_bIsDirty = value;
			}
		}

		public int RepairCodeID

		{
			get
			{
				return _iRepairCodeID;
			}
			set
			{
				_iRepairCodeID = value;
			}
		}

		public bool Active

		{
			get
			{
				return _bActive;
			}
			set
			{
				_bActive = value;
			}
		}

		public string Description

		{
			get
			{
				return _sDescription;
			}
			set
			{
				_sDescription = value;
			}
		}

		public string RepairCode

		{
			get
			{
				return _sRepairCode;
			}
			set
			{
				_sRepairCode = value;
			}
		}

		public CoSCRepairCode Clone()
		{

			CoSCRepairCode rsRepairCode = new CoSCRepairCode();
			rsRepairCode.RepairCodeID = RepairCodeID;
			// string.Copy gives the clone its own string instances rather than shared references.
			rsRepairCode.RepairCode = string.Copy(RepairCode);
			rsRepairCode.Description = string.Copy(Description);
			rsRepairCode.Active = Active;
			rsRepairCode.IsDirty = IsDirty;
			rsRepairCode.Deleted = Deleted;

			return rsRepairCode;
		}
	}
}
