/*
 * Manages the bin distributions for one owning quantity and tracks how much of it is still
 * unassigned. InitNew starts an empty set and InitData fills it from a query, each item sharing
 * the warehouse and bin lookups passed in; items are keyed by their bookmark. The owner sets
 * OwnerQuantity, Quantity sums the items, and Undistributed is the gap between them, which Create
 * uses as the starting quantity of each new item.
 */
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
  [ProgId("CoICBinDistributions_NET.CoICBinDistributions")]
  public class CoICBinDistributions
  {


    #region Private Data Members
    private const string ME_NAME = "CoICBinDistributions";   // Fully-qualified reference to this class
    private CoICWarehouses _objWarehouses;
    private CoICBins _objBins;
    /// <summary>
    /// Created only in Load, so Count, Quantity, Create and the other members need InitNew or
    /// InitData to run first.
    /// </summary>
    private CoCollection<CoICBinDistribution> _colBinDistributions;


    /// <summary>
    /// Replaces the collection with a new keyed one each time, so a second InitData drops earlier
    /// items. An empty query string leaves the set empty without touching the database.
    /// </summary>
    private void Load(string strQuery)
    {
      DG.DB.Results rs = null;
      CoICBinDistribution objBinDistribution = null;

      _colBinDistributions = new CoCollection<CoICBinDistribution>();
      _colBinDistributions.EnableKeyedAccess();

      if (strQuery.Length > 0)
      {
        if (Connection.GetResults(strQuery, out rs))
        {
          while (rs.HasMoreRecords())
          {
            objBinDistribution = new CoICBinDistribution();
            objBinDistribution.InitData(_objWarehouses, _objBins, rs);
            // Stored under its bookmark so Item and Delete can find it by that string key.
            _colBinDistributions.Add(objBinDistribution, objBinDistribution.Bookmark);
            objBinDistribution = null;
            rs.MoveNext();
          }
        }
        Connection.CloseResults(rs);
      }
    }
    #endregion


    #region internal methods
    internal void InitNew(CoICWarehouses objWarehouses, CoICBins objBins)
    {
      _objWarehouses = objWarehouses;
      _objBins = objBins;

      Load("");
    }

    internal void InitData(CoICWarehouses objWarehouses, CoICBins objBins, string strQuery)
    {
      _objWarehouses = objWarehouses;
      _objBins = objBins;

      Load(strQuery);
    }
    #endregion

    #region Public methods and members

    /// <summary>
    /// Zero until the owner sets it; Undistributed and Create both depend on it.
    /// </summary>
    private double _dblOwnerQuantity;
    internal double OwnerQuantity
    {
      get { return _dblOwnerQuantity; }
      set { _dblOwnerQuantity = value; }
    }

    /// <summary>
    /// Recomputed on each read by adding up every item.
    /// </summary>
    public double Quantity
    {
      get
      {
        CoICBinDistribution objBinDistribution;
        double dblQuantity = 0;

        for (int i = 0; i < _colBinDistributions.Count; i++)
        {
          objBinDistribution = _colBinDistributions.get_Item(i);
          dblQuantity = dblQuantity + objBinDistribution.Quantity;
        }

        return dblQuantity;
      }
    }

    /// <summary>
    /// Can go negative when the items total more than the owner's quantity; for example, owner 10
    /// with items of 6 and 7 gives -3.
    /// </summary>
    public double Undistributed
    {
      get { return _dblOwnerQuantity - this.Quantity; }
    }

    public int Count
    {
      get { return _colBinDistributions.Count; }
    }

    public CoICBinDistribution Create()
    {
      CoICBinDistribution objBinDistribution = default;

      // Do NOT enforce rights on Create, (and later on Save).

      objBinDistribution = new CoICBinDistribution();
      objBinDistribution.InitNew(_objWarehouses, _objBins);
      // The new item gets whatever is left: with owner 10 and items totalling 4, it starts at 6.
      // This is worked out before the item is added, so it does not count itself.
      objBinDistribution.Quantity = _dblOwnerQuantity - this.Quantity;

      _colBinDistributions.Add(objBinDistribution, objBinDistribution.Bookmark);

      return objBinDistribution;
    }

    public CoICBinDistribution Item(string vntKey)
    {
      return _colBinDistributions.get_ItemByKey(vntKey);
    }

    public void Delete(string vntKey)
    {
      _colBinDistributions.Remove(vntKey);
    }

    public void Clear()
    {
      _colBinDistributions.Clear();
    }

    #endregion

  }
}
