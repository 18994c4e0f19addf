/*
 * Manages the file attachments of one parent record, plus a set of static helpers for addresses,
 * names, batch numbers and print IDs. InitData must run first: it stores the link type and header
 * ID and, unless the header ID is 1 (the provisional header), reads the stored attachment count
 * and description. InitFiles then reads the registry settings and loads the file rows. Store
 * writes each file back, trims removed ones and refreshes the header row. The related and revision
 * lists load lazily, each only once until its flag is reset, and SendMessage forwards state
 * changes to an optional UI handler.
 */
using System;
using System.Data;
using System.Text;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using Err = DG.Exceptions.Utils;
namespace DG.EA.BL
{
	using DG.Environment;
	// ## CoSHDBFiles
	// Collection of database file attachments linked to a parent record.
	public class CoSHDBFiles : ICoCollectable, IDisposable
	{
		#region Constants

		/// <summary>
		/// Messages used by the guard checks. The header message belongs to InitData and the file
		/// message to InitFiles.
		/// </summary>
		private const string ME_NAME								= "CoShDBFiles";
		private const string ME_ERR_HEADER_NOT_INITTED				= "You must first call InitData on this class!";
		private const string ME_ERR_FILE_NOT_INITTED				= "You must first call Initfiles on this class!";
		#endregion

		#region Delegates

		/// <summary>
		/// Signature for receivers of file state messages.
		/// </summary>
		public delegate void NotifyHandler(CoSHDBFileMessage oFileMessage);
		#endregion

		/// <summary>DBFileLinkTypes.DBFileLinkTypeID: the kind of record that files are attached to.</summary>
		public static class enmLinkType
		{
			public const int Vendor = 3;
			public const int ARCustomers = 4;
			public const int ICMODEL = 5;
			public const int GeneralJournal = 15;
		}

		#region Declarations - private module level data

		/// <summary>
		/// Attachment count. InitData fills it from the header row, and Add, Remove and
		/// ClearFileObjects keep it in step with the main list afterwards.
		/// </summary>
		private int _lCount;
		private int _lCountRelated;
		/// <summary>
		/// Set by InitData and InitFiles and cleared when either one fails. Most getters below
		/// throw while the matching flag is false.
		/// </summary>
		private bool _bHeaderInited;
		private bool _bFilesInited;
		private string _sDescription = string.Empty;

		/// <summary>
		/// Backing fields for the three lists. The private properties below create an empty
		/// collection on first read, so reads through them never see null.
		/// </summary>
		private CoCollection<CoShDBFile> _m_oFiles = null;
		private CoCollection<CoShDBFile> _m_oFilesRelated = null;
		private CoCollection<CoShDBFile> _m_oFilesRevision = null;

		/// <summary>
		/// A value of 1 is treated as a provisional header with no stored row: InitData skips the
		/// lookup and Store links it to the parent.
		/// </summary>
		private int _lDBFileHeaderID;
		private int _lDBFileLinkTypeID;
		private Consts.enumTarget_Upload_Location _eUploadLocation;	//WEB default, otherwise location file system
		private int _lMaxFileSize;
		private int _lNumRevisionsToKeep;
		private string _sNetworkFilePath = string.Empty;
		private bool _bUIEnabled;
		private bool _bDeleteSource;
		private ISHDBFileUI _oFileUI;
		private CoObject _oParent;
		/// <summary>
		/// Make GetRelatedAttachments and GetRevisionAttachments query only once. ClearFileObjects
		/// and ClearRevision reset the revision flag.
		/// </summary>
		private bool _bRelatedLoaded;
		private bool _bRevisionLoaded;

		private CoCollection<CoShDBFile> _oFiles
		{
			get
			{
				if (_m_oFiles == null)
					_m_oFiles = new CoCollection<CoShDBFile>();
				return _m_oFiles;
			}
			set { _m_oFiles = value; }
		}

		private CoCollection<CoShDBFile> _oFilesRelated
		{
			get
			{
				if (_m_oFilesRelated == null)
					_m_oFilesRelated = new CoCollection<CoShDBFile>();
				return _m_oFilesRelated;
			}
			set { _m_oFilesRelated = value; }
		}

