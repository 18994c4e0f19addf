/*
 * Holds one GLAccounts row in memory and writes it back. Load fills the fields either from a
 * result row or with new-account defaults, the properties edit them, and Save inserts or updates
 * the row inside a transaction. Custom tracking properties are built through CoTG only when
 * TGProperties or the TrackingConfigID setter is used, and the _bCreateTGPropertiesCalled flag
 * decides whether Save writes them. An account ID of 0 marks an unsaved account, and the real ID
 * is stored only after the transaction commits.
 */
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.Exceptions;
using System;
using System.Data;
using static DG.Utils.Consts;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoGLAccount_NET.CoGLAccount")]
    public class CoGLAccount : CoObject, ITGParent
    {
        private const string ME_NAME = "CoGLAccounts";
        private const int TG_ENTRY_MODE_EDIT = 3;
        private const int TG_WHERE_USED_GL_CUSTOMIZE = 514;
        private const int TG_PARENT_GL_MODULE = 15;
        string _strAccountNumber = string.Empty;
        string _strAccountName = string.Empty;
        int _lngAccountID;
        int _lngAccountTypeID;
        currency _curBalance = 0;
        string _strRemarks = string.Empty;
        bool _blnActive = false;
        int _lngProtectionTypeID;
        int _lNoteID;
        int _lNoteFlag;
        /// <summary>
        /// The ID chosen by the most recent Save, set before the insert or update runs; LinkID
        /// exposes it.
        /// </summary>
        private int _lTempAccountID;
        private CoShTGEntryTypes _oTGProperties;
        /// <summary>
        /// Set once a CoTG entry type has been built. While it is set, the TGProperties getter
        /// builds no new one, and Save writes custom properties only when it is set.
        /// </summary>
        private bool _bCreateTGPropertiesCalled;
        /// <summary>
        /// The tracking config that CoTG picked when the getter built the properties. InitNew sets
        /// it to -1, and loading a row leaves it unchanged.
        /// </summary>
        private int _lDefaultConfigID;

        public int TrackingValueGroupID
        {
            get; set;
        }

        public int DefaultConfig
        {
            get { return _lDefaultConfigID; }
        }

        /// <summary>
        /// Only drops the tracking properties; the account fields keep their values.
        /// </summary>
        public void Clear()
        {
            ClearTGProperties();
        }

        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        /// <summary>
        /// Built on first read when none exists and the flag is clear, using the config currently
        /// stored for the account. If CoTG returns null, the flag stays clear and the next read
        /// tries again. Once built, the entry type's config becomes the default config.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;
                if (_oTGProperties == null && _bCreateTGPropertiesCalled == false)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(TG_ENTRY_MODE_EDIT, Consts.DialogOpenMode.Edit, TG_WHERE_USED_GL_CUSTOMIZE,
                        TrackingValueGroupID, TrackingConfigID, TG_PARENT_GL_MODULE, _lngAccountID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }

                return _oTGProperties;
            }
        }

        /// <summary>
        /// The getter reads ShTrackingConfigID from the database on each call, so it shows the
        /// stored row rather than a value just set. For an unsaved account it queries AccountID 0.
        /// </summary>
        public int TrackingConfigID
        {
            get
            {
                return Connection.GetSingleDBValueNZInt("ShTrackingConfigID", "GLAccounts", "AccountID = " + _lngAccountID.ToString());
            }
            set
            {
                CoTG oTG = null;
                // -1 drops the properties without touching the flag. If they had been built,
                // TGProperties now returns null, and Save clears the link instead of saving
                // properties.
                if (value == -1)
                {
                    _oTGProperties = null;
                    return;
                }
                // For the default config, existing properties are rebuilt only if they hold a
                // different config. When none are built, they are built for that config.
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType(TG_ENTRY_MODE_EDIT, Consts.DialogOpenMode.Edit, TG_WHERE_USED_GL_CUSTOMIZE,
                                TrackingValueGroupID, value, TG_PARENT_GL_MODULE, _lngAccountID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType(TG_ENTRY_MODE_EDIT, Consts.DialogOpenMode.Edit, TG_WHERE_USED_GL_CUSTOMIZE,
                             TrackingValueGroupID, value, TG_PARENT_GL_MODULE, _lngAccountID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }                    
                    }
                }
                else
                {
                    // Any other config is built with -1 as the value group instead of
                    // TrackingValueGroupID.
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType(TG_ENTRY_MODE_EDIT, Consts.DialogOpenMode.Edit, TG_WHERE_USED_GL_CUSTOMIZE, -1, value, TG_PARENT_GL_MODULE, _lngAccountID);
                }
                // The flag is set whenever a build returns an entry type, so Save will write it.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
        }

        public int LinkID
        {
            get { return _lTempAccountID; }
        }

        /// <summary>
        /// Clears any properties still held when the account is finalized.
        /// </summary>
        ~CoGLAccount()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
            }
        }

        #region Public Properties

        /// <summary>
        /// A null rs gives a new account: ID 0, empty text, zero balance, Active true and default
        /// config -1. A row fills every field but leaves the default config as it was.
        /// </summary>
        private void Load(DB.Results rs)
        {
            if (rs == null)
            {
                _lngAccountID = 0;
                _strAccountNumber = "";
                _strAccountName = "";
                _lngAccountTypeID = 0;
                _curBalance = 0.0000;
                _strRemarks = "";
                _blnActive = true;
                _lngProtectionTypeID = 0;
                _lNoteID = 0;
                _lNoteFlag = 0;
                _lDefaultConfigID = -1;
            }
            else
            {
                _lngAccountID = rs.FieldValueInt("AccountID");
                _strAccountNumber = ConvertNull.Zns(rs.FieldValueString("AccountNumber"));
                _strAccountName = ConvertNull.Zns(rs.FieldValueString("AccountName"));
                _lngAccountTypeID = rs.FieldValueInt("AccountTypeID");
                _curBalance = rs.FieldValueCurrency("Balance");
                _strRemarks = ConvertNull.Zns(rs.FieldValueString("Remarks"));
                _blnActive = rs.FieldValueBool("Active");
                _lngProtectionTypeID = rs.NZFieldValueInt("AcctProtectionTypeID");
                _lNoteID = rs.NZFieldValueInt("NoteID");
                _lNoteFlag = rs.FieldValueInt("NoteFlag");
            }

        }

        internal void InitNew()
        {
            Load(null);
        }

        internal void InitData(DB.Results rs)
        {
            Load(rs);
        }

        public int ID
        {
            get
            {
                return _lngAccountID;
            }
        }

        public int AccountID
        {
            get
            {
                return _lngAccountID;
            }
        }

        public string TextID
        {
            get
            {
                return _strAccountNumber;
            }
        }

        public string AccountNumber
        {
            get
            {
                return _strAccountNumber;
            }
            set
            {
                _strAccountNumber = value;
            }
        }

        public string Description
        {
            get
            {
                return _strAccountName;
            }
        }

        public string AccountName
        {
            get
            {
                return _strAccountName;
            }
            set
            {
                _strAccountName = value;
            }
        }

        public int AccountTypeID
        {
            get
            {
                return _lngAccountTypeID;
            }
            set
            {
                _lngAccountTypeID = value;
            }
        }

        public currency Balance
        {
            get
            {
                return _curBalance;
            }
        }

        public string Remarks
        {
            get
            {
                return _strRemarks;
            }
            set
            {
                _strRemarks = value;
            }
        }

        public bool Active
        {
            get
            {
                return _blnActive;
            }
            set
            {
                _blnActive = value;
            }
        }

        public int ProtectionTypeID
        {
            get
            {
                return _lngProtectionTypeID;
            }
            set
            {
                _lngProtectionTypeID = value;
            }
        }

        public int NoteID
        {
            get
            {
                return _lNoteID;
            }
            set
            {
                _lNoteID = value;
            }
        }

        public int NoteFlag
        {
            get
            {
                return _lNoteFlag;
            }
            set
            {
                _lNoteFlag = value;
            }
        }

        #endregion Public Properties

        public void Save()
        {
            bool blnTrans = false;
            CoTG oTG = null;

            try
            {
                // ID 0 means the account is not yet saved, so an insert needs write rights and an
                // update needs update rights.
                if (_lngAccountID == 0)
                {
                    Core.CheckRights("GLAccounts", Core.CO_RIGHTS_ENUM.CR_WRITE);
                }
                else
                {
                    Core.CheckRights("GLAccounts", Core.CO_RIGHTS_ENUM.CR_UPDATE);
                }

                DG.DB.SQLStatement sq = new SQLStatement();
                sq.Reset("GLAccounts");

                // These columns are shared by insert and update. Balance is never written, so it
                // only comes from Load.
                sq.addString("AccountNumber", _strAccountNumber);
                sq.addString("AccountName", _strAccountName);
                sq.addInt("AccountTypeID", _lngAccountTypeID);
                sq.addZNInt("AcctProtectionTypeID", _lngProtectionTypeID);
                sq.addString("Remarks", _strRemarks);
                sq.addBool("Active", _blnActive);
                sq.addZNInt("NoteID", _lNoteID);
                sq.addString("UpdatorID", Common.AppUserName);

                // blnTrans is passed by ref to begin and commit. The finally rolls back only if it
                // is still true on exit, as when a step before the commit throws.
                Connection.BeginTrans("GLAccount", ref blnTrans);
                if (_lngAccountID == 0)
                {
                    // A new ID comes from the GLAccounts counter. NoteFlag and CreatorID are
                    // written only on insert.
                    _lTempAccountID = Core.GetCounter("GLAccounts", "AccountID");
                    sq.addInt("AccountID", _lTempAccountID);
                    sq.addInt("NoteFlag", _lNoteFlag);
                    sq.addString("CreatorID", Common.AppUserName);
                    Connection.ExecuteStatement(sq, SQLStatement.StatementType.stInsert, false);
                }
                else
                {
                    _lTempAccountID = _lngAccountID;
                    // An update stamps LastUpdate with the server's GETDATE() and matches the row
                    // by the existing ID.
                    sq.addPreparedString("LastUpdate", "GETDATE()");
                    sq.Where.Append("AccountID = [@AccountID]");
                    sq.Where.addInt("@AccountID", _lTempAccountID);
                    Connection.ExecuteStatement(sq, SQLStatement.StatementType.stUpdate);
                }

                // Custom properties are saved only when the EnableCustomProperties setting is
                // above 0 and properties were built or set on this object.
                if (Convert.ToDouble(Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0
                    && _bCreateTGPropertiesCalled == true)
                {
                    // A null here means properties were built and later dropped, for example by
                    // Clear or a config of -1. The tracking config link is then cleared by passing
                    // IDNull.
                    if (this.TGProperties != null)
                    {
                        TGProperties.Parent = this;
                        this.TGProperties.Save();
                    }
                    else
                    {
                        oTG = new CoTG();
                        oTG.UpdateTrackingConfigLink(Basic.IDNull, this._lTempAccountID, TG_PARENT_GL_MODULE);
                        oTG = null;
                    }
                }

                Connection.CommitTrans("GLAccount", ref blnTrans);
                sq = null;
                // The ID is stored only after commit, so a failed insert leaves the account at ID
                // 0, and a retry takes a new counter value.
                _lngAccountID = _lTempAccountID;
            }
            finally
            {
                if (blnTrans)
                {
                    Connection.RollbackTrans("GLAccount", blnTrans);
                }
            }
        }

        /// <summary>
        /// Same lookup, with the active flag discarded.
        /// </summary>
        public static int GetIDForNumber(string sNumber)
        {
            bool bActive = false;
            return GetIDForNumber(sNumber, ref bActive);
        }

        /// <summary>
        /// Returns the matching account's ID, or IDNull if none matches. bActive is set only when a
        /// row is found and otherwise keeps the value passed in.
        /// </summary>
        public static int GetIDForNumber(string sNumber, ref bool bActive)
        {
            DB.Results rs = null;

            try
            {
                SQLString sq = new SQLString();
                sq.Append(" SELECT AccountID, Active FROM GLAccounts WHERE AccountNumber = [@Number]");
                sq.addString("@Number", sNumber);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    bActive = rs.FieldValueBool("Active");
                    return (rs.FieldValueInt("AccountID"));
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
