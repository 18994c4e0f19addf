using System;

namespace DG.EA.BL
{
	// ## CoSHDBFileMessage
	// Structured message sent to the file-UI collector describing a major file state change.
	public class CoSHDBFileMessage : IDisposable  
	{
		private const string ME_NAME = "CoShDBFiles";

		private string _sMessage = string.Empty;
		private int _iMessageLevel;
		private string _sSource = string.Empty;
		private string _sDescription = string.Empty;
		private CoShDBFile _oFile;

		// ---
		// Related files
		public CoShDBFile File
		{
			get {return(_oFile);}
			set {_oFile = value;}
		}

		// ---
		// Provide the message associated with a major event in the life cycle
		// of the DB file. Major events could be things like a store completed 
		// successfully, the download was completed, etc.
		public string Message
		{
			get{return(_sMessage);}
			set{_sMessage = value;}
		}

		// ---
		// Provide the code path that describes the method where the file
		// update message was raised.
		public string Source
		{
			get{return(_sSource);}
			set{_sSource = value;}
		}

		// ---
		// Offer any additional descriptive information such as a file name,
		// monitor class that caused the action, some time, etc.
		public string Description
		{
			get{return(_sDescription);}
			set{_sDescription = value;}
		}
		// ---
		public string UpdateMessage
		{
			get
			{
				// Appends the description after a comma only when it is non-empty. For example,
				// "Stored" and "a.pdf" give "Stored,a.pdf", and an empty description gives just
				// "Stored".
				if(_sDescription.Length == 0)
					return(_sMessage);
				else
					return(_sMessage + "," + _sDescription);
			}
		}
		// ---
		public int MessageLevel
		{
			get{return(_iMessageLevel);}
			set{_iMessageLevel = value;}
		}
		// ---
		public CoSHDBFileMessage()
		{
			_sMessage = "";
			_iMessageLevel = 0;
			_sSource = "";
			_sDescription = "";
		}
		// ---
		~CoSHDBFileMessage()
		{
			Dispose(false);
		}
		// ---
		public void Dispose()
		{
			// Explicit disposal only drops the reference to the related file. It does not dispose
			// that file, which the owning collection still holds.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		// ---
		protected void Dispose(bool bDisposing)
		{
			//Dispose allocations here
			if(bDisposing)
			{
				_oFile = null;
			}
		}
	}
}
