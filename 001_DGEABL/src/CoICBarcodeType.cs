/*
 * Represents one barcode type from ICBarcodeTypes together with its segment layout, held in
 * CoICBarcodeTypeDetails. Load reads the header row and then has the details collection load the
 * rows for the resulting ID. Save writes the header by update or insert, then has the details
 * rewrite their rows under the same ID, all in one transaction. Delete removes detail rows before
 * the header row, also inside a transaction.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;

namespace DG.EA.BL
{
  [ProgId("CoICBarcodeType_NET.CoICBarcodeType")]
  public class CoICBarcodeType
  {
    #region  Data members
    private const string ME_NAME = "CoICBarcodeType";   // Fully-qualified reference to this class
    private CoICBarcodeTypeDetails _oDetails;
    /// <summary>
    /// A value above zero marks an existing row. Load sets -1 when the row is not found, and Save
    /// treats zero or -1 as new.
    /// </summary>
    private int _lTypeID;
    #endregion

    #region  Public Interface
    public int BarcodeTypeID
    {
      get  { return _lTypeID; }
    }

    public string BarCodeType { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Created on demand, so reading Details never gives null; Load discards the old one and the
    /// next access makes a fresh one.
    /// </summary>
    public CoICBarcodeTypeDetails Details
    {
      get
      {
        if (_oDetails == null)
        {
          _oDetails = new CoICBarcodeTypeDetails();
        }

        return _oDetails;
      }
    }

    public bool Load(int lBarcodeTypeID)
    {
      bool blnReturnValue = default;//  false
      Results rs = null;

      // The details Load appends to whatever is already in the collection, so the old one is
      // cleared and dropped first; otherwise segments of a previously loaded type would mix with
      // the new ones.
      if (_oDetails != null)
      {
        Details.Clear();
        _oDetails = null;
      }

      if (Connection.GetResults("SELECT * FROM ICBarcodeTypes WHERE BarcodeTypeID = " + Convert.ToString(lBarcodeTypeID), out rs))
      {
        _lTypeID = lBarcodeTypeID;
        blnReturnValue = true;
        BarCodeType = rs.FieldValueString("BarcodeType");
        Description = rs.FieldValueString("Description");
      }
      else
      {
        // On a miss the ID becomes -1, and the details are still loaded below using -1 as the type
        // ID.
        _lTypeID = -1;
        BarCodeType = "";
        Description = "";
      }

      Connection.CloseResults(rs);
      // Runs after the result set is closed, on both the found and not-found paths.
      Details.Load(ref _lTypeID);

      return blnReturnValue;

    }

    public int Save()
    {
      int lngReturnValue = 0;
      bool InTransaction = new bool();

      try
      {
       Connection.BeginTrans("CoICBarcodeType.Save", ref InTransaction);

        SQLStatement objSQL = null;

        objSQL = new SQLStatement();
        objSQL.Reset("ICBarcodeTypes");
        objSQL.addString("BarcodeType", BarCodeType);
        objSQL.addString("Description", Description);
        objSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
        // GETDATE() is passed as SQL text, so the server's clock sets LastUpdate.
        objSQL.addPreparedString("LastUpdate", "GETDATE()");
      
        // An ID above zero updates the row in place. Otherwise a new row is inserted with creator
        // and create date stamped, and the value returned by ExecuteStatement, called with true as
        // its last argument, becomes the ID.
        if (_lTypeID > 0)
        {
          objSQL.Where.Append("BarcodeTypeID = [@_lBarcodeTypeID]");
          objSQL.Where.addInt("@_lBarcodeTypeID", _lTypeID);
          Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update, false);
        }
        else
        {
          objSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
          objSQL.addPreparedString("CreateDate", "GETDATE()");
          _lTypeID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert, true);
        }

        objSQL = null;

        // Saved after the header so a newly inserted type already has its ID, and before the
        // commit, so a failure here rolls back the header change too.
        Details.Save(ref _lTypeID);

        lngReturnValue = _lTypeID;

        Connection.CommitTrans("CoICBarcodeType.Save", ref InTransaction);
      }
      finally
      {
        if (InTransaction)
        {
          Connection.RollbackTrans("CoICBarcodeType.Save", InTransaction);
        }
      }

      return lngReturnValue;
    }

    /// <summary>
    /// Deletes detail rows first, then the header, both in one transaction; the object's own fields
    /// are not changed.
    /// </summary>
    public void Delete(int lBarcodeTypeID)
    {
      bool InTransaction = new bool();

      try
      {
       Connection.BeginTrans("CoICBarcodeType.Delete", ref InTransaction);

        SQLStatement objSQL = null;

        objSQL = new SQLStatement();

        objSQL.Reset("ICBarcodeTypeDetails");
        objSQL.Where.Append("BarcodeTypeID = [@BarcodeTypeID]");
        objSQL.Where.addInt("@BarcodeTypeID", lBarcodeTypeID);
        Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete, false);

        // Reset readies the same statement for the header table, and the where clause and
        // parameter are built again.
        objSQL.Reset("ICBarcodeTypes");
        objSQL.Where.Append("BarcodeTypeID = [@BarcodeTypeID]");
        objSQL.Where.addInt("@BarcodeTypeID", lBarcodeTypeID);
        Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete, false);

        Connection.CommitTrans("CoICBarcodeType.Delete", ref InTransaction);
      }
      finally
      {
        if (InTransaction)
        {
          Connection.RollbackTrans("CoICBarcodeType.Delete", InTransaction);
        }
      }
    }
    #endregion
  }
}
