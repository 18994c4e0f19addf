/*
 * Holds one transaction row for an equipment, contract and customer, with date, type, description
 * and quantity. It sorts by Date through IComparable.
 */
using System;
using DG.DB.Utils;

namespace DG.EA.BL {
  public class CoSODuplicateItem : System.IComparable {
    #region "Properties"

    public int TransactionID { get; set; } = Basic.IDNull;

    public int EquipmentID { get; set; } = Basic.IDNull;

    public DateTime Date { get; set; } = Basic.DateNull;

    public string Transaction { get; set; } = string.Empty;

    public string TransactionType { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public double Quantity { get; set; } = Basic.IDNull;

    public string EquipmentNumber { get; set; } = string.Empty;

    public string ContractNumber { get; set; } = string.Empty;

    public string CustomerName { get; set; } = string.Empty;

    public string CustomerNumber { get; set; } = string.Empty;

    /// <summary>
    /// Returns 1 for a null argument and throws ApplicationException for any other type. Otherwise
    /// the result is the DateTime comparison, so the earlier date sorts first.
    /// </summary>
    public int CompareTo(Object obj) {
      if (obj == null) return 1;
      CoSODuplicateItem dupItem = obj as CoSODuplicateItem;
      if (dupItem != null) {
        return (this.Date.CompareTo(dupItem.Date));
      } else {
        throw new ApplicationException("Object is not a CoSODuplicateItem.");
      }
    }
    #endregion
  }
}
