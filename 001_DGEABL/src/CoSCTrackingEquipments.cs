/*
 * Keeps an ordered list of CoSCTrackingEquipment entries in a CoCollection, created on first
 * access. Create builds a new entry without adding it, so the caller must pass it to Add, which
 * returns the new count.
 */
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
  [System.Runtime.InteropServices.ProgId("CoSCTrackingEquipments_NET.CoSCTrackingEquipments")]
  public class CoSCTrackingEquipments
  {
    const string ME_NAME = "CoSCTrackingEquipments";

    private CoCollection<CoSCTrackingEquipment> _m_col;

    private CoCollection<CoSCTrackingEquipment> _col
    {
      get
      {
        // Created lazily, so Count is 0 before any Add and never throws for a missing list.
        if (_m_col == null)
        {
          _m_col = new CoCollection<CoSCTrackingEquipment>();
        }
        return _m_col;
      }
      set { _m_col = value; }
    }

    public bool SubComponentsAreIdentified { get; set; }
    

    public int Count
    {
      get { return _col.Count; }
    }

    public int Add(CoSCTrackingEquipment entry)
    {
      _col.Add(entry);
      return _col.Count;
    }

    /// <summary>
    /// The entry returned is not added; nothing changes in the list until Add is called with it.
    /// </summary>
    public CoSCTrackingEquipment Create()
    {
      CoSCTrackingEquipment ret = null;
      CoSCTrackingEquipment pNew = new CoSCTrackingEquipment();

      ret = pNew;

      pNew = null;
      return ret;
    }

    /// <summary>
    /// The index goes unchanged to CoCollection, whose indexing rules apply.
    /// </summary>
    public CoSCTrackingEquipment this[int i]
    {
      get { return _col[i]; }
    }
  }
}
