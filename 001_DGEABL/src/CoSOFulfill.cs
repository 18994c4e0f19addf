/*
 * Models a sales-order fulfillment (a pack-slip transaction) and turns it into an AR invoice. Most
 * properties wrap backing fields. Details, ShipTos, SOOrder, ChargeAccount, TrackingEquipments and
 * ValidateMessage are built or loaded the first time they are read. CreateFromSalesOrderObject
 * runs the main path: it copies header and ship-to data from a sales order, then builds one detail
 * per line still to bill, computes tax when tax details exist, and finally builds a CoARInvoice
 * from the fulfill's fields. Tax details are kept in sync both ways between the fulfill and that
 * invoice through an event and an override.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL {
  [ProgId("CoSOFulfill_NET.CoSOFulfill")]
  public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer {
    private const string ME_NAME = "CoSOFulfill";

    #region Variable Declaration

    private int _lngDatePeriod;
    /// <summary>
    /// Backing field for Period. OverridePeriod writes the same field, so the two setters are
    /// interchangeable.
    /// </summary>
    private int _lngPeriod;
    /// <summary>
    /// A fraction applied to the billed detail total in CreateInvoiceFromFulfill. For example, 0.05
    /// reduces a total of 200 to 190.
    /// </summary>
    private double _dblDiscountRate;
    /// <summary>
    /// Stays null until Details is first read, which calls LoadDetails.
    /// </summary>
    private CoSOFulfillDetails _objDetails = null;
    private CoARChargeAccount _objChargeAccount = null; //We are declaring but not instaniating, leave that up to property get

    #endregion Variable Declaration

    #region Constructors/Destructors

    /// <summary>
    /// Cached by the SOOrder getter and never refreshed after that, even if SOID changes later.
    /// </summary>
    private CoSOOrder _oSOOrder = null;
    private bool _bSetOrderLineItemsToCancelOnVoid = false;
    private bool _bSetShipmentsToRemainOnVoid = false;
    private bool _bIsReversal = false;
    private bool _bCreateShipment = false;

    #endregion Constructors/Destructors

    /// <summary>
    /// Used for service fulfills based on contract codes.
    /// </summary>
    private CoSCContractBaseDistributionDetailList _oFulfillmentAccrualBases = null;

    #region Public Properties

    public bool ConsolidateBill { get; set; }
    public bool ConsolidateBillingDefault { get; set; }
    public bool ConsolidationEnabled { get; set; }
    /// <summary>
    /// Public auto-property with a field-style name. FulfillDetailGroups fills it with an empty
    /// collection when it is null.
    /// </summary>
    public CoSOFulfillDetailGroups _objFulfillDetailGroups { get; set; }
    public double TermDiscountRate { get; set; }
    public bool LimitedEdit { get; set; }

    private bool _bHasPrincipalReceivableItemWithoutSubLease = false;
    public bool HasPrincipalReceivableItemWithoutSubLease => _bHasPrincipalReceivableItemWithoutSubLease;

    /// <summary>
    /// A fulfill's reference number is its invoice number.
    /// </summary>
    public override string ReferenceNumber => InvoiceNumber;

    //--- Special ---
    //---------------
    public string InvoiceType {
      get { return _sInvoiceType; }
      // The type is stored before any checks run, so it stays set even when the setter then
      // throws. An empty InvoiceModule is first set to "S/O". The module and type are then mapped
      // to a transaction type ID: "P/S" with "CM" gives ProjectCreditMemo, while "P/S" with "DM"
      // throws.
      set {
        try {
          _sInvoiceType = value;
          if (InvoiceModule.Length == 0) {
            InvoiceModule = "S/O";
          }

          switch (InvoiceModule) {
            case "S/O":
              switch (_sInvoiceType) {
                case "I":
                  InvoiceTransactionTypeID = (int)TransactionTypeIDEnum.Invoice;
                  break;

                case "CM":
                  InvoiceTransactionTypeID = (int)TransactionTypeIDEnum.CreditMemo;
                  break;

                case "DM":
                  InvoiceTransactionTypeID = (int)TransactionTypeIDEnum.DebitMemo;
                  break;

                default:
                  throw new Exception("Invoice Transaction TypeID not found");
              }
              break;

            case "P/S":
              switch (_sInvoiceType) {
                case "I":
                  InvoiceTransactionTypeID = (int)TransactionTypeIDEnum.ProjectBilling;
                  break;

                case "CM":
                  InvoiceTransactionTypeID = (int)TransactionTypeIDEnum.ProjectCreditMemo;
                  break;

                default:
                  throw new Exception("Invoice Transaction TypeID not found");
              }
              break;

            // Under any other module the type is stored and InvoiceTransactionTypeID is left
            // unchanged.
            default:
              break;
          }
        } catch (Exception oException) {
          // Every failure inside the setter, including the inner "not found" exceptions, is
          // rethrown wrapped in an ApplicationException.
          throw new ApplicationException("Invoice Transaction TypeID not found", oException);
        }
      }
    }

    public int DivisionID {
      // Always the main division; it does not depend on the branch.
      get { return CoConnection.Instance.GL.Divisions.MainDivisionID; }
    }

    public int BalanceSheetGroupID {
      // Recomputed on every read from the current BranchID and DivisionID, so set BranchID before
      // reading this.
      get { return CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(BranchID, DivisionID, "SOFulfill"); }
    }

    public override int TransactionTypeID {
      get { return (int)TransactionTypeIDEnum.PackSlipTransaction; }
      // The type is fixed as PackSlipTransaction; assigning it always throws.
      set { throw new System.NotImplementedException("TransactionTypeID Set is not implemented."); }
    }

    public int ShipmentTransactionTypeID {
      get { return _lngShipmentTransactionTypeID; }
      set { _lngShipmentTransactionTypeID = value; }
    }

    public int VoidID {
      get { return _iVoidID; }
      set { _iVoidID = value; }
    }

    public bool IsReversal {
      get { return _bIsReversal; }
      set { _bIsReversal = value; }
    }

    public bool ClearEquipmentOnTerminate {
      // Write-only pass-through. Setting it reads Details, which loads the details if they are not
      // loaded yet.
      set { Details.ClearEquipmentOnTerminate = value; }
    }

    /// <summary>
    /// ID and FulfillID share one field, as do TextID and FulfillNumber.
    /// </summary>
    public int ID { get { return _lngFulfillID; } }

    public int InvoiceID {
      get { return _lngInvoiceID; }
      set { _lngInvoiceID = value; }
    }

    public string TextID { get { return _strFulfillNumber; } }

    public double DiscountRate {
      get { return _dblDiscountRate; }
      set { _dblDiscountRate = value; }
    }

    public currency Discount {
      get { return _curDiscount; }
      set { _curDiscount = value; }
    }

    public string Description {
      get { return _strDescription; }
      set { _strDescription = value; }
    }

    public int FulfillID {
      get { return _lngFulfillID; }
      set { _lngFulfillID = value; }
    }

    public string FulfillNumber {
      get { return _strFulfillNumber; }
      set { _strFulfillNumber = value; }
    }

    public int DatePeriod {
      get { return _lngDatePeriod; }
      set { _lngDatePeriod = value; }
    }

    public int Period {
      get { return _lngPeriod; }
      set { _lngPeriod = value; }
    }

    /// <summary>
    /// Write-only alias that sets the same field as Period.
    /// </summary>
    public int OverridePeriod {
      set { _lngPeriod = value; }
    }

    public string PONumber {
      get { return _strPONumber; }
      set { _strPONumber = value; }
    }

    public int SOID {
      get { return _lngSOID; }
      set { _lngSOID = value; }
    }

    public int SalesRepID {
      get { return _lngSalesRepID; }
      set { _lngSalesRepID = value; }
    }

    public int PicketID {
      get { return _lngPicketID; }
      set { _lngPicketID = value; }
    }

    public int JobID {
      get { return _lngJobID; }
      set { _lngJobID = value; }
    }

    public DateTime DeliveryDate {
      get { return _dtmDeliveryDate; }
      set { _dtmDeliveryDate = value; }
    }

    public DateTime EstDeliveryDate {
      get { return _dtmEstDeliveryDate; }
      set { _dtmEstDeliveryDate = value; }
    }

    public bool UseSalesOrderDate { get; set; }

    //--- Special ---
    //---------------
    public string OrigRemarks { get { return _sOrigRemarks; } }
    public string OrigOutCostNotes { get { return _sOrigOutCostNotes; } }

    /// <summary>
    /// Gives a detail a line number. A kit child (one whose ParentID is set) gets its parent's
    /// number plus a two-digit suffix. A top-level line gets one more than the highest top-level
    /// number. ParentID is treated as a 1-based position in Details.
    /// </summary>
    public void AssignNextLineNumber(CoSOFulfillDetail oFulfillDetail, int iDetailIndex, int iOldParentDetailID) {
      var i = 0;

      // Returns early, leaving the number as it is, when the detail at that index already has a
      // line number and its ParentKitID still matches the old parent.
      if ((iDetailIndex != Consts.INDEX_INVALID) && (iOldParentDetailID == Details[iDetailIndex].ParentKitID) && (Details[iDetailIndex].LineNumber != "")) {
        return;
      }

      if (oFulfillDetail.ParentID != Basic.IDNull) {
        for (var j = 0; j < Details.Count; j++) {
          var oFulfillDetailTmp = Details[j];
          // Counts every detail with the same ParentID, including this one if it is already in
          // Details. With two such details and parent line "3", i becomes 3 and the result is
          // "3.03".
          if (oFulfillDetailTmp.ParentID == oFulfillDetail.ParentID) {
            i++;
          }
        }

        i++;
        oFulfillDetail.LineNumber = Details[oFulfillDetail.ParentID - 1].LineNumber + "." + i.ToString("d2");
      } else {
        for (var j2 = 0; j2 < Details.Count; j2++) {
          var oFulfillDetailTmp = Details[j2];
          // Only numbers without a dot are top-level, and each must parse as an integer. From "1",
          // "2", "2.01" and "5", i ends at 5, so the new line gets "6".
          if (!oFulfillDetailTmp.LineNumber.Contains(".")) {
            var j3 = Convert.ToInt32(oFulfillDetailTmp.LineNumber);
            i = Math.Max(i, j3);
          }
        }

        i++;
        // An existing positive number is kept; only an empty or non-positive number is replaced.
        if (string.IsNullOrEmpty(oFulfillDetail.LineNumber) || Convert.ToInt32(oFulfillDetail.LineNumber) <= 0) {
          oFulfillDetail.LineNumber = i.ToString();
        }
      }
    }

    public CoSOFulfillDetails Details {
      get {
        // Loads on first access; later reads return the same collection.
        if (_objDetails == null) LoadDetails();
        return _objDetails;
      }
    }

    public override IBaseDetails BaseDetails { get { return Details; } }

    public CoSOFulfillDetailGroups FulfillDetailGroups {
      get {
        if (_objFulfillDetailGroups == null) _objFulfillDetailGroups = new CoSOFulfillDetailGroups();
        return _objFulfillDetailGroups;
      }
    }

    public int NoteID {
      get { return _lNoteID; }
      set { _lNoteID = value; }
    }

    private int _lNoteFlag = 0;
    public int NoteFlag {
      get { return _lNoteFlag; }
      set { _lNoteFlag = value; }
    }

    public string OutCostNotes {
      get => _sOutCostNotes;
      set => _sOutCostNotes = value;
    }

    private CoResults _oValidateMessage = null;
    public CoResults ValidateMessage {
      get {
        if (_oValidateMessage == null) _oValidateMessage = new CoResults();
        return _oValidateMessage;
      }
    }

    public CoSOOrder SOOrder {
      get {
        if (_oSOOrder == null) {
          var objSO = new CoSO();
          _oSOOrder = new CoSOOrder();
          // Without a SOID the result is an empty CoSOOrder rather than null, so callers can read
          // its fields without a null check.
          if (_lngSOID != Basic.IDNull) {
            _oSOOrder = objSO.SalesOrders[_lngSOID];
          }
          objSO = null;
        }
        return _oSOOrder;
      }
    }

    public bool BackOrderedQuantitiesExist {
      get {
        var bExist = false;
        if (_lngSOID != Basic.IDNull) {
          // Counts the bin rows for this order that have a nonzero BackOrdered. Without a SOID
          // this is always false and no query runs.
          bExist = Connection.GetSingleDBValueDouble("COUNT(*)", "SOOrderDetailBins", "SOID = " + _lngSOID.ToString() + " AND BackOrdered <> 0") > 0;
        }

        return bExist;
      }
    }

    public string SONumber {
      get {
        // Queried only while the cached number is empty. Once a number is found, later SOID
        // changes do not refresh it.
        if (_strSONumber.Length == 0) {
          if (SOID != Basic.IDNull) {
            _strSONumber = Connection.GetSingleDBValueNZString("SONumber", "SOOrders", "SOID = " + SOID.ToString());
          }
        }
        return _strSONumber;
      }
    }

    public void AssignDetailsToDefaultShipTo() {
      // Every detail gets the same default ship-to object, so a later change to that object shows
      // on all of them.
      var objShipTo = ShipTos.DefaultShipTo;
      for (var lngDetailIndex = 0; lngDetailIndex < Details.Count; lngDetailIndex++) {
        Details[lngDetailIndex].ShipTo = objShipTo;
      }
    }

    private CoSOFulfillShipTos _oSOFulfillShipTos = null;
    public CoSOFulfillShipTos ShipTos {
      get {
        if (_oSOFulfillShipTos == null) _oSOFulfillShipTos = new CoSOFulfillShipTos();
        return _oSOFulfillShipTos;
      }
    }

    /// <summary>
    /// Only tests whether the field is set. Reading ChargeAccount creates it, so this becomes true
    /// after the first read of that property.
    /// </summary>
    public bool ChargeAccountExists => (_objChargeAccount != null);

    public CoARChargeAccount ChargeAccount {
      get {
        //We want to be able to call this directly to instanciate it, even if it does not exists
        if (_objChargeAccount == null) {
          _objChargeAccount = new CoARChargeAccount();
          // A new account is filled from storage only when there is an invoice ID and stored
          // charge-account info; otherwise it stays empty.
          if ((InvoiceID != Basic.IDNull) && (ChargeAccountInfo.Length > 0)) {
            LoadChargeAccountInfo();
          }
        }
        return _objChargeAccount;
      }
      set { _objChargeAccount = value; }
    }

    public int ChargeMethodID {
      get { return _iChargeMethodID; }
      set { _iChargeMethodID = value; }
    }

    public string ChargeAccountInfo {
      get { return _sChargeAccountInfo; }
      set { _sChargeAccountInfo = value; }
    }

    public int TransactionID {
      get {
        // Uses the invoice ID when there is one, and otherwise falls back to the original invoice
        // ID.
        if (InvoiceID != Basic.IDNull) {
          return InvoiceID;
        }

        return _lngOrigInvoiceID;
      }
    }

    #endregion Public Properties

    #region Public Methods

    public void RemoveUnusedShipTos() {
      var bDelDef = false;
      // Walks backward so that removing a ship-to does not shift the indexes still to be visited.
      for (var j = ShipTos.Count - 1; j >= 0; j--) {
        if (ShipTos[j].FulfillDetails.Count == 0) {
          if (ShipTos[j].IsDefault) {
            bDelDef = true;
          }

          ShipTos.Remove(j);
        }
      }

      // If the default ship-to was removed, the first remaining one becomes the default.
      if (bDelDef) ShipTos.SetDefault(0);
    }

    private CoSCTrackingEquipments _objTrEquipments = null;
    public CoSCTrackingEquipments TrackingEquipments {
      get {
        if (_objTrEquipments == null) LoadTrackingEquipments();
        return _objTrEquipments;
      }
    }

    /// <summary>
    /// Created empty on demand. SetFulfillmentAccrualBases can replace it, and after a null is set
    /// the next call here creates a fresh list.
    /// </summary>
    public CoSCContractBaseDistributionDetailList GetFulfillmentAccrualBases() {
      if (_oFulfillmentAccrualBases == null)
        _oFulfillmentAccrualBases = new CoSCContractBaseDistributionDetailList();
      return _oFulfillmentAccrualBases;
    }

    public void SetFulfillmentAccrualBases(CoSCContractBaseDistributionDetailList oRAB) {
      _oFulfillmentAccrualBases = oRAB;
    }

    private CoARInvoice _oInvoice = null;

    public CoARInvoice GetInvoice() {
      return _oInvoice;
    }

    private void OnInvoiceTaxDetailsSet(object sender, EventArgs args) {
      // Invoice to fulfill: when the invoice's tax details change, they are copied back onto this
      // fulfill.
      TaxDetails = _oInvoice.TaxDetails;
    }

    protected override void OnTaxDetailsSet() {
      if (_oInvoice != null) {
        // Unsubscribes while pushing tax details to the invoice, so its TaxDetailsSet event does
        // not call OnInvoiceTaxDetailsSet again for the same change. The finally block
        // resubscribes even if the assignment throws.
        _oInvoice.TaxDetailsSet -= OnInvoiceTaxDetailsSet;
        try {
          _oInvoice.TaxDetails = TaxDetails;
        } finally {
          _oInvoice.TaxDetailsSet += OnInvoiceTaxDetailsSet;
        }
      }
    }

    public void CreateInvoiceFromFulfill() {
      CreateInvoiceFromFulfill(false);
    }

    /// <summary>
    /// bVoid negates the tax, the total and the freight. When no detail has a nonzero BillQuantity
    /// the method returns before touching _oInvoice, so GetInvoice still returns the earlier
    /// invoice, or null.
    /// </summary>
    public void CreateInvoiceFromFulfill(bool bVoid) {
      currency curFreight;
      currency curTotDetails = 0;
      bool bIsCredited;
      bool bItemsToBill;

      bItemsToBill = false;

      for (var lngDetailIndex = 0; lngDetailIndex < Details.Count; lngDetailIndex++) {
        if (Details[lngDetailIndex].BillQuantity != 0) {
          bItemsToBill = true;
          break;
        }
      }

      if (!bItemsToBill) return;

      if (_oInvoice != null) { _oInvoice = null; }
      // Each call replaces the invoice and subscribes to its tax events, keeping tax details in
      // sync from then on.
      _oInvoice = new CoARInvoice();
      _oInvoice.TaxDetailsSet += OnInvoiceTaxDetailsSet;
      _oInvoice.InvoiceNumber = InvoiceNumber;

      // An empty invoice number becomes "(Next)".
      if (_oInvoice.InvoiceNumber == "") {
        _oInvoice.InvoiceNumber = "(Next)";
      }

      _oInvoice.InvoiceType = "I";

      // Transaction and due dates come from the sales order when UseSalesOrderDate is set, and
      // from the fulfill otherwise. VoidTransDateOrig below always uses the fulfill's date.
      if (UseSalesOrderDate) {
        _oInvoice.TransDate = SOOrder.TransDate;
        _oInvoice.DueDate = SOOrder.DueDate;
      } else {
        _oInvoice.TransDate = TransDate;
        _oInvoice.DueDate = DueDate;
      }

      _oInvoice.VoidTransDateOrig = TransDate;
      _oInvoice.DatePeriod = DatePeriod;
      _oInvoice.Period = Period;
      _oInvoice.CustomerID = CustomerID;
      _oInvoice.BillToID = BillToID;
      _oInvoice.LocationID = LocationID;
      _oInvoice.ApplyToID = ApplyToID;
      _oInvoice.Description = Description;
      _oInvoice.PONumber = PONumber;
      _oInvoice.TermID = TermID;
      _oInvoice.TermDiscountRate = TermDiscountRate;
      _oInvoice.TermDiscountDate = TermDiscountDate;
      _oInvoice.Tax = bVoid ? -Tax : Tax;
      _oInvoice.Total = bVoid ? -InvoiceTotal : InvoiceTotal;

      // With no term, a due date earlier than the fulfill's TransDate is moved up to it. This
      // compares against the fulfill's date even when the dates came from the sales order.
      if ((_oInvoice.TermID == Basic.IDNull) && (_oInvoice.DueDate < TransDate)) {
        _oInvoice.DueDate = TransDate;
      }

      _oInvoice.SalesRepID = SalesRepID;
      _oInvoice.MailToAttn = MailToAttn;
      _oInvoice.MailToName = MailToName;
      _oInvoice.MailToAddress = MailToAddress;
      _oInvoice.MailToCity = MailToCity;
      _oInvoice.MailToState = MailToState;
      _oInvoice.MailToZip = MailToZip;
      _oInvoice.MailToCountry = MailToCountry;
      // Reads the field directly rather than through ShipTos, so a ship-to with a default must
      // already have been added before this call.
      var objShipTo = _oSOFulfillShipTos.DefaultShipTo;
      _oInvoice.ShipToName = objShipTo.ShipToName;
      _oInvoice.ShipToAttn = objShipTo.Attn;
      _oInvoice.ShipToAddress = objShipTo.Address;
      _oInvoice.ShipToCity = objShipTo.City;
      _oInvoice.ShipToState = objShipTo.State;
      _oInvoice.ShipToZip = objShipTo.Zip;
      _oInvoice.ShipToCountry = objShipTo.Country;
      _oInvoice.Discount = Discount;
      _oInvoice.DiscountRate = DiscountRate;
      _oInvoice.DiscountGLID = DiscountGLID;
      _oInvoice.DiscountDeptID = DiscountDeptID;
      _oInvoice.FreightGLID = FreightGLID;
      _oInvoice.FreightDeptID = FreightDeptID;
      // Freight comes from the whole ship-to collection, while the freight tax flags come from the
      // default ship-to only.
      _oInvoice.Freight = _oSOFulfillShipTos.GetFreight();
      _oInvoice.FreightTaxFlag = objShipTo.FreightTaxFlag;
      _oInvoice.FreightTaxFlagID = objShipTo.FreightTaxFlagID;
      curFreight = (currency)((bVoid ? -1 : 1) * (double)_oInvoice.Freight);

      _oInvoice.TaxCodeID = objShipTo.TaxCodeID;
      _oInvoice.Taxable = Taxable;
      _oInvoice.TaxExemptCodeID = objShipTo.TaxExemptCodeID;
      _oInvoice.TaxDetails = TaxDetails;
      _oInvoice.GLID = GLID;
      _oInvoice.BranchID = BranchID;
      _oInvoice.ARBranchID = ARBranchID;
      _oInvoice.ChargeMethodID = ChargeMethodID;
      _oInvoice.ChargeAccountInfo = ChargeAccountInfo;
      _oInvoice.OrderedByContactID = OrderedByContactID;
      _oInvoice.ConsolidateBill = ConsolidateBill;
      _oInvoice.ConsolidateBillingDefault = ConsolidateBillingDefault;
      _oInvoice.ConsolidatedBillingDefaultMin = ConsolidatedBillingDefaultMin;
      _oInvoice.ConsolidatedBillingNextBillingDate = ConsolidatedBillingNextBillingDate;

      // Loads the sales order's charge account only when all of these hold: there is a SOID, no
      // account is loaded yet, the method is ChargeAccount, and there is account info. It is then
      // redirected to a WorkOrder destination.
      if ((SOID != Basic.IDNull) && !ChargeAccountExists && (_oInvoice.ChargeMethodID == (int)ChargeInfoMethodIDEnum.ChargeAccount) && (_oInvoice.ChargeAccountInfo.Length > 0)) {
        _objChargeAccount = new CoARChargeAccount();
        _objChargeAccount.LoadByTransaction(SOID, CoARChargeAccount.enumChargeAccountDestType.cadtSOOrderTransaction);
        _objChargeAccount.SetNewChargeAccountDest((int)SOChargeAccountDestType.WorkOrder, true);
      }

      if (_objChargeAccount != null) {
        _oInvoice.ChargeAccount = _objChargeAccount;
      }

      // An empty module defaults to "S/O", as in the InvoiceType setter.
      if (InvoiceModule.Length == 0) {
        _oInvoice.Module = "S/O";
      } else {
        _oInvoice.Module = InvoiceModule;
      }

      _oInvoice.Source = _oInvoice.InvoiceType;
      _oInvoice.Remarks = Remarks;
      _oInvoice.UserStr1 = UserStr1;
      _oInvoice.UserStr2 = UserStr2;
      // If the invoice has no categories and no alternate sales reps, both are reloaded from the
      // sales order's tables. Otherwise the fulfill's own collections are assigned.
      if ((SOID != Basic.IDNull) && (_oInvoice.Categories.Count == 0) && (_oInvoice.AltSalesReps.Count == 0)) {
        SetInvoiceSalesRepsFromSalesOrder(SOID);
        SetInvoiceCategoriesFromSalesOrder(SOID);
      } else {
        _oInvoice.Categories = Categories;
        _oInvoice.AltSalesReps = AltSalesReps;
      }

      bIsCredited = false;

      bIsCredited = true;

      curTotDetails = 0;

      for (var lngDetailIndex = 0; lngDetailIndex < Details.Count; lngDetailIndex++) {
        // Each line adds its rounded billed amount, BillQuantity × Price × (1 − Discount), or zero
        // when Bill is false. For example, 2 × 50 at 0.1 adds 90, and −1 × 100 adds −100.
        curTotDetails = curTotDetails + Numeric.RoundCurrency((currency)(Details[lngDetailIndex].Bill ? Details[lngDetailIndex].BillQuantity * (double)Details[lngDetailIndex].Price * (1 - Details[lngDetailIndex].Discount) : 0));
        // bIsCredited stays true only if every detail has a negative Quantity.
        if (Details[lngDetailIndex].Quantity >= 0) {
          bIsCredited = false;
        }
      }

      // The header discount is taken from the rounded sum. In the example, a total of −10 with a
      // 0.05 rate gives −10 − (−0.5) = −9.5.
      curTotDetails = curTotDetails - Numeric.RoundCurrency((currency)((double)curTotDetails * DiscountRate));
      // The invoice becomes a credit memo when the net total is negative, or when it is zero and
      // every quantity was negative. The −9.5 example becomes "CM".
      if (((double)curTotDetails < 0 || curTotDetails == 0 & bIsCredited)) {
        _oInvoice.InvoiceType = "CM";
      }
    }

    /// <summary>
    /// Requires _oInvoice to exist. It replaces the invoice's alternate sales reps with one entry
    /// per SOOrderSalesReps row for the order, and the finally block closes the results even if
    /// reading fails.
    /// </summary>
    public void SetInvoiceSalesRepsFromSalesOrder(int lngSOID) {
      string strSQL;
      CoARInvoiceSalesRep oInvoiceSalesReps = null;
      Results objResults = null;

      _oInvoice.AltSalesReps.Clear();
      strSQL = "SELECT SalesRepID FROM SOOrderSalesReps WHERE SOID = " + lngSOID.ToString();
      try {
        if (Connection.GetResults(strSQL, out objResults)) {
          while (objResults.HasMoreRecords()) {
            oInvoiceSalesReps = _oInvoice.CreateInvoiceSalesRep();
            oInvoiceSalesReps.SalesRepID = objResults.FieldValueID("SalesRepID");
            _oInvoice.AltSalesReps.Add(oInvoiceSalesReps);
            oInvoiceSalesReps = null;
            objResults.MoveNext();
          }
        }
      } finally {
        Connection.CloseResults(objResults);
      }
    }

    /// <summary>
    /// Same pattern as the sales-rep loader, using SOOrderCategories rows. It also requires
    /// _oInvoice to exist.
    /// </summary>
    public void SetInvoiceCategoriesFromSalesOrder(int lngSOID) {
      string strSQL;
      CoARInvoiceCategory oInvoiceCategories = null;
      Results objResults = null;

      _oInvoice.Categories.Clear();
      strSQL = "SELECT CategoryID FROM SOOrderCategories WHERE SOID = " + lngSOID.ToString();
      try {
        if (Connection.GetResults(strSQL, out objResults)) {
          while (objResults.HasMoreRecords()) {
            oInvoiceCategories = _oInvoice.CreateInvoiceCategory();
            oInvoiceCategories.CategoryID = objResults.FieldValueID("CategoryID");
            _oInvoice.Categories.Add(oInvoiceCategories);
            oInvoiceCategories = null;
            objResults.MoveNext();
          }
        }
      } finally {
        Connection.CloseResults(objResults);
      }
    }

    /// <summary>
    /// The order matters. The header step adds the ship-to at index 0 that every detail is then
    /// pointed at; tax is computed on the finished details; and only then is the invoice built from
    /// the results.
    /// </summary>
    internal void CreateFromSalesOrderObject(CoSOOrder objSOOrder) {
      SetInvoiceInfoFromSalesOrderObject(objSOOrder);
      SetDetailInfoFromSalesOrderObject(objSOOrder);
      if (TaxDetails != null)
        TaxEngine.CalcTax(this);
      CreateInvoiceFromFulfill();
    }

    internal void SetInvoiceInfoFromSalesOrderObject(CoSOOrder objSOOrder) {
      CoGL objGL;
      CoARInvoiceCategory oInvoiceCategories;
      CoARInvoiceSalesRep oInvoiceSalesReps;
      var objShipTo = new CoSOFulfillShipTo();
      objGL = new CoGL();

      // Goes through ShipTos, so the collection is created if it is missing.
      ShipTos.Add(objShipTo, objSOOrder.LocationID);
      FulfillNumber = "(Next)";
      InvoiceNumber = "(Next)";
      // Runs the InvoiceType setter, which also defaults an empty module to "S/O" and sets
      // InvoiceTransactionTypeID.
      InvoiceType = "I";
      TransDate = General.GetServerDate();
      // DatePeriod comes from the server date and the AR period setting, and Period is then
      // derived from DatePeriod, so these two lines must stay in this order.
      DatePeriod = objGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), TransDate);
      Period = objGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), DatePeriod);
      _lngFulfillID = Basic.IDNull;
      CustomerID = objSOOrder.CustomerID;
      BillToID = objSOOrder.BillToID;
      objShipTo.CustomerID = objSOOrder.LocationID;
      SOID = objSOOrder.SOID;
      PONumber = objSOOrder.PONumber;
      Description = objSOOrder.Description;
      TermID = objSOOrder.TermID;
      TermDiscountRate = objSOOrder.TermDiscountRate;
      TermDiscountDate = objSOOrder.TermDiscountDate;
      // The due date is worked out again from the term against the new transaction date, not
      // copied straight from the order.
      DueDate = objGL.GetDueDateForTerm(TransDate, objSOOrder.DueDate, objSOOrder.TermID);
      objShipTo.ShipMethodID = objSOOrder.ShipMethodID;
      JobID = objSOOrder.JobID;
      SalesRepID = objSOOrder.SalesRepID;
      MailToName = objSOOrder.MailToName;
      MailToAttn = objSOOrder.MailToAttn;
      MailToAddress = objSOOrder.MailToAddress;
      MailToCity = objSOOrder.MailToCity;
      MailToState = objSOOrder.MailToState;
      MailToZip = objSOOrder.MailToZip;
      MailToCountry = objSOOrder.MailToCountry;
      objShipTo.SOID = objSOOrder.SOID;
      objShipTo.ShipToName = objSOOrder.ShipToName;
      objShipTo.Attn = objSOOrder.ShipToAttn;
      objShipTo.Address = objSOOrder.ShipToAddress;
      objShipTo.City = objSOOrder.ShipToCity;
      objShipTo.State = objSOOrder.ShipToState;
      objShipTo.Zip = objSOOrder.ShipToZip;
      objShipTo.Country = objSOOrder.ShipToCountry;
      DiscountRate = objSOOrder.DiscountRate;
      DiscountGLID = objSOOrder.DiscountGLID;
      DiscountDeptID = objSOOrder.DiscountDeptID;
      FreightGLID = objSOOrder.FreightGLID;
      FreightDeptID = objSOOrder.FreightDeptID;
      // Freight always starts at zero on a fulfill built from an order.
      objShipTo.Freight = 0;
      objShipTo.FreightTaxFlag = objSOOrder.FreightTaxFlag;
      objShipTo.FreightTaxFlagID = objSOOrder.FreightTaxFlagID;
      objShipTo.TaxCodeID = objSOOrder.TaxCodeID;
      objShipTo.Taxable = objSOOrder.Taxable;
      objShipTo.TaxExemptCodeID = objSOOrder.TaxExemptCodeID;
      objShipTo.BranchID = objSOOrder.BranchID;
      Taxable = objSOOrder.Taxable;
      GLID = objSOOrder.GLID;
      BranchID = objSOOrder.BranchID;
      ARBranchID = objSOOrder.ARBranchID;
      OutCostNotes = objSOOrder.OutCostNotes;
      OrderedByContactID = objSOOrder.OrderedByContactID;
      ShippingNotificationAdditionalEmails = objSOOrder.ShippingNotificationAdditionalEmails;
      SendShippingNotifications = objSOOrder.SendShippingNotifications;
      SendShippingNotificationToOrderByContact = objSOOrder.SendShippingNotificationToOrderByContact;
      // Copied only when the order has a charge account. Reading ChargeAccount creates an empty
      // account here, which CopyFrom then fills.
      if (objSOOrder.ChargeAccountExists) {
        ChargeMethodID = objSOOrder.ChargeMethodID;
        ChargeAccountInfo = objSOOrder.ChargeAccountInfo;
        ChargeAccount.CopyFrom(objSOOrder.ChargeAccount);
      }

      objGL = null;
      TaxDetails = objSOOrder.TaxDetails;
      //Section 8: Categories & Alt Sales Reps
      Categories.Clear();
      oInvoiceCategories = null;
      // New category and sales-rep objects are built, so the fulfill does not share entries with
      // the sales order.
      for (var lngCatIndex = 0; lngCatIndex < objSOOrder.Categories.Count; lngCatIndex++) {
        oInvoiceCategories = new CoARInvoiceCategory();
        oInvoiceCategories.CategoryID = objSOOrder.Categories[lngCatIndex].CategoryID;
        Categories.Add(oInvoiceCategories);
      }

      AltSalesReps.Clear();
      oInvoiceSalesReps = null;
      for (var lngSalRepIndex = 0; lngSalRepIndex < objSOOrder.AltSalesReps.Count; lngSalRepIndex++) {
        oInvoiceSalesReps = new CoARInvoiceSalesRep();
        oInvoiceSalesReps.SalesRepID = objSOOrder.AltSalesReps[lngSalRepIndex].SalesRepID;
        AltSalesReps.Add(oInvoiceSalesReps);
      }
    }

    /// <summary>
    /// Clears the details and adds one per order line with a nonzero ToBill. Quantity and
    /// ShipQuantity are zero, so these lines only bill. Order lines with ToBill values 3, 0 and −1
    /// give two details, billing 3 and −1.
    /// </summary>
    public void SetDetailInfoFromSalesOrderObject(CoSOOrder objSOOrder) {
      CoSOFulfillDetail objFulfillDetail = null;
      CoSOOrderDetail objSODetail = null;
      Details.Clear();
      for (var lngSODetailIndex = 0; lngSODetailIndex < objSOOrder.Details.Count; lngSODetailIndex++) {
        objSODetail = objSOOrder.Details[lngSODetailIndex];
        if (objSODetail.ToBill != 0) {
          objFulfillDetail = new CoSOFulfillDetail();
          //Attributes
          objFulfillDetail.SOID = objSOOrder.SOID;
          objFulfillDetail.SONumber = objSOOrder.SONumber;
          objFulfillDetail.SODetailID = objSODetail.DetailID;
          objFulfillDetail.ItemID = objSODetail.ItemID;
          objFulfillDetail.Description = objSODetail.Description;
          objFulfillDetail.Quantity = 0;
          objFulfillDetail.ShipQuantity = 0;
          objFulfillDetail.BillQuantity = objSODetail.ToBill;
          objFulfillDetail.FulfillNow = true;
          objFulfillDetail.UMID = objSODetail.UMID;
          objFulfillDetail.UM = objSODetail.UM;
          objFulfillDetail.ConvFactor = objSODetail.ConvFactor;
          objFulfillDetail.Price = objSODetail.Price;
          objFulfillDetail.Discount = objSODetail.Discount;
          objFulfillDetail.Stocked = objSODetail.Stocked;
          objFulfillDetail.EquipmentID = objSODetail.EquipmentID;
          objFulfillDetail.ContractID = objSODetail.ContractID;
          objFulfillDetail.ShipToContactID = objSODetail.ShipToContactID;
          objFulfillDetail.BSABillForServices = objSODetail.BSABillForServices;
          objFulfillDetail.Bill = objSODetail.Bill;
          objFulfillDetail.GLID = objSODetail.GLID;
          objFulfillDetail.UnearnedRevenueGLID = objSODetail.UnearnedRevenueGLID;
          objFulfillDetail.DeptID = objSODetail.DeptID;
          objFulfillDetail.CostGLID = objSODetail.CostGLID;
          objFulfillDetail.CostDeptID = objSODetail.CostDeptID;
          objFulfillDetail.CostAppliedGLID = objSODetail.CostAppliedGLID;
          objFulfillDetail.CostAppliedDeptID = objSODetail.CostAppliedDeptID;
          objFulfillDetail.TaxFlagID = objSODetail.TaxFlagID;
          objFulfillDetail.TaxFlag = objSODetail.TaxFlag;
          objFulfillDetail.PriceManager.PriceSourceID = objSODetail.PriceManager.PriceSourceID;
          objFulfillDetail.PriceManager.SystemComputedPrice = objSODetail.PriceManager.SystemComputedPrice;
          objFulfillDetail.OutCostRate = objSODetail.OutCostRate;
          objFulfillDetail.CalculatedOutCost = objSODetail.CalculatedOutCost;
          objFulfillDetail.OutCost = objSODetail.OutCost;
          objFulfillDetail.UseBaseOutCost = objSODetail.UseBaseOutCost;
          objFulfillDetail.OverrideOutCost = objSODetail.OverrideOutCost;
          objFulfillDetail.StockTypeID = objSODetail.StockTypeID;
          objFulfillDetail.Cost = objSODetail.Cost;
          objFulfillDetail.UnitCost = objSODetail.UnitCost;
          // A detail without a balance sheet group takes the fulfill's branch, division and group.
          if (objFulfillDetail.BalanceSheetGroupID == Basic.IDNull) {
            objFulfillDetail.BranchID = this.BranchID;
            objFulfillDetail.DivisionID = this.DivisionID;
            objFulfillDetail.BalanceSheetGroupID = this.BalanceSheetGroupID;
          }

          // Runs after the GL and cost account fields are copied, so whatever it resets is not
          // overwritten by those assignments.
          objFulfillDetail.ResetItemDataToProtectInventorySubsidiaryLedger(objFulfillDetail.Item_obj.InventoryCodeID, objFulfillDetail.Item_obj.SalesCodeID, false);

          // The order's line numbers are kept as they are, not reassigned through
          // AssignNextLineNumber.
          objFulfillDetail.LineNumber = objSODetail.LineNumber;
          objFulfillDetail.SOLineNumber = objSODetail.LineNumber;
          objFulfillDetail.ParentKitID = objSODetail.ParentKitID;
          objFulfillDetail.DisplayPrice = objSODetail.DisplayPrice;
          objFulfillDetail.KitComponentQuantity = objSODetail.KitComponentQuantity;
          objFulfillDetail.KitComponentWeighting = objSODetail.KitComponentWeighting;
          objFulfillDetail.TrackKitDiscount = objSODetail.TrackKitDiscount;
          //Subsets
          objFulfillDetail.ShipTo = _oSOFulfillShipTos[0];
          //Add to the collection
          Details.Add(objFulfillDetail);
          objFulfillDetail = null;
        }
      }

      // Links kits only after every detail exists, because components may come before or after
      // their parent. A component matches when its ParentKitID equals the kit's SODetailID, so
      // components whose kit line had ToBill 0 stay unlinked.
      for (var i = 0; i < Details.Count; i++) {
        if (Details[i].IsItemAKit) {
          for (var j = 0; j < Details.Count; ++j) {
            if ((j != i) && (Details[j].ParentKitID == Details[i].SODetailID)) {
              Details[j].KitParent = Details[i];
              Details[i].KitComponents.Add(Details[j]);
            }
          }
        }
      }
    }

    public void Load(int iFulfillID, int iInvoiceID, bool bEditMode, bool bGetDetails) {
      // Passes false as the fifth argument.
      Load(iFulfillID, iInvoiceID, bEditMode, bGetDetails, false);
    }

    #endregion Public Methods
  }
}
