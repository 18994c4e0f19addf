/*
 * Adds receivable-side fields to the shared invoice base: customer, bill-to, department and
 * location IDs that start at the ID sentinel, and shipping-notification settings. Nothing here is
 * checked or loaded, so callers set each value.
 */
namespace DG.EA.BL
{
  public abstract class CoARInvoiceBase : CoDGInvoiceBase
  {
    protected int _lngCustomerID = DG.DB.Utils.Basic.IDNull;
    public int CustomerID { get { return _lngCustomerID; } set { _lngCustomerID = value; } }

    protected int _lngBillToID = DG.DB.Utils.Basic.IDNull;
    public int BillToID { get { return _lngBillToID; } set { _lngBillToID = value; } }

    protected int _lngDeptID = DG.DB.Utils.Basic.IDNull;
    public int DeptID { get { return _lngDeptID; } set { _lngDeptID = value; } }

    protected int _lngLocationID = DG.DB.Utils.Basic.IDNull;
    public int LocationID { get { return _lngLocationID; } set { _lngLocationID = value; } }

    //shipping notifications
    public bool SendShippingNotifications { get; set; }
    /// <summary>
    /// The notification address fields start empty rather than null, so string operations on them
    /// do not need null checks.
    /// </summary>
    public string DefaultNotificationAddress { get; set; } = string.Empty;
    public string ShippingNotificationAdditionalEmails { get; set; } = string.Empty;
    public bool SendShippingNotificationToOrderByContact { get; set; }
  }
}
