/*
 * Holds one SCProblemCodes row in memory, with dirty and deleted flags for a caller that tracks
 * changes. Load copies a row's columns into the properties, and Clone makes an independent copy
 * that includes both flags. Nothing here writes back to the database.
 */
using System;
using DG.DB;
using DG.Environment;
using DG.Exceptions;
using DG.Utils.Obsolete.Conversion;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCProblemCode_NET.CoSCProblemCode")]
    public class CoSCProblemCode
    {
        private const string ME_NAME = "CoSCProblemCode";

        public string ProblemCode { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Active { get; set; }

        private int _iProblemCodeID = DB.Utils.Basic.IDNull;

        public int ProblemCodeID
        {
            get => _iProblemCodeID;

            set => _iProblemCodeID = value;
        }

        private bool _bBypassMeterReadingRequirement;

        public bool BypassMeterReadingRequirement
        {
            get => _bBypassMeterReadingRequirement;
            set => _bBypassMeterReadingRequirement = value;
        }

        /// <summary>
        /// Set by Load from its bSetDirty argument and copied by Clone. Otherwise only the caller
        /// changes it.
        /// </summary>
        private bool _bIsDirty;

        public bool IsDirty
        {
            get => _bIsDirty;
            set => _bIsDirty = value;
        }

        /// <summary>
        /// Neither Load nor any other code here sets this flag, apart from Clone copying it.
        /// </summary>
        private bool _bDeleted;

        public bool Deleted
        {
            get => _bDeleted;
            set => _bDeleted = value;
        }

        /// <summary>
        /// If no row matches, every property, including IsDirty, keeps its previous value.
        /// </summary>
        public void Load(int lngProblemCodeID, bool bSetDirty = false)
        {
            Results objResults = null;

            try
            {
                string strSQL = string.Empty;

                strSQL = "SELECT * FROM SCProblemCodes WHERE ProblemCodeID = " + lngProblemCodeID.ToString();

                if (Connection.GetResults(strSQL, out objResults))
                {
                    ProblemCodeID = lngProblemCodeID;

                    ProblemCode = ConvertNull.Zns(objResults.FieldValueString("ProblemCode"));

                    Description = ConvertNull.Zns(objResults.FieldValueString("Description"));

                    Active = objResults.FieldValueBool("Active");

                    BypassMeterReadingRequirement = objResults.FieldValueBool("BypassMeterReadingRequirement");

                    // With the default false, a freshly loaded object reads as unchanged. Passing
                    // true marks it as needing a save.
                    IsDirty = bSetDirty;
                }

                Connection.CloseResults(objResults);
            }
            catch (Exception ex)
            {
                // The results are closed on the error path too, before the exception is reissued
                // to the caller.
                Connection.CloseResults(objResults);

                throw Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// string.Copy gives the clone its own string instances. The remaining members are value
        /// types and copy directly.
        /// </summary>
        public CoSCProblemCode Clone()
        {
            CoSCProblemCode objNew = new CoSCProblemCode();

            objNew.ProblemCodeID = ProblemCodeID;
            objNew.ProblemCode = string.Copy(ProblemCode);
            objNew.Description = string.Copy(Description);
            objNew.Active = Active;
            objNew.BypassMeterReadingRequirement = BypassMeterReadingRequirement;
            objNew.IsDirty = IsDirty;
            objNew.Deleted = Deleted;
            return objNew;
        }
    }
}
