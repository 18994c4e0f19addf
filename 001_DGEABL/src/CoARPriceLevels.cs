/*
 * Runs table-level operations on ARPriceLevels: deleting a level, finding the current default
 * level, fetching one level by ID as a CoARPriceLevel, and looking up an ID by price level code.
 * Lookups that find nothing return Basic.IDNull or null.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using static DG.DB.Utils.Core;
    using System.Runtime.InteropServices;

    [ProgId("CoARPriceLevels_NET.CoARPriceLevels")]
    public class CoARPriceLevels
    {
        private const string ME_NAME = "CoARPriceLevels";

        /// <summary>
        /// Delete rights are checked before the row is removed.
        /// </summary>
        public void Delete(int lPriceLevelID)
        {
            string sSql = string.Empty;

            Core.CheckRights("ARPriceLevels", Core.CO_RIGHTS_ENUM.conrDelete);

            sSql = "DELETE FROM ARPricelevels WHERE PriceLevelID = " + lPriceLevelID;
            Connection.Execute(sSql);
        }

        /// <summary>
        /// Returns the ID of a level flagged DefPrice other than lngExcludeID, or Basic.IDNull when
        /// there is none; passing the level being edited asks whether some other level is already
        /// the default.
        /// </summary>
        public int DefaultExists(int lngExcludeID)
        {
            Results objRs = null;
            string sSql = string.Empty;
            int lDefID = Basic.IDNull;

            sSql = "SELECT PriceLevelID FROM ARPriceLevels WHERE DefPrice = 1 AND PriceLevelID <> " + lngExcludeID;
            if (Connection.GetResults(sSql, out objRs))
            {
                lDefID = objRs.FieldValueInt("PriceLevelID");
            }
            Connection.CloseResults(objRs);

            return lDefID;
        }

        /// <summary>
        /// Excludes only a row whose ID equals Basic.IDNull, so any default level with a real ID is
        /// reported.
        /// </summary>
        public int DefaultExists()
        {
            return this.DefaultExists(Basic.IDNull);
        }

        public CoARPriceLevel Create()
        {
            return new CoARPriceLevel();
        }

        /// <summary>
        /// Returns null when no row has the ID; otherwise a new CoARPriceLevel loaded from that
        /// row.
        /// </summary>
        public CoARPriceLevel this[int lPriceLevelID]
        {
            get
            {
                CoARPriceLevel objPriceLevel = null;
                Results objRs = null;
                string sSql = string.Empty;

                Core.CheckRights("ARPriceLevels", Core.CO_RIGHTS_ENUM.conrAdd);

                sSql = "SELECT * FROM ARPriceLevels WHERE PriceLevelID = " + lPriceLevelID;
                if (Connection.GetResults(sSql, out objRs))
                {
                    objPriceLevel = new CoARPriceLevel();
                    objPriceLevel.Load(objRs);
                }
                Connection.CloseResults(objRs);

                return objPriceLevel;
            }
        }

        /// <summary>
        /// Searches customer-specific levels too.
        /// </summary>
        public static int GetIDForNumber(string sPriceLevel)
        {
            return GetIDForNumber(sPriceLevel, true);
        }

        /// <summary>
        /// With IncludeCustomerPrices false, levels tied to a customer are skipped; the code goes
        /// in as a parameter, and the finally block closes the results on both return paths.
        /// </summary>
        public static int GetIDForNumber(string sPriceLevel, bool IncludeCustomerPrices)
        {
            Results objRs = null;
            try
            {
                var sstmt = new SQLString();

                sstmt.Append(" SELECT PriceLevelID FROM ARPriceLevels WHERE PriceLevel = [@PriceLevel]");
                if (!IncludeCustomerPrices)
                {
                    sstmt.Append(" AND CustomerID IS NULL");
                }
                sstmt.addString("@PriceLevel", sPriceLevel);

                if (Connection.ExecuteSQLStringWithRs(sstmt, out objRs))
                {
                    return objRs.FieldValueInt("PriceLevelID");
                }
                return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(objRs);
            }
        }
    }
}
