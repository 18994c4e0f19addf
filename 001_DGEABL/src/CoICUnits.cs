/*
 * Gives access to ICUnits rows by ID: it creates blank units, loads a unit by ID, deletes by ID,
 * and looks up an ID from a TextID. The indexer and Delete each check the matching right first;
 * GetIDForNumber performs no rights check.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    [ProgId("CoICUnits_NET.CoICUnits")]
    public class CoICUnits
    {
        private const String ME_NAME = "CoICUnits";

        public CoICUnit Create()
        {
            return new CoICUnit();
        }

        /// <summary>
        /// Returns null if GetResults reports failure; otherwise it returns a unit loaded from the
        /// row.
        /// </summary>
        public CoICUnit this[int lUnitID]
        {
            get
            {
                CoICUnit obj = null;
                Results rs = null;
                string sSQL = String.Empty;

                Core.CheckRights("ICUnits", Core.CO_RIGHTS_ENUM.cor_READ);

                sSQL = "SELECT * FROM ICUnits WHERE ID = " + lUnitID.ToString();

                if (Connection.GetResults(sSQL, out rs))
                {
                    obj = new CoICUnit();
                    // Load(rs) reads from this row and leaves it open; it is closed just below.
                    obj.Load(rs);
                }

                Connection.CloseResults(rs);

                return obj;
            }
        }

        public void Delete(int lUnitID)
        {
            string sSQL = String.Empty;

            Core.CheckRights("ICUnits", Core.CO_RIGHTS_ENUM.cor_DELETE);

            sSQL = "DELETE FROM ICUnits WHERE ID = " + lUnitID.ToString();

            // Runs as a single statement with no transaction of its own.
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Matches on TextID, not on ID, and returns Basic.IDNull when the query reports failure.
        /// The finally block closes the results on every return path.
        /// </summary>
        public static int GetIDForNumber(string sUnits)
        {
            Results rs = null;
            try
            {
                SQLString sq = new SQLString();
                sq.Append
                    (" SELECT ID " 
                    + " FROM ICUnits " 
                    + " WHERE TextID = [@Units]");
                sq.addString("@Units", sUnits);

                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    return rs.FieldValueID("ID");
                }
                else
                    return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }
}
