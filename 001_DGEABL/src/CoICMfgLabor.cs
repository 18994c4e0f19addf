/*
 * Holds one labor line of a manufacturing record: an employee, hours worked and an hourly rate,
 * with Amount derived from hours times rate. The owning collection calls InitNew for a blank line
 * or InitData with a positioned result set, and both run Load, which also rebuilds the bookmark
 * and drops the cached employee object. Store then inserts the line as a row under the parent
 * MfgID, using a detail number taken from the caller's counter.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoICMfgLabor_NET.CoICMfgLabor")]
    public class CoICMfgLabor : ICoCollectable
    {
        // FIELDS

        // constants
        private const string ME_NAME = "CoICMfgLabor";

        // strings
        private string _strBookmark = string.Empty;

        // long integers
        private int _lngDetailID = IDNull;
        private int _lngEmployeeID = IDNull;

        // doubles
        private double _dblHours;

        // currency variables
        private currency _curRate = (currency)0;

        /// <summary>
        /// With a result set it copies the current row's fields, and without one it blanks every
        /// field. Either way the bookmark is rebuilt from the two resulting IDs and the cached
        /// employee is dropped, so EmployeeID_Obj looks the employee up again.
        /// </summary>
        private void Load(Results rs)
        {
            if (rs is not null)
            {
                _lngDetailID = rs.FieldValueInt("DetailID");
                _lngEmployeeID = rs.FieldValueInt("EmployeeID");
                _dblHours = rs.FieldValueDouble("Hours");
                _curRate = rs.FieldValueCurrency("Rate");
            }
            else // InitNew
            {
                _lngDetailID = IDNull;
                _lngEmployeeID = IDNull;
                _dblHours = 0;
                _curRate = (currency)0;
            }
            _strBookmark = CoDBUtilities.MakeRandomKey(_lngDetailID, _lngEmployeeID);
            _objEmployeeID = null;
        }

        internal void InitNew()
        {
            Load(null);
        }

        internal void InitData(Results rs)
        {
            Load(rs);
        }

        /// <summary>
        /// Inserts the line with DetailID = lngCounter + 1 and returns that number so the caller
        /// can pass it back as the next counter. For example, counter 0 stores detail 1 and returns
        /// 1, and a call with 1 then stores 2. Amount is written as it is computed at store time.
        /// </summary>
        internal int Store(int lngMfgID, int lngCounter)
        {
            int functionReturnValue = IDNull;
            SQLStatement objStatement = null;

            objStatement = new();

            functionReturnValue = lngCounter + 1;

            objStatement.Reset("ICMfgLabors");
            objStatement.addInt("MfgID", lngMfgID);
            objStatement.addInt("DetailID", functionReturnValue);
            objStatement.addInt("EmployeeID", _lngEmployeeID);
            objStatement.addDouble("Hours", _dblHours);
            objStatement.addCurrency("Rate", _curRate);
            objStatement.addCurrency("Amount", Amount);
            objStatement.addString("CreatorID", Common.AppUserName);
            objStatement.addString("UpdatorID", Common.AppUserName);
            Connection.ExecuteStatement(objStatement);

            objStatement = null;

            return functionReturnValue;
        }

        // PROPERTIES
        public string Bookmark => _strBookmark;

        public int DetailID => _lngDetailID;

        private CoPREmployee _objEmployeeID;
        public int EmployeeID 
        { 
            get { return _lngEmployeeID; }
            set 
            { 
                // The cached employee is cleared only on a real change, so setting the same ID
                // keeps the cached object.
                if(value != _lngEmployeeID)
                {
                    _objEmployeeID = null;
                    _lngEmployeeID = value; 
                }
            }
        }

        public CoPREmployee EmployeeID_Obj 
        { 
            get 
            {
                CoPREmployees oEmployees;

                // Looks the employee up through a new CoPREmployees only when an ID is set and
                // nothing is cached; with IDNull and no cached object it returns null.
                if (_lngEmployeeID != IDNull && _objEmployeeID is null)
                {
                    oEmployees = new();
                    _objEmployeeID = oEmployees[_lngEmployeeID];

                    oEmployees = null;
                }
                return _objEmployeeID;
            }

            set 
            { 
                _objEmployeeID = value;
                if(_objEmployeeID is null)
                    _lngEmployeeID = IDNull;
                else
                    _lngEmployeeID = _objEmployeeID.ID;
            }
        }

        public double Hours { get { return _dblHours; } set { _dblHours = value; } }
        public currency Rate { get { return _curRate; } set { _curRate = value; } }

        /// <summary>
        /// Multiplied as doubles, then cast; for example, 2.5 hours at a rate of 40 gives 100.
        /// </summary>
        public currency Amount => (currency)(_dblHours * (double)_curRate);
    }
}
