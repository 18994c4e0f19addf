/*
 * Looks up one row of SCCallStatusTypes by type name or by numeric ID. It returns the row as a
 * CoSCCallStatusType, or null when the query finds no row.
 */
using DG.DB;
using System;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCCallStatusTypes_NET.CoSCCallStatusTypes")]
    public class CoSCCallStatusTypes
    {
        #region "------ Private Declarations ------"

        private const string ME_NAME = "CoSCCallStatusTypes";

        #endregion

        #region "------ Public Methods ------"

        public CoSCCallStatusType Item(object vntKey)
        {
            CoSCCallStatusType oItem = null;
            CoSCCallStatusType oReturn = null;
            Results rs = null;
            string strSQL = string.Empty;

            // A string key is quoted with SQLQuotedString and matched against Type. Any other key
            // is converted with Convert.ToString and matched against TypeID, so a key of 3 gives
            // "WHERE TypeID = 3".
            if (vntKey is string)
            {
                strSQL = "SELECT TypeID, Type, Description FROM SCCallStatusTypes WHERE Type = " + DG.DB.Utils.Basic.SQLQuotedString(vntKey.ToString());
            }
            else
            {
                strSQL = "SELECT TypeID, Type, Description FROM SCCallStatusTypes WHERE TypeID = " + Convert.ToString(vntKey);
            }

            // return as on object, if not nothing then return type
            if (Connection.GetResults(strSQL, out rs))
            {
                oItem = new CoSCCallStatusType();
                oItem.InitData(rs);
            }

            // Runs on both the found and the not-found path, so the result set is closed either
            // way.
            Connection.CloseResults(rs);

            oReturn = oItem;
            oItem = null;

            return oReturn;
        }
        #endregion
    }
}
