/*
 * Holds the data for one include row of a billing account code: a service code with its code text
 * and description, the COGS GL account and department IDs, and the names of that account and
 * department. Load fills every property from a joined query, while Save writes back only the three
 * IDs.
 */
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCBillingAccountCodeInclude_NET.CoSCBillingAccountCodeInclude")]
    public class CoSCBillingAccountCodeInclude : DG.Utils.ICoCollectable
    {
        #region "Members"

        private int _lServiceCodeID;
        /// <summary>
        /// Text fields start empty rather than null.
        /// </summary>
        private string _sServiceCode = string.Empty;
        private string _sServiceCodeDesc = string.Empty;
        /// <summary>
        /// Save writes this ID after General.NegOneToZero. The account and department names are
        /// only displayed and are never saved.
        /// </summary>
        private int _lCOGSGLID;
        private string _sCOGSAccountName = string.Empty;
        private int _lDeptID;
        private string _sDeptName = string.Empty;

        #endregion

        #region "Properties"

        /// <summary>
        /// Together with the owning code's ID, this forms the row that Save inserts.
        /// </summary>
        public int ServiceCodeID
        {
            get
            {
                return _lServiceCodeID;
            }

            set
            {
                _lServiceCodeID = value;
            }
        }

        public string ServiceCode
        {
            get
            {
                return _sServiceCode;
            }

            set
            {
                _sServiceCode = value;
            }
        }

        public string ServiceCodeDesc
        {
            get
            {
                return _sServiceCodeDesc;
            }

            set
            {
                _sServiceCodeDesc = value;
            }
        }

        public int COGSGLID
        {
            get
            {
                return _lCOGSGLID;
            }

            set
            {
                _lCOGSGLID = value;
            }
        }

        public string COGSAccountName
        {
            get
            {
                return _sCOGSAccountName;
            }

            set
            {
                _sCOGSAccountName = value;
            }
        }

        public int DeptID
        {
            get
            {
                return _lDeptID;
            }

            set
            {
                _lDeptID = value;
            }
        }

        public string DeptName
        {
            get
            {
                return _sDeptName;
            }

            set
            {
                _sDeptName = value;
            }
        }

        #endregion
    }
}
