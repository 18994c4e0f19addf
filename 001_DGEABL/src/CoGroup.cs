/*
 * Holds a user group's members, permissions, active flag, type, description and per-dialog rights
 * as plain settable data, with no database access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.Environment;
using DG.DB;
using DG.DB.Utils;


namespace DG.EA.BL
{
  [ProgId("CoGroup_NET.CoGroup")]
  public class CoGroup
    {
    public CoStrings Users     { get; set; } = new CoStrings();
    public CoPermissions Permissions { get; set; } = new CoPermissions();
    public bool Active          { get; set; }
    public string GroupType     { get; set; } = string.Empty;
    public string Description   { get; set; } = string.Empty;
    public Dictionary<int, SortedList> DialogRights = new Dictionary<int, SortedList>();

    public CoGroup()
      {
      }

    /// <summary>
    /// Returns a new permission that is not added to Permissions; the caller adds it.
    /// </summary>
    public CoPermission CreatePermission()
      {
      CoPermission Permission = new CoPermission();
      return Permission;
      }

  }
}
