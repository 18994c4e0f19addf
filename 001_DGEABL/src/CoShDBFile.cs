using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using DG.Resources;
using static DG.Utils.Consts;
using DG.Utils.operatingsystem;

// SIGA-48 BEGIN

namespace DG.EA.BL
{
  #region summary
  /// <summary>
  ///   Summary description for CoDBfile.
  /// </summary>
  #endregion
  public class CoShDBFile : DG.Utils.ICoCollectable, IDisposable
  {
    public CoShDBFile()
    {
      _oParent = null;
      _iFileType = CONST_FILE_TYPE_DOCUMENT;
      _sDescription = "";
    }

    ~CoShDBFile()
    {
      Dispose(false);
    }

    #region "iCollectable Interface Implementation"

    #region "private member variables for classes that implement iCollectable"
    private string _sCategory = string.Empty;
    private string _sReference = string.Empty;
    #endregion

    private const string ME_NAME = "CoShDBFile";
    private const string ERR_FILEEXISTS = "File '%FILE%' does not exist or can not be opened.";

    private const int CONST_FILE_TYPE_DOCUMENT = 1;

    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint SHGFI_DISPLAYNAME = 0x200;
    private const uint SHGFI_TYPENAME = 0x400;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    #region "private member variables"
    private int _lRevision;
    private long _lFileSize;
    private double _tmCreation;
    private double _tmAccess;
    private double _tmWrite;
    private string _sUpdateNewFilePath = string.Empty;
    private string _sOriginalDescription = string.Empty;
    private string _sDescription = string.Empty;
    private string _sFileWithPath = string.Empty;
    private string _sFileWithPathLong = string.Empty;
    private string _sFileNameLong = string.Empty;
    private string _sFilePathLong = string.Empty;
    private string _sFileExtension = string.Empty;
    private string _sDisplayName = string.Empty;
    private string _sTypeName = string.Empty;
    private string _sContentType = string.Empty;
    private string _sUploadComputer = string.Empty;
    private string _sUploadPath = string.Empty;
    private string _sNetworkPath = string.Empty;
    private string _sCreatorID = string.Empty;
    private string _sUpdatorID = string.Empty;
    private DateTime _dtDBCreateDate = Basic.DateNull;
    private DateTime _dtDBLastUpdate = Basic.DateNull;
    private string _sTempFile = string.Empty;
    private byte[] _bytFile;
    private bool _bGotBytes = false;
    private int _lDBFileID = Basic.IDNull;
    private int _lDBFileContentID = Basic.IDNull;
    private int _lDBLinkFileID = Basic.IDNull;
    private int _iState;
    private int _iFileType;
    private int _iIndex;
    private string _sIconKey = string.Empty;
    private int _iActionSuccess;
    #endregion

    private CoSHDBFiles _oParent;
    // must be defined here (rather than in DWenv.bas for ref to oCpnt.SaveVariable to work
    private DG.Utils.Consts.enumFile_Content_Storage_Location _eCurFileLocation;
    private CoSHDBFileMessage _oLastMessage;

    /// <summary>
    /// Runs Directory.Exists on a separate thread and waits at most 500 ms, so an unreachable share
    /// cannot stall the caller. Once a path has timed out or been reported missing, it is kept in
    /// _dctFailedDirs for the life of this object and this instance always reports it missing after
    /// that, even if the folder later appears.
    /// </summary>
    private bool DirectoryExistsQuick(string sDirPath)
    {
      // Directory.Exists hangs for many minutes if a folder on a remote network share
      // is inaccessible:
      // https://docs.microsoft.com/en-us/previous-versions/msp-n-p/aa302427(v=msdn.10)
      // A way to make this operation quicker than the Directory.exists method
      // provided by .Net, this function attempts the check in a new thread which
      // is immediately aborted if more than a specified time elapses
      if (_dctFailedDirs.ContainsKey(sDirPath)) // If we failed to get an answer, presume the folder is inaccessible
      {
        return false;
      }
      // Starts true so that a check finishing inside the time limit decides the result; only a
      // timeout or a real "not found" turns it false.
      bool bExists = true;
      Thread thdCheckDirExists = new Thread(() => { bExists = Directory.Exists(sDirPath); });
      thdCheckDirExists.Start();
      const int MAX_THREAD_EXEC_MILLIS = 500;
      // Join returns false when the thread has not finished within MAX_THREAD_EXEC_MILLIS; the
      // result is then taken as "does not exist".
      bool bSuccess = thdCheckDirExists.Join(MAX_THREAD_EXEC_MILLIS);
      if (bSuccess == false)
      {
        bExists = false;
        thdCheckDirExists.Abort();
      }
      // Dangling failures are stored to avoid excessively long periods
      // when attempting to access the same folders
      // Keep in mind that folder existence may change at any time
      if (bExists == false && !_dctFailedDirs.ContainsKey(sDirPath))
      {
        _dctFailedDirs.Add(sDirPath, false);
      }
      return bExists;
    }

    private bool FileExistsQuick(string sFilePath)
    {
      // First check if the directory exists quickly
      // If this folder has been found inaccessible, the method will return false
      bool bFoundDir = DirectoryExistsQuick(Path.GetDirectoryName(sFilePath));
      // If we found the directory, then do the File.Exists check on it
      return bFoundDir ? File.Exists(sFilePath) : false;
    }

    private Dictionary<string, bool> _dctFailedDirs = new Dictionary<string, bool>();

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region Cleanup methods
    /// <summary>
    /// Only an explicit Dispose cleans up. The finalizer passes false and does nothing, so the
    /// temporary copy stays on disk unless Dispose is called.
    /// </summary>
    protected void Dispose(bool bDisposing)
    {
      if (bDisposing)
      {
        // do first since oLastMsg could be referencing this object
        if (_oLastMessage != null)
          _oLastMessage.Dispose();

        _oLastMessage = null;
        _oParent = null;

        // Wipes the cached file contents before the reference is dropped.
        if (_bytFile != null)
          Array.Clear(_bytFile, 0, _bytFile.Length);

        if (_sTempFile != "")
        {
          try
          {
            File.Delete(_sTempFile);
          }
          catch (Exception e) { };
        }
      }
    }
    #endregion

    #region Init methods
    public void Init(CoSHDBFiles oParent)
    {
      _oParent = oParent;
      _iActionSuccess = -1;
    }

