/*
 * Loads, saves and deletes rows of SHMessages, each a name and text pair keyed by MessageID. Save
 * picks the insert or the update stored procedure by whether an ID is held, checking write or
 * modify rights first. Delete checks delete rights before running its procedure.
 */
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	[ProgId("CoSHMessage_NET.CoSHMessage")]
	public class CoSHMessage {
		private const string ME_NAME = "CoSHMessage";

		private string _sName = string.Empty;
		private string _sMessage = string.Empty;
		private int _lMessageID;

		public string Name {
			get{return _sName;}
			set{_sName = value;}
		}

		public string Message {
			get{return _sMessage;}
			set{_sMessage = value;}
		}

		public int ID {
			get{return _lMessageID;}
		}

		public bool Load(int lMessageID) {
			Results objRS = null;
			bool bFound = false;

			// A missing row leaves the fields and ID unchanged and returns false.
			if (Connection.GetResults("SELECT MessageName, Message FROM SHMessages WHERE MessageID = " + lMessageID.ToString(), out objRS)) {
				_sName = objRS.FieldValueString("MessageName");
				_sMessage = objRS.FieldValueString("Message");
				bFound = true;
				_lMessageID = lMessageID;
			}

			Connection.CloseResults(objRS);
			return bFound;
		}
		
		public int Save() {
			Command objCMD = null;

			objCMD = new Command();
			if (_lMessageID == 0) {
				Core.CheckRights("SHMessages", Core.CO_RIGHTS_ENUM.coRightsWRITE);
				objCMD.SetProcedure("SH_Messages_Insert", 3);
				objCMD.AddString("@vc_MessageName", _sName, 32);
				objCMD.AddString("@vc_Message", _sMessage, 255);
				// The insert procedure returns the new ID through this output parameter; Save
				// keeps it, so later saves become updates.
				objCMD.AddID("@vi_MessageID", 0, Command.ParameterDirection.Output);
				Connection.ExecuteCommand(objCMD);
				_lMessageID = objCMD.ParameterInt("@vi_MessageID");
			} else {
				Core.CheckRights("SHMessages", Core.CO_RIGHTS_ENUM.coRightsMODIFY);
				objCMD.SetProcedure("SH_Messages_Update", 3);
				objCMD.AddID("@vi_MessageID",_lMessageID);
				objCMD.AddString("@vc_MessageName",_sName, 32);
				objCMD.AddString("@vc_Message",_sMessage, 255);
				Connection.ExecuteCommand(objCMD);
			}

			return _lMessageID;
		}

		public bool Delete(int lMessageID)
		{
			bool bResult = false;
			Command objCMD = null;

			Core.CheckRights("SHMessages", Core.CO_RIGHTS_ENUM.coRightsDELETE);
			// Only a positive argument replaces the held ID; the 0 passed by the parameterless
			// overload deletes the message currently held.
			if (lMessageID > 0) {
				_lMessageID = lMessageID;
			}

			objCMD = new Command();
			objCMD.SetProcedure("SH_Messages_Delete", 1);
			objCMD.AddID("@vi_MessageID", _lMessageID);
			Connection.ExecuteCommand(objCMD);

			bResult = true;

			return bResult;
		}

		public bool Delete()
		{
			return Delete(0);
		}
	}
}
