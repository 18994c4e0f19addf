/*
 * Holds the material lines of one manufacturing record. InitNew and InitData store the
 * manufacturing type and MfgID before loading, because Load hands both to every line it builds
 * from the query rows, and Create passes them to each blank line. Delete and DeleteAll refuse to
 * remove any line that carries a detail number, meaning one loaded from stored rows.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    [ProgId("CoICMfgMaterials_NET.CoICMfgMaterials")]
    public class CoICMfgMaterials
    {
        // constants
        private const string ME_NAME = "CoICMfgMaterials";

        // COLLECTIONS
        private CoCollection<CoICMfgMaterial> _colMaterials;

        // long integers
        private int _lngMfgID = IDNull;

        // doubles
        private double _dblOrderQuantity = 0;
        private double _dblOrderFinished = 0;
        private double _dblOrderCanceled = 0;

        // special variables
        private CoICMfg.eMfgType _eMfgType = 0;

        // METHODS

        // special procedures

        private void Load(string strQuery)
        {
            Results rs = null;
            CoICMfgMaterial objMaterial = null;

            _colMaterials = new();
            // An empty query leaves the new, empty collection; each call replaces earlier lines.
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        // Each row's line gets the collection's type and MfgID before its own
                        // fields are read from the row.
                        objMaterial = new();

                        objMaterial.InitData(_eMfgType, _lngMfgID, rs);                      
                        _colMaterials.Add(objMaterial);
                        
                        rs.MoveNext();
                    }
                }
                // Closes the results whether or not GetResults succeeded.
                Connection.CloseResults(rs);
            }
        }

        // methods

        internal void InitNew(CoICMfg.eMfgType eType, int lngMfgID)
        {

            _eMfgType = eType;
            _lngMfgID = lngMfgID;
            Load("");
        }

        internal void InitData(CoICMfg.eMfgType eType, int lngMfgID, string strQuery)
        {

            _eMfgType = eType;
            _lngMfgID = lngMfgID;
            Load(strQuery);
        }

        public int Count => _colMaterials.Count;

        public CoICMfgMaterial Create()
        {
            CoICMfgMaterial functionReturnValue = null;
            functionReturnValue = new();
            functionReturnValue.InitNew(_eMfgType, _lngMfgID);
            _colMaterials.Add(functionReturnValue);

            return functionReturnValue;
        }

        public CoICMfgMaterial this[int i] => _colMaterials[i];

        public void Delete(int lIndex)
        {

            CoICMfgMaterial material = null;

            material = _colMaterials[lIndex];
            // Lines made by Create have DetailID IDNull and can be removed; a loaded line raises
            // an error and stays in the collection.
            if (material.DetailID != IDNull)
            {
                throw new InformationalException("Posted manufacturing materials cannot be deleted.");
            }
            else
            {
                material = null;
                _colMaterials.Remove(lIndex);
            }
        }

        public void DeleteAll()
        {

            // Checks every line before clearing, so a single loaded line throws and leaves the
            // whole collection untouched.
            for (int i = 0; i < _colMaterials.Count; i++)
            {
                CoICMfgMaterial material = _colMaterials[i];
                if (material.DetailID != IDNull)
                {
                    throw new InformationalException("Posted manufacturing materials cannot be deleted.");
                }
                material = null;
            }
            _colMaterials.Clear();
        }
    }
}
