/*
 * Holds equipment order data for distribution (last order date and quantity, yield, meter type,
 * three-month average volume and distributed quantity) and sorts by LastOrderedDate through
 * IComparable.
 */
using System;
using DG.DB.Utils;

namespace DG.EA.BL {
  public class CoSODistributeItem : System.IComparable {
    #region "Properties"
    public int EquipmentID { get; set; } = Basic.IDNull;

    public string EquipmentNumber { get; set; } = string.Empty;

    public string Make { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public DateTime LastOrderedDate { get; set; } = Basic.DateNull;

    public int LastOrderedQuantity { get; set; } = Basic.IDNull;

    public int Yield { get; set; } = Basic.IDNull;

    public int DistributedQuantity { get; set; }

    public string MeterType { get; set; } = string.Empty;

    public Double AvgMonthlyVolume3Mo { get; set; } = Basic.IDNull;

    /// <summary>
    /// A null argument counts as smaller, so it returns 1. A different type throws
    /// ApplicationException. Two items with the same date compare as 0, and items left at DateNull
    /// sort by whatever value DateNull holds.
    /// </summary>
    public int CompareTo(Object obj) {
      if (obj == null) return 1;
      CoSODistributeItem distributeItem = obj as CoSODistributeItem;
      if (distributeItem != null) {
        return (this.LastOrderedDate.CompareTo(distributeItem.LastOrderedDate));
      } else {
        throw new ApplicationException("Object is not a CoSODistributeItem.");
      }
    }
    #endregion
  }
}
