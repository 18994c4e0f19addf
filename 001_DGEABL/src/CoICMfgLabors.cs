/*
 * Keeps the labor lines of one manufacturing record in memory. InitNew gives an empty collection,
 * while InitData runs a query, builds one CoICMfgLabor per returned row through that line's
 * InitData and then closes the results. Create appends a blank line, Delete removes a line by
 * index, and Clear removes them all; neither removal checks whether a line was loaded from stored
 * rows.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoICMfgLabors_NET.CoICMfgLabors")]
    public class CoICMfgLabors
    {
        // constants
        private const string ME_NAME = "CoICMfgLabors";

        // collections
        private CoCollection<CoICMfgLabor> _colLabors;

        private void Load(string strQuery)
        {
            Results rs = null;
            CoICMfgLabor objLabor = null;

            _colLabors = new();
            // An empty query skips the database and leaves the fresh, empty collection; each Load
            // replaces any earlier items.
            if (strQuery.Length > 0)
            {
                if (Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        objLabor = new();

                        objLabor.InitData(rs);
                        _colLabors.Add(objLabor);
                        objLabor = null;
                        rs.MoveNext();
                    }
                }
                // Runs whether or not GetResults succeeded.
                Connection.CloseResults(rs);
            }
        }

        internal void InitNew()
        {
            Load("");
        }

        internal void InitData(string strQuery)
        {
            Load(strQuery);
        }

        public int Count => _colLabors.Count;

        public CoICMfgLabor Create()
        {
            CoICMfgLabor functionReturnValue = null;

            functionReturnValue = new();
            functionReturnValue.InitNew();

            _colLabors.Add(functionReturnValue);

            return functionReturnValue;
        }

        public CoICMfgLabor this[int i] => _colLabors[i];

        public void Delete(int lIndex)
        {
            _colLabors.Remove(lIndex);
        }

        public void Clear()
        {
            _colLabors.Clear();
        }
    }
}
