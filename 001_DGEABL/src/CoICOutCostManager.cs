using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Finds the outside-cost rate of a line: the rate of the out-cost code that the sales rep is
    /// assigned (ARSalesRepOutCostCodes) within the item's out-cost group on the date, else the
    /// group's default rate. A rate of 0.1 marks the cost up by 10%.
    /// </summary>
    [ProgId("CoICOutCostManager_NET.CoICOutCostManager")]
    public class CoICOutCostManager
    {
        private const string ME_NAME = "CoICOutCostManager";

        /// <summary>
        /// An item without an out-cost group has no outside cost, so its rate is 0.
        /// </summary>
        public double CalcOutCostRate(ref int lSalesRepID, int lOutCostGroupID, DateTime dDate)
        {
            Results rs = null;
            SQLString sql;
            double dRate = 0;

            if (lOutCostGroupID == Basic.IDNull || lOutCostGroupID == 0)
                return 0;

            if (lSalesRepID != Basic.IDNull && lSalesRepID != 0)
            {
                // The latest assignment that covers the date wins.
                sql = new SQLString();
                sql.Append("SELECT TOP 1 c.Rate FROM ARSalesRepOutCostCodes s " +
                           "INNER JOIN ICOutCostCodes c ON c.OutCostCodeID = s.OutCostCodeID " +
                           "WHERE s.SalesRepID = [@SalesRepID] AND c.OutCostGroupID = [@OutCostGroupID] AND c.Active = 1 " +
                           "AND (s.StartDate IS NULL OR s.StartDate <= [@Date]) AND (s.ExpDate IS NULL OR s.ExpDate >= [@Date]) " +
                           "ORDER BY s.StartDate DESC");
                sql.addInt("@SalesRepID", lSalesRepID);
                sql.addInt("@OutCostGroupID", lOutCostGroupID);
                sql.addDate("@Date", dDate);
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    dRate = rs.NZFieldValueDouble("Rate");
                    Connection.CloseResults(rs);
                    return dRate;
                }
                Connection.CloseResults(rs);
            }

            sql = new SQLString();
            sql.Append("SELECT DefaultRate FROM ICOutCostGroups WHERE OutCostGroupID = [@OutCostGroupID]");
            sql.addInt("@OutCostGroupID", lOutCostGroupID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                dRate = rs.NZFieldValueDouble("DefaultRate");
            Connection.CloseResults(rs);
            return dRate;
        }
    }
}