    /// <summary>
    /// The parent always receives the message. LastMessage is replaced only by a message of the
    /// same or a higher level, so a failure is not hidden by later information messages. Init must
    /// have set the parent first.
    /// </summary>
    private void SendMessage(int iMessageLevel, string sSource, string sMessage, string sDescription)
    {
      CoSHDBFileMessage oMsg = new CoSHDBFileMessage();
      oMsg.File = this;
      oMsg.MessageLevel = iMessageLevel;
      oMsg.Source = sSource;
      oMsg.Message = sMessage;
      oMsg.Description = sDescription;

      if (LastMessage == null)
      {
        _oLastMessage = oMsg;
      }
      else
        // attempt to keep same or higher level message - if messages are at 
        // same level or higher clear and reset - THIS AVOIDS AN 'ACCESS'
        // VIOLATION IN VB (information in message buffer is clobbered)
        if (iMessageLevel >= LastMessage.MessageLevel)
      {
        if (_oLastMessage != null)
        {
          _oLastMessage.Dispose();
          _oLastMessage = null;
        }

        // take ownership - increments msg count to 1
        _oLastMessage = oMsg;
      }
      // NOTE: Send parent a reference so it can send the message to the 
      //      correct UI to display the message
      _oParent.SendMessage(this, iMessageLevel, sSource, sMessage, sDescription, oMsg);
    }
    private void SendMessage(int iMessageLevel, string sSource, string sMessage)
    {
      SendMessage(iMessageLevel, sSource, sMessage, "");
    }

    #endregion

    #region Property methods

    /// <summary>
    /// Worked out from the IDs alone. With no link, the location is UNDEFINED; with a content ID,
    /// it is DB; otherwise it is LOCAL_NETWORK.
    /// </summary>
    public enumFile_Content_Storage_Location FileContentStorageLocation
    {
      get
      {
        // 0=unknown/not set, 1=DB (most secure), 2=Remote Network server
        // (a little less secure), 3=local (least secure)
        if (_lDBLinkFileID == Basic.IDNull)
          return enumFile_Content_Storage_Location.UNDEFINED;
        else if (_lDBFileContentID != Basic.IDNull)
          return enumFile_Content_Storage_Location.DB;
        else
          return enumFile_Content_Storage_Location.LOCAL_NETWORK;
      }
    }
    private int DBFileHeaderID
    {
      get { return _oParent.DBFileHeaderID; }
      set { _oParent.DBFileHeaderID = value; }
    }
    private int DBFileLinkTypeID
    {
      // int.Parse throws FormatException if the parent's value is not numeric.
      get { return int.Parse(_oParent.DBFileLinkTypeID); }
    }

    private enumTarget_Upload_Location UploadLocation
    {
      get { return _oParent.UploadLocation; }
    }
    private string NetworkFilePath
    {
      get { return _oParent.NetworkFilePath; }
    }

    // SIGA-48 BEGIN - 2006-12-08
    public string Creator
    { get { return _sCreatorID; } }
    public string Updator
    { get { return _sUpdatorID; } }
    public string Category
    { get { return _sCategory; } }
    public string Reference
    { get { return _sReference; } }
    public DateTime DBLastUpdate
    { get { return _dtDBLastUpdate; } }
    public DateTime DBCreateDate
    { get { return _dtDBCreateDate; } }
    /// <summary>
    /// 0 means not yet read; if the file stays missing, this returns the OLE Automation base date.
    /// </summary>
    public DateTime FileCreateDate
    {
      get
      {
        // call GetFileSize to get CreateTime, etc if they have not been set (> 0)
        if (_tmCreation == 0)
          GetFileSize();
        return DateTime.FromOADate(_tmCreation);
      }
    }
    public DateTime FileModifyDate
    {
      get
      {
        // call GetFileSize to get CreateTime, etc if they have not been set (> 0)
        if (_tmWrite == 0)
          GetFileSize();
        return DateTime.FromOADate(_tmWrite);
      }
    }
    private int NumRevisionsToKeep
    { get { return _oParent.NumRevisionsToKeep; } }

    // SIGA-48 END - 2006-12-08

    public string NetworkFileWithPathLong
    {
      // Builds the name a revision has on the share as path\name_DBFileID_revision.extension. For
      // example, "Report.docx" with DBFileID 42 and revision 3 gives "Report_42_3.docx". The path
      // stored with the record is preferred over the parent's current path.
      get
      {
        string sNetworkPath = string.Empty;
        if (!string.IsNullOrEmpty(_sNetworkPath))
        {
          sNetworkPath = _sNetworkPath;
        }
        else
        {
          sNetworkPath = _oParent.NetworkFilePath;
        }
        return sNetworkPath + "\\" +
            FileNameLong.Substring(0, Math.Min(FileNameLong.Length, FileNameLong.Length - _sFileExtension.Length)) +
            "_" + _lDBFileID.ToString() +
            "_" + _lRevision.ToString() +
            _sFileExtension;
      }
    }
    public int FileType
    {
      get { return _iFileType; }
      set { _iFileType = value; }
    }
    public string Description
    {
      get { return _sDescription; }
      set { _sDescription = value; }
    }
    public int Revision
    {
      get { return _lRevision; }
      set { _lRevision = value; }
    }
    public int DBFileID
    {
      get { return _lDBFileID; }
      set { _lDBFileID = value; }
    }
    public int DBFileContentID
    {
      get { return _lDBFileContentID; }
      set { _lDBFileContentID = value; }
    }
    public int DBLinkFileID
    {
      get { return _lDBLinkFileID; }
      set { _lDBLinkFileID = value; }
    }
    public int Index
    {
      get { return _iIndex; }
      set { _iIndex = value; }
    }
    public int State
    {
      get { return _iState; }
      set { _iState = value; }
    }

    public bool FileExists
    {
      get { return FileExistsQuick(_sFileWithPath); }
    }
    /// <summary>
    /// True when the file's folder, or the given folder, holds at least one file. It does not test
    /// sPath itself.
    /// </summary>
    public bool get_FileExistsAny(string sPath)
    {
      bool FileExistsAny = false;
      DirectoryInfo di = null;
      if (FileExistsQuick(sPath))
      {
        FileInfo fi = new FileInfo(sPath);
        di = fi.Directory;
      }
      else if (DirectoryExistsQuick(sPath))
      {
        di = new DirectoryInfo(sPath);
      }
      if (di != null)
        FileExistsAny = (di.GetFiles().Length > 0);

      return FileExistsAny;
    }
    /// <summary>
    /// 0 is taken as not loaded, so an empty file is checked again on every read.
    /// </summary>
    public long FileSize
    {
      get
      {
        if (_lFileSize == 0)
          GetFileSize();
        return _lFileSize;
      }
    }
    public string ContentType
    {
      get { return _sContentType; }
    }
    public string TypeName
    {
      get { return _sTypeName; }
    }
    public string DisplayName
    {
      get { return _sDisplayName; }
    }
    public string FileWithPathLong
    {
      get { return _sFileWithPathLong; }
    }
    public string FileNameLong
    {
      get
      {
        // NOTE: Must call to parse file names - DO NOT remove FilePathLong!
        if (_sFileNameLong.Length == 0)
          _sFileNameLong = FileNameOnly(_sFileWithPathLong);

        return _sFileNameLong;
      }
    }
    public string FilePathLong
    {
      get
      {
        // NOTE: Must call to parse file names - DO NOT remove FilePathLong!
        if (_sFilePathLong.Length == 0)
          _sFilePathLong = FilePathOnly(ref _sFileWithPathLong);

        return _sFilePathLong;
      }
    }

