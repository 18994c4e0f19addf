/*
 * Holds one ship-to destination for sales order fulfillment: the address, branch, ship method, tax
 * settings and freight amounts, along with its fulfillment lines and packages. The constructor
 * fills the ship method, branch and freight tax flag from registry and client-cache defaults.
 * Compare tests whether two ship-tos share address, shipping and tax settings. CopyFrom copies the
 * values but shares the package collection. ReverseQuantity negates the freight amounts.
 */
using System;
using DG.Utils;
using DG.Environment;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL {
  public class CoSOFulfillShipTo : ICoCollectable {
    #region "Properties"

    private CoSOFulfillDetails _oFulfillDetails;

    /// <summary>
    /// The collection is created on first read, so the getter never returns null. If null is
    /// assigned, the next read creates an empty one.
    /// </summary>
    public CoSOFulfillDetails FulfillDetails {
      get {
        if (_oFulfillDetails == null) {
          _oFulfillDetails = new CoSOFulfillDetails();
        }

        return _oFulfillDetails;
      }
      set {
        _oFulfillDetails = value;
      }
    }

    private CoSOShipPackages _objPackages;

    public CoSOShipPackages Packages {
      get {
        if (_objPackages == null) {
          _objPackages = new CoSOShipPackages();
        }

        return _objPackages;
      }
      set {
        _objPackages = value;
      }
    }

    private string _strTrackingNumbers = string.Empty;

    /// <summary>
    /// Once a package collection exists, the tracking numbers come from the packages, and a value
    /// set here is no longer returned. Even reading Packages creates the collection, which has this
    /// effect.
    /// </summary>
    public string TrackingNumbers {
      get {
        if (_objPackages != null)
          return _objPackages.GetTrackingNumbers();
        else
          return _strTrackingNumbers;
      }
      set {
        _strTrackingNumbers = value;
      }
    }

    public int FreightTaxFlag { get; set; }

    public bool IsDefault { get; set; }

    public string ShipToIdentifier { get; set; } = "";

    public int CustomerID { get; set; } = Basic.IDNull;

    public int SOID { get; set; } = Basic.IDNull;
    internal bool ShipmentExists;

    public string ShipToNumber { get; set; } = "";

    public string ShipToName { get; set; } = "";

    public string Attn { get; set; } = "";

    public string Address { get; set; } = "";

    public string City { get; set; } = "";

    public string State { get; set; } = "";

    public string Zip { get; set; } = "";

    public string Country { get; set; } = "";

    public int BranchID { get; set; } = Basic.IDNull;

    public string Branch { get; set; } = "";

    public int ShipMethodID { get; set; } = Basic.IDNull;

    public string ShipMethod { get; set; } = "";

    public int TaxCodeID { get; set; } = Basic.IDNull;

    public int TaxExemptCodeID { get; set; } = Basic.IDNull;
    public string TaxCode { get; set; } = "";

    public bool Taxable { get; set; } = true;

    public currency Freight { get; set; } = 0;

    public int FreightTaxFlagID { get; set; } = Basic.IDNull;

    /// <summary>
    /// "(Next)" is the default shown before a shipment number is assigned.
    /// </summary>
    public string ShipmentNumber { get; set; } = "(Next)";
    internal int CopyID = -1;
    #endregion

    #region "Constructor, Destructor"

    /// <summary>
    /// Reads the registry and client caches each time one is created. FreightTaxFlag is the bit
    /// value that TaxFlagsCache holds for the default FreightTaxFlagID.
    /// </summary>
    public CoSOFulfillShipTo() {
      ShipMethodID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COREG_ApplicationDefaults, "ARShipMethodID");
      BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
      FreightTaxFlagID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COREG_BitFlags, "DefaultTaxFlagFreight");
      FreightTaxFlag = (int)CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(FreightTaxFlagID);
    }

    #endregion

    #region "Public Methods"

    /// <summary>
    /// Produces "identifier - name", for example "A1 - Main Office".
    /// </summary>
    public override string ToString() {
      return ShipToIdentifier.ToString() + " - " + ShipToName.ToString();
    }

    #endregion

    #region "Private Methods"

    /// <summary>
    /// Name, country, freight and the display names are not compared. Example: two ship-tos that
    /// differ only in ShipToName return true.
    /// </summary>
    internal bool Compare(CoSOFulfillShipTo oShipTo) {
      return CustomerID == oShipTo.CustomerID &&
      BranchID == oShipTo.BranchID &&
      Attn == oShipTo.Attn &&
      Address == oShipTo.Address &&
      City == oShipTo.City &&
      State == oShipTo.State &&
      Zip == oShipTo.Zip &&
      ShipMethodID == oShipTo.ShipMethodID &&
      TaxCodeID == oShipTo.TaxCodeID &&
      Taxable == oShipTo.Taxable;
    }

    /// <summary>
    /// Starts at INDEX_INVALID until a caller sets it.
    /// </summary>
    public int DetailIndex { get; set; } = Consts.INDEX_INVALID;

    public string ShipmentNotes { get; set; } = "";

    public currency FreightCost { get; set; } = 0;

    public Double Weight { get; set; }

    public currency NewShipmentFreight { get; set; } = 0;

    public currency TotalShipAmount { get; set; } = 0;

    /// <summary>
    /// Copies the values of oShipTo into this object. FulfillDetails, ShipToNumber,
    /// TaxExemptCodeID-dependent text, TotalShipAmount, DetailIndex and CopyID are not copied;
    /// TaxExemptCodeID itself is.
    /// </summary>
    internal void CopyFrom(CoSOFulfillShipTo oShipTo) {
      ShipToIdentifier = oShipTo.ShipToIdentifier;

      SOID = oShipTo.SOID;
      CustomerID = oShipTo.CustomerID;
      ShipmentNumber = oShipTo.ShipmentNumber;
      ShipToName = oShipTo.ShipToName;
      Attn = oShipTo.Attn;
      Address = oShipTo.Address;
      City = oShipTo.City;
      State = oShipTo.State;
      Zip = oShipTo.Zip;
      Country = oShipTo.Country;
      BranchID = oShipTo.BranchID;
      Branch = oShipTo.Branch;
      ShipMethodID = oShipTo.ShipMethodID;
      ShipMethod = oShipTo.ShipMethod;
      TaxCodeID = oShipTo.TaxCodeID;
      TaxCode = oShipTo.TaxCode;
      TaxExemptCodeID = oShipTo.TaxExemptCodeID;
      Taxable = oShipTo.Taxable;
      Freight = oShipTo.Freight;
      FreightTaxFlag = oShipTo.FreightTaxFlag;
      FreightTaxFlagID = oShipTo.FreightTaxFlagID;
      FreightCost = oShipTo.FreightCost;
      Weight = oShipTo.Weight;
      NewShipmentFreight = oShipTo.NewShipmentFreight;
      ShipmentNotes = oShipTo.ShipmentNotes;
      ShipmentExists = oShipTo.ShipmentExists;
      IsDefault = oShipTo.IsDefault;
      // Any package collection is shared with the source, not copied, so changes show in both.
      _objPackages = oShipTo._objPackages;
      _strTrackingNumbers = oShipTo._strTrackingNumbers;
    }

    /// <summary>
    /// Negates Freight, FreightCost and NewShipmentFreight, so calling it twice restores them.
    /// TotalShipAmount is left unchanged.
    /// </summary>
    internal void ReverseQuantity() {
      #region "Freight"
      Freight = -Freight;
      FreightCost = -FreightCost;
      NewShipmentFreight = -NewShipmentFreight;
      #endregion
    }
    #endregion

    #region "Public Properties"

    public string StdAddress {
      get {
        return CoUtilities.Co_MakeStdAddress(Address, City, State, Zip, Country);
      }
    }
    public string StdNameAddress {
      get {
        string sName = ShipToName;
        // The Attn line is added only when Attn has text other than whitespace.
        if (Attn.Trim().Length > 0) {
          sName = sName + "\r\nAttn: " + Attn;
        }

        return CoUtilities.Co_MakeStdNameAddress(sName, Address, City, State, Zip, Country);
      }
    }

    #endregion

    /// <summary>The state of a fulfillment line group (GroupTypeID): still to ship, or shipped.</summary>
    public enum ShipState {
      InDesign = 1,
      Shipped = 3
    }
  }
}
