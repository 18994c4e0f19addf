using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	/// A cash book account.
	/// </summary>
	[ProgId("CoCBAccount_NET.CoCBAccount")]
	public class CoCBAccount : CoObject
	{
		#region Class Level Declarations ********************************************
		private const string ME_NAME = "CoCBAccount";
		private string _strBankName = String.Empty;
		private string _strBankRouterNumber = String.Empty;
		private string _strBankAccountNumber = String.Empty;
		private string _strContact = String.Empty;
		private string _strPhone = String.Empty;
		private string _strFax = String.Empty;
		private string _sCheckNumber = String.Empty;
		private currency _curBalance = 0;
		private string _strRemarks = String.Empty;
		private int _lngCBAccountID;
		private int _lngAccountID;
		private bool _blnActive;
		private bool _blnEFTEnabled;
		private string _strEFTCompanyID = string.Empty;
		private string _strEFTCompanyName = string.Empty;
		private string _strEFTDestination = string.Empty;
		private string _strEFTDestinationName = string.Empty;
		private string _strEFTOrigin = string.Empty;
		private string _strEFTOriginName = string.Empty;
		private bool _blnEFTIncludeSelfDebit;
		private int _lngAccountTypeID;
		private int _lNoteID;
		private int _lNoteFlag;
		private CoGLAccount _objAccount;
        private int _iBalanceSheetGroupID = Basic.IDNull;
        private Core.CoGLAcctProtection _objAcctProtection_AccountID;
        #endregion

        /// <summary>
        /// Loaded once on first access from the CBAccounts/AccountID protection settings and cached
        /// for this object.
        /// </summary>
        public Core.CoGLAcctProtection AcctProtection_AccountID
        {
            get 
            {
                if (_objAcctProtection_AccountID == null)
                {
                    _objAcctProtection_AccountID = new Core.CoGLAcctProtection();
                    _objAcctProtection_AccountID.Load("CBAccounts", "AccountID");
                }
                return _objAcctProtection_AccountID;
            }
        }
        #region Properties - Public *********************************************
        /// <summary>
        /// ID's are stored in Comet based on this.  Will now use AccountID instead of CBAccountID
        /// (this, however, is not bad since they were always the same).
        /// </summary>
        public int ID => _lngCBAccountID;

        /// <summary>
        /// [- DEPRECATED]
        /// <para>A unique identifier for this account.  Currently, it is the same as AccountID
        /// for consistency purposes. (this was never modified).</para>
        /// </summary>
        public int CBAccountID =>_lngCBAccountID;

        /// <summary>
		/// The general ledger ID for this account.
		/// </summary>
		public int AccountID
		{
			get
			{
				return _lngAccountID;
			}
			set
			{
				// Once the record is saved or loaded (CBAccountID nonzero), the GL link is fixed.
				// A new value clears the cached GL account so it is read again for the new ID.
				if ( _lngCBAccountID != 0 ) throw new ApplicationException( "AccountID cannot be changed on update." );
				if ( _lngAccountID != value )
				{
					_lngAccountID = value;
					_objAccount = null;
				}
			}
		}

		//Private to collapse two methods of getting the type
		//into one with just one place to make changes.
		private CoGLAccount Account
		{
			// Reads the GL account lazily and caches it, and returns null while AccountID is 0.
			// TextID and Description handle that null. AccountNumber, AccountName, GLBalance,
			// GLRemarks and GLActive require a nonzero AccountID.
			get
			{
				CoGL objGL = null;
				try
				{
					if ( _lngAccountID !=0 && _objAccount == null )
					{
						objGL = new CoGL();
						_objAccount = objGL.Accounts[_lngAccountID];
						objGL=null;
					}
					return _objAccount;
				}
				finally
				{
				}

			}
		}

		/// <summary>
		/// Text ID of the chart of accounts record for this account.
		/// </summary>
		public string TextID
		{
			get
			{
				if (Account != null)
				{
					return Account.TextID;
				}
				return String.Empty;
			}
		}

		/// <summary>
		/// A number of the chart of accounts record for this account.
		/// </summary>
		public string AccountNumber
		{
			get
			{
				return Account.AccountNumber;
			}
		}

		/// <summary>
		/// Description of the chart of accounts record for this account.
		/// </summary>
		public string Description
		{
			get
			{
				if (Account != null)
				{
					return Account.Description;
				}
				return String.Empty;
			}
		}

		/// <summary>
		/// Text title or name for this account.
		/// </summary>
		public string AccountName
		{
			get
			{
				return Account.AccountName;      
			}
		}

		/// <summary>
		/// Bank's root name.
		/// </summary>
		public string BankName
		{
			get
			{
				return _strBankName;
			}
			set
			{
				_strBankName = value;
			}
		}

		/// <summary>
		/// Bank's routing number.
		/// </summary>
		public string BankRouterNumber
		{
			get
			{
				return _strBankRouterNumber;
			}
			set
			{
				_strBankRouterNumber = value;
			}
		}

		/// <summary>
		/// Bank's account number.
		/// </summary>   
		public string BankAccountNumber
		{
			get
			{
				return _strBankAccountNumber;
			}
			set
			{
				_strBankAccountNumber = value;
			}
		}

		/// <summary>
		/// Bank contact's name.
		/// </summary>
		public string Contact
		{
			get
			{
				return _strContact;
			}
			set
			{
				_strContact = value;
			}
		}

		/// <summary>
		/// Bank contact's telephone number.
		/// </summary>
		public string Phone
		{
			get
			{
				return _strPhone;
			}
			set
			{
				_strPhone = value;
			}
		}

		/// <summary>
		/// Fax telephone number.
		/// </summary>
		public string Fax
		{
			get
			{
				return _strFax;
			}
			set
			{
				_strFax = value;
			}
		}

		/// <summary>
		/// Last check number used.
		/// </summary>
		public string CheckNumber
		{
			get
			{
				return _sCheckNumber;
			}
			set
			{
				_sCheckNumber = value;
			}
		}

		/// <summary>
		/// Current cash account balance (calculated based on what's been entered in the cash book).
		/// </summary>
		public currency CBBalance
		{
			get
			{
				return _curBalance;
			}
		}

		/// <summary>
		/// Convenience Method for getting the balance account's balance - will be the same
		/// with unposted and posted transactions.
		/// </summary>
		/// <returns></returns>
		public currency GLBalance
		{
			get
			{
				return Account.Balance;
			}
		}

		/// <summary>
		/// General ledger comments field.
		/// </summary>
		public string GLRemarks
		{
			get
			{
				return Account.Remarks;
			}
		}

		/// <summary>
		/// Cash-book comments field.
		/// </summary>
		public string Remarks
		{
			get
			{
				return _strRemarks;
			}
			set
			{
				_strRemarks = value;
			}
		}

		/// <summary>
		/// True is the account is active in the general ledger.  False otherwise.
		/// </summary>
		public bool GLActive
		{
			get
			{
				return Account.Active;
			}
		}

		/// <summary>
		/// True is the account is active in the cash book.  False otherwise.
		/// </summary>
		public bool Active
		{
			get
			{
				return _blnActive;
			}
			set
			{
				_blnActive = value;
			}
		}

		/// <summary>
		/// True if electronic fund tranfers are enabled for this account.
		/// </summary>
		public bool EFTEnabled
		{
			get
			{
				return _blnEFTEnabled;
			}
			set
			{
				_blnEFTEnabled = value;
			}
		}

		/// <summary>
		/// EFT company identification.
		/// </summary>
		public string EFTCompanyID
		{
			get
			{
				return _strEFTCompanyID;
			}
			set
			{
				_strEFTCompanyID = value;
			}
		}

		/// <summary>
		/// EFT company name.
		/// </summary>
		public string EFTCompanyName
		{
			get
			{
				return _strEFTCompanyName;
			}
			set
			{
				_strEFTCompanyName = value;
			}
		}

		/// <summary>
		/// EFT destination.
		/// </summary>
		public string EFTDestination
		{
			get
			{
				return _strEFTDestination;
			}
			set
			{
				_strEFTDestination = value;
			}
		}

		/// <summary>
		/// EFT destination's name.
		/// </summary>
		public string EFTDestinationName
		{
			get
			{
				return _strEFTDestinationName;
			}
			set
			{
				_strEFTDestinationName = value;
			}
		}

		/// <summary>
		/// EFT origin.
		/// </summary>
		public string EFTOrigin
		{
			get
			{
				return _strEFTOrigin;
			}
			set
			{
				_strEFTOrigin = value;
			}
		}

		/// <summary>
		/// EFT origin's name.
		/// </summary>
		public string EFTOriginName
		{
			get
			{
				return _strEFTOriginName;
			}
			set
			{
				_strEFTOriginName = value;
			}
		}

		/// <summary>
		/// True if self-debits should occur.
		/// </summary>
		public bool EFTIncludeSelfDebit
		{
			get
			{
				return _blnEFTIncludeSelfDebit;
			}
			set
			{
				_blnEFTIncludeSelfDebit = value;
			}
		}

		/// <summary>
		/// Not currently used, should be moved to the CoGLAccount and is being stored there.
		/// </summary>
		public int AccountTypeID
		{
			get
			{
				return _lngAccountTypeID;
			}
			set
			{
				_lngAccountTypeID = value;
			}
		}

		/// <summary>
		/// Not currently used, should be moved to CoGLAccount and is being stored there.
		/// </summary>
		public int NoteID
		{
			get
			{
				return _lNoteID;
			}
			set
			{
				_lNoteID = value;
			}
		}

		/// <summary>
		/// Not currently used, should be moved to CoGLAccount and is being stored there.
		/// </summary>
		public int NoteFlag
		{
			get
			{
				return _lNoteFlag;
			}
			set
			{
				_lNoteFlag = value;
			}
		}

		/// <summary>
		/// The balance sheet group used for intercompany calculations
		/// </summary>
		public int BalanceSheetGroupID
		{
			get
			{
				return _iBalanceSheetGroupID;
			}
			set
			{
				_iBalanceSheetGroupID = value;
			}
		}
		#endregion

		#region Methods - Private *****************************************************
        /// <summary>
        /// Deprecated Internal
        /// <para>Loads the CoCBAccount with data.</para>
        /// </summary>
        /// <param name="rs">Results</param>
        /// <info><para>rs must contain only one (1) record, which is expected to be in the CBAccounts table.</para></info>
        private void Load(DG.DB.Results rs)
        {
            // A null result resets every field to the defaults of a new account: Active true,
            // AccountTypeID and BalanceSheetGroupID Basic.IDNull, other IDs 0, strings empty.
            // CBAccountID 0 marks the object as not yet saved. Both branches end by dropping the
            // cached GL account so it is read for the current AccountID.
            if (rs == null)
            {
                _lngCBAccountID = 0;
                _lngAccountID = 0;
                _strBankName = String.Empty;
                _strBankRouterNumber = String.Empty;
                _strBankAccountNumber = String.Empty;
                _strContact = String.Empty;
                _strPhone = String.Empty;
                _strFax = String.Empty;
                _sCheckNumber = String.Empty;
                _strRemarks = String.Empty;
                _blnActive = true;
                _blnEFTEnabled = false;
                _strEFTCompanyID = String.Empty;
                _strEFTCompanyName = String.Empty;
                _strEFTDestination = String.Empty;
                _strEFTDestinationName = String.Empty;
                _strEFTOrigin = String.Empty;
                _strEFTOriginName = String.Empty;
                _blnEFTIncludeSelfDebit = false;
                _lngAccountTypeID =Basic.IDNull;
                _lNoteID = 0;
                _lNoteFlag = 0;
                _iBalanceSheetGroupID = Basic.IDNull;
            }
            else
            {
                // Both IDs come from the same AccountID column, so a loaded account always has
                // CBAccountID equal to AccountID, and AccountID becomes read-only.
                _lngCBAccountID = rs.FieldValueInt("AccountID");
                _lngAccountID = _lngCBAccountID;
                _strBankName = ConvertNull.Zns(rs.FieldValueString("BankName"));
                _strBankRouterNumber = ConvertNull.Zns(rs.FieldValueString("BankRouterNumber"));
                _strBankAccountNumber = ConvertNull.Zns(rs.FieldValueString("BankAccountNumber"));
                _strContact = ConvertNull.Zns(rs.FieldValueString("Contact"));
                _strPhone = ConvertNull.Zns(rs.FieldValueString("Phone"));
                _strFax = ConvertNull.Zns(rs.FieldValueString("Fax"));
                _sCheckNumber = ConvertNull.Zns(rs.FieldValueString("CheckNumber"));
                _strRemarks = ConvertNull.Zns(rs.FieldValueString("Remarks"));
                _blnActive = rs.FieldValueBool("Active");
                _blnEFTEnabled = rs.FieldValueBool("EFTEnabled");
                _strEFTCompanyID = ConvertNull.Zns(rs.FieldValueString("EFTCompanyID"));
                _strEFTCompanyName = ConvertNull.Zns(rs.FieldValueString("EFTCompanyName"));
                _strEFTDestination = ConvertNull.Zns(rs.FieldValueString("EFTDestination"));
                _strEFTDestinationName = ConvertNull.Zns(rs.FieldValueString("EFTDestinationName"));
                _strEFTOrigin = ConvertNull.Zns(rs.FieldValueString("EFTOrigin"));
                _strEFTOriginName = ConvertNull.Zns(rs.FieldValueString("EFTOriginName"));
                _blnEFTIncludeSelfDebit = rs.FieldValueBool("EFTIncludeSelfDebit");
                _lngAccountTypeID = rs.NZFieldValueID("AccountTypeID");
                _lNoteID = rs.NZFieldValueInt("NoteID");
                _lNoteFlag = rs.FieldValueInt("NoteFlag");
                _iBalanceSheetGroupID = rs.NZFieldValueInt("BalanceSheetGroupID");
            }
            //clear the (again) now dirty object
            _objAccount = null;
        }
		#endregion

		#region Constructor & Destructor - Public *******************************
		/// <summary>
		/// Constructor.
		/// </summary>
		public CoCBAccount()
		{
			// Starts as an unsaved account with default values, so Save will insert it.
			Load(null);
		}
		#endregion

		#region Methods - Friend ********************************************************

		/// <summary>
		/// Initializes the object.  This must be called by the class that created it, as it is
		/// called from a "friend" class that has no public method to set these parameters.
		/// </summary>
		/// <param name="rs">Results</param>
		internal void InitData(DG.DB.Results rs)
		{
			try
			{
				// Only this assembly can populate the object from a result set. rs is expected to
				// hold one CBAccounts row.
				Load(rs);
			}
			finally
			{
			}
		}
		
		#endregion
		
		#region Methods - Public ****************************************************
		/// <summary>
		/// Inserts when CBAccountID is 0 and otherwise updates the row keyed by CBAccountID.
		/// CBAccountID is assigned only after the commit, so a failed insert leaves the object
		/// unsaved and the next Save attempts the insert again.
		/// </summary>
		public void Save()
		{
			bool blnInTrans = false; 
			int lngID = 0;
			string strErrorSource = String.Empty;

			//check to see if something'll be overwritten
			if(_lngAccountID==0)
			{           
				// The CBAccounts key is the GL AccountID, so a record cannot be written without
				// one.
				throw new ApplicationException("AccountID cannot be 0.");
			}

			//need this check first in order to figure out if we're appending or replace (check for lngID)
			if (_lngCBAccountID == 0)
			{
				//check rights
				Core.CheckRights("CBAccounts", Core.CO_RIGHTS_ENUM.Add);	
			}
			else
			{
				//check rights
				Core.CheckRights("CBAccounts", Core.CO_RIGHTS_ENUM.Update);	
			}

			// The flag is passed by ref to BeginTrans and CommitTrans. The finally block rolls
			// back only while it still reports an open transaction.
			try		
			{	
				//Begin a transaction.
				Connection.BeginTrans("CoCBAccount.Save", ref blnInTrans);
			
				//Get a statement and append the data to it.
				SQLStatement ss = new SQLStatement();
				// These columns are written on both insert and update. NoteFlag, AccountID and the
				// creator fields are added only on insert, so an update never changes NoteFlag.
				ss.Reset("CBAccounts");
				ss.addString("BankName", _strBankName);
				ss.addString("BankRouterNumber", _strBankRouterNumber);
				ss.addString("BankAccountNumber", _strBankAccountNumber);
				ss.addString("Contact", _strContact);
				ss.addString("Phone", _strPhone);
				ss.addString("Fax", _strFax);
				ss.addString("CheckNumber", _sCheckNumber);
				ss.addString("Remarks", _strRemarks);
				ss.addBool("EFTEnabled", _blnEFTEnabled);
				ss.addString("EFTCompanyID", _strEFTCompanyID);
				ss.addString("EFTCompanyName", _strEFTCompanyName);
				ss.addString("EFTDestination", _strEFTDestination);
				ss.addString("EFTDestinationName", _strEFTDestinationName);
				ss.addString("EFTOrigin", _strEFTOrigin);
				ss.addString("EFTOriginName", _strEFTOriginName);
				ss.addBool("EFTIncludeSelfDebit", _blnEFTIncludeSelfDebit);
				ss.addZNInt("AccountTypeID", this.AccountTypeID);
				ss.addZNInt("NoteID", this.NoteID);
                ss.addZNInt("BalanceSheetGroupID", _iBalanceSheetGroupID);
				ss.addBool("Active", _blnActive);
				ss.addString("UpdatorID", Common.AppUserName);
                // Timestamps come from the database server clock, not the client.
                ss.addPreparedString("LastUpdate", "GETDATE() ");
				
				//either add or replace the record
				if (_lngCBAccountID == 0)
				{
					// A new cash-book row reuses the GL AccountID as its key.
					lngID = _lngAccountID;
                    ss.addInt("NoteFlag", this.NoteFlag);
					ss.addInt("AccountID", lngID);
					ss.addString("CreatorID", Common.AppUserName);
                    ss.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(ss, SQLStatement.StatementType.Insert, false);
					//
					//	When a new cashbook account is added, the AcctProtection is set to 4.	
					//
					ss.Reset("GLAccounts");	
					// The GL account's protection type is changed inside the same transaction, so
					// it is rolled back together with the insert if either statement fails.
					ss.addInt("AcctProtectionTypeID", 4);
					ss.Where.addInt("@AccountID", lngID);
					ss.Where.Append( "AccountID = [@AccountID]");

					Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update);

				}
				else
				{
					// Updates key on CBAccountID, which equals AccountID for any loaded account.
					lngID = _lngCBAccountID;
					ss.Where.addInt("@AccountID", lngID);	
					ss.Where.Append("AccountID = [@AccountID]");					
					//Execute the insert/replace.
					Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update);					
				}
							
				//Free the statement.
				ss=null;

				//Commit the transaction.
				Connection.CommitTrans("CoCBAccount.Save", ref blnInTrans);

				//Set the module-level data.
				this._lngCBAccountID = lngID;			
			}
			finally
			{
				// Reached after any exception before the commit. The original exception still
				// propagates after the rollback.
				if (blnInTrans)			
				{
					Connection.RollbackTrans("CoCBAccount.Save", blnInTrans);
				}	
			}
		}



		#endregion
	}//class
}//namespace
