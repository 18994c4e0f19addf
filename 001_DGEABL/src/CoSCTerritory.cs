/*
 * Looks up a territory's ID in SCTerritories by its territory number; the properties are plain
 * values and are not filled by the lookup.
 */
using System.Linq;
using DG.DB;
using DG.Utils;
using DG.Exceptions;
using DG.Environment;

namespace DG.EA.BL
{
  [System.Runtime.InteropServices.ProgId("CoSCTerritory_NET.CoSCTerritory")]
  public class CoSCTerritory
  {
    public string Territory { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool Active { get; set; }

    /// <summary>
    /// Gets the territory ID for a supplied territory number
    /// </summary>        
    public static int GetIDForNumber(string sTerritory)
    {

      Results cRs = null;

      try
      {
        SQLString cSql = new SQLString();
        cSql.Append(" SELECT TerritoryID FROM SCTerritories WHERE Territory = [@Territory]");
        cSql.addString("@Territory", sTerritory);

        // With no matching row the result is IDNull; the finally block closes the results on both
        // paths and on an exception.
        if (Connection.ExecuteSQLStringWithRs(cSql, out cRs))
        {
          return cRs.FieldValueInt("TerritoryID");

        }
        else
        {
          return DG.DB.Utils.Basic.IDNull;
        }
      }
      finally
      {
        Connection.CloseResults(cRs);
      }


    }
  }
}