		private CoCollection<CoShDBFile> _oFilesRevision
		{
			get
			{
				if (_m_oFilesRevision == null)
					_m_oFilesRevision = new CoCollection<CoShDBFile>();
				return _m_oFilesRevision;
			}
			set { _m_oFilesRevision = value; }
		}
		
		#endregion

		#region  Properties

		public CoCollection<CoShDBFile> Files
		{
			get { return _oFiles;}
		}

		public CoCollection<CoShDBFile> FilesRelated
		{
			get { return _oFilesRelated;}
		}

		public CoCollection<CoShDBFile> FilesRevision
		{
			get { return _oFilesRevision;}
		}

		public bool DeleteSource
		{
			get {return(_bDeleteSource);}
			set{_bDeleteSource = value;}
		}
		// ---
		public bool UIEnabled
		{
			get{return(_bUIEnabled);}
		}

		// ---
		public string Description
		{
			get
			{
				string sDescription = string.Empty;
				if(_bHeaderInited)
					sDescription = _sDescription;
				else
					throw new ApplicationException(ME_ERR_HEADER_NOT_INITTED);
				return(sDescription);
			}
		}

		// ---
		public string DBFileLinkTypeID
		{
			get
			{
				string rtn = string.Empty;
				if(_bFilesInited)
					rtn = _lDBFileLinkTypeID.ToString();
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
				return(rtn);
			}
		}
		// ---

		public string NetworkFilePath
		{
			get
			{
				string rtn = string.Empty;
				// Readable before InitFiles once a path has been set, because a non-empty path is
				// also accepted here.
				if (_bFilesInited || _sNetworkFilePath.Length != 0)
					rtn = _sNetworkFilePath;
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);

				return (rtn);
			}
		}

		// ---
		public int MaxFileSize
		{
			get
			{
				int rtn = 0;
				if(_bFilesInited)
					rtn = _lMaxFileSize; 
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
				return(rtn);
			}
		}
		// ---
		public int DBFileHeaderID
		{
			get{return(_lDBFileHeaderID);}
			set{_lDBFileHeaderID = value;}
		}
		// ---
		public int NumRevisionsToKeep
		{
			get
			{
				int rtn = 0;
				if(_bFilesInited)
					rtn = _lNumRevisionsToKeep;
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
				return(rtn);
			}
		}
		// ---
		internal Consts.enumTarget_Upload_Location UploadLocation
		{
			get
			{
				if (_bFilesInited)
					return _eUploadLocation;
				else
					throw new Exception(ME_ERR_FILE_NOT_INITTED);
			}
		}

		// ---
		public int Count
		{
			// Before InitFiles this returns the NumAttachments value read by InitData. After
			// InitFiles it returns the live size of the main list, which still includes files
			// marked for deletion.
			get
			{
				if(_bHeaderInited)
				{
					if(_oFiles == null || !_bFilesInited)
						return(_lCount);						//Get count based on query		
					else
						return(_oFiles.Count);
				}
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
			}
		}

		// ---
		public int CountRelated
		{
			get
			{
				int rtn = 0;
				if(_bHeaderInited)
					rtn = _lCountRelated;
				else
					throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
				return(rtn);
			}
		}

		// ---
		public int CountRevision
		{
			get
			{
				// Not guarded by any init flag. It reads zero until GetRevisionAttachments has
				// loaded rows.
				return(_oFilesRevision.Count);
			}
		}

		#endregion

		#region Class Functions

