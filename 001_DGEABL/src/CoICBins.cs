/*
 * Acts as factory and loader for CoICBin objects. Create returns a blank bin, the indexer checks
 * read rights and loads a bin through the IC_Bins_Load procedure, and Delete checks delete rights
 * and removes the row.
 */
using System.Runtime.InteropServices;
using DG.DB;
using static DG.DB.Utils.Core;
using Core = DG.DB.Utils.Core;

namespace DG.EA.BL
{
  [ProgId("CoICBins_NET.CoICBins")]
  public class CoICBins
  {
    #region Data Members
    private const string ME_NAME = "CoICBins";   // Fully-qualified reference to this class
    #endregion Data Members

    #region Exposed Properties & Methods

    public CoICBin Create()
    {
      return new CoICBin();
    }

    /// <summary>
    /// Queries the database on every access and returns null when no row comes back; nothing is
    /// cached.
    /// </summary>
    public CoICBin this[int lBinID]
    {
      get
      {
        CoICBin objCoICBin = null;
        Results rs = null;
        string strSQL = string.Empty;

        Core.CheckRights("ICBins", CO_RIGHTS_ENUM.Read);

        strSQL = "EXEC IC_Bins_Load " + lBinID.ToString();

        if (Connection.GetResults(strSQL, out rs))
        {
          objCoICBin = new CoICBin();
          objCoICBin.InitData(rs);
        }

        Connection.CloseResults(rs);

        return objCoICBin;
      }
    }

    public void Delete(int lBinID)
    {
      string strSQL = string.Empty;

      Core.CheckRights("ICBins", CO_RIGHTS_ENUM.Delete);

      strSQL = "DELETE FROM ICBins WHERE BinID = " + lBinID.ToString();

      Connection.Execute(strSQL);
    }

    #endregion Exposed Properties & Methods
  }
}
