using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using Basic = DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	#region CoSCEquipmentWarranties.cs

	///<summary>This class cotains a warranty tracking group.</summary>
	[ProgId("CoSCEquipmentWarranties_NET.CoSCEquipmentWarranties")]
	public class CoSCEquipmentWarranties
	{
		#region Private Variables:
		private const string ME_NAME = "CoSCEquipmentWarranties";

		private int _lEquipmentID = 0;
		private int _lTransActionTypeID = 0;
		private int _lTransactionID = 0;
		private int _lTransactionDetailID = 0;
		/// <summary>
		/// Basic.DateNull marks the date as unset, and every load method checks for it.
		/// </summary>
		private DateTime _dtTransactionDate = Basic.DateNull;
		private string _sReference = string.Empty;
		private string _sSubReference = string.Empty;
		private DG.Utils.CoCollection<CoICTransactionWarrantyGroup> _m_oTransactionWarrantyGroups = null;
		private CoSCEquipmentTWList _oEquipmentTWList = null;
        
        #region PrivateFunctions
        private DG.Utils.CoCollection<CoICTransactionWarrantyGroup> _oTransactionWarrantyGroups
        {
            get { 
                if ( _m_oTransactionWarrantyGroups == null)
				_m_oTransactionWarrantyGroups = new DG.Utils.CoCollection<CoICTransactionWarrantyGroup>();
			    return _m_oTransactionWarrantyGroups; }
            set { _m_oTransactionWarrantyGroups = value; }
        }
        #endregion PrivateFunctions
        #endregion Private Variables:

        #region Public Variables:

        private bool _bInitCalled = false;
		private bool _bEquipmentLoadCalled = false;
		private CoMTMeterReadingGroup _oMeterReadingGroup = null;
		private bool bAlreadyLoaded_LoadAllWarranties = false;
		private DateTime dtTransactionDate_Last_LoadAllWarranties = Basic.DateNull;
		private bool bIncludeUsedAndVoided_Last_LoadAllWarranties = false;

        #region PublicFunctions:
        #region VarRedim

        public int TransActionTypeID
        {
            get	{ return _lTransActionTypeID; }
            set { _lTransActionTypeID = value; }
        }

        public int TransactionID
        {
            get	{ return _lTransactionID; }
            set { _lTransactionID = value; }
        }

        public int TransactionDetailID
        {
            get	{ return _lTransactionDetailID; }
            set	{ _lTransactionDetailID = value; }
        }

        public string Reference
        {
            get	{ return _sReference; }
            set	{ _sReference = value; }
        }

        public string SubReference
        {
            get	{ return _sSubReference; }
            set	{ _sSubReference = value; }
        }

        public int EquipmentID
        {
            get	{ return _lEquipmentID; }
            set	{ _lEquipmentID = value; }
        }

        public bool EquipmentLoadCalled
        {
            get	{ return _bEquipmentLoadCalled; }
        }

        public CoMTMeterReadingGroup MeterReadingGroup
        {
            get	{ return _oMeterReadingGroup; }
        }

        public CoSCEquipmentTWList EquipmentTWList
        {
            get
            {
                // Created and linked to this parent on first access, so item loads from the list
                // can call back into LoadItemWarranties.
                if (_oEquipmentTWList == null)
                {
                    _oEquipmentTWList = new CoSCEquipmentTWList();
                    _oEquipmentTWList.Init(this);
                }
                return _oEquipmentTWList;
            }
        }
        #endregion VarRedim

        #region Methods

        #region Init
        ///<summary>This function is used to inialize the warranty tracking object for an item.</summary>
		///<param name="lEquipmentID">The item to inialize the object to.</param>
		///<param name="dtTransActionDate">Initial date on which the warranty tracking will be calculated and retrieved
		///from.</param>
		///<param name="oMRG">The meter reading group to use for the equipment warannty check. This parameter is required. </param>
		public void Init(int lEquipmentID, System.DateTime dtTransActionDate, CoMTMeterReadingGroup oMRG)
		{
			// Initialize the variables.
			InitializeValues();
			// Init was called on the class
			_bInitCalled = true;
			// Store the item variable.
			_lEquipmentID = lEquipmentID;
			// Store the transaction date.
			_dtTransactionDate = dtTransActionDate;
			// Indicate that data stored in the object if out of sync we need to reload
			_bEquipmentLoadCalled = false;
			bAlreadyLoaded_LoadAllWarranties = false;
			// Store the meter reading group
			_oMeterReadingGroup = oMRG;
			// Recreate the EquipmentTWList to include available warranty types
			// Destroy the old list if it exists
			if (_oEquipmentTWList != null)
			{
				// The old list drops its parent link before it is replaced. The fresh list also
				// starts without the record of which item IDs were already requested.
				_oEquipmentTWList.Dispose();
				_oEquipmentTWList = null;
			}
			// Create the list and init it.
			_oEquipmentTWList = new CoSCEquipmentTWList();
			_oEquipmentTWList.Init(this);
			// Groups loaded for the previous equipment or date are dropped; Count and Item return
			// nothing until a load runs.
			_oTransactionWarrantyGroups = new DG.Utils.CoCollection<CoICTransactionWarrantyGroup>();
		}
		#endregion Init

		#region Add & Remove
		///<summary>Internal DLL usage only!. This subroutine will add a transaction warranty to the 
		///parent DLL's estimate object warranty tracking list.</summary>
		///<param name="oTW">The transaction warranty to add.</param>
		///<returns>The index where the transaction warranty was placed in the Equipment Warranty List object.</returns>
		public int InteralAddTransactionWarranty(ref CoICTransactionWarranty oTW)
		{
			// Goes through the property, so the list exists and has its parent set even if Init
			// has not run.
			return EquipmentTWList.InternalAdd(ref oTW);
		}
		///<summary>Internal DLL usage only!. This subroutine will remove a warranty tracking from the 
		///parent DLL's warranty tracking list. This is used when the parent class deletes a warranty tracking.</summary>
		///<param name="oTW">The transaction warranty to remove from this object.</param>	
		public void InteralRemoveTransactionWarranty(ref CoICTransactionWarranty oTW)
		{
			// Uses the field rather than the property, so a remove never creates an empty list
			// just to search it.
			if (_oEquipmentTWList != null)
			{
				_oEquipmentTWList.InternalRemove(oTW);
			}
		}

		///<summary>Internal DLL usage only!. This subroutine remove a warranty tracking group from the warranty
		///tracking group list.</summary>
		///<param name="oTWG">The transaction warranty group to remove</param>
		public void InteralRemoveTransactionWarrantyGroup(CoICTransactionWarrantyGroup oTWG)
		{
			int i = 0;
			int upper = _oTransactionWarrantyGroups.Count;
			while (i < upper)
			{
				if (_oTransactionWarrantyGroups.get_Item(i) == oTWG)
				{
					Remove(i);
					break;
				}
				i++;
			}

		}

		///<summary>Clients use this subroutine to check if the warranty tracking group exists by item.
		///If the warranty tracking group does not exist-the group will be created.</summary>
		///<returns>The warranty tracking group object that has been created.</returns>
		public CoICTransactionWarrantyGroup CreateTransactionWarrantyGroup()
		{
			CoICTransactionWarrantyGroup oRetVal = null;

			// The group is not added to this object's list; Load adds it itself, and other callers
			// must use Add. It takes the date and meter reading group stored by Init.
			oRetVal = new CoICTransactionWarrantyGroup();

			// Initialize the group with the transaction date and meter reading group
			oRetVal.Init(_dtTransactionDate, 0, _oMeterReadingGroup);

			// Set the parent of the warranty group
			oRetVal.Parent = this;

			return oRetVal;
		}

		#endregion Add & Remove

		#region Count & Item
		public int Count()
		{
			return _oTransactionWarrantyGroups.Count;
		}

		public CoICTransactionWarrantyGroup Item(int lIndex)
		{
			return _oTransactionWarrantyGroups.get_Item(lIndex);
		}

		/// <summary>
		/// Add a transaction warranty group.
		/// </summary>
		/// <param name="oTWG">The transactioon warranty group to add.</param>
		/// <param name="bExistCheck">Perform an existance check.</param>
		/// <returns>The index into the Add list.</returns>
		public int Add(ref CoICTransactionWarrantyGroup oTWG, bool bExistCheck)
		{
			int i = 0;

			// Parent is set even when the group is already in the list and 0 is returned.
			oTWG.Parent = this;

			if (bExistCheck)
			{
				for (i = 0; i < _oTransactionWarrantyGroups.Count; i++)
				{
					// If the objects are equal return.
					if (_oTransactionWarrantyGroups.get_Item(i) == oTWG)
					{
						// The item currently exists return 0.
						return 0;
					}
				}
			}

			_oTransactionWarrantyGroups.Add(oTWG);

			// Index of the appended group, counted from 0 as in the loop above.
			return _oTransactionWarrantyGroups.Count - 1;
		}

		/// <summary>
		/// Add a transaction warranty group.
		/// </summary>
		/// <param name="oTWG">The transactioon warranty group to add.</param>
		/// <returns>The index into the Add list.</returns>
		public int Add(ref CoICTransactionWarrantyGroup oTWG)
		{
			return Add(ref oTWG, false);
		}

		public void Remove(int lIndex)
		{
			int j = 0;
			CoICTransactionWarrantyGroup oTWG = _oTransactionWarrantyGroups.get_Item(lIndex);
			// Remove the warranty tracking entries off the estimate object first
			for (j = oTWG.TransactionWarranties.Count - 1; j >= 0; j--)
			{
				// Remove the transaction warranty from the list
				oTWG.TransactionWarranties.Remove(j);
			}

			// Remove the transaction warranty group from the list.
			_oTransactionWarrantyGroups.Remove(lIndex);
		}
		#endregion Count & Item

		#region Dispose
		public void Dispose()
		{
			for (int i = 0; i < _oTransactionWarrantyGroups.Count; i++)
			{
				_oTransactionWarrantyGroups.get_Item(i).Dispose();
			}
			// The lazy property recreates an empty collection on the next access, so Count and
			// Save still run after Dispose.
			_oTransactionWarrantyGroups = null;

			if (_oEquipmentTWList != null)
			{
				_oEquipmentTWList.Dispose();
			}
			_oEquipmentTWList = null;
		}
		#endregion Dispose

		#region InitializeValues/ClearValues
		public void InitializeValues()
		{
			_lTransActionTypeID = 0;
			_lTransactionID = 0;
			_lTransactionDetailID = 0;
			_sReference = "";
			_sSubReference = "";
			// This clears _bInitCalled, which is why Init sets the flag only after calling this
			// method. The date, meter reading group and load cache flags are not reset here.
			_bInitCalled = false;
			_lEquipmentID = 0;
		}
		#endregion InitializeValues/ClearValues
        #endregion Methods
        #endregion PublicFunctions:
        #endregion Public Variables

        #region Constructors

        public CoSCEquipmentWarranties()
        {
            InitializeValues();
        }
        ~CoSCEquipmentWarranties()
        {
        }

		#endregion Constructors

		#region Functions

		#region Save
        /// <summary>
        /// This function will save the CoSCEquipmentWarranties to the database.
        /// </summary>
        /// <returns>
        /// Return the index into the list of warranty tracking groups.
        /// </returns>
        public int Save(CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation)
		{
            CoICTransactionWarrantyGroup oTWG = null;

            for (int i = 0; i < _oTransactionWarrantyGroups.Count; i++)
            {
                oTWG = _oTransactionWarrantyGroups.get_Item(i);
                
                // Zero means not set, so groups then keep the equipment ID they were loaded with.
                if (_lEquipmentID != 0)
                {
                    oTWG.EquipmentID = _lEquipmentID;
                }
                
                // The five transaction fields are copied together and only when a transaction type
                // is set; otherwise each group keeps its own values.
                if (_lTransActionTypeID != 0)
                {
                    // Pass transaction info to the warranty tracking group.
                    oTWG.TransactionTypeID = _lTransActionTypeID;
                    oTWG.TransactionID = _lTransactionID;
                    oTWG.TransactionDetailID = _lTransactionDetailID;
                    oTWG.Reference = _sReference;
                    oTWG.SubReference = _sSubReference;
                }

                // Save the warranty tracking group.
                oTWG.Save(eSaveLocation);
            }
			return 0;
		}
		#endregion Save

		#region Loading

        /// <summary>
        /// This subroutine is used to load all the warranties for a piece of equipment (Without the Item ID).
        /// </summary>
        public void LoadEquipmentOnly()
        {
            // Make sure the class was called from the developer programmatically; otherwise raise an error.
            if (_bInitCalled)
            {
                // If the equipment ID is valid and the transactiondate is valid.
                if (_lEquipmentID != 0 && _dtTransactionDate != Basic.DateNull)
                {
                    // Reached only with a nonzero equipment ID and a set date. Otherwise this
                    // method returns without loading and without error, while LoadAllWarranties
                    // throws in the same case; only a missing Init throws here.
                    Load(SQL_EquipmentOnlyWarrantiesByTransactionDate(_lEquipmentID, _dtTransactionDate));
                    // Set after the load, so EquipmentLoadCalled turns true only once the
                    // equipment-only groups are in the list.
                    _bEquipmentLoadCalled = true;
                }
            }
            else
            {
                throw new ApplicationException("Please call init first on the warranty tracking groups.");
            }
        }

        /// <summary>
        /// This subroutine is used to load all the equipment warranties.
        /// </summary>
        /// <param name="bIncludeUsedAndVoided">Are you including the warranties that have been used or 
        /// voided in the load? If true the quanity available to the client is zero.</param>
        public void LoadAllWarranties(bool bIncludeUsedAndVoided, ref bool bIncludeItemInfo)
        {
            // Make sure the class was called from the developer programmatically; otherwise raise an error.
            if (_bInitCalled && _lEquipmentID != 0 && _dtTransactionDate != Basic.DateNull)
            {
                // The cache is keyed on the transaction date and the used/voided flag, and a
                // change in either forces a reload. Only these two values are compared.
                if (bAlreadyLoaded_LoadAllWarranties)
                {
                    // If any of these have changed, refresh the object.
                    if (dtTransactionDate_Last_LoadAllWarranties != _dtTransactionDate 
                        || bIncludeUsedAndVoided_Last_LoadAllWarranties != bIncludeUsedAndVoided)
                    {
                        bAlreadyLoaded_LoadAllWarranties = false;
                    }
                }
                if (bAlreadyLoaded_LoadAllWarranties == false)
                {
                    // Loads all warranties to include expired and done, but does not include voids. 
                    Load(SQL_AllEquipmentWarrantiesByTransactionDate(_lEquipmentID, _dtTransactionDate, 
                        ref bIncludeUsedAndVoided, ref bIncludeItemInfo), ref bIncludeItemInfo);

                    // Make sure we do not reload the same warranties
                    bAlreadyLoaded_LoadAllWarranties = true;
                    // Recorded after the load so the next call compares against what is actually
                    // in the list.
                    dtTransactionDate_Last_LoadAllWarranties = _dtTransactionDate;
                    bIncludeUsedAndVoided_Last_LoadAllWarranties = bIncludeUsedAndVoided;
                }
                // Equipment warranty check has been called, quit
                _bEquipmentLoadCalled = true;
            }
            else
            {
                // Also thrown when Init ran but the equipment ID is 0 or the date is unset.
                throw new ApplicationException("Please call init first on the warranty tracking groups.");
            }
        }

        public void LoadAllWarranties(bool bIncludeUsedAndVoided)
        {
            bool bNoIncldItemInfo = false;
            // Item columns are left out unless a caller passes the flag explicitly.
            LoadAllWarranties(bIncludeUsedAndVoided, ref bNoIncldItemInfo);
        }

        public void LoadAllWarranties()
        {
            bool bNoVoidsOrUsed = false;
            bool bNoIncldItemInfo = false;
            // By default only groups with quantity left and active warranties are loaded.
            LoadAllWarranties(bNoVoidsOrUsed, ref bNoIncldItemInfo);
        }

        public void LoadWarrantyVoids()
		{
        }

        /// <summary>
        /// This subroutine is used when you want to load all the warranties for the set item ID of the warranty tracking group.
        /// </summary>
        public void LoadItemWarranties(int lItemID)
        {
            // Make sure the class was called from the developer programmatically; otherwise raise an error.
            if (_bInitCalled && _dtTransactionDate != Basic.DateNull)
            {
                // Change the SQL statement of the class to include the ItemID.
                Load(SQL_ItemWarrantiesByTransactionDate(_lEquipmentID, _dtTransactionDate, lItemID));

                // If the item ID = 0, then we have loaded all item type details.
                if (lItemID == 0)
                    _bEquipmentLoadCalled = true;
            }
            else
            {
                // Only Init and the date are required here. The equipment ID is not checked, so
                // with 0 the query filters on EquipmentID = 0.
                throw new ApplicationException("Please call init first on the warranty tracking groups.");
            }
        }
        /// <summary>
        /// This subroutine is the internal variable the client call to refresh the warranty grouping list. They should by default
        /// have all required warranties loaded after this call.
        /// </summary>
        /// <param name="oRs">The database recordset to find the required warranties from. This is a warrant group recordset. Any individual warranties on
        /// these groups will still be called.</param>
        private void LoadTransactionWarranty(ref Results oRs,
            CoICTransactionWarrantyGroup TranGroup)
        {
            CoICTransactionWarranty oTW = null;

            oTW = TranGroup.CreateTransactionWarranty();
            oTW.LoadRS(oRs);
        }

        private void Load(string strQuery, ref bool bIncludeItemInfo)
        {
            Results rs = null;

            CoICTransactionWarrantyGroup oTWG = null;
            CoICTransactionWarranty oTW = null;

            int lTransInnerlUnqID = 0;

            // Every load replaces the whole group list. Calling any of the load methods discards
            // groups from an earlier load, including groups added through Add.
            bAlreadyLoaded_LoadAllWarranties = false;
            _oTransactionWarrantyGroups.Clear();

			if (Connection.GetResults(strQuery, out rs))
			{
				while (rs.HasMoreRecords())
				{
					// Rows arrive ordered by TransactionWarrantyGroupID, since every query here
					// ends with that ORDER BY. A change of ID therefore starts a new group, and
					// the following rows with the same ID become its warranties. Example: IDs 4,
					// 4, 9 give two groups, the first with two warranties.
					if (lTransInnerlUnqID != rs.FieldValueInt("TransactionWarrantyGroupID"))
					{
						oTWG = CreateTransactionWarrantyGroup();
						lTransInnerlUnqID = rs.FieldValueInt("TransactionWarrantyGroupID");
						// The group reads its columns from the same row that also carries its
						// first warranty, so group and warranty columns must come from one SELECT.
						oTWG.LoadRS(rs, bIncludeItemInfo);
						_oTransactionWarrantyGroups.Add(oTWG);
						oTW = oTWG.CreateTransactionWarranty();
						oTW.LoadRS(rs);
						oTWG.TransactionWarranties.Add(oTW);
					}
					else
					{
						oTW = oTWG.CreateTransactionWarranty();
						oTW.LoadRS(rs);
						oTWG.TransactionWarranties.Add(oTW);
					}
					rs.MoveNext();
				}
			}
			// Runs even when GetResults returned false; the list then stays empty after the Clear
			// above.
			Connection.CloseResults(rs);
		}

        private void Load(string strQuery)
        {
            bool bIncludeItemInfo = false;
            Load(strQuery, ref bIncludeItemInfo);
        }
		#endregion Loading

		#region SQL Strings

		/// <summary>
		/// Columns at the beginning of each warranty tracking group query.
		/// </summary>
		/// <returns>An SQL string of the SELECT clause.</returns>
		private string SQL_Columns(bool bIncludeItemInfo)
		{
			// The query is built as group columns, a comma, warranty columns, then FROM and WHERE,
			// and each part relies on the spaces at its ends.
			string strRetVal = "SELECT ICTransactionWarrantyGroups.TransactionWarrantyGroupID, ";
			strRetVal += "ICTransactionWarrantyGroups.EquipmentID,";
			strRetVal += "ICTransactionWarrantyGroups.ItemID,";
			strRetVal += "ICTransactionWarrantyGroups.SerialNumber,";
			strRetVal += "ICTransactionWarrantyGroups.Quantity,";
			strRetVal += "ICTransactionWarrantyGroups.QuantityUsed,";
			strRetVal += "ICTransactionWarrantyGroups.QuantityVoid,";
			strRetVal += "ICTransactionWarrantyGroups.TransactionTypeID,";
			strRetVal += "ICTransactionWarrantyGroups.TransactionID,";
			strRetVal += "ICTransactionWarrantyGroups.TransactionDetailID,";
			strRetVal += "ICTransactionWarrantyGroups.Reference,";
			strRetVal += "ICTransactionWarrantyGroups.SubReference,";
			strRetVal += "ICTransactionWarrantyGroups.MeterReadingGroupID,";
			strRetVal += "ICTransactionWarrantyGroups.LinkWarrantyGroupID,";
			strRetVal += "ICTransactionWarrantyGroups.CreatorID, ";
			strRetVal += "ICTransactionWarrantyGroups.UpdatorID, ";
			strRetVal += "ICTransactionWarrantyGroups.CreateDate, ";
			// The ICItems columns need the LEFT JOIN that SQL_LoadWarrantiesDefault adds for the
			// same flag, so both must receive the same value.
			if (bIncludeItemInfo == true)
			{
				// Item columns come before LastUpdate so the list still ends without a trailing
				// comma; the caller adds the comma before the warranty columns.
				strRetVal += "ICItems.[Item], ";
				strRetVal += "ICItems.[Description], ";
			}
			strRetVal += "ICTransactionWarrantyGroups.LastUpdate ";

			return strRetVal;
		}
		private string SQL_Columns()
		{
			return SQL_Columns(false);
		}

        /// <summary>
        /// Common code for the warranty SQL strings.
        /// </summary>
        /// <param name="bIncludeUsedAndVoided">Indicates if warranties that are used and voided are to be included or not. True indicates to include
        /// warranties that are used and voided. False indicates to not include warranties that are used and voided.</param>
        /// <returns>The SQL string of common code for the SQL warranty query.</returns>
        private string SQL_LoadWarrantiesDefault(int lEquipmentID, System.DateTime dtTransActionDate, int lItemID,
            bool bIncludeUsedAndVoided, bool bIncludeItemInfo)
        {
            // The inner join yields one row per warranty, and a group without warranties yields no
            // rows at all.
            string strRetVal = "FROM ICTransactionWarrantyGroups INNER JOIN " +
				"ICTransactionWarranties ON ICTransactionWarrantyGroups.TransactionWarrantyGroupID = ICTransactionWarranties.TransactionWarrantyGroupID ";
			if (bIncludeItemInfo == true)
			{
				// The left join keeps groups that have no item row, such as equipment-only groups
				// whose ItemID is null.
				strRetVal += "LEFT JOIN ICItems ON ICTransactionWarrantyGroups.ItemID = ICItems.ItemID ";
			}
            
            // If its all items, lets not discriminate based on item.
			if (bIncludeUsedAndVoided)
			{
				// Include warranties without quantities available. This is a SQL query for reporting.
				strRetVal = strRetVal + " WHERE ICTransactionWarrantyGroups.EquipmentID = " + lEquipmentID.ToString();
			}
			else
			{
                // Only groups with quantity left are loaded. Example: Quantity 10, QuantityUsed 7
                // and QuantityVoid 2 leave 1, so the group is loaded; 8 used and 2 void leave 0,
                // so it is skipped. Inactive warranties are filtered only in this branch.
                strRetVal = strRetVal + " WHERE (Quantity - (QuantityUsed + QuantityVoid)) > 0 AND ICTransactionWarrantyGroups.EquipmentID = " + lEquipmentID.ToString();
                // Exclude inactive warranties
                strRetVal += " AND ICTransactionWarranties.Active = 1 ";
            }
            // 0 selects only equipment-level groups with a null ItemID, and a positive ID selects
            // that item. A negative ID, such as the -1 used by
            // SQL_AllEquipmentWarrantiesByTransactionDate, adds no item filter.
            if (lItemID == 0)
            {
                // Only search for equipment warranties.
                strRetVal += " AND ItemID IS NULL ";
            }
            else if (lItemID > 0)
            {
                // Change the SQL statement to included only the ItemID that we need
				strRetVal = strRetVal + " AND ItemID = " + lItemID.ToString();
            }
			// A warranty is kept when it ends on or after the transaction date, or has no end
			// date.
			strRetVal = strRetVal + " AND (WarrantyEndDate >= " + 
				Basic.SQLQuotedDateString(dtTransActionDate) + " OR WarrantyEndDate IS NULL) ";

			return strRetVal;
        }

        private string SQL_LoadWarrantiesDefault(int lEquipmentID, System.DateTime dtTransActionDate, int lItemID,
            bool bIncludeUsedAndVoided)
        { return SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, lItemID, bIncludeUsedAndVoided, false); }
                
        private string SQL_LoadWarrantiesDefault(int lEquipmentID, System.DateTime dtTransActionDate, int lItemID)
        { return SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, lItemID, false, false); }

        private string SQL_LoadWarrantiesDefault(int lEquipmentID, System.DateTime dtTransActionDate)
        { return SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, 0, false, false); }

        /// <summary>
        /// SQL string to load equipment and parts warranties.
        /// </summary>
        /// <param name="lEquipmentID">The equipment id to load the warranties of.</param>
        /// <param name="dtTransActionDate">The date of the warranties. This will load warranties that have this day as the active date, and it is non-inclusive
        /// as to the expiration.</param>
        ///<param name="bIncludeUsedAndVoided">Includes used and voided warranty tracking entries.</param>
        /// <returns>The SQL string to load the warranties by the date and equipment passed.</returns>
        public string SQL_AllEquipmentWarrantiesByTransactionDate(int lEquipmentID, System.DateTime dtTransActionDate,
            ref bool bIncludeUsedAndVoided, ref bool bIncludeItemInfo)
        {
			// -1 turns off item filtering, so both equipment and item warranties are loaded.
			return SQL_Columns(bIncludeItemInfo) + "," + SQL_Warranty_Columns() + SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, -1, bIncludeUsedAndVoided, bIncludeItemInfo) + " ORDER BY ICTransactionWarrantyGroups.TransactionWarrantyGroupID ";
        }

        public string SQL_AllEquipmentWarrantiesByTransactionDate(int lEquipmentID, System.DateTime dtTransActionDate,
            ref bool bIncludeUsedAndVoided)
        {
            bool bNoIncludeItemInfo = false;
            return SQL_AllEquipmentWarrantiesByTransactionDate(lEquipmentID, dtTransActionDate, ref bIncludeUsedAndVoided, ref bNoIncludeItemInfo);
        }

        public string SQL_AllEquipmentWarrantiesByTransactionDate(int lEquipmentID, System.DateTime dtTransActionDate)
        {
            bool bNoIncludeItemInfo = false;
            bool bNoIncludeUsedAndVoided = false;
            return SQL_AllEquipmentWarrantiesByTransactionDate(lEquipmentID, dtTransActionDate, ref bNoIncludeUsedAndVoided, ref bNoIncludeItemInfo);
        }

        ///<summary>SQL string to load warranty tracking groups from the database.</summary>
		///<param name="lEquipmentID">The equipment for which you want to pull the warranty tracking groups.</param>
		///<param name="dtTransActionDate">The date the warranty group is applicable to. If expired the group 
		/// does not apply.</param>.
		///<returns>The SQL string.</returns>
		public string SQL_EquipmentOnlyWarrantiesByTransactionDate(int lEquipmentID, System.DateTime dtTransActionDate)
		{
			string strRetVal = SQL_Columns() + "," + SQL_Warranty_Columns() + SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, 0) + " ORDER BY ICTransactionWarrantyGroups.TransactionWarrantyGroupID ";
			return strRetVal;
		}

		public string SQL_ItemWarrantiesByTransactionDate(int lEquipmentID, System.DateTime dtTransActionDate, int lItemID)
		{
			string strRetVal = SQL_Columns() + "," + SQL_Warranty_Columns() + SQL_LoadWarrantiesDefault(lEquipmentID, dtTransActionDate, lItemID) + " ORDER BY ICTransactionWarrantyGroups.TransactionWarrantyGroupID ";
			return strRetVal;
		}

		private string SQL_Warranty_Columns()
		{
			// The trailing space after Active separates this list from the FROM clause that
			// follows.
			string strRetVal = "ICTransactionWarranties.TransactionWarrantyID, ";
			strRetVal += "ICTransactionWarranties.WarrantyCodeID, ";
			strRetVal += "ICTransactionWarranties.ItemWarrantyTypeID, ";
			strRetVal += "ICTransactionWarranties.WarrantyTypeID, ";
			strRetVal += "ICTransactionWarranties.UserWarrantyNotice, ";
			strRetVal += "ICTransactionWarranties.WarrantyMeterTypeID, ";
			strRetVal += "ICTransactionWarranties.PartEndDate, ";
			strRetVal += "ICTransactionWarranties.PartEndMeter, ";
			strRetVal += "ICTransactionWarranties.LaborEndDate, ";
			strRetVal += "ICTransactionWarranties.LaborEndMeter, ";
			strRetVal += "ICTransactionWarranties.WarrantyEndDate, ";
			strRetVal += "ICTransactionWarranties.WarrantyEndMeter, ";
			strRetVal += "ICTransactionWarranties.ExpiringMeterReadingGroupID, ";
			strRetVal += "ICTransactionWarranties.MostRecentActual, ";
			strRetVal += "ICTransactionWarranties.Active ";
			return strRetVal;
		}
		#endregion SQL Strings


		#endregion Functions
	}
	#endregion CoSCEquipmentWarranties.cs

}
