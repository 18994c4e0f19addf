/*
 * Loads, saves and looks up rows of ShOnHoldCodes, each describing one on-hold code with its flags
 * and stamp settings. Load and LoadByCode share LoadFromResultSet; when no row matches, they reset
 * a few fields to defaults and leave the rest as they were. Save inserts or updates inside a
 * transaction, and an update also copies the two time-exclusion flags onto the existing
 * SCQReportHolds rows for the code. StampText builds the display stamp from the description, and
 * GetIDForNumber resolves a code to its ID without needing an instance.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.Common.Enums.eSHD;
    using DG.Common.Utils.Encryption;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;
    using DG.Exceptions;
    using DG.Resources;

    [ProgId("CoShOnHoldCode_NET.CoShOnHoldCode")]
    public class CoShOnHoldCode
    {
        /// <summary>
        /// Stays 0 until a load or an insert sets it, and Save inserts while it is 0.
        /// </summary>
        private int _lOnHoldCodeID;
        private bool _bSystemCode;
        private const string ME_NAME="CoShOnHoldCode";
        /// <summary>
        /// OnHoldCode value of the row that LoadResetResponseOnScheduleRecord reads.
        /// </summary>
        private const string RESET_RESPONSE_ONSCHEDULE_NAME="ScheduledResponseReset";

        public string OnHoldCode { set; get; } = string.Empty;

        public string Description { set; get; } = string.Empty;

        public int TypeID { set; get; } = 3;

        public bool Active { set; get; } = true;

        public bool UseReleaseTimeForResponseCalc { get; set; }

        public bool RequireSecurity { get; set; }

        public int CategoryID { get; set; }

        public bool AllowTechAssign { get; set; }

        public bool AllowTechRelease { get; set; }

        public bool ExcludeFromResolutionTime { get; set; }

        public bool TrackHolds { get; set; }

        public bool IncludeDescriptionInStamp { get; set; } = true;

        public int StampColor { set; get; } = 16711680;

        public int ID => _lOnHoldCodeID;

        public bool SystemCode => _bSystemCode;

        /// <summary>
        /// When the description is included, takes at most its first 24 characters, trims them and
        /// turns each space into a line break, placing the result under a localized heading
        /// followed by "!". For example, "Waiting on customer parts" becomes
        /// "Waiting\non\ncustomer\npart". Otherwise it returns a single localized stamp string.
        /// </summary>
        public string StampText
        {
            get
            {
                if (IncludeDescriptionInStamp)
                {
                    string strDesc = Description;
                    // The text is cut before it is trimmed, so leading spaces count against the 24
                    // characters.
                    strDesc = strDesc.Substring(0, strDesc.Length > 24 ? 24 : strDesc.Length);
                    strDesc = strDesc.Trim();
                    strDesc = strDesc.Replace(" ", "\n");
                    return Strings.StringGet("frmShOnHoldCodeEdit", "OnHold") + "!\n" + strDesc;
                }
                return Strings.StringGet("frmShOnHoldCodeEdit", "OnHoldStamp");
            }
        }

        /// <summary>
        /// After the fixed code is loaded, Active is forced false unless
        /// UseReleaseTimeForResponseCalc is set and TypeID has the OnHoldType.ShowToAgent bit; the
        /// return value still reports only whether the row was found.
        /// </summary>
        public bool LoadResetResponseOnScheduleRecord()
        {
            bool blnLoadSuccess = LoadByCode(RESET_RESPONSE_ONSCHEDULE_NAME);

            if (!UseReleaseTimeForResponseCalc || ((TypeID & (int)OnHoldType.ShowToAgent) == 0))
            {
                Active = false;
            }

            return blnLoadSuccess;
        }

        public bool LoadByCode(string onHoldCode)
        {
            bool bFound = false;
            Results rs = null;

            try
            {
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT * FROM ShOnHoldCodes WHERE OnHoldCode = [@OnHoldCode]");
                strSQL.addString("@OnHoldCode", onHoldCode);

                // When no row matches, the code is marked inactive and RequireSecurity, TypeID and
                // ExcludeFromResolutionTime are reset; the other properties and the ID keep their
                // prior values.
                if (!Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    bFound = false;
                    RequireSecurity = false;
                    TypeID = 3;
                    ExcludeFromResolutionTime = false;
                    Active = false;
                }
                else
                {
                    bFound = true;
                    LoadFromResultSet(rs);
                }
            }
            catch (Exception ex)
            {
                throw ex.ReissuedException();
            }
            finally
            {
                // The finally block closes the results on a match, a miss or an exception alike.
                Connection.CloseResults(rs);
            }

            return bFound;
        }

        public bool Load(int OnHoldCodeID)
        {
            bool bFound = false;
            Results rs = null;

            try
            {
                SQLString strSQL = new SQLString();
                strSQL.Append("SELECT * FROM ShOnHoldCodes WHERE OnHoldCodeID = [@OnHoldCodeID]");
                strSQL.addInt("@OnHoldCodeID", OnHoldCodeID);

                // Unlike LoadByCode, a miss here leaves Active true.
                if (!Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    bFound = false;
                    RequireSecurity = false;
                    TypeID = 3;
                    ExcludeFromResolutionTime = false;
                    Active = true;
                }
                else
                {
                    bFound = true;
                    LoadFromResultSet(rs);
                }
                Connection.CloseResults(rs);
            }
            catch (Exception ex)
            {
                // The results are closed on the error path as well, before the exception is
                // reissued.
                Connection.CloseResults(rs);
                throw ex.ReissuedException();
            }

            return bFound;
        }

        /// <summary>
        /// Copies each column into its property or field; CategoryID is read with the NZ reader and
        /// the others with the plain field readers.
        /// </summary>
        private void LoadFromResultSet(Results rs)
        {
            _lOnHoldCodeID = rs.FieldValueInt("OnHoldCodeID");
            OnHoldCode = rs.FieldValueString("OnHoldCode");
            Description = rs.FieldValueString("Description");
            UseReleaseTimeForResponseCalc = rs.FieldValueBool("UseReleaseTimeForResponseCalc");
            RequireSecurity = rs.FieldValueBool("RequireSecurity");
            TypeID = rs.FieldValueInt("TypeID");
            CategoryID = rs.NZFieldValueInt("CategoryID");
            _bSystemCode = rs.FieldValueBool("SystemCode");
            Active = rs.FieldValueBool("Active");
            AllowTechAssign = rs.FieldValueBool("AllowTechAssign");
            AllowTechRelease = rs.FieldValueBool("AllowTechRelease");
            ExcludeFromResolutionTime = rs.FieldValueBool("ExcludeFromResolutionTime");
            TrackHolds = rs.FieldValueBool("TrackHolds");
            StampColor = rs.FieldValueInt("StampColor");
            IncludeDescriptionInStamp = rs.FieldValueBool("IncludeDescriptionInStamp");
        }

        public int Save()
        {
            bool bTrans = false;
            try
            {
                Connection.BeginTrans("CoShOnHoldCode.Save", ref bTrans);
                SQLStatement sqlStatement = new();
                sqlStatement.Reset("ShOnHoldCodes");
                sqlStatement.addString("OnHoldCode", OnHoldCode);
                sqlStatement.addString("Description", Description);
                sqlStatement.addBool("UseReleaseTimeForResponseCalc", UseReleaseTimeForResponseCalc);
                sqlStatement.addBool("RequireSecurity", RequireSecurity);
                sqlStatement.addInt("TypeID", TypeID);
                sqlStatement.addBool("Active", Active);
                sqlStatement.addBool("AllowTechAssign", AllowTechAssign);
                sqlStatement.addBool("AllowTechRelease", AllowTechRelease);
                sqlStatement.addBool("ExcludeFromResolutionTime", ExcludeFromResolutionTime);
                sqlStatement.addBool("TrackHolds", TrackHolds);
                sqlStatement.addBool("IncludeDescriptionInStamp", IncludeDescriptionInStamp);
                sqlStatement.addInt("StampColor", StampColor);
                sqlStatement.addString("UpdatorID", Common.AppUserName);
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                // Here zero, not Basic.IDNull, marks an unsaved code.
                if (_lOnHoldCodeID == 0)
                {
                    sqlStatement.addString("CreatorID", Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                    // The insert returns the new key, which becomes the ID and the return value.
                    _lOnHoldCodeID = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsert);
                }
                else
                {
                    sqlStatement.Where.Append("OnHoldCodeID=[@OnHoldCodeID]");
                    sqlStatement.Where.addInt("@OnHoldCodeID", _lOnHoldCodeID);
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stUpdate);

                    // Existing hold records for this code receive the current flags in the same
                    // transaction: UseReleaseTimeForResponseCalc goes to ExcludeFromResponseTime,
                    // and ExcludeFromResolutionTime goes to the column of the same name.
                    SQLString sqlOnHoldUpdate = new("UPDATE SCQReportHolds SET ExcludeFromResponseTime = [@ExcludeResponseFlag], ExcludeFromResolutionTime = [@ExcludeResolutionTime] WHERE OnHoldCodeID = [@CodeID]");
                    sqlOnHoldUpdate.addBool("@ExcludeResponseFlag", UseReleaseTimeForResponseCalc);
                    sqlOnHoldUpdate.addBool("@ExcludeResolutionTime", ExcludeFromResolutionTime);
                    sqlOnHoldUpdate.addID("@CodeID", _lOnHoldCodeID);
                    Connection.ExecuteSQLString(sqlOnHoldUpdate);
                }
                Connection.CommitTrans("CoShOnHoldCode.Save", ref bTrans);
                return _lOnHoldCodeID;
            }
            finally
            {
                // Rolls back whenever bTrans is still set after the try, as when an exception
                // skips CommitTrans, which undoes the insert or both updates.
                if (bTrans)
                {
                    Connection.RollbackTrans("CoShOnHoldCode.Save", bTrans);
                }
            }
        }

        /// <summary>
        /// Returns the OnHoldCodeID from the matching row, or Basic.IDNull when no row matches; the
        /// finally block closes the results even after the early return.
        /// </summary>
        public static int GetIDForNumber(string OnHoldCode)
        {
            Results rs = null;
            try
            {
                SQLString strSQL = new SQLString();
                strSQL.Append(" SELECT OnHoldCodeID FROM ShOnHoldCodes WHERE OnHoldCode = [@OnHoldCode]");
                strSQL.addString("@OnHoldCode", OnHoldCode);
                if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
                {
                    return rs.FieldValueInt("OnHoldCodeID");
                }
                return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }
}