    public string TempFile
    {
      get { return string.Empty; }
    }
    public string IconType
    {
      get
      {
        if (FileExtension != "")
        {
          return FileExtension;
        }
        else
        {
          return "NONE";
        }
      }
      set { _sIconKey = value; }
    }
    public int ActionSuccess
    {
      get { return _iActionSuccess; }
    }
    public CoSHDBFileMessage LastMessage
    {
      get { return _oLastMessage; }
    }
    #endregion

    #region File methods
    /// <summary>
    /// The file is read once and cached. A clone is returned so callers cannot change the cached
    /// buffer, and a failed read throws, so Clone never sees a null buffer.
    /// </summary>
    public byte[] FileBytes()
    {
      if (!_bGotBytes)
      {
        ReadFileBytes();
      }
      return (byte[])_bytFile.Clone();
    }
    private void ReadFileBytes()
    {
      string sMsg;
      try
      {
        FileStream fs;

        fs = File.Open(_sFileWithPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        _bytFile = new byte[fs.Length];
        fs.Read(_bytFile, 0, (int)fs.Length);
        fs.Close();
        _bGotBytes = true;
      }
      catch (Exception e)
      {

        sMsg = "An unexpected error occcured while trying to read the file '" + _sFileWithPath + "' Error: " + ERR_FILEEXISTS.Replace("%FILE%", _sFileWithPath) + " " + e.Message;
        SendMessage(enuMsgMessageLevel.MSG_ERROR, "ReadFileBytes", sMsg);
        _bGotBytes = false;
        throw DG.Exceptions.Utils.ReissuedException(e);
      }
    }
    /// <summary>
    /// Returns null when the query gives no result.
    /// </summary>
    public byte[] GetDBFile()
    {
      byte[] ReturnValue = null;
      SQLString sqlstr = new SQLString();
      Results oRs;
      sqlstr.Append("SELECT FileContent FROM DBFiles where DBFileID = [@DBFileID]");
      sqlstr.addInt("@DBFileID", _lDBFileID);
      if (Connection.ExecuteSQLStringWithRs(sqlstr, out oRs))
        ReturnValue = (byte[])oRs.FieldValue("FileContent");
      Connection.CloseResults(oRs);
      return ReturnValue;
    }

    public void UpdateNewFilePath(string sFileAndPath)
    {
      _sUpdateNewFilePath = sFileAndPath;
    }

    /// <summary>
    /// FormatFilePath must run before GetPathInfo and GetFileInfo, because both read
    /// _sFileWithPath. The creation date comes from the server clock. Always returns false.
    /// </summary>
    public bool LoadFromFile(string sFileWithPath)
    {
      _sFileWithPath = sFileWithPath;

      FormatFilePath();
      GetPathInfo();
      GetFileInfo();

      _sFileExtension = GetFileExtension();

      // UNDEFINED makes GetFileToLaunch open this local path directly.
      _eCurFileLocation = enumFile_Content_Storage_Location.UNDEFINED; // ensures fileloc will be saved correctly

      _sOriginalDescription = "";
      _sDescription = "";

      _dtDBCreateDate = DB.Utils.General.GetServerDate();
      _dtDBLastUpdate = _dtDBCreateDate;
      _sCreatorID = DG.Environment.Common.AppUserName;
      _sUpdatorID = DG.Environment.Common.AppUserName;

      return false;
    }
    public bool IsRecordDirty()
    {
      bool IsRecordDirty = false;

      // Future enhancement would be to check all fields that are saved to db
      if (_sDescription != _sOriginalDescription)
        IsRecordDirty = true;

      return IsRecordDirty;
    }
    /// <summary>
    /// A file that has only been loaded from disk opens in place; a stored file opens through a
    /// temporary copy.
    /// </summary>
    public string GetFileToLaunch()
    {
      switch (_eCurFileLocation)
      {
        case enumFile_Content_Storage_Location.UNDEFINED:
          return FileWithPathLong;
        default:
          return LocateTempFile();
      }
    }
    /// <summary>
    /// For network storage, the local copy is made once and reused. For database storage, whatever
    /// _sTempFile already holds is returned, possibly an empty string.
    /// </summary>
    private string LocateTempFile()
    {
      if (_eCurFileLocation != enumFile_Content_Storage_Location.DB)
      {
        switch (_eCurFileLocation)
        {
          case enumFile_Content_Storage_Location.LOCAL_NETWORK:
            // NOTE: By default a temp name is returned - only when 
            //          sTempFile is NOT empty has a copy been
            //          made - otherwise the copy wasn't successful.
            if (_sTempFile == "")
            {
              string sTempFile = GetTempFileWithPath(GetFileExtension());
              if (CopyFileLocal(NetworkFileWithPathLong, sTempFile))
                _sTempFile = sTempFile;
              else
                _sTempFile = "";
            }
            break;
        }
      }
      return _sTempFile;
    }

    /// <summary>
    /// The order matters. The stored file name is first placed in _sFileWithPath, only so
    /// GetFileExtension can read the extension. NetworkFileWithPathLong needs both that extension
    /// and the file name. Only then is the real path formatted and analysed.
    /// </summary>
    public bool LoadFromDB(Results oRs, bool bAdditionalInfo)
    {
      // Load all values except Filename and FileExtension from DB 
      _lDBFileID = oRs.FieldValueID("DBFileID");
      _lDBLinkFileID = oRs.FieldValueID("DBFileLinkID");
      _iFileType = oRs.FieldValueID("DBFileTypeID");
      _sDisplayName = oRs.FieldValueString("Filename");
      _sDescription = oRs.FieldValueString("Description");
      _sUploadComputer = oRs.FieldValueString("UploadComputer");
      _sUploadPath = oRs.FieldValueString("UploadPath");
      _sContentType = oRs.FieldValueString("ContentType");
      _lFileSize = oRs.FieldValueForceInt("FileSize");
      _lDBFileContentID = oRs.FieldValueID("DBFileContentID");
      _sNetworkPath = oRs.NZFieldValueString("NetworkFilePath");

      // An empty NetworkFilePath column means the content is held in the database; anything else
      // means it is on the share.
      if (oRs.FieldValueString("NetworkFilePath") == "")
        _eCurFileLocation = enumFile_Content_Storage_Location.DB;
      else
        _eCurFileLocation = enumFile_Content_Storage_Location.LOCAL_NETWORK;

      _lRevision = oRs.FieldValueInt("Revision");
      _sCreatorID = oRs.FieldValueString("CreatorID");
      _sUpdatorID = oRs.FieldValueString("UpdatorID");
      _dtDBCreateDate = oRs.FieldValueDateTime("CreateDate");
      _dtDBLastUpdate = oRs.FieldValueDateTime("LastUpdate");

      // Parse from Long File Path
      _sFileNameLong = oRs.FieldValueString("Filename");

      _sFileWithPath = _sFileNameLong; // Used to parse file, typically would be blank
      _sFileExtension = GetFileExtension();
      _sFileWithPath = NetworkFileWithPathLong;

      // Format AFTER NetworkPath is determined
      FormatFilePath();
      GetPathInfo();
      GetFileInfo();

      // GetFileInfo overwrote the display name with the shell's view of the path, so the stored
      // file name is restored here.
      _sDisplayName = oRs.FieldValueString("Filename");

      // Keeps IsRecordDirty false until Description changes after loading.
      _sOriginalDescription = _sDescription;

      if (bAdditionalInfo)
      {
        if (oRs.NZFieldValueString("DisplayName") == "")
        {
          _sReference = oRs.FieldValueString("LinkType");
        }
        else
        {
          _sReference = oRs.FieldValueString("LinkType") +
              " - " + oRs.FieldValueString("DisplayName");
        }
        _sCategory = oRs.FieldValueString("Category");
      }
      return false;
    }
    public bool LoadFromDB(Results oRs)
    {
      return LoadFromDB(oRs, false);
    }

    /// <summary>
    /// Converts a mapped drive path to its UNC form where possible, then upper-cases a drive
    /// letter, e.g. "c:\x.txt" becomes "C:\x.txt". The path needs at least two characters, because
    /// index 1 is read.
    /// </summary>
    private void FormatFilePath()
    {
      _sFileWithPath = GetNetPath(_sFileWithPath);
      // SIGA-453 BEGIN - NOTE: Fix for SIGA-130 changes local drive
      //                         letter path to UNC path - corrected here.
      // Checks for a local drive letter designation (i.e. C:\ or G:\)
      if (_sFileWithPath[1].ToString() == ":")
      {
        _sFileWithPath = _sFileWithPath.Substring(0, Math.Min(_sFileWithPath.Length, 1)).ToUpper() +
            _sFileWithPath.Substring(_sFileWithPath.Length - (_sFileWithPath.Length - 1));
      }
      // SIGA-453 END
    }

    public string FileExtension
    {
      get { return _sFileExtension; }

      set { _sFileExtension = value; }
    }
    public string FileWithPath
    {
      get { return _sFileWithPath; }

      set { _sFileWithPath = value; }
    }

    private void GetPathInfo()
    {
      // Also expands 8.3 or 12 Character File Paths to Long File Path Naming Convention
      _sFileWithPathLong = GetLongFileWithPath(_sFileWithPath);
    }

    /// <summary>
    /// SHGFI_USEFILEATTRIBUTES makes the shell work from the name and FILE_ATTRIBUTE_NORMAL instead
    /// of opening the file, so this also works for a path that does not exist locally.
    /// </summary>
    public void GetFileInfo()
    {
      // Retreive File Icon and other Information
      WinBL.SHFILEINFO sfi;
      uint nFlags;

      sfi = new WinBL.SHFILEINFO();

      // NOTE: Filename must be set prior to calling GetFileInfo.
      nFlags = SHGFI_USEFILEATTRIBUTES | SHGFI_TYPENAME | SHGFI_DISPLAYNAME;
      DG.Utils.operatingsystem.WinBL.Instance.SHGetFileInfo(_sFileWithPath, FILE_ATTRIBUTE_NORMAL, ref sfi, (uint)Marshal.SizeOf(sfi), nFlags);
      _sDisplayName = sfi.szDisplayName;
      _sTypeName = sfi.szTypeName;
    }
    /// <summary>
    /// A missing file gives a size of 0 and leaves the dates unchanged.
    /// </summary>
    private void GetFileSize()
    {
      // Fetches FileSize and Date/Time information for the file in the GenFile object
      if (FileExistsQuick(_sFileWithPath))
      {
        FileInfo oFile = new FileInfo(_sFileWithPath);

        // Get File Size
        _lFileSize = oFile.Length;  // in bytes

        // Get File Dates
        _tmCreation = oFile.CreationTime.ToOADate();
        _tmAccess = oFile.LastAccessTime.ToOADate();
        _tmWrite = oFile.LastWriteTime.ToOADate();
      }
      else
        _lFileSize = 0; // file doesn't exist
    }

    public void Clear()
    {
      _sFileWithPath = "";
      ResetFileInfo();
    }

    /// <summary>
    /// Leaves the description, revision and link IDs unchanged.
    /// </summary>
    private void ResetFileInfo()
    {
      // this is Short Filepath + Filename with 3 character extension
      _sFileWithPathLong = "";

      // this is Short Filename with 3 character extension
      _sFileNameLong = "";

      // this is Long File Path without filename
      _sFilePathLong = "";

      // this is Short Filename 3 character extension
      _sFileExtension = "";
      if (_bytFile != null)
        Array.Clear(_bytFile, 0, _bytFile.Length);
      _bGotBytes = false;

      _lDBFileID = Basic.IDNull;
      _lFileSize = 0;
      _lDBFileContentID = Basic.IDNull;
      _sIconKey = "";
    }

    /// <summary>
    /// Invalid file-name characters, which include the path separators and the colon, are removed
    /// before the extension is read. For example, "C:\Docs\Report.docx" becomes "CDocsReport.docx"
    /// and gives ".docx". The result keeps its leading dot and is empty when there is no extension.
    /// An empty argument uses _sFileWithPath.
    /// </summary>
    public string GetFileExtension(string sFile)
    {
      if (string.IsNullOrEmpty(sFile))
        sFile = _sFileWithPath;

      char[] invalids = Path.GetInvalidFileNameChars();
      int counter = sFile.IndexOfAny(invalids);
      while (counter >= 0)
      {
        sFile = sFile.Remove(counter, 1);
        counter = sFile.IndexOfAny(invalids);
      }
      FileInfo oFile = new FileInfo(sFile);
      return oFile.Extension;
    }
    private string GetFileExtension()
    {
      return GetFileExtension(string.Empty);
    }

    private string FileNameOnly(string FileString)
    {
      // This function parses the filename from the passed path and returns
      // ONLY the filename and extension. The passed value can be either 
      // the Short or Long FileWithPath and the returned value is the 
      // corresponding file name with or without the path.
      FileInfo oFile = new FileInfo(FileString);
      return oFile.Name;
    }
    private string FilePathOnly(ref string FileString)
    {
      FileInfo oFile = new FileInfo(FileString);
      return oFile.Directory.FullName;
    }
    /// <summary>
    /// Any failure keeps the path as given.
    /// </summary>
    private string GetNetPath(string sPathStr)
    {
      try
      {
        return DG.Utils.File.GetUNCPath(sPathStr);
      }
      catch (Exception e)
      {
        return sPathStr;
      }
    }
    [Obsolete("C# does not use null-terminated strings.")]
    private string RemoveNull(string sInput)
    {
      string sReturn = string.Empty;
      if (!string.IsNullOrEmpty(sInput))
      {
        int iPos = sInput.IndexOf("\0");
        if (iPos > 0)
          sReturn = sInput.Substring(0, Math.Min(sInput.Length, iPos));
        else if (iPos == 0)
          sReturn = "";
        else if (iPos == -1)
          sReturn = sInput.Trim();
      }
      return sReturn;
    }

    // SIGA-453 BEGIN - 2007-06-05 NOTE: Replaced original code since 
    //                     the 8.3 path being passed in generates nothing and
    //                     gets "stuck" in a 'wait-loop' - this works regardless
    //                     since Non-8.3 or Long path is always passed!
    private string GetLongFileWithPath(string sFileWithPath)
    {
      // FileInfo.FullName also makes a relative path absolute against the current directory.
      try
      {
        string sReturnValue;
        FileInfo oFile = new FileInfo(sFileWithPath);
        sReturnValue = oFile.FullName;
        return sReturnValue;
      }
      catch (Exception e)
      {
        // only if obtaining the full path fails should this ever occur
        return sFileWithPath;
      }
    }

    // SIGA-453 END - 2007-06-05

    private string GetContentType()
    {
      // Fetches the MIME Content Type from the registry

      // Defaults to Unknown content type
      string sContentType = "application/octet-stream";
      string sFieldName = "Content Type"; // Format is Case Specific
      Microsoft.Win32.RegistryKey wber = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(_sFileExtension);
      if (wber != null)
      {
        // Only if value is a String type (care is regkey
        // could be invalid or our fieldname could be a LONG type - Not observed yet)
        if (wber.GetValueKind(sFieldName) == Microsoft.Win32.RegistryValueKind.String)
        {
          // Will always return a String value and we don't care if it's null (string.empty)
          sContentType = wber.GetValue(sFieldName).ToString();
        }
        // close the open key
        wber.Close();
      }
      return sContentType;
    }
    /// <summary>
    /// Also records the name in _sTempFile, so Dispose deletes it. 260 characters is the classic
    /// Windows path limit.
    /// </summary>
    public string GetTempFileWithPath(string sExtension)
    {
      string sTempFilePath = System.IO.Path.GetTempFileName();
      if (sTempFilePath.Length > 260)
        throw new ApplicationException("Temporary file path too long. Must be shorter than " + 260.ToString() + " characters.");
      _sTempFile = Path.ChangeExtension(sTempFilePath, sExtension);
      return _sTempFile;
    }
    /// <summary>
    /// Returns 0 when the file can be opened, -1 when access is denied, -2 for other I/O errors
    /// such as a lock, and -3 when the file is missing. FileNotFoundException must be caught before
    /// IOException, which it derives from.
    /// </summary>
    public int isFileInUse()
    {
      FileStream fs;
      if (!FileExists)
        return -3;
      try
      {
        // Opening an existing file for reading
        fs = File.Open(_sFileWithPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        fs.Close();
      }
      catch (UnauthorizedAccessException e)
      {
        return -1;
      }
      catch (FileNotFoundException e)
      {
        return -3;
      }
      catch (IOException e)
      {
        return -2;
      }
      return 0;
    }
    public void AddHyperLink(string sHyperLink)
    {

    }

    /// <summary>
    /// The copy always reads from NetworkFileWithPathLong and overwrites the target; sFile only
    /// supplies the extension for a generated name. A zero-length result returns false, and any
    /// failure becomes an InformationalException that names the target.
    /// </summary>
    private bool CopyFileLocal(string sFile, string sTempFile)
    {
      // Handle Unspecified Target File Path (use local file path=extract operation)
      // or named target file path (copy operation)
      if (sFile == "")
        sFile = _sFilePathLong;

      try
      {
        if (sTempFile == "")
          sTempFile = GetTempFileWithPath(GetFileExtension(sFile));

        File.Copy(NetworkFileWithPathLong, sTempFile, true);
        FileInfo fi = new FileInfo(sTempFile);
        return (fi.Length > 0);
      }
      catch
      {
        throw new InformationalException(Strings.MessageStringGet(ME_NAME, "FileNotFound") + ": "
                                            + sTempFile);
      }
    }
    /// <summary>
    /// File.Copy is called without overwrite, so an existing file with the same name and revision
    /// makes this fail. On success, the parent's network path is recorded for this record; on
    /// failure, it is cleared and the exception text is returned through sErr.
    /// </summary>
    public bool CopyFileToNetwork(ref string sErr)
    {
      try
      {
        File.Copy(_sFileWithPathLong, NetworkFileWithPathLong);
        FileInfo fi = new FileInfo(NetworkFileWithPathLong);
        _sNetworkPath = _oParent.NetworkFilePath;
        return (fi.Length > 0);
      }
      catch (Exception e)
      {
        _sNetworkPath = string.Empty;
        sErr = e.Message;
        return false;
      }
    }
    public bool DeleteFileFromNetwork(string sNetworkPath, string sDisplayName, int lRevision, int lDBFileID)
    {
      //delete the file from the network
      string sNetDeleteFile = string.Empty;
      string sFileExtension = GetFileExtension(sDisplayName);
      //get the full network path for the file including the name of the file
      try
      {
        // Must build the same name pattern as NetworkFileWithPathLong, e.g. "Plan.xlsx", ID 7,
        // revision 2 gives "Plan_7_2.xlsx". Errors are reported as messages, not thrown.
        sNetDeleteFile = sNetworkPath + "\\" + sDisplayName.Substring(0, Math.Min(sDisplayName.Length, sDisplayName.Length - sFileExtension.Length)) +
                         "_" + lDBFileID.ToString() + "_" + lRevision.ToString() + sDisplayName.Substring(sDisplayName.Length - Math.Min(sDisplayName.Length, sFileExtension.Length));
        if (get_FileExistsAny(sNetDeleteFile))
        {
          File.Delete(sNetDeleteFile);
        }
      }
      catch (Exception e)
      {
        SendMessage(enuMsgMessageLevel.MSG_ERROR, "DeleteFileFromNetwork", "There was an error delete the file from the network the following file " + sNetDeleteFile + "Please make note of this and have your systems admin manually delete this file.");
      }
      return !get_FileExistsAny(sNetDeleteFile);
    }
    #endregion

    #region Data methods
    /// <summary>
    /// CLEAN always reports true; a failed description update throws instead. A state not listed
    /// returns false.
    /// </summary>
    public bool Store(int lLinkID)
    {
      var ReturnValue = false;
      switch (_iState)
      {
        case enumState.CLEAN:
          if (IsRecordDirty())
            ReturnValue = UpdateRecordOnly(lLinkID);
          ReturnValue = true;
          break;
        case enumState.INSERT:
          ReturnValue = Insert(lLinkID);
          break;
        case enumState.UPDATE:
          ReturnValue = Update(lLinkID);
          break;
        case enumState.DELETE:
          ReturnValue = Delete(lLinkID);
          break;
      }
      return ReturnValue;
    }

    // SIGA-48 BEGIN - 2006-12-08
    private bool UpdateRecordOnly(int lLinkID)
    {
      // Writes only Description, then syncs the original value so the record reads as clean again.
      var ReturnValue = false;
      string sSQL = string.Empty;
      try
      {
        sSQL = "UPDATE DBFiles SET Description = " + Basic.SQLQuotedString(_sDescription) +
            " WHERE DBFileID = " + _lDBFileID.ToString();
        Connection.Execute(sSQL);
        _sOriginalDescription = _sDescription;
      }
      catch (Exception e)
      {
        ReturnValue = false;
        throw DG.Exceptions.Utils.ReissuedException(e);
      }
      return ReturnValue;
    }

    /// <summary>
    /// Paths over 150 characters are cut at the first backslash in their second half, e.g. a
    /// 160-character path is cut at the first separator after character 80. Only the progress
    /// message uses this.
    /// </summary>
    private string ShortUploadPath()
    {
      // Shortened Version - Only needed for the following message ... makes the message easier to read
      if ((double)_sFilePathLong.Length / 2 > 75)
      {
        int iBreakPoint = Math.Min(FilePathLong.Length, FilePathLong.IndexOf('\\', FilePathLong.Length / 2));
        return FilePathLong.Substring(0, iBreakPoint) + @"...\" + _sFileNameLong;
      }
      else
        return _sFileWithPath;
    }
    /// <summary>
    /// The database rows come first and the network copy second. Insert_DB fills _lDBFileID, which
    /// is part of the network file name, so the order cannot be swapped. The failure text reads
    /// LastMessage, which is never null here because the progress message has already been sent.
    /// </summary>
    private bool Insert(int lLinkID)
    {
      // NOTE: You MUST call the following routines from your derived 
      //    base classes for corresponding insert logic to be executed!
      //      - at beginning - Insert_DB(Value)
      //      - at end       - CLEAN()
      var ReturnValue = false;

      _iActionSuccess = -1;
      SendMessage(enuMsgMessageLevel.MSG_INFO, "Insert", "Uploading file '" + ShortUploadPath() + "'.");

      if (Insert_DB(lLinkID))
      {
        if (UploadLocation == enumTarget_Upload_Location.NETWORK_LOCATION)
        {
          if (AddNetworkFile())
          {
            // The local original is deleted only after both the database rows and the network copy
            // have succeeded.
            if (_oParent.DeleteSource)
              DeleteSourceFile();

            State = enumState.CLEAN;
            ReturnValue = true;
          }
          else
          {
            // Rolls back the rows just inserted when the network copy fails.
            Delete(lLinkID, true);
          }
        }
        else
        {
          State = enumState.CLEAN;
          ReturnValue = true;
        }
      }
      _iActionSuccess = (ReturnValue ? 1 : 0);
      if (ReturnValue)
        SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Insert", "Upload Completed Successfully.");
      else
        SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Insert", "Upload Failed: " + LastMessage.UpdateMessage);

      return ReturnValue;
    }
    private bool DeleteSourceFile()
    {
      //allows the deletion of the source file immediately after the DBSave has been performed
      File.Delete(_sFileWithPathLong);
      return false;
    }
    /// <summary>
    /// For database storage, the content row is inserted first so its ID can go into
    /// DBFile_AddFile. If an exception occurs, that content row is deleted again before the
    /// exception is rethrown.
    /// </summary>
    private bool Insert_DB(int iParentID)
    {
      int lContentID = Basic.IDNull;
      Command cmd;
      int iRetVal;
      try
      {

        // Insert file information and content information into the database
        if (UploadLocation == enumTarget_Upload_Location.DATABASE)
        {
          lContentID = AddDBFileContent();
          if (lContentID == Basic.IDNull)
            return false;
        }
        cmd = new Command();
        cmd.SetProcedure("DBFile_AddFile");
        cmd.AddInt("retval", 0, Command.ParameterDirection.ReturnValue);
        cmd.AddID("@DBFileHeaderID", DBFileHeaderID, Command.ParameterDirection.InputOutput);
        cmd.AddID("@DBFileLinkID", 0, Command.ParameterDirection.Output);
        cmd.AddID("@DBFileID", 0, Command.ParameterDirection.Output);
        cmd.AddID("@DBFileTypeID", FileType);
        cmd.AddID("@DBFileLinkTypeID", DBFileLinkTypeID);
        cmd.AddID("@LinkID", iParentID);
        // changed to LONG name to allow for web name-retrieve from DB - 5/8/08
        cmd.AddString("@Filename", FileNameLong, 255);
        cmd.AddString("@Description", Description, 1000);
        cmd.AddString("@UploadComputer", System.Environment.MachineName, 50);
        cmd.AddString("@UploadPath", FilePathLong, 1000);
        cmd.AddString("@ContentType", ContentType, 50);
        cmd.AddString("@FileSize", FileSize.ToString(), 50);
        cmd.AddID("@DBFileContentID", lContentID);
        switch (FileType)
        {
          case CONST_FILE_TYPE_DOCUMENT:
            if (UploadLocation == enumTarget_Upload_Location.DATABASE)
              cmd.AddString("@NetworkFilePath", string.Empty, 1000);
            else
              cmd.AddString("@NetworkFilePath", NetworkFilePath, 1000);
            break;
        }
        // SIGA-48 2007-02-20: as created in admin via function:
        //     Public Function GetCreatorUpdatorId() As String
        cmd.AddString("@CreatorID", DG.Environment.Common.AppUserName, 8);
        cmd.AddString("@UpdatorID", DG.Environment.Common.AppUserName, 8);

        // create the DB record
        Connection.ExecuteCommand(cmd);
        // 0 is success; codes 1 to 4 are turned into text by GetDBErrMsg.
        iRetVal = cmd.ParameterInt("retval");
        if (iRetVal == 0)
        {
          _lDBFileID = cmd.ParameterID("@DBFileID");
          _lDBLinkFileID = cmd.ParameterID("@DBFileLinkID");
          _lDBFileContentID = lContentID;
          // The header ID is an in/out parameter; the value returned, possibly newly created, is
          // written back to the parent so later files share it.
          DBFileHeaderID = cmd.ParameterID("@DBFileHeaderID");
          return true;
        }
        else
        {
          var sDBErrMsg = GetDBErrMsg(iRetVal);
          SendMessage(enuMsgMessageLevel.MSG_ERROR, "Insert_DB", "An unexpected error occured while inserting the file '" + _sFileWithPath + "' to the database!" , sDBErrMsg);
          return false;
        }
      }
      catch (Exception e)
      {
        // Make sure we delete the content if there was an error inserting the file
        if (lContentID != Basic.IDNull)
          DeleteDBFileContent(lContentID.ToString());
        throw DG.Exceptions.Utils.ReissuedException(e);
      }
    }
    /*
    To help customers troubleshooting - log SQL error info coming from DB 
    7.31.08
    */
    private string GetDBErrMsg(int iType)
    {
      switch (iType)
      {
        case 0:
          return string.Empty;
        case 1:
          return "Error creating file header information.";
        case 2:
          return "Error creating file mime information.";
        case 3:
          return "Error creating dbfile record.";
        case 4:
          return "Error creating file link record.";
        default:
          return "An unexpected error occured.";
      }
    }
    /// <summary>
    /// Takes one ID or a comma-separated list, and a trailing comma is dropped, so "12,15," becomes
    /// IN (12,15). Errors are reported, not thrown.
    /// </summary>
    private void DeleteDBFileContent(string sDBFileContent)
    {
      try
      {
        if (sDBFileContent.EndsWith(","))
          sDBFileContent = sDBFileContent.Substring(0, sDBFileContent.Length - 1);
        // deletes the content for the contentid's passed in
        string sSQL = "DELETE FROM DBFileContent WHERE DBFileContentID IN (" + sDBFileContent + ")";
        Connection.Execute(sSQL);
      }
      catch (Exception e)
      {
        SendMessage(enuMsgMessageLevel.MSG_ERROR, "Delete", "There was an error delete the file contents from the database for the following ContentID's " + sDBFileContent + "Please make note of these and have your systems admin manually delete these ContentID's");
      }
    }

    // SIGA-228 BEGIN - 2007-03-05 This file is the wrong type - variables require defined type.
    private int AddDBFileContent()
    {
      // Returns IDNull after sending an error message rather than throwing, and callers stop on
      // IDNull.
      int lContentID = Basic.IDNull;
      try
      {
        Command cmd;

        cmd = new Command();
        cmd.SetProcedure("DBFile_Content_Insert");
        cmd.AddInt("retval", 0, Command.ParameterDirection.ReturnValue);
        cmd.AddID("@DBFileContentID", Basic.IDNull, Command.ParameterDirection.Output);
        cmd.AddBinary("@FileContent", FileBytes());

        // add record
        Connection.ExecuteCommand(cmd);
        lContentID = cmd.ParameterID("@DBFileContentID");
      }
      catch (Exception e)
      {
        string sMsg = "An unexpected error occcured while trying to upload the file '" +
            _sFileWithPath + "'! The file will not be saved to the database at this time. Error: Source = " +
            e.Source + " Description = " + e.Message;
        SendMessage(enuMsgMessageLevel.MSG_ERROR, "AddDBFileContent", sMsg);

        // Continue
        lContentID = Basic.IDNull;
      }
      return lContentID;
    }
    private bool AddNetworkFile()
    {
      //copy the file to the network
      bool ReturnValue = false;
      string sErr = string.Empty;

      if (!CopyFileToNetwork(ref sErr))
      {
        SendMessage(enuMsgMessageLevel.MSG_ERROR, "AddNetworkFile", "An unexpected error occured while uploading the file '" + _sFileWithPath + "'! Error: " + sErr);
      }
      // Success depends only on sErr, which CopyFileToNetwork fills only when an exception occurs.
      ReturnValue = (sErr.Length == 0);

      return ReturnValue;
    }

    /// <summary>
    /// Removes the link and, when Delete_DB asks for it, each stored revision. Revisions with
    /// content ID 0 are deleted from the network share and the others are deleted from
    /// DBFileContent. bSuppressCompleteMessage lets Insert and Update use this as a rollback
    /// without sending a second completion message.
    /// </summary>
    private bool Delete(int lLinkID, bool bSuppressCompleteMessage)
    {
      bool ReturnValue = false;
      Boolean bDoCleanup = false;
      // SIGA-768 BEGIN - 2007-11-16
      //      Had to modify to implement type that will marshal correctly into
      //          two clients (i.e. SB and VB6)
      WinBL.typDBFileCleanup[] DBFileCleanup = null;
      // SIGA-768 END   - 2007-11-16

      _iActionSuccess = -1;
      // Captured before Delete_DB, because _lDBFileID is reset below and every network revision
      // name is built from this ID.
      int lDBFileID = _lDBFileID;
      SendMessage(enuMsgMessageLevel.MSG_INFO, "Delete", "Deleting file from system.");
      if (Delete_DB(lLinkID, ref DBFileCleanup, ref bDoCleanup))
      {
        // Cleanup as required
        if (bDoCleanup)
        {
          for (int i = 0; i <= DBFileCleanup.GetUpperBound(0); i++)
          {
            if (DBFileCleanup[i].lDBFileContentID == 0)
              DeleteFileFromNetwork(DBFileCleanup[i].sNetworkFilePath, DBFileCleanup[i].sDisplayName, DBFileCleanup[i].lRevision, lDBFileID);
            else
              DeleteDBFileContent(DBFileCleanup[i].lDBFileContentID.ToString());
          }
        }
        State = enumState.DELETE;
        _lDBFileID = Basic.IDNull;
        ReturnValue = true;
      }
      // Maps true to Math.Abs(-1) = 1 and false to 0, the same codes Insert and Update use; -1
      // means still in progress.
      _iActionSuccess = Convert.ToInt32(Math.Abs(ReturnValue ? -1 : 0));
      if (!bSuppressCompleteMessage)
        if (ReturnValue)
          SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Delete", "Delete Completed Successfully.");
        else
          SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Delete", "Delete Failed: " + LastMessage.UpdateMessage);

      return ReturnValue;
    }
    private bool Delete(int lLinkID)
    {
      return Delete(lLinkID, false);
    }

    /// <summary>
    /// Decides how much to remove. liLinkRecs counts other links to the same DBFileID, and
    /// liDBFileHeaderRecs counts all links under the current header. When both are non-zero, only
    /// this link row is deleted. Otherwise, if no other link uses the file, the revision history is
    /// read before DBFile_Delete removes it, so the content of every revision can be cleaned up
    /// afterwards. Returns false only when the history query yields no result set; other failures
    /// are rethrown.
    /// </summary>
    private bool Delete_DB(int lLinkID, ref WinBL.typDBFileCleanup[] tCleanup, ref Boolean bDoCleanup)
    {
      Boolean ReturnValue = false;
      Command cmd = null;
      Results oRs = null;

      try
      {
        int liLinkRecs = 0;
        int liDBFileHeaderRecs = 0;
        int lCnt = 0;
        bDoCleanup = false;
        Boolean bRet = true;
        string sSql = "SELECT COUNT(*) AS Cnt1 FROM DBFileLinks WHERE DBFileID = " + _lDBFileID.ToString() +
               " AND DBFileLinkID <> " + _lDBLinkFileID.ToString();
        if (Connection.GetResults(sSql, out oRs))
        {
          liLinkRecs = oRs.FieldValueInt("Cnt1");
          Connection.CloseResults(oRs);
        }
        sSql = "SELECT COUNT(*) AS Cnt2 FROM DBFileLinks WHERE DBFileHeaderID = " + DBFileHeaderID.ToString();
        if (Connection.GetResults(sSql, out oRs))
        {
          liDBFileHeaderRecs = oRs.FieldValueInt("Cnt2");
          Connection.CloseResults(oRs);
        }

        // delete file link id from database and return
        if (liLinkRecs > 0 && liDBFileHeaderRecs > 0)
        {
          sSql = "DELETE FROM DBFileLinks WHERE DBFileLinkID = " + DBLinkFileID.ToString();
          Connection.Execute(sSql);
        }
        else
        {
          // NOTE - if DB links still exist must know if file
          //  history records have to be cleaned up for
          //  network or db files so files aren't left lying
          //  around on the network after the last db reference 
          //  is deleted!
          if (liLinkRecs == 0)
          {
            cmd = new Command();
            cmd.SetProcedure("DBFile_GetRevisionHistory");
            cmd.AddID("@DBFileID", _lDBFileID);
            if (Connection.ExecuteCommandWithRs(cmd, out oRs))
            {
              // Sized from the revision currently loaded, e.g. revision 3 gives 4 slots. A history
              // with more rows than that throws IndexOutOfRangeException, and unused slots are
              // trimmed once the rows have been read.
              tCleanup = new WinBL.typDBFileCleanup[_lRevision + 1];
              bDoCleanup = true;
              while (oRs.HasMoreRecords())
              {
                tCleanup[lCnt].lDBFileContentID = oRs.FieldValueID("DBFileContentID");
                tCleanup[lCnt].lRevision = oRs.FieldValueInt("Revision");
                tCleanup[lCnt].sDisplayName = oRs.FieldValueString("FileName");
                tCleanup[lCnt].sNetworkFilePath = oRs.FieldValueString("NetworkFilePath");
                lCnt++;
                oRs.MoveNext();
              }
              Connection.CloseResults(oRs);
              Array.Resize(ref tCleanup, lCnt);

              // delete file link id from database
              cmd = new Command();
              cmd.SetProcedure("DBFile_Delete");
              cmd.AddID("@DBFileHeaderID", DBFileHeaderID, Command.ParameterDirection.InputOutput);
              cmd.AddID("@DBFileID", _lDBFileID, Command.ParameterDirection.InputOutput);
              cmd.AddID("@DBFileLinkID", _lDBLinkFileID);
              Connection.ExecuteCommand(cmd);

              // A non-null DBFileID coming back means the procedure has done the cleanup itself,
              // so the collected entries are dropped and Delete must not touch them again.
              if (cmd.ParameterID("@DBFileID") != Basic.IDNull)
              {
                // dont have to cleanup because there are no longer any
                // files to cleanup - all have been cleaned up by 
                // the DBFile_Delete procedure
                if (tCleanup != null)
                  Array.Clear(tCleanup, 0, tCleanup.Length);
                bDoCleanup = false;
              }
              // This output value is what the following check tests for zero; zero means the
              // header has no remaining links.
              liDBFileHeaderRecs = cmd.ParameterID("@DBFileHeaderID");
              cmd = null;
            }
            else
              bRet = false;
          }

          // all connections deleted
          if (liDBFileHeaderRecs == 0)
          {
            // After the last link under the header is gone, the header ID is reset and the parent
            // is told to relink the header for lLinkID.
            DBFileHeaderID = 1;
            _oParent.SetDBLinkFileHeaderID(lLinkID);
          }
        }
        ReturnValue = bRet;
        cmd = null;
      }
      catch (Exception e)
      {
        cmd = null;
        throw DG.Exceptions.Utils.ReissuedException(e);
      }
      return ReturnValue;
    }

    /// <summary>
    /// Each update stores a new content row for database storage. The procedure returns the new
    /// revision number, and NumRevisionsToKeep is passed to it.
    /// </summary>
    private bool Update_DB(int iParentID)
    {
      var lContentID = Basic.IDNull;
      try
      {
        if (UploadLocation == enumTarget_Upload_Location.DATABASE)
        {
          lContentID = AddDBFileContent();
          if (lContentID == Basic.IDNull)
            return false;
        }
        Command cmd = new Command();
        cmd.SetProcedure("DBFile_Update");
        cmd.AddInt("retval", 0, Command.ParameterDirection.ReturnValue);
        cmd.AddInt("@Revision", 0, Command.ParameterDirection.Output);
        cmd.AddInt("@NumRevisionsToKeep", NumRevisionsToKeep);
        cmd.AddID("@DBFileID", DBFileID);
        cmd.AddString("@UploadComputer", System.Environment.MachineName, 50);
        cmd.AddString("@UploadPath", FilePathLong, 1000);
        cmd.AddString("@FileSize", FileSize.ToString(), 50);
        cmd.AddID("@DBFileContentID", lContentID);
        switch (FileType)
        {
          case CONST_FILE_TYPE_DOCUMENT:
            if (UploadLocation == enumTarget_Upload_Location.DATABASE)
              cmd.AddString("@NetworkFilePath", string.Empty, 1000);
            else
              cmd.AddString("@NetworkFilePath", NetworkFilePath, 1000);
            break;
        }
        cmd.AddString("@UpdatorID", DG.Environment.Common.AppUserName, 8);

        Connection.ExecuteCommand(cmd);
        if (cmd.ParameterInt("retval") == 0)
        {
          Revision = cmd.ParameterInt("@Revision");
          return true;
        }
        else
        {
          SendMessage(enuMsgMessageLevel.MSG_ERROR, "Update_DB", "An unexpected error occured while updating the file '" + _sFileWithPath + "' to the database!");
          return false;
        }
      }
      catch (Exception e)
      {
        // Make sure we delete the content if there was an error inserting the file
        if (lContentID != Basic.IDNull)
          DeleteDBFileContent(lContentID.ToString());
        throw DG.Exceptions.Utils.ReissuedException(e);
      }
    }

    /// <summary>
    /// Replaces the stored file with the one given to UpdateNewFilePath. That path must be set
    /// first, because LoadFromFile indexes its second character. The progress message is sent
    /// before the reset, so it still shows the old path.
    /// </summary>
    private bool Update(int iParentID)
    {
      bool ReturnValue = false;
      // ResetFileInfo sets _lDBFileID to IDNull and LoadFromFile does not restore it, so it is
      // saved here and put back before Update_DB needs it.
      int lDBFileID = _lDBFileID;

      _iActionSuccess = -1;
      SendMessage(enuMsgMessageLevel.MSG_INFO, "Update", "Updating file '" + ShortUploadPath() + "'.");

      ResetFileInfo();
      LoadFromFile(_sUpdateNewFilePath);
      _lDBFileID = lDBFileID;
      // Update_DB sets Revision before the network copy, so the copy is named with the new
      // revision number.
      if (Update_DB(iParentID))
      {
        if (UploadLocation == enumTarget_Upload_Location.NETWORK_LOCATION)
        {
          if (AddNetworkFile())
          {
            if (_oParent.DeleteSource)
              DeleteSourceFile();
            State = enumState.CLEAN;
            ReturnValue = true;
          }
          else
          {
            // If the network copy fails, the record is removed through Delete; only this method's
            // completion message is sent.
            Delete(iParentID, true);
          }
        }
        else
        {
          State = enumState.CLEAN;
          ReturnValue = true;
        }
      }
      _iActionSuccess = (ReturnValue ? 1 : 0);
      if (ReturnValue)
        SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Update", "Upload Completed Successfully.");
      else
        SendMessage(enuMsgMessageLevel.MSG_COMPLETE, "Update", "Upload Failed: " + LastMessage.UpdateMessage);

      return ReturnValue;
    }
    #endregion
    #endregion
  }
  // SIGA-48 END
}
