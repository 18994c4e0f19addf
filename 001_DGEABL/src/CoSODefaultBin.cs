/*
 * Holds one warehouse and bin pair, each with ID, code and description; the string properties
 * start empty rather than null.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSODefaultBin_NET.CoSODefaultBin")]
    public class CoSODefaultBin
    {
        public int WarehouseID { get; set; }

        public string Warehouse { get; set; } = string.Empty;

        public string WarehouseDesc { get; set; } = string.Empty;

        public int BinID { get; set; }

        public string Bin { get; set; } = string.Empty;

        public string BinDesc { get; set; } = string.Empty;
    }
}
