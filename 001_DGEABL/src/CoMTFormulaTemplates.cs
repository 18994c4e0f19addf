/*
 * Loads every formula template through the MT_FormulaTemplates_List procedure into an in-memory
 * collection, and saves them back by calling Save on each one. Load reads rows in order and hands
 * the current row to each new CoMTFormulaTemplate. The other members give indexed access to that
 * collection.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;


namespace DG.EA.BL
{
    [ProgId("CoMTFormulaTemplates_NET.CoMTFormulaTemplates")]
    public class CoMTFormulaTemplates
    {
        private const string ME_NAME = "CoMTFormulaTemplates";
        /// <summary>
        /// Holds the templates in the order they were added; Load appends to it and does not clear
        /// it first.
        /// </summary>
        private CoCollection<CoMTFormulaTemplate> _oFormulaTemplateList = new CoCollection<CoMTFormulaTemplate>();

        public bool Load()
        {
            Results oRs = null;

            try
            {
                Command oCmd = null;
                CoMTFormulaTemplate oMTFT = null;
                oCmd = new Command();
                oCmd.SetProcedure("MT_FormulaTemplates_List");
                // Passes 0 as the template ID.
                oCmd.AddZNID("@vi_FormulaTemplateID", 0);
                // If the procedure returns no results, nothing is added and Load still returns
                // true.
                if(Connection.ExecuteCommandWithRs(oCmd, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        oMTFT = new CoMTFormulaTemplate();
                        // Each template reads its fields from the current row of this result set;
                        // rows it fails to load are skipped rather than added.
                        if(oMTFT.Load(oRs.FieldValueInt("FormulaTemplateID"), oRs))
                        {
                            this.Add(oMTFT);
                        }
                        oMTFT = null;
                        oRs.MoveNext();
                    }
                }
                // Closes the result set on both the normal path and the exception path.
                Connection.CloseResults(oRs);
                // Returns true whenever no exception is thrown, so false is never returned.
                return true;
            }
            catch (Exception oEx)
            {
                Connection.CloseResults(oRs);
                throw Exceptions.Utils.ReissuedException(oEx);
            }
        }

        public bool Save()
        {
            // Saves in index order, ignores each template's return value and always reports true.
            for (int i = 0; i < this.Count; i++)
            {
                _oFormulaTemplateList[i].Save();
            }
            return true;
        }

        public CoMTFormulaTemplate GetItem(int lIndex)
        {
            return _oFormulaTemplateList[lIndex];
        }

        public void SetItem(int lIndex, CoMTFormulaTemplate oMTFT)
        {
            _oFormulaTemplateList.Add(oMTFT);
            _oFormulaTemplateList.Remove(lIndex);
        }

        public void Add(CoMTFormulaTemplate oMTFT)
        {
            _oFormulaTemplateList.Add(oMTFT);
        }

        public void Remove(int lIndex)
        {
            _oFormulaTemplateList.Remove(lIndex);
        }

        public int Count
        {
            get { return _oFormulaTemplateList.Count; }
        }
    }
}