		// ---
		internal CoSHDBFileMessage SendMessage(CoShDBFile oFile, int iMessageLevel, 
			string sSource, string sMessage, string sDescription, 
			CoSHDBFileMessage oMessage)
		{
			CoSHDBFileMessage rtn = null;
			CoSHDBFileMessage oCreate = null;
			
			//Set UI Up for communication make sure the setup is correct by pulling data
			if(_bUIEnabled)
			{
				//Put in app message.
				if(oMessage == null)
				{
					oCreate = new CoSHDBFileMessage();
					oCreate.File = oFile;
					oCreate.MessageLevel = iMessageLevel;
					oCreate.Source = sSource;
					oCreate.Message = sMessage;
					oCreate.Description = sDescription;
				}
				else
					oCreate = oMessage;

				_oFileUI.Notify(oCreate);
				// Returns the message the caller passed in, so the result is null whenever this
				// method built the message itself.
				rtn = oMessage;
			}
			//Done.
			return(rtn);
		}
		// ---
		internal CoSHDBFileMessage SendMessage(CoShDBFile oFile, int iMessageLevel, string sSource, string sMessage, string sDescription)
		{
			return(SendMessage(oFile, iMessageLevel, sSource, sMessage, sDescription, null));
		}
		// ---
		internal CoSHDBFileMessage SendMessage(CoShDBFile oFile, int iMessageLevel, string sSource, string sMessage)
		{
			return(SendMessage(oFile, iMessageLevel, sSource, sMessage, "", null));
		}
		// ---
		public void GetRevisionAttachments(int lDBFileID)
		{
			Command oCommand = new Command();
			Results oResults = null;
			CoShDBFile oFile = null;

			// The flag is not tied to lDBFileID, so a later call with another ID does nothing
			// until ClearRevision or ClearFileObjects resets it.
			if (!_bRevisionLoaded)
			{
				oCommand.SetProcedure("DBFile_GetRevisionsFromFile");
				oCommand.AddID("@vi_DBFileID", lDBFileID);
				Connection.ExecuteCommandWithRs(oCommand, out oResults);
				while (oResults.HasMoreRecords())
				{
					oFile = new CoShDBFile();
					oFile.Init(this);
					oFile.LoadFromDB(oResults);
					_oFilesRevision.Add(oFile);
					oResults.MoveNext();
				}
				Connection.CloseResults(oResults);
				oCommand = null;
				_bRevisionLoaded = true;
			}
		}
		// ---
		public void GetRelatedAttachments()
		{
			Command oCommand = new Command();
			Results oResults = null;
			CoShDBFile oFile = null;

			if (!_bRelatedLoaded)
			{
				oCommand.SetProcedure("DBFile_GetRollup");
				// Reads _oParent.ID, so InitData must have been given a non-null parent. The user
				// name goes in as an 8-character string parameter.
				oCommand.AddID("@vi_LinkID", _oParent.ID);
				oCommand.AddID("@vi_DBFileLinkTypeID", _lDBFileLinkTypeID);
				oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
				Connection.ExecuteCommandWithRs(oCommand, out oResults);
				while (oResults.HasMoreRecords())
				{
					oFile = new CoShDBFile();
					oFile.Init(this);
					// The extra true argument is passed only for rollup rows. Rows go through
					// AddRelated, which also advances the related count.
					oFile.LoadFromDB(oResults, true);
					AddRelated(ref oFile);
					oResults.MoveNext();
				}
				Connection.CloseResults(oResults);
				oCommand = null;
				_bRelatedLoaded = true;
			}
		}

