/*
 * Keeps the ordered list of segment details for one barcode type and reads and writes them in
 * ICBarcodeTypeDetails. Load appends one detail per row of a join with ICBarcodeSegments, which
 * supplies each segment's name. Save deletes all rows for the type and inserts the current list,
 * numbering DetailID by position. The owning CoICBarcodeType calls both, and neither starts a
 * transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
  [ProgId("CoICBarcodeTypeDetails_NET.CoICBarcodeTypeDetails")]
  public class CoICBarcodeTypeDetails
  {
    #region  Data members
    private const string ME_NAME = "CoICBarcodeTypeDetails";   // Fully-qualified reference to this class
    private CoCollection<CoICBarcodeTypeDetail> _m_col;
    /// <summary>
    /// The backing collection is created on first access, so the public members never see null.
    /// </summary>
    private CoCollection<CoICBarcodeTypeDetail> _col
    {
      get
      {
        if (_m_col == null)
        {
          _m_col = new CoCollection<CoICBarcodeTypeDetail>();
        }
        return _m_col;
      }
      set
      {
        _m_col = value;
      }
    }
    #region  Public Interface
    public int Count
    {
      get { return _col.Count; }
    }

    /// <summary>
    /// Zero-based, matching the loops in this class that run from 0 to Count - 1.
    /// </summary>
    public CoICBarcodeTypeDetail this[int i]
    {
      get
      {
        return _col.get_Item(i);
      }
    }

    /// <summary>
    /// Returns the count after adding; for example, adding to an empty collection returns 1.
    /// </summary>
    public int Add(CoICBarcodeTypeDetail Detail)
    {
      _col.Add(Detail);
      return _col.Count;

    }

    public void Remove(int vIndex)
    {
      _col.Remove(vIndex);
    }

    public void Clear()
    {
      _col.Clear();
    }

    /// <summary>
    /// Copies the items out, sorts them by CharStart, then clears and refills the same collection.
    /// List.Sort is not stable, so details with equal CharStart may change their relative order.
    /// </summary>
    public void Sort()
    {
      //Get a list of the details
      CoCollection<CoICBarcodeTypeDetail> col = new CoCollection<CoICBarcodeTypeDetail>();
      List<CoICBarcodeTypeDetail> details = new List<CoICBarcodeTypeDetail>();

      for (int i = 0; i < _col.Count; i++)
      {
        details.Add(_col.get_Item(i));
      }

      //Sort the list on the starting character
      details.Sort((p, p2) => p.CharStart.CompareTo(p2.CharStart));

      //Rebuild the collecion from the list
      _col.Clear();
      for (int i = 0; i < details.Count; i++)
      {
        _col.Add(details[i]);
      }
    }
    #endregion
    #endregion
    #region  Private methods
    /// <summary>
    /// Appends to the items already held rather than replacing them, so a caller reloading must
    /// clear first.
    /// </summary>
    internal bool Load(ref int lBarcodeTypeID)
    {
      SQLString strSQL = null;
      strSQL = new SQLString();
      Results rs = null;

      // The inner join leaves out any detail whose segment ID has no match in ICBarcodeSegments.
      strSQL.Append("SELECT bd.*, s.BarcodeSegment FROM ICBarcodeTypeDetails bd INNER JOIN ICBarcodeSegments s ON bd.BarcodeSegmentID = s.BarcodeSegmentID WHERE BarcodeTypeID = [@BarcodeTypeID] ");
      strSQL.addInt("@BarcodeTypeID", lBarcodeTypeID);
      CoICBarcodeTypeDetail detail = null;

      if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
      {
        while (rs.HasMoreRecords())
        {
          detail = new CoICBarcodeTypeDetail();
          detail.SegmentID = rs.FieldValueInt("BarcodeSegmentID");
          detail.Segment = rs.FieldValueString("BarcodeSegment");
          detail.CharStart = rs.FieldValueInt("CharStart");
          detail.CharEnd = rs.FieldValueInt("CharEnd");

          this.Add(detail);
          detail = null;
          rs.MoveNext();
        }
      }
      Connection.CloseResults(rs);
      strSQL = null;
      rs = null;
      return false;
    }

    /// <summary>
    /// Replaces rather than merges: every stored row for the type is deleted, then one row is
    /// inserted per item in current order. For example, three items are saved with DetailID 0, 1
    /// and 2. Only the segment ID is written, not the segment name.
    /// </summary>
    internal void Save(ref int lBarcodeTypeID)
    {
      SQLStatement objSQL = null;

      objSQL = new SQLStatement();
      objSQL.Reset("ICBarcodeTypeDetails");
      objSQL.Where.Append("BarcodeTypeID = [@BarcodeTypeID]");
      objSQL.Where.addInt("@BarcodeTypeID", lBarcodeTypeID);

      Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete, false);

      for (int i = 0; i < _col.Count; i++)
      {
        objSQL.Reset("ICBarcodeTypeDetails");
        objSQL.addInt("BarcodeTypeID", lBarcodeTypeID);
        objSQL.addInt("DetailID", i);
        objSQL.addInt("BarcodeSegmentID", this[i].SegmentID);
        objSQL.addInt("CharStart", this[i].CharStart);
        objSQL.addInt("CharEnd", this[i].CharEnd);
        Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert, false);
      }

      objSQL = null;
    }
    #endregion
  }
}
