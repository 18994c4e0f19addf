/*
 * Holds a tracking configuration's header fields and a linked list of entry-type objects, and
 * saves them together in one database transaction. Init must run first: it records the display and
 * open modes that Save later switches on. In edit or view mode it also loads the ID, description
 * and name from the current record of a Results object. Save writes the header through CoTG,
 * stamps the resulting config ID onto every entry type, saves each one, and for edited configs
 * whose group has TypeID 2 runs a stored procedure before committing. The navigation members share
 * the list's single cursor with Save and Clear, and both of those leave it at the end.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using static DG.Utils.Consts;

namespace DG.EA.BL
{
   using DG.Environment;
   // Keep the following line EXACTLY as-is for backwards compatibility w/unmanaged C++ API
   [ProgId("CoShTGDataManager_NET.CoShTGDataManager")]
   public class CoShTGDataManager
   {
      #region Members and Constructors and Destructors

      private const string ME_NAME = "CoShTGDataManager";

      /// <summary>
      /// Owned entry-type list. Clear() and Clear(true) set it to null, after which Add,
      /// navigation, Count and Save all dereference null until a new manager is created.
      /// </summary>
      private CoShTGLinkList _EntryTypeList;


      public CoShTGDataManager()
      {
         _EntryTypeList = new CoShTGLinkList();
      }

      ~CoShTGDataManager()
      {
         // The finalizer clears each entry type through Clear(), which also drops the list
         // reference.
         if (_EntryTypeList != null)
         {
            Clear();
         }
         _EntryTypeList = null;
      }

      #endregion

      #region Init and Open Functions

      /// <summary>
      /// Initializes based upon display mode and the dialog open mode.
      /// Dialog Open Mode should not be DEFINE when coming from the AddIns
      /// </summary>
      /// <param name="iDisplayMode">
      /// Determines how are we viewing and entering data.
      ///
      /// CO_ADD_IN = 2,
      /// CO_COLLECT = 3,
      /// 
      /// CO_DEFINE = 1,
      /// </param>
      /// <param name="enmOpenMode">
      /// Determines what dialog mode we are dealing with.
      ///
      /// CO_ADD_MODE = 1,
      /// CO_EDIT_MODE = 4,
      /// CO_VIEW_MODE = 6,
      /// CO_DELETE_MODE = 7
      /// </param>
      public void Init(int iDisplayMode, DialogOpenMode enmOpenMode)
      {
         Init(iDisplayMode, enmOpenMode, null);
      } // -------------->>>

      /// <summary>
      /// Initializes based upon display mode and the dialog open mode.
      /// </summary>
      /// <param name="iDisplayMode">
      /// Determines how are we viewing and entering data.
      ///
      /// CO_ADD_IN = 2,
      /// CO_COLLECT = 3,
      /// 
      /// CO_DEFINE = 1,
      /// </param>
      /// <param name="enmOpenMode">
      /// Determines what dialog mode we are dealing with.
      ///
      /// CO_ADD_MODE = 1,
      /// CO_EDIT_MODE = 4,
      /// CO_VIEW_MODE = 6,
      /// CO_DELETE_MODE = 7
      /// </param>
      /// <param name="rs">
      /// The Results object marked acording to its current record.
      /// </param>
      public void Init(int iDisplayMode, DialogOpenMode enmOpenMode, Results rs)
      {
         const string ME_PROC = "Init";

         // Both modes are stored before validation, so they stay set even when the switch below
         // throws.
         OpenMode = enmOpenMode;
         DisplayMode = iDisplayMode;

         switch (iDisplayMode)
         {
            // Only the add-in display mode is accepted; collect, define and any other value throw.
            case (int)CeDialogSpecialization.CO_ADD_IN:

               switch (enmOpenMode)
               {
                  case (DialogOpenMode.CO_ADD_MODE):
                     // A config ID of -1 marks a config that is not yet in the database. Save
                     // passes this field by ref in add mode so the save call can write the new ID
                     // back.
                     _lngTrackingConfigID = -1;
                     _strDescription = "";
                     _strTrackingConfigName = "";
                     break;

                  case (DialogOpenMode.CO_EDIT_MODE):
                  case (DialogOpenMode.CO_VIEW_MODE):
                     // Edit and view need a record to copy from. Delete mode is rejected here even
                     // though Save handles it.
                     if (rs == null)
                     {
                        throw new ApplicationException("DEV ERROR: No value was given for the required parameter: rs.");
                     }

                     // Reads the record rs is currently positioned on, so the caller must move it
                     // to the wanted row first.
                     _lngTrackingConfigID = rs.FieldValueInt("ShTrackingConfigID");
                     _strDescription = rs.FieldValueString("Description");
                     _strTrackingConfigName = rs.FieldValueString("TrackingConfigName");
                     break;

                  default:
                     throw new ApplicationException("You cannot pass this enmOpenMode = " + enmOpenMode.ToString() + " to this function, CoShTGAttribute.Init!");

               }
               break;
            case (int)CeDialogSpecialization.CO_COLLECT:

               throw new ApplicationException("You cannot pass this enmOpenMode = " + enmOpenMode.ToString() + " to this function, " + ME_NAME + "." + ME_PROC + "!");

            default:
               throw new ApplicationException("You cannot pass this iDisplayMode = " + iDisplayMode.ToString() + " to this function, CoShTGAttribute.Init!");
         }
      }

      #endregion

      #region Save

      /// <summary>
      /// Save all specializations within it's underlying Collect Detail Poco List
      /// </summary>
      /// <returns>
      /// True for success, else False for failure.
      /// </returns>
      public bool Save()
      {
         const string ME_PROC = "DataManagerSave";
         bool bResult = false;
         bool bTransOpen = false;
         CoTG co = null;

         try
         {
            co = new CoTG();

            // BeginTrans and CommitTrans take bTransOpen by ref. The finally block rolls back
            // whenever the flag is still set on exit, so an exception from any step below undoes
            // the header and entry saves together.
            Connection.BeginTrans(ME_PROC, ref bTransOpen);

            CoShTGEntryTypes oEntryType = null;

            switch (DisplayMode)
            {
               case (int)DG.Utils.Consts.CeDialogSpecialization.CO_DEFINE:

                  Math.Log(double.Parse(" Not Implemented : CO_DEFINE"));
                  throw new Exception();

               case (int)DG.Utils.Consts.CeDialogSpecialization.CO_ADD_IN:

                  // Edit, view and delete save against the existing config ID. Add uses the ref
                  // overload so the ID given to the new row lands in _lngTrackingConfigID before
                  // the entry loop reads it.
                  switch (OpenMode)
                  {
                     case (DialogOpenMode.CO_EDIT_MODE):
                     case (DialogOpenMode.CO_VIEW_MODE):
                     case (DialogOpenMode.CO_DELETE_MODE):
                        bResult = co.SaveDataManager(this);
                        break;

                     case (DialogOpenMode.CO_ADD_MODE):

                        bResult = co.SaveDataManager(this, ref _lngTrackingConfigID);
                        break;

                     default:
                        Math.Log(double.Parse(" Not Implemented"));
                        throw new Exception();
                  }

                  break;

               case (int)DG.Utils.Consts.CeDialogSpecialization.CO_COLLECT:

                  Math.Log(double.Parse(" Not Implemented : CO_COLLECT"));

                  throw new Exception();

               default:
                  Math.Log(double.Parse(" Not Implemented"));
                  throw new Exception();
            }

            // Must follow the header save: in add mode TrackingConfigID holds the new ID only from
            // this point, and each entry type is stamped with it before its own Save. The loop
            // walks the shared cursor and leaves it at EOF.
            _EntryTypeList.MoveFirst();

            while (!_EntryTypeList.EOF())
            {
               oEntryType = (CoShTGEntryTypes)(_EntryTypeList.CurrentNode);

               oEntryType.TrackingConfigID = TrackingConfigID;
               oEntryType.Save();

               oEntryType = null;
               _EntryTypeList.MoveNext();
            }

            // Only edit mode reloads the group ID from the config's row, overwriting whatever
            // _lngTrackingGroupID held.
            if (OpenMode == DialogOpenMode.CO_EDIT_MODE)
            {
               _lngTrackingGroupID = Connection.GetSingleDBValueInt("ShTrackingGroupID",
                  "ShTrackingConfigs",
                  "ShTrackingConfigID = " + _lngTrackingConfigID.ToString());

               // For example, config 15 in a group whose TypeID is 2 runs the procedure with 15,
               // that group's ID and the quoted application user name. Any other TypeID skips it.
               if (Connection.GetSingleDBValueDouble("TypeID",
                  "ShTrackingGroups",
                  "ShTrackingGroupID = " + _lngTrackingGroupID.ToString()) == 2)
               {
                  Connection.Execute("EXEC Sh_TGUpdateCustomPropertyConfig "
                     + _lngTrackingConfigID.ToString() + ","
                     + _lngTrackingGroupID.ToString() + ", "
                     + Basic.SQLQuotedString(Common.AppUserName));
               }
            }

            Connection.CommitTrans(ME_PROC, ref bTransOpen);

         }
         finally
         {
            if (bTransOpen)
            {
               Connection.RollbackTrans(ME_PROC, bTransOpen);
            }

            co = null;
         }

         // bResult reflects only the header save. The return values of the entry-type saves are
         // not read here.
         return bResult;
      }

      #endregion

      #region Clear Functions

      public void Clear(bool bDeallocateEntryList)
      {
         CoShTGEntryTypes oEntryType = null;

         // Each entry type is cleared before the list itself is emptied; a list that was already
         // dropped is skipped.
         if (_EntryTypeList != null)
         {
            _EntryTypeList.MoveFirst();

            while (!_EntryTypeList.EOF())
            {
               oEntryType = (CoShTGEntryTypes)(_EntryTypeList.CurrentNode);
               oEntryType.Clear();
               _EntryTypeList.MoveNext();
               oEntryType = null;
            }

            _EntryTypeList.Clear();
         }

         // Passing false empties the manager but keeps it usable for Add and navigation.
         if (bDeallocateEntryList)
         {
            _EntryTypeList = null;
         }
      }

      public void Clear()
      {
         Clear(true);
      } // -------------->>>

      #endregion

      #region Add and Remove

      public void Add(CoShTGEntryTypes oEntryType)
      {
         // There is no mode check here: entries can be added before or after Init, and Save stamps
         // every one of them with the config ID.
         _EntryTypeList.Add(oEntryType);
      }

      /// <summary>
      /// Each Remove overload forwards to the list's matching lookup by ID, search string or object
      /// and returns its success flag.
      /// </summary>
      public bool Remove(int lID)
      {
         return _EntryTypeList.Remove(lID);
      } // -------------->>>

      public bool Remove(string sSearchStr)
      {
         return _EntryTypeList.Remove(sSearchStr);
      } // -------------->>>

      public bool Remove(CoShTGLinkListInterface oRemoveObj)
      {
         return _EntryTypeList.Remove(oRemoveObj);
      } // -------------->>>

      #endregion

      #region Node Positioning / Modification

      /// <summary>
      /// These members move the same cursor that Save and Clear walk to the end, so call MoveFirst
      /// after either before reading CurrentNode.
      /// </summary>
      public bool EOF()
      {
         return _EntryTypeList.EOF();
      }

      public bool BOF()
      {
         return _EntryTypeList.BOF();
      }

      public bool MoveFirst()
      {
         return _EntryTypeList.MoveFirst();
      }

      public bool MoveLast()
      {
         return _EntryTypeList.MoveLast();
      }

      public bool MoveNext()
      {
         return _EntryTypeList.MoveNext();
      }

      public bool MovePrevious()
      {
         return _EntryTypeList.MovePrevious();
      }

      /// <summary>
      /// Casts the list's node to CoShTGEntryTypes; a node of any other type throws
      /// InvalidCastException.
      /// </summary>
      public CoShTGEntryTypes GetNode(int lID)
      {
         return ((CoShTGEntryTypes)(_EntryTypeList.GetNode(lID)));
      } // -------------->>>

      public CoShTGEntryTypes GetNode(string sSearchStr)
      {
         return (CoShTGEntryTypes)_EntryTypeList.GetNode(sSearchStr);
      } // -------------->>>

      #endregion

      #region Properties

      #region ListCount Functions

      public int Count
      {
         get { return _EntryTypeList.Count; }
      }
      #endregion


      #region CurrentNode Functions

      public CoShTGEntryTypes CurrentNode
      {
         get { return (CoShTGEntryTypes)(_EntryTypeList.CurrentNode); }
      }
      #endregion


      // Tracking Group specific members...

      private DialogOpenMode _enmOpenMode = (DialogOpenMode)(-1);
      /// <summary>
      /// Open mode for the manager.
      /// 
      /// Dialog Open Mode should not be DEFINE when coming from the AddIns
      /// </summary>
      public DialogOpenMode OpenMode
      {
         get
         {
            return _enmOpenMode;
         }
         set
         {
            _enmOpenMode = value;
         }
      }

      /// <summary>
      /// Holds a CeDialogSpecialization value as an int; Init and Save compare it against the enum
      /// members cast to int.
      /// </summary>
      private int _iDisplayMode;
      /// <summary>
      /// Specifies if the Calling part of the Enterprise Architect Add-In.
      /// 
      /// Determines how are we viewing and entering data.
      ///
      /// CO_ADD_IN = 2,
      /// CO_COLLECT = 3,
      /// 
      /// CO_DEFINE = 1,
      /// </summary>
      public int DisplayMode
      {
         get
         {
            return _iDisplayMode;
         }
         set
         {
            _iDisplayMode = value;
         }
      }

      private int _lngTrackingGroupID = 0;
      /// <summary>
      /// Only valid for Add Mode.
      /// </summary>
      public int TrackingGroupID
      {
         get
         {
            return _lngTrackingGroupID;
         }
         // Writes are ignored unless the open mode is add, including before Init while the mode is
         // still -1. Edit-mode Save sets the field directly instead.
         set
         {
            if (_enmOpenMode == DialogOpenMode.CO_ADD_MODE)
            {
               _lngTrackingGroupID = value;
            }
         }
      }

      private int _lngTrackingConfigID;

      private string _strDescription = string.Empty;

      private string _strTrackingConfigName = string.Empty;

      public string TrackingConfigDescription 
      {
         get { return _strDescription; }
         set { _strDescription = value; }
      }

      public string TrackingConfigName
      {
         get { return _strTrackingConfigName; }
         set { _strTrackingConfigName = value; }
      }

      /// <summary>
      /// Read-only: only Init and the add-mode save change it.
      /// </summary>
      public int TrackingConfigID => _lngTrackingConfigID;
      #endregion

      #region GetID Functions

      public static int GetIDForNumber(string sTrackingConfigName, int iShTrackingGroupID)
      {
         Results com = null;
         try
         {
            SQLString s = new SQLString();

            // The bracketed placeholders are filled by addString below, with the group ID passed
            // as text.
            s.Append(" SELECT ShTrackingConfigID "
               + " FROM SHTrackingConfigs "
               + " WHERE TrackingConfigName = [@TrackingConfig] "
               + " AND ShTrackingGroupID = [@ShTrackingGroupID]");

            s.addString("@TrackingConfig", sTrackingConfigName);
            s.addString("@ShTrackingGroupID", iShTrackingGroupID.ToString());

            // When ExecuteSQLStringWithRs returns true, the ID is read from the results; otherwise
            // Basic.IDNull is returned. CloseResults runs in the finally block on both paths,
            // including when com was never assigned.
            if (Connection.ExecuteSQLStringWithRs(s, out com))
            {
               return com.FieldValueID("ShTrackingConfigID");
            }
            else
            {
               return Basic.IDNull;
            }
         }
         finally
         {
            Connection.CloseResults(com);
         }
      }
      #endregion
   }
}