		// ---
		public void SetUIHandler(ISHDBFileUI oDBFileUI)
		{
			// A null handler is ignored and leaves any earlier handler in place. Once a handler is
			// set, messages stay enabled.
			if (oDBFileUI != null)
			{
				_oFileUI = oDBFileUI;
				_bUIEnabled = true;
			}
		}
		// ---
		#endregion Class functions
		#region Construction/Destruction
		// ---
		public CoSHDBFiles()
		{
			_oParent = null;
			_oFileUI = null;
			_bHeaderInited = false;
			_bFilesInited = false;
			_lCount = 0;
			_sDescription = "";
			_lDBFileHeaderID = 0;
			_lDBFileLinkTypeID = 0;
			_eUploadLocation = 0;
			_lMaxFileSize = 0;
			_lNumRevisionsToKeep = 0;
			_sNetworkFilePath = "";
			_bUIEnabled = false;
			_bRelatedLoaded = false;
		}
		// ---
		~CoSHDBFiles()
		{
			Dispose(false);
		}
		// ---
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		// ---
		protected void Dispose(bool bDisposing)
		{
			//Dispose allocations here
			if(bDisposing)
			{
				// Every file in all three lists is disposed before the references are dropped.
				if (_oFiles != null)
					for (int i = 0; i < _oFiles.Count; i++)
						_oFiles[i].Dispose();
				if (_oFilesRelated != null)
					for (int i = 0; i < _oFilesRelated.Count; i++)
						_oFilesRelated[i].Dispose();
				if (_oFilesRevision != null)
					for (int i = 0; i < _oFilesRevision.Count; i++)
						_oFilesRevision[i].Dispose();

				_oFiles = null;
				_oFilesRelated = null;
				_oFilesRevision = null;
				if(_oFileUI != null)
					_oFileUI = null;
				if(_oParent != null)
					_oParent = null;
			}
		}
		#endregion
		#region Private/Public Functions
		// ---
		public bool SetDBLinkFileHeaderID(int lLinkID)
		{
			bool bRtn = false;
			Command oCommand = new Command();
			// Attaches the current header to lLinkID under the current link type. It returns true
			// whenever the command runs without throwing.
			oCommand.SetProcedure("DBFile_Header_Set");
			oCommand.AddID("@DBFileHeaderID", _lDBFileHeaderID);
			oCommand.AddID("@DBFileLinkTypeID", _lDBFileLinkTypeID);
			oCommand.AddID("@LinkID", lLinkID);
			Connection.ExecuteCommand(oCommand);
			bRtn = true;
			oCommand = null;
			return bRtn;
		}
		// ---
		public bool ParentBasedStore()
		{
			// Without a parent from InitData nothing is stored and false comes back.
			if (_oParent == null)
				return false;
			return Store(_oParent.ID);
		}
		// ---
		public bool Store(int iParentID)
		{
			if (_bHeaderInited)
			{
				//Check if attachment is provisional.  If so indicate no longer provisional and 
				//connect to Parent
				if (_lDBFileHeaderID == 1 && _oFiles.Count > 0)
				{
					StoreFiles(iParentID);
					SetDBLinkFileHeaderID(iParentID);
				}
				//Update New and Updated Files 
				else if (_oFiles.Count > 0 && IsDirty())
				{
					StoreFiles(iParentID);
				}
			}
			else
				throw new ApplicationException(ME_ERR_FILE_NOT_INITTED);
			// Returns false on every path that gets this far.
			return false;
		}

		// ---
		public bool IsDirty()
		{
			if (_bFilesInited)
			{
				//Check if any file in list is dirty or new.
				for (int i = 0; i < Count; i++)
				{
					// A State above zero covers new (1) and marked-for-deletion (3) files. Edited
					// fields are caught by IsRecordDirty.
					if (Item(i).State > 0 || Item(i).IsRecordDirty())
					{
						return true;
					}
				}
				return false;
			}
			else
				return false;
		}

