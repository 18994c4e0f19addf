/*
 * Gives access to manufacturing records of one manufacturing type in two modes. After Init alone
 * the collection stays null, which the messages call persistent mode. In that mode the indexer
 * reads one record by MfgID straight from ICMfgs, and Count, Delete and DeleteAll throw. After
 * InitNew or InitData a collection is built from a query, and the indexer, Delete and DeleteAll
 * work on its positions. Create makes a record initialised for the current mode but does not add
 * it; Add appends one.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    [ProgId("CoICMfgs_NET.CoICMfgs")]
    public class CoICMfgs
    {
        // constants
        private const string ME_NAME = "CoICMfgs";

        // COLLECTIONS
        private CoCollection<CoICMfg> _colMfgs;

        // special variables
        private CoICMfg.eMfgType _eType;

        // special procedures

        private void Load(string strQuery)
        {
            Results rs = null;
            CoICMfg objMfg = null;

            _colMfgs = new();
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        objMfg = new();

                        // Records built for the collection get false as the second argument, and
                        // the indexer's direct reads get true, matching the mode flag that Create
                        // passes.
                        objMfg.InitData(_eType, false, rs);                      
                        _colMfgs.Add(objMfg);
                        
                        objMfg = null;
                        rs.MoveNext();
                    }
                }
                Connection.CloseResults(rs);
            }
        }

        // methods

        internal void Init(CoICMfg.eMfgType eType)
        {
            _eType = eType;
        }

        internal void InitNew(CoICMfg.eMfgType eType)
        {
            _eType = eType;
            Load("");
        }

        internal void InitData(CoICMfg.eMfgType eType, string strQuery)
        {
            _eType = eType;
            Load(strQuery);
        }

        public int Count => _colMfgs is null ? throw new ApplicationException("The 'Count' property is not supported in persistant mode.") : _colMfgs.Count;

        public CoICMfg Create(CoICMfg.eMfgType eType)
        {
            CoICMfg functionReturnValue = null;

            // Overwrites the stored type, so later persistent-mode reads through the indexer also
            // use this type.
            _eType = eType;

            functionReturnValue = new();
            if (_colMfgs is null)
            {
                functionReturnValue.InitNew(_eType, true);
            }
            else
            {
                functionReturnValue.InitNew(_eType, false);
            }

            return functionReturnValue;
        }

        public void Add(CoICMfg oMfg) => _colMfgs.Add(oMfg);

        public CoICMfg this[int nKey]
        {
            get
            {
                CoICMfg functionReturnValue = null;
                Results rs = null;
                string strQuery = string.Empty;

                if (_colMfgs is null)
                {
                    // Select rights are required on both ICManufacturing and ICRefurbishing;
                    // lacking either one throws.
                    if ((Core.GetRights("ICManufacturing") & Consts.CO_RIGHT_SELECT) == 0 || (Core.GetRights("ICRefurbishing") & Consts.CO_RIGHT_SELECT) == 0)
                    {
                        throw new InsufficientRightsException("You have insufficient security rights to perform the requested operation.");
                    }

                    // Here nKey is a MfgID, but in the else branch it is a position in the
                    // collection. If GetResults fails, the indexer returns null.
                    strQuery = "SELECT * FROM ICMfgs WHERE MfgID = " + nKey;
                    if (Connection.GetResults(strQuery, out rs))
                    {
                        functionReturnValue = new();
                        functionReturnValue.InitData(_eType, true, rs);
                    }
                    Connection.CloseResults(rs);

                }
                else
                {
                    functionReturnValue = _colMfgs[nKey];
                }
                return functionReturnValue;
            }
        }

        public void Delete(int lIndex)
        {

            // An index equal to Consts.INDEX_INVALID is ignored without error.
            if (lIndex != Consts.INDEX_INVALID)
            {
                if (_colMfgs is null)
                    throw new ApplicationException("The 'Delete' method is not supported in persistant mode.");
                else
                {
                    // Only records whose MfgID is still IDNull, meaning not yet stored, may be
                    // removed.
                    if (_colMfgs[lIndex].MfgID != IDNull)
                    {
                        throw new InformationalException("Posted manufacturings cannot be deleted.");
                    }
                    _colMfgs.Remove(lIndex);
                }
            }
        }

        public void DeleteAll()
        {

            if (_colMfgs is null)
                throw new ApplicationException("The 'DeleteAll' method is not supported in persistant mode.");
            else
            {
                // Every record is checked first, so any stored record throws before anything is
                // cleared.
                for (int i = 0; i < _colMfgs.Count; i++)
                {
                    CoICMfg mfg = _colMfgs[i];
                    if (mfg.MfgID != IDNull)
                    {
                        throw new InformationalException("Posted manufacturings cannot be deleted.");
                    }
                }

                _colMfgs.Clear();
            }
        }
    }
}
