/*
 * Holds one row of SHExportModules, loaded either by module ID or through a vendor's
 * ExportModuleID, and reports which export features the module offers from bit flags in
 * ExportModes. Reading ExportModes loads the row on demand while the value is still 0 and an ID is
 * set. The Supports methods read the backing field directly, so they see 0 until a load has
 * happened.
 */
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	[ProgId("CoSHExportModule_NET.CoSHExportModule")]
	public class CoSHExportModule
	{
		private const string ME_NAME = "CoSHExportModule";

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

		public string Name
		{
			get
			{
				return _sName;
			}

			set
			{
				_sName = value;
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

		public string ModuleName
		{
			get
			{
				return _sModuleName;
			}

			set
			{
				_sModuleName = value;
			}
		}

		public string ExportCall
		{
			get
			{
				return _sExportCall;
			}

			set
			{
				_sExportCall = value;
			}
		}

		public int ExportModes
		{
			get
			{
				// A module whose stored ExportModes is 0 triggers a fresh Load on every read,
				// because the value never leaves 0.
				if(_iExportModes == 0 && _lID != Basic.IDNull)
				{
					Load();
				}

				return _iExportModes;
			}

			set
			{
				_iExportModes = value;
			}
		}

		/// <summary>
		/// Bit flags work like this: an ExportModes of 10 (8 + 2) reports stock check and doc queue
		/// export but not resume export, which is bit 4.
		/// </summary>
		public bool SupportsStockCheck()
		{
			return (_iExportModes & 8) == 8;
		}

		public bool SupportsResumeExport()
		{
			return (_iExportModes & 4) == 4;
		}

		public bool SupportsDocQueueExport()
		{
			return (_iExportModes & 2) == 2;
		}

		public void Load()
		{
			Load(ID);
		}

		public void Load(int lID)
		{
			// IDNull clears every property instead of querying; an ID with no matching row leaves
			// the previous values in place.
			if(lID == Basic.IDNull)
			{
				ID = lID;
				Name = "";
				Description = "";
				ModuleName = "";
				ExportModes = 0;
				ExportCall = "";
				return;
			}

			Results objRs = null;
			if(Connection.GetResults("SELECT * FROM SHExportModules where SHExportModuleID = " + lID.ToString(), out objRs))
			{
				ID = lID;
				Name = objRs.FieldValueString("Name");
				Description = objRs.FieldValueString("Description");
				ModuleName = objRs.FieldValueString("ModuleName");
				ExportModes = objRs.FieldValueInt("ExportModes");
				ExportCall = objRs.FieldValueString("ExportCall");
			}
			Connection.CloseResults(objRs);
		}

		public void LoadByVendorID(int iVendorID)
		{
			Results objRs = null;
			string strSQL = "";
			strSQL += "\r\nSELECT e.*\r\n";
			strSQL += "FROM SHExportModules e\r\n";
			strSQL += "INNER JOIN APVendors v ON e.SHExportModuleID = v.ExportModuleID\r\n";
			strSQL += "WHERE v.VendorID = " + iVendorID.ToString();
			// When the vendor has no module, the object is reset to IDNull and empty values, so
			// callers can test ID afterwards.
			if(Connection.GetResults(strSQL, out objRs))
			{
				ID = objRs.FieldValueInt("SHExportModuleID");
				Name = objRs.FieldValueString("Name");
				Description = objRs.FieldValueString("Description");
				ModuleName = objRs.FieldValueString("ModuleName");
				ExportModes = objRs.FieldValueInt("ExportModes");
				ExportCall = objRs.FieldValueString("ExportCall");
			}
			else
			{
				ID = Basic.IDNull;
				Name = "";
				Description = "";
				ModuleName = "";
				ExportModes = 0;
				ExportCall = "";
			}
			Connection.CloseResults(objRs);
		}

		private int _lID = DB.Utils.Basic.IDNull;
		private string _sName = string.Empty;
		private string _sDescription = string.Empty;
		private string _sModuleName = string.Empty;
		private int _iExportModes;
		private string _sExportCall = string.Empty;
	}
}
