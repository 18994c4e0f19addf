/*
 * Holds one overage table record: a name, a description and an active flag, plus ten numbered
 * pairs of an integer range and a double rate, from Range1 with Rate1 through Range10 with Rate10.
 * Nothing here orders the ranges or checks them against each other; each value is a plain settable
 * property.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCOverageTable_NET.CoSCOverageTable")]
    public class CoSCOverageTable
    {
        #region Properties

        /// <summary>
        /// Range and rate values default to zero until they are set.
        /// </summary>
        public int Range1 { get; set; }

        public double Rate1 { get; set; }

        public int Range2 { get; set; }

        public double Rate2 { get; set; }

        public int Range3 { get; set; }

        public double Rate3 { get; set; }

        public int Range4 { get; set; }

        public double Rate4 { get; set; }

        public int Range5 { get; set; }

        public double Rate5 { get; set; }

        public int Range6 { get; set; }

        public double Rate6 { get; set; }

        public int Range7 { get; set; }

        public double Rate7 { get; set; }

        public int Range8 { get; set; }

        public double Rate8 { get; set; }

        public int Range9 { get; set; }

        public double Rate9 { get; set; }

        public int Range10 { get; set; }

        public double Rate10 { get; set; }

        public bool Active { get; set; }

        public string OverageTable { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

      #endregion Properties

    }
}
