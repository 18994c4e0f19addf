/*
 * Holds one call status type as read-only values: a numeric type ID, a type name and a
 * description. Code in the same assembly fills it by handing a Results row to InitData, which
 * passes it to Load. The public properties only read the stored fields. ID and TextID return
 * TypeID and TypeName again under other names.
 */
using DG.DB;
using DG.Utils.Obsolete;
using System;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCCallStatusType_NET.CoSCCallStatusType")]
    public class CoSCCallStatusType : CoObject
    {
        #region "------ Private Declarations ------"
        
        private int _lngTypeID;
        private string _strTypeName = String.Empty;
        private string _strDescription = string.Empty;

        #endregion

        #region "------ Private Methods ------"

        /// <summary>
        /// A null row resets all three fields to zero or empty, so a reused object keeps no values
        /// from an earlier row. Both string columns go through Zns before they are stored.
        /// </summary>
        private void Load(Results rs)
        {
            if ((rs == null))
            {
                _lngTypeID = 0;
                _strTypeName = "";
                _strDescription = "";
                return;
            }

            _lngTypeID = rs.FieldValueInt("TypeID");
            _strTypeName = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("Type"));
            _strDescription = DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("Description"));
        }

        #endregion

        #region "------ Public Methods ------"

        /// <summary>
        /// Internal, so only code in this assembly can fill the object, for example
        /// CoSCCallStatusTypes.Item.
        /// </summary>
        internal void InitData(Results rs)
        {
            Load(rs);
        }

        #endregion

        public int ID
        {
            get
            {
                return TypeID;
            }
        }

        public string TextID
        {
            get
            {
                return TypeName;
            }
        }

        public int TypeID
        {
            get
            {
                return _lngTypeID;
            }
        }

        public string TypeName
        {
            get
            {
                return _strTypeName;
            }
        }

        public string Description
        {
            get
            {
                return _strDescription;
            }
        }
    }
}
