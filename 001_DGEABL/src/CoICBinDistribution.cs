/*
 * Holds one share of a quantity placed in a warehouse and bin, stored in its owning
 * CoICBinDistributions under a bookmark key. The owner passes shared CoICWarehouses and CoICBins
 * lookups through InitNew or InitData. The _Obj properties use those lookups to fetch the
 * warehouse or bin object for the current ID on first read, and keep it until the ID changes.
 */
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
  [ProgId("CoICBinDistribution_NET.CoICBinDistribution")]
  public class CoICBinDistribution : ICoCollectable
  {
    #region Private Data Members
    private const string ME_NAME = "CoICBinDistribution";   // Fully-qualified reference to this class
    private CoICWarehouses _objWarehouses;
    private CoICBins _objBins;
    private int _lngWarehouseID;
    private int _lngBinID;
    private double _dblQuantity;
    private string _strBookmark = string.Empty;
    private CoICWarehouse _objWarehouseID;
    private CoICBin _objBinID;
    #endregion Private Data Members

    #region Private Methods
    private void Load(Results rs)
    {
      // Accepts either a result set, or nothing.
      if (rs == null)
      {
        _lngWarehouseID = 0;
        _lngBinID = 0;
        _dblQuantity = 0;
      }
      else
      {
        _lngWarehouseID = rs.FieldValueInt("WarehouseID");
        _lngBinID = rs.FieldValueInt("BinID");
        _dblQuantity = rs.FieldValueDouble("Quantity");
      }
      // The bookmark is made once, from the IDs at load time, and is not rebuilt when WarehouseID
      // or BinID change later, so it keeps matching the key the owner stored it under.
      _strBookmark = CoDBUtilities.MakeRandomKey(_lngWarehouseID, _lngBinID);
      // Cached objects are dropped so the _Obj properties fetch fresh ones for the loaded IDs.
      _objWarehouseID = null;
      _objBinID = null;
    }

    internal void InitNew(CoICWarehouses objWarehouses, CoICBins objBins)
    {
      _objWarehouses = objWarehouses;
      _objBins = objBins;
      Load(null);
    }

    internal void InitData(CoICWarehouses objWarehouses, CoICBins objBins, Results rs)
    {
      _objWarehouses = objWarehouses;
      _objBins = objBins;

      Load(rs);
    }
    #endregion

    #region Public methods (except for Service Interface)
    public string Bookmark
    {
      get { return _strBookmark; }
    }

    public int WarehouseID
    {
      get { return _lngWarehouseID; }
      // Setting a different ID clears the cached warehouse object; setting the same ID keeps it.
      set
      {
        if (_lngWarehouseID != value)
        {
          _lngWarehouseID = value;
          _objWarehouseID = null;
        }
      }
    }

    public CoICWarehouse WarehouseID_Obj
    {
      get
      {
        // With ID zero and nothing cached, returns null without a lookup. Otherwise the object is
        // fetched once from the shared warehouses collection and reused.
        if ((_lngWarehouseID != 0) && (_objWarehouseID == null))
        {
          _objWarehouseID = _objWarehouses[_lngWarehouseID];
        }

        return _objWarehouseID;
      }
      // Setting an object also sets the ID from it, and setting null sets the ID to zero.
      set
      {
        _objWarehouseID = value;
        if (_objWarehouseID == null)
        {
          _lngWarehouseID = 0;
        }
        else
        {
          _lngWarehouseID = _objWarehouseID.ID;
        }
      }
    }

    public int BinID
    {
      get { return _lngBinID; }
      set
      {
        if (_lngBinID != value)
        {
          _lngBinID = value;
          _objBinID = null;
        }
      }
    }

    public CoICBin BinID_Obj
    {
      get
      {
        // Same caching rule as the warehouse. The shared CoICBins indexer queries the database on
        // each call, so the cache saves repeated loads.
        if ((_lngBinID != 0) && (_objBinID == null))
        {
          _objBinID = _objBins[_lngBinID];
        }

        return _objBinID;
      }
      set
      {
        _objBinID = value;
        if (_objBinID == null)
        {
          _lngBinID = 0;
        }
        else
        {
          _lngBinID = _objBinID.ID;
        }
      }
    }

    public double Quantity
    {
      get { return _dblQuantity; }
      set { _dblQuantity = value; }
    }

    #endregion
  }
}
