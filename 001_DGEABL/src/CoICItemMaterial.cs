/*
 * Holds one material line of an item, with its material ID, item code, description, unit and
 * quantity, filled by Load from the current Results record.
 */
using System;
using DG.Utils;
using DG.Utils.Obsolete;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICItemMaterial_NET.CoICItemMaterial")]
    public class CoICItemMaterial : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICItemMaterial";

        public int MaterialID { get; set; }
        public string Item { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public string StandardUM { get; set; } = string.Empty;
        public double Quantity { get; set; }

        /// <summary>
        /// A null row resets every field to zero or empty.
        /// </summary>
        public void Load(DG.DB.Results rs)
        {
            if (rs != null)
            {
                MaterialID = rs.FieldValueInt("MaterialID");
                Item = rs.FieldValueString("Item");
                // The Description and UM columns feed ItemDesc and StandardUM; the description
                // goes through ConvertNull.Nzs before it is stored.
                ItemDesc = DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(rs.FieldValueString("Description"));
                StandardUM = rs.FieldValueString("UM");
                Quantity = rs.FieldValueDouble("Quantity");
            }
            else
            {
                MaterialID = 0;
                Item = "";
                ItemDesc = "";
                StandardUM = "";
                Quantity = 0;
            }
        }
    }
}
