using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Represents an component use to record the condition of equipment
    /// </summary>
    public partial class CoSCEquipmentCondition
    {
        /// <summary>
        /// Get the report condiotin id for the given report condition name
        /// </summary>
        /// <param name="sCondition">The report condition name to get the id for</param>
        /// <returns>The id of the report condition</returns>
        public static int GetIDForNumber(string sCondition)
        {
            // Returns the ID of the condition whose name matches exactly, or IDNull when none
            // does.
            Results oRS = null;

            try
            {
                SQLString oSQL = new SQLString();

                oSQL.Append("SELECT SCEquipmentConditionID FROM SCEquipmentConditions WHERE ConditionName = [@Condition]");
                oSQL.addString("@Condition", sCondition);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRS))
                {
                    return oRS.FieldValueID("SCEquipmentConditionID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                // Results are closed in finally so they are released on both the return paths and
                // an exception.
                Connection.CloseResults(oRS);
            }
        }
    }
}
