/*
 * Holds a category's flags and text, and offers a static lookup from the Category text to its
 * CategoryID in ICCategories.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
  [ProgId("CoICCategory_NET.CoICCategory")]
  public class CoICCategory
  {
    #region  Public Interface
    public bool WebEnabled { get; set; }
    public bool CustomerPricingEnabled { get; set; }
    public bool Active { get; set; }

    public string Category{ get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Returns IDNull when no row matches. The text is passed as a bound parameter, and the result
    /// set is closed in the finally block on every path.
    /// </summary>
    public static int GetIDForNumber(string sCategory)
    {
      DG.DB.Results rs = null;

      try
      {
        DG.DB.SQLString strSQL = new DG.DB.SQLString();

        strSQL.Append(" SELECT CategoryID " +
                      " FROM ICCategories " +
                      " WHERE Category = [@Category]");
        strSQL.addString("@Category", sCategory);

        if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQL, out rs))
        {
          return (rs.FieldValueID("CategoryID"));
        }
        else
        {
          return DG.DB.Utils.Basic.IDNull;
        }
      }
      finally
      {
        DG.DB.Connection.CloseResults(rs);
      }
    }
    #endregion
  }
}