		// ---
		private void StoreFiles(int iParentID)
		{
			bool bHeaderDirty = false;
			if (_oFiles != null)
			{
				//Check if any files are marked for deletion.  Reverse for items are removed (listindex changes)
				CoShDBFile oFile = null;
				// Walks backwards because Remove can take an item out of the list, which shifts
				// every later index.
				for (int i = Count - 1; i >= 0; i--)
				{
					oFile = (CoShDBFile)_oFiles[i];
					//Check file for delete or update
					if (oFile.Store(iParentID))
					{
						// A file that stored successfully and is in State 3 goes through Remove,
						// and the header is flagged for a new count and description.
						if (oFile.State == 3)
						{
							Remove(i);			//Will totally remove file from collection if new
							bHeaderDirty = true;
						}
					}
				}
			}
			//Update Header for new count or description
			if(bHeaderDirty) UpdateHeader();
		}
		// ---
		private void UpdateHeader()
		{	
			//Take care of header for new and updated files
			if (_oFiles.Count > 0 && _lDBFileHeaderID != 1)
			{
				RebuildDescription();
				// The description goes through SQLQuotedString. The numbers come straight from
				// integer fields.
				string sSQL = "UPDATE DBFileHeader SET NumAttachments = " + _oFiles.Count.ToString() + ", Description  = " + Basic.SQLQuotedString(_sDescription) + " WHERE DBFileHeaderID = " + _lDBFileHeaderID.ToString();
				Connection.Execute(sSQL);
			}
		}
		// ---
		private void RebuildDescription()
		{
			StringBuilder oTemp = new StringBuilder();
			oTemp.Append(string.Empty);
			oTemp = new StringBuilder("");

			// Joins display names with commas and stops once the text passes 255 characters. For
			// example, "a.txt" and "b.pdf" give "a.txt,b.pdf," and then "a.txt,b.pdf" once the
			// trailing comma is dropped.
			for (int i = 0; i < this._oFiles.Count; i++)
			{
				oTemp.Append(Item(i).DisplayName + ",");
				if (oTemp.ToString().Length > 255)
				{
					// Cuts the text back to 255 characters. If that cut lands on a comma, the
					// check below removes it too.
					oTemp.Length = Math.Min(oTemp.Length, 255);
					break;
				}
			}
			this._sDescription = oTemp.ToString();
			if (this._sDescription.EndsWith(","))
				_sDescription = _sDescription.Substring(0, _sDescription.Length - 1);
		}
		// ---
		public void LookupDBFileID(int lDBFileLinkTypeID, int lLinkID)
		{
			//Done by caller
		}
		// ---
		public void InitData(int lDBFileLinkTypeID, CoObject oParent, int lDBFileHeaderID)
		{
			Command oCommand = null;
			Results oResults = null;

			try
			{
				// A link type of zero is rejected before any state changes.
				if(lDBFileLinkTypeID == 0)
					throw new ApplicationException("You must specify a lDBFileLinkTypeID greater than 0");
				
				_lDBFileLinkTypeID = lDBFileLinkTypeID;
				// Cleared so InitFiles reloads the files for the new header.
				_bFilesInited = false;

				//Store Header Values
				_lDBFileHeaderID = lDBFileHeaderID;
				_sDescription = "";
				_lCount = 0;
				_oParent = oParent;									//Used to populate related files.

				//Get Header Data from Table for comparing when done
				if(_lDBFileHeaderID != 1)							//Only lookup on old ones
				{
					oCommand = new Command();
					oCommand.SetProcedure("DBFile_Header_Select");
					oCommand.AddInt("retval", 0, Command.ParameterDirection.ReturnValue);
					oCommand.AddID("@DBFileHeaderID", _lDBFileHeaderID);
					// A failed header lookup closes the results and throws. The catch below then
					// leaves the header marked as not initialised.
					if(Connection.ExecuteCommandWithRs(oCommand, out oResults))
					{
						_lCount = oResults.FieldValueInt("NumAttachments");
						_sDescription = oResults.FieldValueString("Description");
						Connection.CloseResults(oResults);
					}
					else
					{
						Connection.CloseResults(oResults);
						throw new ApplicationException("Unable to load header information for DBFileHeaderID = " + _lDBFileHeaderID.ToString());
					}
				}
				//Otherwise just mark as initted

				_bHeaderInited = true;
				oCommand = null;
			}
			catch (Exception e)
			{
				_bHeaderInited = false;
				throw Err.ReissuedException(e);	
			}
		}
		// ---
		public void InitData(int lDBFileLinkTypeID, CoObject oParent)
		{
			// Uses header ID 1, the provisional header, so no lookup runs and Count starts at
			// zero.
			InitData(lDBFileLinkTypeID, oParent, 1);
		}

