/*
 * Carries one equipment line of a tracking transaction: the equipment, ship-to, quantity,
 * sub-component links, the transaction detail it belongs to and its allocation state. Calling
 * SetToInsertEzHistory turns the entry into a history entry, storing an entry type, description
 * and remarks and setting the EzHistory flag. SaveEzHistory passes those values, together with its
 * own arguments and the current application user, to the SC_EquipmentHistory_InsertEz stored
 * procedure inside a transaction; it does not check the flag itself.
 */
using System;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
  [System.Runtime.InteropServices.ProgId("CoSCTrackingEquipment_NET.CoSCTrackingEquipment")]
  public class CoSCTrackingEquipment : ICoCollectable
  {
    const string ME_NAME = "CoSCTrackingEquipments";


    /// <summary>
    /// Stays 0 until SetToInsertEzHistory is called, and SaveEzHistory sends it as the entry type
    /// either way.
    /// </summary>
    private int _lEntryTypeID = 0;
    private bool _bEzHistory = false;

    public CoSCEquipment Equipment { get; set; }
    public CoSOFulfillShipTo ShipTo { get; set; }
    public double Quantity { get; set; }
    public string ParentSubComponentIDs { get; set; } = string.Empty;             
    public bool IsSubComponentWithParentOnSameTrans { get; set; }    
    public int SubComponentParentTransIndex { get; set; }
    public int TrackingTransDetailID { get; set; }
    public string TransSubReference { get; set; } = string.Empty;
    public int TransBranchID { get; set; }
    public bool IsAllocated { get; set; }

    /// <summary>
    /// Used to create an ez history entry instead of saving to the tracking
    /// </summary>
    public void SetToInsertEzHistory(int lEntryTypeID, string sDescription, string sRemarks)
    {
      _lEntryTypeID = lEntryTypeID;
      Description = sDescription;
      Remarks = sRemarks;
      _bEzHistory = true;
    }

    /// <summary>
    /// Indicates if the tracking equipment record is intendted to create a history record
    /// </summary>
    public bool EzHistory
    {
      get { return _bEzHistory; }
    }

    /// <summary>
    /// Saves the item as a history entry.    
    /// </summary>        
    public void SaveEzHistory(int lEquipmentID, DateTime dDate, int lperiod, int lTransactionTypeID, string sTransReference, int lTransID)
    {
      bool bTransActionStarted = false;
      Command cCmd = null;
      try
      {
        // The flag set here drives the rollback in the finally block if the procedure call fails
        // before the commit.
        Connection.BeginTrans("CoSCTrackingEquipments.SaveEzHistory", ref bTransActionStarted);

        cCmd = new Command();
        cCmd.SetProcedure("SC_EquipmentHistory_InsertEz", 10);
        cCmd.AddInt("@vi_EquipmentID", lEquipmentID);
        cCmd.AddDate("@vd_Date", dDate);
        cCmd.AddString("@vs_Description", Description, 250);
        cCmd.AddString("@vs_Remarks", Remarks, 1024);
        cCmd.AddString("@vs_UserID", DG.Environment.Common.AppUserName, 10);
        cCmd.AddInt("@vi_EntryTypeID", _lEntryTypeID);
        cCmd.AddInt("@vi_TransTypeID", lTransactionTypeID);
        cCmd.AddString("@vs_TransRef", sTransReference, 64);
        cCmd.AddInt("@vi_TransID", lTransID);
        cCmd.AddInt("@vi_Period", lperiod);
        Connection.ExecuteCommand(cCmd);

        cCmd = null;

        Connection.CommitTrans("CoSCTrackingEquipments.SaveEzHistory", ref bTransActionStarted);

      }
      finally
      {
        // Reached with the flag still set only when the commit was not reached, so the history
        // insert is undone.
        if (bTransActionStarted) { Connection.RollbackTrans("CoSCTrackingEquipments.SaveEzHistory", bTransActionStarted); }
      }
    }

    public string Description { get; set; } = string.Empty;
    public string Remarks { get; set; } = string.Empty;
  }
}
