namespace DG.EA.BL {
  using System.Runtime.InteropServices;
  using DG.DB;
  using DG.DB.Utils;

  /// <summary>
  /// Methods and properties to read, find and create a Vendor.
  /// </summary>
  [ProgId("CoAPVendors_NET.CoAPVendors")]
  public class CoAPVendors {
    private const string ME_NAME = "COAPVendors";

    /// <summary>
    /// Returns a new vendor object filled from APVendors where ID = VendorID.
    /// </summary>
    public CoAPVendor this[int iVendorID] {
      get {
        return this[iVendorID, false];
      }
    }

    /// <summary>
    /// Returns a new vendor object filled from APVendors where ID = VendorID.
    /// </summary>
    /// <remarks>This version allows you to set it for QuickMode, see this[iVendorID].</remarks>
    public CoAPVendor this[int iVendorID, bool bQuickMode] {
      get {
        CoAPVendor apvCoAPVendor = null;
        CoAPVendor apvCoAPVendorRet = null;
        Results rsDB = null;
        string sVendorSQL = string.Empty;

        // Read rights are checked before any query runs, so a caller without them never reaches
        // the database.
        Core.CheckRights("APVendors", Core.CO_RIGHTS_ENUM.CO_READ);

        // The LEFT JOIN keeps the vendor row when its default distribution code is missing or
        // inactive; DistributionCodeID then comes back null instead of the vendor being dropped.
        sVendorSQL = "SELECT v.*, dc.DistributionCodeID FROM APVendors v " +
          "LEFT JOIN GLDistributionCodes dc ON dc.DistributionCodeID = v.DefaultDistributionCodeID AND dc.Active = 1 " +
          "WHERE v.VendorID = " + iVendorID.ToString();

        // When no row comes back the result stays null, so callers must check for null rather than
        // expect an empty vendor.
        if (Connection.GetResults(sVendorSQL, out rsDB)) {
          apvCoAPVendor = new CoAPVendor();
          apvCoAPVendor.InitData(rsDB, bQuickMode);
        }

        // Results are closed on both paths, found or not.
        Connection.CloseResults(rsDB);

        apvCoAPVendorRet = apvCoAPVendor;
        apvCoAPVendor = null;
        return apvCoAPVendorRet;
      }
    }

    /// <summary>
    /// Delete a vendor.
    /// </summary>
    public void Delete(int iVendorID) {
      string sDeleteSQL = string.Empty;
      CoSHDBFiles coFiles = null;

      Core.CheckRights("APVendors", Core.CO_RIGHTS_ENUM.CO_DELETE);

      sDeleteSQL = "DELETE FROM APVendors WHERE VendorID = " + iVendorID.ToString();
      // The vendor row is deleted before its files.
      Connection.Execute(sDeleteSQL);

      coFiles = new CoSHDBFiles();
      coFiles.DeleteAllFiles(CoSHDBFiles.enmLinkType.Vendor, iVendorID);
      coFiles.Dispose();
      coFiles = null;
    }

    /// <summary>
    /// Create a new Vendor object.
    /// </summary>
    public CoAPVendor Create() {
      CoAPVendor apvOut = new CoAPVendor();
      apvOut.InitNew();
      return apvOut;
    }

    /// <summary>
    /// Returns the ID for the Vendor
    /// </summary>
    public static int GetIDForNumber(string sVendorNumber) {
      Results rs = null;
      try {
        SQLString strSQL = new SQLString();
        strSQL.Append(" SELECT VendorID " + " FROM APVendors " + " WHERE VendorNumber = [@VendorNumber]");
        strSQL.addString("@VendorNumber", sVendorNumber);

        if (Connection.ExecuteSQLStringWithRs(strSQL, out rs)) {
          return rs.FieldValueID("VendorID");
        }

        // An unknown vendor number gives Basic.IDNull, not an exception.
        return Basic.IDNull;
      } finally {
        // The finally closes the results even when the ID is returned early.
        Connection.CloseResults(rs);
      }
    }
  }
}
