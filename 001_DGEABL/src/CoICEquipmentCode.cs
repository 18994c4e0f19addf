/*
 * Looks up the ID of an equipment code from its code text.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICEquipmentCode_NET.CoICEquipmentCode")]
    public class CoICEquipmentCode
    {
        public string EquipmentCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; }

        /// <summary>
        /// Runs a parameterized query for the code. When the execute reports success, it returns
        /// the EquipmentCodeID of the current row; otherwise it returns Basic.IDNull. The finally
        /// block closes the results on every path, including a return from inside try or an
        /// exception.
        /// </summary>
        public static int GetIDForNumber(string sEquipmentCode)
        {
            Results oRS = null;
            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(" ");
                oSQL.Append("SELECT EquipmentCodeID ");
                oSQL.Append(" FROM ICEquipmentCodes ");
                oSQL.Append(" WHERE EquipmentCode = [@EquipmentCode]");
                oSQL.addString("@EquipmentCode", sEquipmentCode);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRS))
                {
                    return oRS.FieldValueID("EquipmentCodeID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oRS);
            }
        }
    }
}