		// ---
		private bool GetDefaultSettings()
		{
			bool rtn = false;
			_eUploadLocation = (Consts.enumTarget_Upload_Location)Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "DBFilesLocation");
			_sNetworkFilePath = Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "DBFilesLocationPath");
			// The registry value is in megabytes and is converted to bytes here. For example, 5
			// gives 5 * 1024 * 1024 = 5,242,880.
			_lMaxFileSize = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "DBFilesMaxSize") * 1024  * 1024;
			_lNumRevisionsToKeep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "DBFilesNumOfRevisions");

			// File-system storage with no path configured is refused with an
			// InformationalException, so InitFiles fails as well.
			if(_eUploadLocation == Consts.enumTarget_Upload_Location.LOCATION_FILESYSTEM && _sNetworkFilePath == "")
			{
				rtn = false;
				//Location is FileSystem, but no network file path! throw exception
				throw new InformationalException("You have not enabled configured attachments in tool\\options\\misc.");
			}
			
			rtn = true;		//Success
			return rtn;
		}

		// ---
		public void InitFiles()
		{
			//Check if correct state.
			try
			{
				// Runs only once. Call InitData again to clear the flag and force a reload.
				if (!_bFilesInited)
				{
					if (!_bHeaderInited)
						throw new ApplicationException(ME_ERR_HEADER_NOT_INITTED);
					
					//Get Defaults from File existance configuration.
					GetDefaultSettings();

					_oFiles = new CoCollection<CoShDBFile>();
					_oFilesRelated = new CoCollection<CoShDBFile>();

					// Set before the files load: each loaded file works out its path from the
					// settings read above.
					_bFilesInited = true;

					//If count is 0, don't retrieve files (none)
					if (_lDBFileHeaderID != 1 && _lCount != 0)
					{
						GetFilesFromDB();
					}
				}
			}
			catch (Exception e)
			{
				_bFilesInited = false;
				throw Err.ReissuedException(e);
			}
		}
		// ---
		private void ClearFileObjects()
		{
			int i = 0, iCount = 0;
			if (this._oFiles != null)
			{
				iCount = this._oFiles.Count;
				// Always disposes and removes index 0. The count is read before the loop, so
				// exactly that many items are removed.
				for (i = 0; i < iCount; i++)
				{
					this._oFiles[0].Dispose();
					this._oFiles.Remove(0);
				}
			}

			if (this._oFilesRelated != null)
			{
				iCount = this._oFilesRelated.Count;
				for (i = 0; i < iCount; i++)
				{
					this._oFilesRelated[0].Dispose();
					this._oFilesRelated.Remove(0);
				}
			}

			if (_oFilesRevision != null)
			{
				iCount = _oFilesRevision.Count;
				for (i = 0; i < iCount; i++)
				{
					_oFilesRevision[0].Dispose();
					_oFilesRevision.Remove(0);
				}
			}

			this._oFiles = new CoCollection<CoShDBFile>();
			// Resets the count to zero, since the collection was just created empty.
			this._lCount = this._oFiles.Count;

			this._oFilesRelated = new CoCollection<CoShDBFile>();

			this._oFilesRevision = new CoCollection<CoShDBFile>();
			// Lets the next GetRevisionAttachments call query the database again.
			_bRevisionLoaded = false;
		}
		// ---
		public bool GetFilesFromDB()
		{
			Results oResults = null;
			CoShDBFile oFile = null;
			Command oCommand = new Command();
			try
			{
				// Drops and disposes every file already held, so a reload never duplicates rows.
				ClearFileObjects();

				oCommand.SetProcedure("DBFile_GetFilesFromHeader");
				oCommand.AddID("@DBFileHeaderID", this._lDBFileHeaderID);
				if(Connection.ExecuteCommandWithRs(oCommand, out oResults))
				{
					while(oResults.HasMoreRecords())
					{
						oFile = new CoShDBFile();
						oFile.Init(this);
						oFile.LoadFromDB(oResults);
						// Goes through Add so _lCount tracks each loaded row.
						this.Add(oFile);
						oResults.MoveNext();
					}
				}
				Connection.CloseResults(oResults);
				oCommand = null;
				return true;
			}
			catch(Exception  ex)
			{
				// The results are closed before the exception is rethrown.
				Connection.CloseResults(oResults);
				throw Err.ReissuedException(ex);
			}
		}
		// ---
		public CoShDBFile CreateFileObject(string sPath, ref bool bValidSize)
		{
			CoShDBFile oFile = new CoShDBFile();
			bValidSize = true;
				
			//Create new FILE Object and set attributes, mark it as new.
			oFile.Init(this);
			oFile.LoadFromFile(sPath);
			// State 1 marks the file as new, so IsDirty reports it and Store writes it.
			oFile.State = 1;
			// Until InitFiles has read the settings the limit is zero, so every non-empty file is
			// rejected then. With a 5,242,880-byte limit, a 6,000,000-byte file returns null and
			// sets bValidSize to false.
			if(oFile.FileSize > _lMaxFileSize)
			{
				bValidSize = false;
				oFile = null;
			}
			return(oFile);
		}

		// ---
		public int Add(CoShDBFile oFile)
		{
			// Null is ignored and the current count is returned unchanged.
			if(oFile != null)
			{
				_oFiles.Add(oFile);
				_lCount = _oFiles.Count;
			}
			return(_lCount);
		}
		// ---
		public int AddRelated(ref CoShDBFile oFile)
		{
			if(oFile != null)
			{
				_oFilesRelated.Add(oFile);
				_lCountRelated++;
			}
			return(_lCountRelated);
		}
		// ---
		public void Remove(int lIndex)
		{
			//Mark given item in collection delete
			if (_oFiles[lIndex].DBFileID == Basic.IDNull)
			{
				_oFiles[lIndex].Dispose();
				_oFiles.Remove(lIndex);
				_lCount = _oFiles.Count;
			}
			else
				_oFiles[lIndex].State = 3;
		}

		// ---
		public CoShDBFile Item(int lIndex)
		{
			//Caller must first check if item is delete
			return(_oFiles[lIndex]);
		}
		// ---
		public void Clear()
		{
			int i = 0, iCount = 0;
			//Clear collection files
			if (this._oFiles != null)
			{
				iCount = this._oFiles.Count;
				// Goes backwards because Remove can take unsaved files out of the list. Stored
				// files remain, marked for deletion, and are counted in _lCount.
				for (i = iCount - 1; i >= 0; i--)
				{
					this.Remove(i);
				}
			}
			_lCount = _oFiles.Count;
		}

		// ---
		public void ClearRevision()
		{
			int i = 0, iCount = 0;
			//Clear collection files
			if (_oFilesRevision != null)
			{
				iCount = _oFilesRevision.Count;
				for (i = 0; i < iCount; i++)
				{
					this._oFilesRevision[0].Dispose();
					this._oFilesRevision.Remove(0);
				}
			}
			_bRevisionLoaded = false;
		}

		// ---
		public void DeleteAllFiles(int lDBFileLinkTypeID, int lLinkID)
		{
			Results oResults = null;
			// Looks up the header for this link type and record, and reads the first header ID
			// returned.
			string sSQL = "SELECT DBFileHeaderID FROM DBFileHeader" + 
				" WHERE DBFileLinkTypeID = " + lDBFileLinkTypeID.ToString() + 
				" AND LinkID = " + lLinkID.ToString();
			if(Connection.GetResults(sSQL, out oResults))
			{
				this._lDBFileHeaderID = oResults.FieldValueInt("DBFileHeaderID");
				Connection.CloseResults(oResults);

				//If existing DBFile_Header load files from it for comparison at store()
				if(_lDBFileHeaderID != 1)
				{
					if(GetFilesFromDB())
					{
						if(this._oFiles != null)
						{
							for(int i = 0; i < this._oFiles.Count; i++)
							{
								CoShDBFile oFile = (CoShDBFile)this._oFiles[i];
								//All files to be deleted
								oFile.State = 3;
								//Tricky, this deletes its file
								oFile.Store(lLinkID);
								//Dispose its object
								oFile.Dispose();
							}
						}
						// The next read through the private property creates a fresh empty list.
						this._oFiles = null;
					}
				}
			}
			Connection.CloseResults(oResults);
		}
	}
	#endregion

	#region Tricky hard coded name/address utilities

	// ## CoUtilities
	// Utility helpers for name/address formatting, batch numbers and misc lookups.
	public class CoUtilities
	{
		private const string ME_NAME = "CoUtilities";
		// ---
		//Combine address fields into std string
		public static string Co_MakeStdAddress(string vAddress, string vCity, string vState, string vZip, string vCountry)
		{
			string strRetVal = string.Empty;
			// The street and city line is built when any of the four fields is non-empty. For
			// example, "1 Main", "Town", "ST", "12345" gives "1 Main\r\nTown, ST 12345".
			if(vAddress != string.Empty || vCity != string.Empty || vState != string.Empty || vZip != string.Empty)
				strRetVal = DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(vAddress) + "\r\n" + 
					DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(vCity) + ", " + 
					DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(vState)+ " " + 
					DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(vZip);
			// The country adds its own line even when the other fields were all empty, which
			// leaves a leading line break.
			if (!string.IsNullOrEmpty(vCountry))
				strRetVal += "\r\n" + DG.Utils.Obsolete.Conversion.ConvertNull.Nzs(vCountry);

			return strRetVal;
		}
		// ---
		//Combine name and address fields into std string
		public static string Co_MakeStdNameAddress(string vName, string vAddress, 
			string vCity, string vState, string vZip, string vCountry)
		{
			// The name comes first on its own line, then the address lines from Co_MakeStdAddress.
			return DG.Utils.Obsolete.Conversion.ConvertNull.Nz(vName) + "\r\n" + 
				Co_MakeStdAddress(vAddress, vCity, vState, vZip, vCountry);
		}
		// ---
		public static string Co_UniqueName(int n)
		{
			//create random alphanumeric name of length n
			StringBuilder sResult = new StringBuilder();
			// The seed is the current millisecond, so only 1000 seeds exist and calls made in the
			// same millisecond produce the same name.
			Random oRandom = new Random(DateTime.Now.Millisecond);
			for(int i = 0; i < n; i++)
			{
				//0 <= nRandom < 10 for number
				//10 <= Random < 36 for A-Z, with offset -10
				int nRandom = (int)Math.Floor(oRandom.NextDouble() * 36.0);
				// Values 0–9 map to the digits '0'–'9' and values 10–35 to the letters 'A'–'Z'.
				// For example, 7 gives '7' and 12 gives 'C' (0x41 + 2).
				if(nRandom < 10)
					sResult.Append(((char)(0x30 + nRandom)).ToString());
				else
					sResult.Append(((char)(0x41 + nRandom - 10)).ToString());
			}
			return(sResult.ToString());
		}

		// ---
		private static bool IsBatchUnique(string strBatch, string strField, string strTable)
		{
			// Builds the filter Batch = 'value', with the value quoted, for the uniqueness check.
			return DG.DB.Utils.General.ValidateUnique(strField, strTable, "Batch = " + DG.DB.Utils.Basic.SQLQuotedString(strBatch), 0);
		}
		// ---
		public static string Co_GetNextBatchNumber(DateTime dtmDate, string strField, string strTable)
		{
			//To build a unique batch number, you must do a query to determine 
			//existance of batch numbers in table for given prefix like YYYYMMDD

			//build an sql statement that returns the current batch number for the 
			//selected field for this month
			int	lBatchVer		= 1;
			string	strBatch	= "";

			strBatch = dtmDate.ToString("yyyyMMdd")+ "-"  + lBatchVer.ToString();

			// Tries the suffixes -1, -2 and so on after the yyyyMMdd date prefix, making one query
			// per try, until a value is not yet in the table.
			while (!CoUtilities.IsBatchUnique(strBatch, strField, strTable))
			{
				lBatchVer = lBatchVer + 1;
				strBatch = dtmDate.ToString("yyyyMMdd") + "-"  + lBatchVer.ToString();
			}
			return strBatch;
		}
		// ---
		/// <summary>The value as a whole number; null or DBNull gives 0.</summary>
		public static int getNZInt(object vValue)
		{
			return (vValue == null || vValue is DBNull) ? 0 : Convert.ToInt32(vValue);
		}
		// ---
		public static string GetInvoiceTypeStr(string strType)
		{
			string strReturn = string.Empty;
			// The code is trimmed first. Codes other than I, DM and CM give an empty string, and a
			// null code throws on Trim.
			switch(strType.Trim())
			{
				case "I":
					strReturn = "Invoice";
					break;
				case "DM":
					strReturn = "Debit Memo";
					break;
				case "CM":
					strReturn = "Credit Memo";
					break;
			}
			return strReturn;
		}
		// ---
		public static int GetNextPrintID()
		{
			int iPrintID = 0;
			iPrintID = DG.DB.Utils.Core.NZGetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "PrintID");
			// Once the stored value reaches 1,000,000, the registry value is reset and 1 is
			// returned. The stored value is not advanced here.
			if(iPrintID >= 1000000)
			{
				DG.DB.Utils.Core.SetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.DocumentAttachmentSubKey, "PrintID", 1);
				iPrintID = 1;
			}
			return iPrintID;
		}
	}
	#endregion
}
