/*
 * Reads the name of one price level from ARPriceLevels by its ID.
 */
using DG;
using DG.EA.BL.ports;

namespace DG.EA.BL.DataStore
{
    public class CustomerStore : ICustomerStore
    {
        public string GetPriceLevelName(int pricelLevelID)
        {
            DB.Results rs = null;

            try
            {
                DB.SQLString sqlStr = new DB.SQLString();
                sqlStr.Append(" SELECT PriceLevel  FROM ARPriceLevels WHERE PriceLevelID = [@PriceLevelID]");
                sqlStr.addInt("@PriceLevelID", pricelLevelID);

                // A false result from the execute call yields an empty string, not null. Otherwise
                // PriceLevel is read from the current record.
                if (DB.Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                {
                    return rs.FieldValueString("PriceLevel");
                }
                else
                {
                    return "";
                }
            }
            finally
            {
                // This runs after either return, so the reader is closed once the value has been
                // read.
                DB.Connection.CloseResults(rs);
            }
        }
    }
}
