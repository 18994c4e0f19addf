/*
 * Caches CoSHTaxFlag objects in a lazily created collection and serves lookups by name or ID from
 * it. Each lookup scans the cache first, and on a miss it loads the flag from the database and
 * adds it when found, so repeated lookups of one flag are served from memory. Load instead clears
 * the cache and refills it with every row of SHTaxFlags.
 */
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoSHTaxFlags_NET.CoSHTaxFlags")]
    public class CoSHTaxFlags
    {
        private const string ME_NAME = "CoSHaxFlags";

        private CoCollection<CoSHTaxFlag> _m_col;
        private CoCollection<CoSHTaxFlag> _col
        {
            // The backing collection is created on first use, so Count, the indexer and Add work
            // on a new instance without any setup.
            get { if (_m_col == null) _m_col = new CoCollection<CoSHTaxFlag>(); return _m_col; }
            set { _m_col = value; }
        }

        /// <summary>
        /// Return the count
        /// </summary>
        public int Count
        {
            get { return _col.Count; }
        }

        /// <summary>
        /// Default the item property
        /// </summary>
        public CoSHTaxFlag this[int i]  // Note use of indexer property.
        {
            get { return _col[i]; }
        }

        /// <summary>
        /// Add a Tax Flag entry to the collection
        /// </summary>
        /// <returns>The Tax Flag detail collection count</returns>
        public int Add(CoSHTaxFlag detail)
        {
            _col.Add(detail);

            return _col.Count;
        }

        /// <summary>
        /// remove a TaxFlag
        /// </summary>
        /// <param name="vIndex">A Tax Flag Index</param>
        public void Remove(int vIndex)
        {
            _col.Remove(vIndex);
        }

        /// <summary>
        /// Clear the collection of data
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }


        /// <summary>
        /// Retrieve TaxFlag by Name
        /// </summary>
        /// <returns>Tax Flag</returns>
        public CoSHTaxFlag GetTaxFlagByName(string sTaxFlag)
        {
            bool bFound = false;
            CoSHTaxFlag obj = null;

            // Names match by exact, case-sensitive string equality, both in the cache scan and
            // when checking the loaded flag.
            for (int i = 0; i < Count; i++)
            {
                CoSHTaxFlag objFlag = this[i];

                if (objFlag.TaxFlag == sTaxFlag)
                {
                    bFound = true;
                    obj = objFlag;
                    break;
                }
            }

            // If the name is not in the table, the new object keeps its default empty TaxFlag.
            // Unless the requested name is itself empty, nothing is added and null is returned.
            if (!bFound)
            {
                CoSHTaxFlag objFlag = new CoSHTaxFlag();

                objFlag.LoadByTaxFlagName(sTaxFlag);

                if (objFlag.TaxFlag == sTaxFlag)
                {
                    bFound = true;
                    obj = objFlag;
                    Add(objFlag);
                }
            }

            return obj;
        }

        /// <summary>
        /// Retrieve TaxFlag based on given TaxFlagID
        /// </summary>
        /// <returns>Tax Flag</returns>
        public CoSHTaxFlag GetTaxFlagByID(int iTaxFlagID)
        {
            bool bFound = false;
            CoSHTaxFlag obj = null;

            for (int i = 0; i < Count; i++)
            {
                if (this[i].TaxFlagID == iTaxFlagID)
                {
                    bFound = true;
                    obj = this[i];
                    break;
                }
            }

            if (!bFound)
            {
                obj = new CoSHTaxFlag();

                obj.Load(iTaxFlagID);

                // The loaded ID is compared with the request to tell a found row from an unfilled
                // object; on a miss null is returned and nothing is cached.
                if (obj.TaxFlagID == iTaxFlagID)
                {
                    bFound = true;
                    Add(obj);

                }
                else
                {
                    obj = null;
                }
            }

            return obj;
        }

        /// <summary>
        /// Retrieve TaxFlag
        /// </summary>
        public string GetTaxFlagNameByID(int iTaxFlagID)
        {
            string sReturn = "";
            CoSHTaxFlag objFlag;

            objFlag = GetTaxFlagByID(iTaxFlagID);

            if (objFlag != null)
            {
                sReturn = objFlag.TaxFlag;

                // Sub flags append their base flag's name in parentheses, recursing through this
                // method. Example: sub flag X with base Y gives "X (Y)", and an unknown base ID
                // gives "X ()".
                if (objFlag.FlagType == CoSHTaxFlag.enFlagType.SUB)
                {
                    sReturn = sReturn + " (" + GetTaxFlagNameByID(objFlag.BaseFlagID) + ")";
                }
            }

            return sReturn;
        }


        /// <summary>
        /// Retrieve BitValue
        /// </summary>
        public int GetBitValue(int nTaxFlagID)
        {
            int nValue = 0;
            bool bFound = false;

            for (int i = 0; i < Count; i++)
            {
                if (this[i].TaxFlagID == nTaxFlagID)
                {
                    nValue = this[i].BitValue;
                    bFound = true;
                    break;
                }
            }

            // On a cache miss the flag is loaded and cached; an ID found in neither place returns
            // a bit value of 0.
            if (!bFound)
            {
                CoSHTaxFlag objFlag = new CoSHTaxFlag();

                objFlag.Load(nTaxFlagID);

                if (objFlag.TaxFlagID == nTaxFlagID)
                {
                    bFound = true;
                    nValue = objFlag.BitValue;
                    Add(objFlag);
                }
            }

            return nValue;
        }

        /// <summary>
        /// Insert data in to current collection object
        /// </summary>
        public void Load()
        {
            DG.DB.Results results = null;
            string sSql = string.Empty;
            CoSHTaxFlag taxFlagObj = null;

            sSql = "SELECT * FROM SHTaxFlags ";

            //Clear current collection contents
            Clear();

            // Flags cached by earlier lookups are dropped first, so after Load the collection
            // mirrors the table; if the query fails the collection stays empty.
            if (DG.DB.Connection.GetResults(sSql, out results))
            {
                while (results.HasMoreRecords())
                {
                    taxFlagObj = new CoSHTaxFlag();
                    taxFlagObj.TaxFlagID = results.FieldValueInt("TaxFlagID");
                    taxFlagObj.TaxFlag = results.FieldValueString("TaxFlag");
                    taxFlagObj.Description = results.NZFieldValueString("Description");
                    taxFlagObj.BitValue = results.FieldValueInt("BitValue");
                    taxFlagObj.BaseFlagID = results.NZFieldValueInt("BaseFlagID");
                    taxFlagObj.FlagType = (CoSHTaxFlag.enFlagType)results.FieldValueInt("FlagType");
                    taxFlagObj.Active = results.FieldValueBool("Active");

                    // Add the data
                    Add(taxFlagObj);

                    results.MoveNext();
                    taxFlagObj = null;
                }
            }

            DG.DB.Connection.CloseResults(results);
        }
    }
}
