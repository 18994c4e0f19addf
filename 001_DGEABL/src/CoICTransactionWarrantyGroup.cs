/*
 * Holds one row of ICTransactionWarrantyGroups, its child transaction warranties and its
 * voided-warranty records, and saves them inside one database transaction. A typical caller runs
 * Init with the transaction date and type, may supply a meter reading group, and calls
 * LoadItemWarranties to build children from an item's warranty codes. It then calls
 * CanTrackWarranties to validate meter setup and finally Save. Save writes or deletes the group
 * row first, so the children can receive its ID, and then saves children and dirty voids. Property
 * setters latch a dirty flag, and IsDirty also counts the children; Save skips all work when
 * nothing is dirty.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoICTransactionWarrantyGroup_NET.CoICTransactionWarrantyGroup")]
	public class CoICTransactionWarrantyGroup : ICoCollectable
	{
		//Consts
		private const string ME_NAME = "CoICTransactionWarrantyGroup";
		#region Private Variables

		//Properties Members
		private int _lTransactionWarrantyGroupID;
		private int _lEquipmentID;
		private int _lItemID;
		private string _sItemText = string.Empty;
		private string _sItemDescription =string.Empty;
		private string _sEquipmentNumber = string.Empty;
		private string _sSerialNumber = string.Empty;
		private int _lQuantity;
		private int _lQuantityUsed;
		private int _lQuantityVoid;
		private int _lTransactionTypeID;
		private int _lTransactionID;
		private int _lTransactionDetailID;
		private string _sReference = string.Empty;
		private string _sSubReference = string.Empty;
		private int _lMeterReadingGroupID;
		private int _lLinkWarrantyGroupID;
		/// <summary>
		/// Creator and updater IDs and the two timestamps are filled by LoadRS and cleared by
		/// InitializeValues. Save never writes them back; it writes Common.AppUserName and
		/// GETDATE() instead.
		/// </summary>
		private string _sCreatorID = string.Empty;
		private string _sUpdatorID = string.Empty;
		private DateTime _dtCreateDate = Basic.DateNull;
		private DateTime _dtLastUpdate = Basic.DateNull;
        /// <summary>
        /// Latched by every tracked setter: it becomes true on a real change and stays true until
        /// LoadRS, Load or ResetIsDirtyFlag clears it.
        /// </summary>
        private bool _bIsDirty;
        /// <summary>
        /// Set only through Init. LoadItemWarranties adds warranty periods to this date to get
        /// calendar end dates, so Init must run before it.
        /// </summary>
        private DateTime _dtTransactionDate = Basic.DateNull;
			
		//Other memebers
		private CoICItemWarranties _oICItemWarranties;
		private CoICTransactionWarranties _oTransactionWarranties;
        /// <summary>
        /// Backing store for the lazily created _oTransactionWarrantyVoids property. Dispose checks
        /// this field directly so that it does not create an empty collection just to dispose it.
        /// </summary>
        private CoCollection<CoICTransactionWarrantyVoid> _m_oTransactionWarrantyVoids;
        private bool _bPartCoverage;
        private bool _bLaborCoverage;
        private bool _bPartUsageCoverage;
        private bool _bLaborUsageCoverage;
        private int _lWarrantyMeterTypeID;
        /// <summary>
        /// Set by CanTrackWarranties. While true, Save returns 0 and writes nothing.
        /// </summary>
        private bool _bInvalidMeterConfiguration;
        private string _sInvalidConfigurationNotes = string.Empty;
        private CoMTMeterReadingGroup _oMeterReadingGroup;
        private CoMTMeterReading _oMTMeterReading;
        private CoSCEquipmentWarranties _oParent;
        /// <summary>
        /// Caches the result of CanTrackWarranties. INITIALIZED (-1) means the checks have not run
        /// since the last ResetChecks, and the other two values return the stored verdict without
        /// checking again.
        /// </summary>
        private enum enumConfigurationRequirementCheck { WARRANTY_CONFIGURATION_CHECKS_INITIALIZED = -1, WARRANTY_CONFIGURATION_CHECKS_PASSED = 1, WARRANTY_CONFIGURATION_CHECKS_FAILED = 0 };

        /// <summary>
        /// Chooses what Save writes. Value 1 writes the group row, its children and voids. Value 2
        /// saves only selected new children, keyed by the caller's transaction and detail IDs.
        /// Value 3 makes Save open and commit a transaction without writing anything itself.
        /// </summary>
        public enum enumWarrantySaveLocation { WARRANTY_SAVELOCATION_ICTRANSACTIONWARRANTIES = 1, WARRANTY_SAVELOCATION_SCREPORTMATERIALWARRANTIES = 2, WARRANTY_SAVELOCATION_SOORDERDETAILWARRANTIES = 3 };

        private enumConfigurationRequirementCheck _eConfigurationRequirements;
        /// <summary>
        /// Only ProcessMeterReadingGroup reads this flag, for equipment manufacturer warranties on
        /// item-less groups. It is not dirty-tracked and InitializeValues does not reset it.
        /// </summary>
        private bool _bStartEquipmentManufactureWarrantiesAtZeroMeter;
		/// <summary>
		/// Plain storage: it is not dirty-tracked, not reset by InitializeValues, and neither
		/// loaded nor saved by this class.
		/// </summary>
		private int _lTransactionOriginalDetailID;

        #endregion

        #region Transaction Warranty Collection Handling

        /// <summary>
        /// Creates an empty collection the first time it is read, so callers such as
        /// VoidedWarranties never see null, even after Dispose has cleared the backing field.
        /// </summary>
        private CoCollection<CoICTransactionWarrantyVoid> _oTransactionWarrantyVoids
        {
            get
            {
                if(_m_oTransactionWarrantyVoids == null)
                {
                    _m_oTransactionWarrantyVoids = new CoCollection<CoICTransactionWarrantyVoid>();
                }
                return _m_oTransactionWarrantyVoids;
            }
            set
            {
                _m_oTransactionWarrantyVoids = value;
            }
        }

        /// <summary>
        /// Forwards the state call to both child collections in the same order as CommitState and
        /// RollbackState, so warranties and voids are snapshotted and restored together.
        /// _oTransactionWarranties must be non-null, which holds from construction until Dispose.
        /// </summary>
        public void BeginStateRef()
        {
            _oTransactionWarranties.BeginStateRef();
            _oTransactionWarrantyVoids.BeginStateRef();
        }
        public void CommitState()
        {
            _oTransactionWarranties.CommitState();
            _oTransactionWarrantyVoids.CommitState();
        }
        public void RollbackState()
        {
            _oTransactionWarranties.RollbackState();
            _oTransactionWarrantyVoids.RollbackState();
        }
        #endregion

        #region Properties

        public int ID
        {
            get { return TransactionWarrantyGroupID; }
        }

        /// <summary>
        /// Every tracked setter follows the same pattern: the dirty flag is ORed with "value
        /// changed". Assigning the same value leaves the flag as it was, and a change can set it
        /// but never clear it.
        /// </summary>
        public int TransactionWarrantyGroupID
		{
			get{return _lTransactionWarrantyGroupID;}
			set
			{
                _bIsDirty = (_lTransactionWarrantyGroupID != value) || _bIsDirty;
				_lTransactionWarrantyGroupID = value;
			}
		}

		public int EquipmentID
		{
			get{return _lEquipmentID;}
			set
			{
                _bIsDirty = (_lEquipmentID != value) || _bIsDirty;
				_lEquipmentID = value;
			}
		}

		public int ItemID
		{
			get{return _lItemID;}
			set
			{
                _bIsDirty = (_lItemID != value) || _bIsDirty;
				_lItemID = value;
			}
		}

		public string ItemText
		{
			get{return _sItemText;}
			set
			{
                _bIsDirty = (_sItemText != value) || _bIsDirty;
				_sItemText = value;
			}
		}

		public string ItemDescription
		{
			get{return _sItemDescription;}
			set
			{
                _bIsDirty = (_sItemDescription != value) || _bIsDirty;
				_sItemDescription = value;
			}
		}

		public string EquipmentNumber
		{
			get{return _sEquipmentNumber;}
			set
			{
                _bIsDirty = (_sEquipmentNumber != value) || _bIsDirty;
				_sEquipmentNumber = value;
			}
		}

		public string SerialNumber
		{
			get{return _sSerialNumber;}
			set
			{
                _bIsDirty = (_sSerialNumber != value) || _bIsDirty;
				_sSerialNumber = value;
			}
		}

		public int Quantity
		{
			get{return _lQuantity;}
			set
			{
                _bIsDirty = (_lQuantity != value) || _bIsDirty;
				_lQuantity = value;
			}
		}

		public int QuantityUsed
		{
			get{return _lQuantityUsed;}
			set
			{
                _bIsDirty = (_lQuantityUsed != value) || _bIsDirty;
				_lQuantityUsed = value;
			}
		}

		public int QuantityVoid
		{
			get{return _lQuantityVoid;}
			set
			{
                _bIsDirty = (_lQuantityVoid != value) || _bIsDirty;
				_lQuantityVoid = value;
			}
		}

		public int QuantityAvaliable
		{
            // Derived and not stored or clamped. For example, Quantity 10, QuantityUsed 3 and
            // QuantityVoid 2 give 5. If used plus void exceeds the quantity, the result is
            // negative.
            get { return _lQuantity - _lQuantityUsed - _lQuantityVoid; }
		}

		public int TransactionTypeID
		{
			get{return _lTransactionTypeID;}
			set
			{
                _bIsDirty = (_lTransactionTypeID != value) || _bIsDirty;
				_lTransactionTypeID = value;
			}
		}

		public int TransactionID
		{
			get{return _lTransactionID;}
			set
			{
                _bIsDirty = (_lTransactionID != value) || _bIsDirty;
				_lTransactionID = value;
			}
		}

		public int TransactionDetailID
		{
			get{return _lTransactionDetailID;}
			set
			{
                _bIsDirty = (_lTransactionDetailID != value) || _bIsDirty;
				_lTransactionDetailID = value;
			}
		}

		public string Reference
		{
			get{return _sReference;}
			set
			{
                _bIsDirty = (_sReference != value) || _bIsDirty;
				_sReference = value;
			}
		}

		public string SubReference
		{
			get{return _sSubReference;}
			set
			{
                _bIsDirty = (_sSubReference != value) || _bIsDirty;
				_sSubReference = value;
			}
		}

		public int MeterReadingGroupID
		{
			get{return _lMeterReadingGroupID;}
			set
			{
                _bIsDirty = (_lMeterReadingGroupID != value) || _bIsDirty;
				_lMeterReadingGroupID = value;
			}
		}

		public int LinkWarrantyGroupID
		{
			get{return _lLinkWarrantyGroupID;}
			set
			{
                _bIsDirty = (_lLinkWarrantyGroupID != value) || _bIsDirty;
				_lLinkWarrantyGroupID = value;
			}
		}

		public bool StartEquipmentManufactureWarrantiesAtZeroMeter
		{
			get{return _bStartEquipmentManufactureWarrantiesAtZeroMeter;}
			set{_bStartEquipmentManufactureWarrantiesAtZeroMeter = value;}
		}

        public DateTime TransactionDate
        {
            get {return _dtTransactionDate;}
        }

        /// <summary>
        /// True when the group's own flag is set or any child warranty reports dirty.
        /// Voided-warranty records are not consulted, so changes that exist only in voids do not
        /// make Save run.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool IsDirtyFlag = false;
                IsDirtyFlag = _bIsDirty;
                //Any child dirty
                if (IsDirtyFlag == false)
                {
                    // The loop runs only while the group flag is false. Once the OR becomes true,
                    // later children cannot change the result.
                    for (int x = 0;x < _oTransactionWarranties.Count;x++)
                    {
                        IsDirtyFlag = IsDirtyFlag || _oTransactionWarranties[x].IsDirty;
                    }
                } 
                
                return IsDirtyFlag;
            }
        }

		public int TransactionOriginalDetailID
		{
			get{return _lTransactionOriginalDetailID;}
			set{_lTransactionOriginalDetailID = value;}
		}
        #endregion

        #region Other Properties
        public CoSCEquipmentWarranties Parent
        {
            get { return _oParent; }
            set { _oParent = value; }
        }

        public CoMTMeterReadingGroup MeterReadingGroup
        {
            get { return _oMeterReadingGroup; }
            set 
            {
                // Replacing the group invalidates the cached configuration verdict and the group
                // note, so the next CanTrackWarranties call re-evaluates the meters against the
                // new readings.
                _oMeterReadingGroup = value;
                ResetChecks();
            }
        }
        public bool PartCoverage
        {
            get { return _bPartCoverage; }
            // OR-latch: once a true value arrives, later false assignments are ignored. Only
            // InitializeValues or LoadItemWarranties resets the flag. The other three coverage
            // setters work the same way.
            set { _bPartCoverage = (value || _bPartCoverage); }
        }
        public bool LaborCoverage
        {
            get { return _bLaborCoverage; }
            set { _bLaborCoverage = (value || _bLaborCoverage); }
        }
        public bool Expired
        {
            get
            {
                // True only when both latched flags, part coverage and labor coverage, are set.
                return (_bPartCoverage && _bLaborCoverage);
            }
        }

        public bool PartUsageCoverage
        {
            get { return _bPartUsageCoverage; }
            set
            {
                _bPartUsageCoverage = (value || _bPartUsageCoverage);
            }
        }
        public bool LaborUsageCoverage
        {
            get { return _bLaborUsageCoverage; }
            set { _bLaborUsageCoverage = (value || _bLaborUsageCoverage); }
        }

        public CoMTMeterReading MeterReading
        {
            get { return _oMTMeterReading; }
            set { _oMTMeterReading = value; }
        }

        /// <summary>
        /// Collapses the meter types reported for the children into one value. -1 means none yet, 0
        /// means the types differ, and any other value is the type they all share.
        /// </summary>
        public int WarrantyMeterTypeID
        {
            get { return _lWarrantyMeterTypeID; }
            set
            {
                // The first assignment after a reset is taken as is. For example, starting at -1,
                // setting 5 gives 5, setting 5 again keeps 5, setting 7 gives 0, and every later
                // value keeps 0.
                if(_lWarrantyMeterTypeID == -1)//No meter type yet
                {
                    _lWarrantyMeterTypeID = value;
                }
                else if(_lWarrantyMeterTypeID != value)
                {
                    //Child have been configured differently
                    _lWarrantyMeterTypeID = 0;
                }
            }
        }
        public bool WarrantiesExpireByUsage
        {
            get { return (_bLaborUsageCoverage || _bPartUsageCoverage); }
        }

        /// <summary>
        /// False only for the mixed-types value 0. The unset value -1 counts as one meter type
        /// here.
        /// </summary>
        private bool ChildrenExpireByOneMeterType
        {
            get
            {
                if (_lWarrantyMeterTypeID == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool InvalidMeterConfiguration
        {
            get { return _bInvalidMeterConfiguration; }
            set { _bInvalidMeterConfiguration = value; }
        }

        public string InvalidConfigurationNotes
        {
            // Starts from the group's own note and appends each child's non-empty note on a new
            // line. If the text so far is empty, the child's note starts it instead, so no leading
            // line break appears. For example, a group note "" and child notes "A", "", "B"
            // produce "A\r\nB".
            get 
            { 
                string sNote = string.Empty;
                StringBuilder sbNote = new StringBuilder();
                sbNote.Append(_sInvalidConfigurationNotes);
                for (int x = 0;x < _oTransactionWarranties.Count;x++)
                {
                    sNote = _oTransactionWarranties[x].InvalidConfigurationNotes;
                    if(sNote.Length !=0)
                    {
                        if (sbNote.ToString().Length == 0)
                        {
                            sbNote = new StringBuilder(sNote);
                        }
                        else
                        {
                            sbNote.Append("\r\n" + sNote);
                        }
                    }
                }

                return sbNote.ToString(); 
            }
        }

        /// <summary>
        /// Lazily creates the collection and sets this group as its parent, so reading the property
        /// after Dispose returns a new empty collection instead of null.
        /// </summary>
        public CoICTransactionWarranties TransactionWarranties
        {
            get
            {
                if(_oTransactionWarranties == null)
                {
                    _oTransactionWarranties = new CoICTransactionWarranties();
                    _oTransactionWarranties.ParentGroup = this;
                }
                return _oTransactionWarranties; 
            }
        }

        public CoCollection<CoICTransactionWarrantyVoid> VoidedWarranties
        {
            get{return _oTransactionWarrantyVoids;}
        }
        #endregion
        #region Create Methods
        /// <summary>
        /// Clears the group flag and each child's flag. Voided-warranty records keep their own
        /// dirty state.
        /// </summary>
        public void ResetIsDirtyFlag()
        {
            _bIsDirty = false;
            for (int x = 0;x < _oTransactionWarranties.Count;x++)
            {
                _oTransactionWarranties[x].ResetIsDirtyFlag();
            }
        }

        /// <summary>
        /// Only sets ParentGroup and does not add the new warranty to TransactionWarranties. The
        /// caller must add it so that Save and IsDirty see it.
        /// </summary>
        public CoICTransactionWarranty CreateTransactionWarranty()
        {
            CoICTransactionWarranty vRetVal = null;
            vRetVal = new CoICTransactionWarranty();
            vRetVal.ParentGroup = this;
            return vRetVal;
        }

        public CoICTransactionWarrantyVoid CreateTransactionWarrantyVoid()
        {
            return (new CoICTransactionWarrantyVoid());
        }
        #endregion


        /// <summary>
        /// Returns the configuration verdict to "not yet checked" and clears the group-level note.
        /// Child notes are left alone, so InvalidConfigurationNotes can still show them.
        /// </summary>
        private void ResetChecks()
        {
            _eConfigurationRequirements = enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_INITIALIZED;
            _sInvalidConfigurationNotes = "";
        }

        /// <summary>
        /// Replaces the group note rather than appending to it. Type 1 and type 2
        /// (InvalidConfigurationNoteType.Source) select the two messages; any other value leaves
        /// the current note unchanged.
        /// </summary>
        public void AddInvalidConfigurationNote(int lType)
        {
            switch (lType)
            {
                case 1://Equipment lookup failed
                    _sInvalidConfigurationNotes = "Unable to find a valid equipment to add warranties to.";
                    break;

                case 2://Config error
                    _sInvalidConfigurationNotes = "Equipment history tracking is not enabled for this equipment.";
                    break;

                default:
                    break;

            } 
        }

        /// <summary>
        /// InitializeValues runs first because it detaches from the parent and rebuilds the child
        /// collections. The three fields are then set directly, which neither marks the group dirty
        /// nor calls ResetChecks a second time.
        /// </summary>
        public void Init(DateTime dtTransActionDate, int lTransActionTypeID, CoMTMeterReadingGroup oMeterReadingGroup)
        {
            InitializeValues();    
            
            _dtTransactionDate = dtTransActionDate;
            _lTransactionTypeID = lTransActionTypeID;
            _oMeterReadingGroup = oMeterReadingGroup;
        }

        public void Init(DateTime dtTransActionDate, int lTransActionTypeID)
        {
            Init(dtTransActionDate,lTransActionTypeID,null);
        }

        /// <summary>
        /// The new instance starts with empty child collections from its constructor, so Assign's
        /// appending loop leaves the clone with exactly the source's children.
        /// </summary>
        public CoICTransactionWarrantyGroup Clone()
        {
            CoICTransactionWarrantyGroup vRetVal = null;
            vRetVal = new CoICTransactionWarrantyGroup();
            vRetVal.Assign(this);
            return vRetVal;
        }

        /// <summary>
        /// Identity is by saved ID only. Two groups match when their IDs are equal and positive, so
        /// unsaved groups (ID 0) never equal anything, including themselves. oRVal must not be
        /// null.
        /// </summary>
        public bool Equal(CoICTransactionWarrantyGroup  oRVal)
        {
            bool bRetVal = false;

            //Do the comparison
            bRetVal = false;
            if (oRVal.TransactionWarrantyGroupID == _lTransactionWarrantyGroupID)
            {
                if (_lTransactionWarrantyGroupID > 0)
                {
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

		/// <summary>
		/// Copies the persisted fields but not item text, description, equipment number, dirty
		/// flag, meter group or coverage flags. Copies of the source's children are appended to the
		/// current list without clearing it first.
		/// </summary>
		public void Assign(CoICTransactionWarrantyGroup  oRVal)
		{
			CoICTransactionWarranty oWarranty = null;

			_lTransactionWarrantyGroupID = oRVal.TransactionWarrantyGroupID;
			_lEquipmentID = oRVal.EquipmentID;
			_lItemID = oRVal.ItemID;
			_sSerialNumber = oRVal.SerialNumber;
			_lQuantity = oRVal.Quantity;
			_lQuantityUsed = oRVal.QuantityUsed;
			_lQuantityVoid = oRVal.QuantityVoid;
			_lTransactionTypeID = oRVal.TransactionTypeID;
			_lTransactionID = oRVal.TransactionID;
			_lTransactionDetailID = oRVal.TransactionDetailID;
			_sReference = oRVal.Reference;
			_sSubReference = oRVal.SubReference;
			_lMeterReadingGroupID = oRVal.MeterReadingGroupID;
			_lLinkWarrantyGroupID = oRVal.LinkWarrantyGroupID;


			_oTransactionWarranties.ParentGroup = this;
			for (int x=0; x < oRVal.TransactionWarranties.Count; x++) 
            {
                // Each child is created through the collection and then filled by Assign, so it
                // belongs to this group and is not shared with the source.
                oWarranty = _oTransactionWarranties.CreateTransactionWarranty();
				oWarranty.Assign(oRVal.TransactionWarranties[x]);
				_oTransactionWarranties.Add(oWarranty);
			}
		}

		#region Constructors/Destructors
		public CoICTransactionWarrantyGroup()
		{
			InitializeValues();
		}

        ~CoICTransactionWarrantyGroup()
		{
			
		}

		#endregion

		#region Methods

        /// <summary>
        /// Disposes the item-warranty collection, the child warranties and each void, then drops
        /// the references. After this call, BeginStateRef, CommitState, RollbackState, IsDirty and
        /// Save would dereference a null child collection and throw.
        /// </summary>
        public void Dispose()
		{
			if (_oICItemWarranties != null)
			{
				_oICItemWarranties.Dispose();
				_oICItemWarranties = null;
			}
			
			if (_oTransactionWarranties != null)
			{
				_oTransactionWarranties.Dispose();
				_oTransactionWarranties = null;
			}

            if (_m_oTransactionWarrantyVoids != null)
            {
                for (int x = 0;x < _oTransactionWarrantyVoids.Count;x++)
                {
                    _oTransactionWarrantyVoids[x].Dispose();
                }
                _m_oTransactionWarrantyVoids = null;
            }
		}


        /// <summary>
        /// Resets the group to an empty, unsaved state. If a parent equipment-warranty collection
        /// is attached, the group is first removed from it through
        /// InteralRemoveTransactionWarrantyGroup and unlinked. The
        /// StartEquipmentManufactureWarrantiesAtZeroMeter flag and the original detail ID are not
        /// reset.
        /// </summary>
        public void InitializeValues()
        {
            if (_oParent != null)
            {
                _oParent.InteralRemoveTransactionWarrantyGroup(this);
                _oParent = null;
            }

            _lTransactionWarrantyGroupID = 0;
            _lEquipmentID = 0;
            _lItemID = 0;
            _sItemText = "";
            _sItemDescription = "";
            _sSerialNumber = "";
            _sEquipmentNumber = "";
            _lQuantity = 0;
            _lQuantityUsed = 0;
            _lQuantityVoid = 0;
            _lTransactionTypeID = 0;
            _lTransactionID = 0;
            _lTransactionDetailID = 0;
            _sReference = "";
            _sSubReference = "";
            _lMeterReadingGroupID = 0;
            _lLinkWarrantyGroupID = 0;
            _sCreatorID = "";
            _sUpdatorID = "";
            _dtCreateDate = Basic.DateNull;
            _dtLastUpdate = Basic.DateNull;
            _bPartCoverage = false;
            _bLaborCoverage = false;
            _bPartUsageCoverage = false;
            _bLaborUsageCoverage = false;
            // -1 marks "no child meter type seen yet", which the WarrantyMeterTypeID setter
            // depends on to accept the first value.
            _lWarrantyMeterTypeID = -1;

            // Clearing the verdict here means CanTrackWarranties checks again after every reset.
            ResetChecks();

            // New collections replace the old ones without disposing them. The warranties list
            // gets this group as its parent again, so children created through it link back
            // correctly.
            _oICItemWarranties = new CoICItemWarranties();
            _oTransactionWarranties = new CoICTransactionWarranties();
            _oTransactionWarranties.ParentGroup = this;
            _oTransactionWarrantyVoids = new CoCollection<CoICTransactionWarrantyVoid>();
            return;
        }

        /// <summary>
        /// Appends a void record for each row with this group's ID. Earlier entries are not cleared
        /// first, so calling this twice duplicates them. The group ID must already be set, for
        /// example by Load.
        /// </summary>
        public void LoadWarrantyVoids()
        {

            string sSQL = string.Empty;
            Results oRs = null;
            CoICTransactionWarrantyVoid oVoid = null;

            //First get the info from the database


            sSQL = "SELECT * FROM ICTransactionWarrantyVoids WHERE TransactionWarrantyGroupID = " + _lTransactionWarrantyGroupID.ToString();

            if (Connection.GetResults(sSQL, out oRs))
            {
                while (oRs.HasMoreRecords())
                {
                    oVoid = CreateTransactionWarrantyVoid();
                    oVoid.LoadRS(oRs);

                    _oTransactionWarrantyVoids.Add(oVoid);

                    oRs.MoveNext();
                }

            }

			// Runs whether or not the query succeeded, so the result set is always closed.
			Connection.CloseResults(oRs);


        }

        /// <summary>
        /// Fills the group fields from the current record without reading the child tables. The
        /// Item and Description columns are read only when bIncludeItemInfo is true, so a caller
        /// passing true must select them. The dirty flag is cleared and the method always returns
        /// true.
        /// </summary>
        public bool LoadRS(Results oRs, bool bIncludeItemInfo)
        {
            _lTransactionWarrantyGroupID = oRs.FieldValueInt("TransactionWarrantyGroupID");
            _lEquipmentID = oRs.NZFieldValueInt("EquipmentID");
            _lItemID = oRs.NZFieldValueInt("ItemID");
            _sSerialNumber = oRs.NZFieldValueString("SerialNumber");
            _lQuantity = oRs.FieldValueInt("Quantity");
            _lQuantityUsed = oRs.FieldValueInt("QuantityUsed");
            _lQuantityVoid = oRs.FieldValueInt("QuantityVoid");
            _lTransactionTypeID = oRs.NZFieldValueInt("TransactionTypeID");
            _lTransactionID = oRs.NZFieldValueInt("TransactionID");
            _lTransactionDetailID = oRs.NZFieldValueInt("TransactionDetailID");
            _sReference = oRs.NZFieldValueString("Reference");
            _sSubReference = oRs.NZFieldValueString("SubReference");
            _lMeterReadingGroupID = oRs.NZFieldValueInt("MeterReadingGroupID");
            _lLinkWarrantyGroupID = oRs.NZFieldValueInt("LinkWarrantyGroupID");
            _sCreatorID = oRs.FieldValueString("CreatorID");
            _sUpdatorID = oRs.FieldValueString("UpdatorID");
            _dtCreateDate = oRs.FieldValueDateTime("CreateDate");
            _dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");

            if (bIncludeItemInfo)
            {
                _sItemText = oRs.NZFieldValueString("Item");
                _sItemDescription = oRs.NZFieldValueString("Description");
            }   
            
            _bIsDirty = false;

            return true;
        }

        public bool LoadRS(Results oRs)
        {
            return LoadRS(oRs,false);
        }

		/// <summary>
		/// An ID below 1 or a failed query resets the group and returns false. A successful query
		/// loads the row through LoadRS without item text. In every case the dirty flag ends false
		/// and the result set is closed.
		/// </summary>
		public bool Load(int lID)
		{
			bool bRetVal = false;
			string sSQL = string.Empty;
			Results oRs = null;

			if(lID < 1)
			{
                InitializeValues();
            
			}
			else
			{

				//First get the info from the database
				sSQL = "SELECT * FROM ICTransactionWarrantyGroups WHERE TransactionWarrantyGroupID = " + lID.ToString();

                if (Connection.GetResults(sSQL, out oRs))
                {
                    bRetVal = LoadRS(oRs);
                }
                else
                {
                    InitializeValues();
                }


			}

            _bIsDirty = false;

			Connection.CloseResults(oRs);
			return bRetVal;
		}

        /// <summary>
        /// Counts the children flagged Deleted and returns true when that count equals the
        /// collection size. With no children, 0 equals 0 and the result is true.
        /// </summary>
        private bool ChildrenDeleted()
        {
            int lDeleteChildCount = 0;

            for (int x = 0;x < _oTransactionWarranties.Count;x++)
            {
                if (_oTransactionWarranties[x].Deleted)
                {
                    lDeleteChildCount = lDeleteChildCount + 1;
                }
            }

            if (lDeleteChildCount == _oTransactionWarranties.Count)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <returns>0 = Failed, > 0 if Save to InTransactionWarrantyGroups</returns>
        public int Save(enumWarrantySaveLocation eSaveLocation, ref int lTransactionID, ref int lTransactionDetailID)
		{
			// Every early exit and every path other than a successful insert or update of the
			// group row returns this initial 0.
			int lRetValue = 0;
            bool bIsNew = false;
			bool bUseTrans = false;
			SQLStatement oStmt = new SQLStatement();
            bool bWarrantiesDeleted = false;
			
			try
			{
                bIsNew = false;
                // Nothing changed in the group or its children, so no transaction is opened.
                if (!IsDirty)
                {
                    return lRetValue;
                }
                            
                // Computed before the meter configuration check so that both deciding values are
                // known before anything is written.
                bWarrantiesDeleted = ChildrenDeleted();

				if (_bInvalidMeterConfiguration)
				{
					return lRetValue;
				}

				if (eSaveLocation == enumWarrantySaveLocation.WARRANTY_SAVELOCATION_ICTRANSACTIONWARRANTIES)
				{
					
                
					//Init Stmt
                    oStmt.Reset("ICTransactionWarrantyGroups");

                    // Column values are added only when the row will be inserted or updated. The
                    // delete path reuses the same statement with only a WHERE clause.
                    if (!bWarrantiesDeleted)
                    {
                        //Add values
                        oStmt.addZNInt("EquipmentID", _lEquipmentID);
                        oStmt.addZNInt("ItemID", _lItemID);
                        oStmt.addZNString("SerialNumber", _sSerialNumber);
                        oStmt.addInt("Quantity", _lQuantity);
                        oStmt.addInt("QuantityUsed", _lQuantityUsed);
                        oStmt.addInt("QuantityVoid", _lQuantityVoid);
                        oStmt.addZNInt("TransactionTypeID", _lTransactionTypeID);
                        oStmt.addZNInt("TransactionID", _lTransactionID);
                        oStmt.addZNInt("TransactionDetailID", _lTransactionDetailID);
                        oStmt.addZNString("Reference", _sReference);
                        oStmt.addZNString("SubReference", _sSubReference);
                        // A supplied meter reading group's ID takes precedence over the stored
                        // MeterReadingGroupID.
                        if (_oMeterReadingGroup != null)
                        {
                            _lMeterReadingGroupID = _oMeterReadingGroup.ID;
                        }
                        oStmt.addZNInt("MeterReadingGroupID", _lMeterReadingGroupID);
                        oStmt.addZNInt("LinkWarrantyGroupID", _lLinkWarrantyGroupID);
                        oStmt.addString("UpdatorID", Common.AppUserName);			
                        oStmt.addPreparedString("LastUpdate", "GETDATE()");
                    }
                    //Start the transaction
                    Connection.BeginTrans(ME_NAME + "_Save", ref bUseTrans);

                    // All children are marked deleted. Each child is saved first with the current
                    // group ID, then the group row is deleted and 0 is returned. Child rows go
                    // before the group row.
                    if (bWarrantiesDeleted)
                    {
                        for (int x = 0;x < _oTransactionWarranties.Count;x++)
                        {
                            _oTransactionWarranties[x].Save(eSaveLocation,ref _lTransactionWarrantyGroupID); 
                        }

                        //Cleanup
                        oStmt.Where.Append("TransactionWarrantyGroupID = [@TransactionWarrantyGroupID]");
                        oStmt.Where.addInt("@TransactionWarrantyGroupID", _lTransactionWarrantyGroupID);
                        Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Delete);
                        lRetValue = 0;
                    }
                    else
                    {
                        // An ID of 0 means the row has never been saved. The insert's return value
                        // becomes the new group ID, and bIsNew lets the finally block clear it
                        // again if the transaction is rolled back.
                        if (_lTransactionWarrantyGroupID == 0)
                        {
                            bIsNew = true;
                            oStmt.addString("CreatorID", Common.AppUserName);
                            oStmt.addPreparedString("CreateDate", "GETDATE()");
                            _lTransactionWarrantyGroupID = Convert.ToInt32(Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert));
                        }
                        else
                        {
                            oStmt.Where.Append("TransactionWarrantyGroupID = [@TransactionWarrantyGroupID]");
                            oStmt.Where.addInt("@TransactionWarrantyGroupID", _lTransactionWarrantyGroupID);
                            Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update);

                        }

                        // Children are saved after the group row so that the group ID passed by
                        // ref is valid.
                        for (int x = 0;x < _oTransactionWarranties.Count;x++)
                        {

                            // A new child that has a warranty code is saved only if
                            // ProcessMeterReadingGroup accepts it; when that returns false the
                            // child is skipped without error. Existing children and children
                            // without a code are always saved.
                            if ((_oTransactionWarranties[x].WarrantyCodeID > 0) && (_oTransactionWarranties[x].ID == 0))
                            {
                                if (ProcessMeterReadingGroup(_oTransactionWarranties[x]))
                                {
                                    _oTransactionWarranties[x].Save(eSaveLocation, ref _lTransactionWarrantyGroupID);
                                }
                            }
                            else
                            {
                                _oTransactionWarranties[x].Save(eSaveLocation, ref _lTransactionWarrantyGroupID);
                            }
                        }

                        for (int x = 0; x < _oTransactionWarrantyVoids.Count; x++)
                        {
                            if (Convert.ToBoolean(_oTransactionWarrantyVoids[x].IsDirty))//flag on save/update 
                            {                                
                                // Dirty voids receive the group ID here because a new group only
                                // has an ID after the insert above.
                                _oTransactionWarrantyVoids[x].TransactionWarrantyGroupID = _lTransactionWarrantyGroupID;
                                _oTransactionWarrantyVoids[x].Save();
                            }
                        }



                        //Clean up this item warranty group - don't update this with an equipment group
                        if ((_lItemID == 0) && bIsNew)
                        {
                            // Runs only for a newly inserted group with no item and a supplied
                            // meter reading group; updates and item groups do not call
                            // UpdateWarrantyClicks.
                            if (_oMeterReadingGroup != null)
                            {
                                _oMeterReadingGroup.UpdateWarrantyClicks();
                            }
                        }

                        lRetValue = _lTransactionWarrantyGroupID;
                    }
				}

                else //SCEquipmentWarrantyHistories
                {
                    // For location 2, only children that are new, have a warranty code and are
                    // Selected are saved, under the caller's transaction and detail IDs. The group
                    // row is not written and the method returns 0. Location 3 saves nothing in
                    // this branch.
                    Connection.BeginTrans(ME_NAME + "_Save", ref bUseTrans);

                    for (int x = 0;x < _oTransactionWarranties.Count;x++)
                    {
                        if ((_oTransactionWarranties[x].WarrantyCodeID > 0) &&
                            (_oTransactionWarranties[x].ID == 0) && _oTransactionWarranties[x].Selected &&
                            (eSaveLocation == enumWarrantySaveLocation.WARRANTY_SAVELOCATION_SCREPORTMATERIALWARRANTIES))
                        {
                                _oTransactionWarranties[x].Save(eSaveLocation,ref lTransactionID, ref lTransactionDetailID); 
                        }
                    }
                }
                Connection.CommitTrans(ME_NAME + "_Save", ref bUseTrans);
				
		
				oStmt=null;
				

			}
			finally
			{
                // Whenever bUseTrans is still true on the way out, the transaction is rolled back.
                // A group ID assigned by this call's insert is reset to 0, so the in-memory object
                // again looks unsaved.
                if (bUseTrans)
                {
                    if (bIsNew)
                    {
                        _lTransactionWarrantyGroupID = 0;
                    }
                    Connection.RollbackTrans(ME_NAME + "_Save", bUseTrans);
                }
			}

			return lRetValue;
		}

		/// <summary>
		/// Convenience overload that passes a detail ID of 0 and discards whatever the full Save
		/// writes back to it.
		/// </summary>
		public int Save( enumWarrantySaveLocation eSaveLocation, ref int lTransactionID)
		{
			int lRetValue = 0;
			int lTransDetailID = 0;

			lRetValue = Save(eSaveLocation,ref lTransactionID, ref lTransDetailID);
			return lRetValue;
		}

		/// <summary>
		/// Passes zero transaction and detail IDs. Any values written back through ref are
		/// discarded, so this form suits location 1, which does not use them.
		/// </summary>
		public int Save(enumWarrantySaveLocation eSaveLocation)
		{
            int lRetValue = 0;
            int lTransID = 0;
            int lTransDetailID = 0;
            lRetValue = Save(eSaveLocation, ref lTransID, ref lTransDetailID);
            return lRetValue;
		}


        /// <summary>
        /// Sets a new child's usage end meters from its own meter reading before the child is
        /// saved. It returns false only when there is no meter reading group and the child expires
        /// by usage; otherwise it returns true, even when no end meter could be set.
        /// </summary>
        public bool ProcessMeterReadingGroup(CoICTransactionWarranty oTransactionWarranty)
        {
            bool bIsOkay = false;
            CoMTMeterReading oMeterReading = null;

            bIsOkay = true;
            if (_oMeterReadingGroup != null)
            {
                //Create a new current meter reading of type equipment
                if (oTransactionWarranty != null && oTransactionWarranty.WarrantiesExpireByUsage)
                {
                    // The child's own MeterReading is used, not the group's. CanTrackWarranties,
                    // through MeterReadingGroupHasWarrantyMeters, assigns it for a single meter
                    // type; if it is null, nothing is changed and the child still passes.
                    oMeterReading = oTransactionWarranty.MeterReading;
                    if (oMeterReading != null)
                    {
                        if(_lItemID == 0)
                        {
                            if(oTransactionWarranty.ItemWarrantyTypeID == (int)CoICItemWarranty.enumWarrantyType.EQUIPMENT_MANUFACTURER_WARRANTY)
                            {
                                // For an equipment manufacturer warranty on an item-less group
                                // with the zero-start flag, the end meter is the interval alone.
                                // For example, PartUsageInterval 500 gives PartEndMeter 500
                                // whatever the current reading.
                                if(_bStartEquipmentManufactureWarrantiesAtZeroMeter)
                                {
                                    if(oTransactionWarranty.PartUsageCoverage)
                                    {
                                        oTransactionWarranty.PartEndMeter = oTransactionWarranty.WarrantyCode.PartUsageInterval;
                                    }
                                    if(oTransactionWarranty.LaborUsageCoverage)
                                    {
                                        oTransactionWarranty.LaborEndMeter = oTransactionWarranty.WarrantyCode.LaborUsageInterval;
                                    }
                                }
                                else
                                {
                                    if(oTransactionWarranty.PartUsageCoverage)
                                    {
                                        // Otherwise the end meter is the current reading plus the
                                        // interval. For example, Actual 1200 and PartUsageInterval
                                        // 500 give PartEndMeter 1700.
                                        oTransactionWarranty.PartEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.PartUsageInterval;
                                    }
                                    if(oTransactionWarranty.LaborUsageCoverage)
                                    {
                                        oTransactionWarranty.LaborEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.LaborUsageInterval;
                                    }
                                }
                            }
                            else
                            {
                                if(oTransactionWarranty.PartUsageCoverage)
                                {
                                    oTransactionWarranty.PartEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.PartUsageInterval;
                                }
                                if(oTransactionWarranty.LaborUsageCoverage)
                                {
                                    oTransactionWarranty.LaborEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.LaborUsageInterval;
                                }
                            }   
                            // Only for item-less groups, the meter's WarrantyClicks is raised to
                            // the child's WarrantyEndMeter and never lowered. For example, clicks
                            // 1500 and end 1700 give 1700, while clicks 2000 stay 2000.
                            if (oMeterReading.Meter.WarrantyClicks < oTransactionWarranty.WarrantyEndMeter)
                            {
                                oMeterReading.Meter.WarrantyClicks = oTransactionWarranty.WarrantyEndMeter;
                            }
                        }
                        else
                        {
                            if(oTransactionWarranty.PartUsageCoverage)
                            {
                                oTransactionWarranty.PartEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.PartUsageInterval;
                            }
                            if(oTransactionWarranty.LaborUsageCoverage)
                            {
                                oTransactionWarranty.LaborEndMeter = oMeterReading.Actual + oTransactionWarranty.WarrantyCode.LaborUsageInterval;
                            }
                        }

                    }
                }
            }
            else if(oTransactionWarranty != null && oTransactionWarranty.WarrantiesExpireByUsage)
            {
                    bIsOkay = false;
            }
        	return bIsOkay;
        }

        /// <summary>
        /// Runs a query joining groups to their warranties for this equipment, keeping warranty
        /// rows whose ItemWarrantyTypeID is not 1. The success value of GetResults is returned as
        /// the "exists" answer, and the result set is closed.
        /// </summary>
        private bool CheckForExistingEquipmentManufactureTransactionWarranties(int lEquipmentID)
        {
            bool bExisitingEquipmentMfgTransactionWarrantiesExist = false;	//only one for all transactions
            string sSQL = string.Empty;
            Results oRS = null;

            bExisitingEquipmentMfgTransactionWarrantiesExist = false;

            sSQL = "SELECT ICTransactionWarrantyGroups.TransactionWarrantyGroupID ";
            sSQL += "FROM ICTransactionWarrantyGroups INNER JOIN ICTransactionWarranties ON ";
            sSQL = sSQL + "ICTransactionWarrantyGroups.TransactionWarrantyGroupID = ICTransactionWarranties.TransactionWarrantyGroupID  ";
            sSQL = sSQL + "WHERE ICTransactionWarrantyGroups.EquipmentID  = " + lEquipmentID.ToString() + " AND ICTransactionWarranties.ItemWarrantyTypeID <> 1";

            bExisitingEquipmentMfgTransactionWarrantiesExist = Connection.GetResults(sSQL, out oRS);

            Connection.CloseResults(oRS);

            return bExisitingEquipmentMfgTransactionWarrantiesExist;
        }

        /// <summary>
        /// Builds one child warranty per item warranty code valid for this item, transaction type
        /// and transaction date. It appends the children to TransactionWarranties without clearing
        /// existing ones, and returns null on every path. Quantity is set directly without marking
        /// the group dirty, and the coverage flags and meter type are reset first.
        /// </summary>
        public CoICItemWarranties LoadItemWarranties(int lItemID, int lEquipmentID, int lQuantity)
        {

            CoICTransactionWarranty oTransWarranty = null;
            CoICWarrantyPeriod oWarrantyPeriod = null;
            bool bCanAddEquipmentWarranty = false;

            _lQuantity = lQuantity;
            _bPartCoverage = false;
            _bLaborCoverage = false;

            _bPartUsageCoverage = false;
            _bLaborUsageCoverage = false;

            bCanAddEquipmentWarranty = true;

            _lWarrantyMeterTypeID = -1;



            // The equipment check runs only for a positive equipment ID. The one-argument overload
            // passes -1, so it never blocks equipment manufacturer warranties.
            if(lEquipmentID > 0)
            {
                bCanAddEquipmentWarranty = (!CheckForExistingEquipmentManufactureTransactionWarranties(lEquipmentID));
            }
            _oICItemWarranties = new CoICItemWarranties();
            _oICItemWarranties.Load(_oICItemWarranties.SQL_WarrantiesByTransactionType(lItemID, _lTransactionTypeID, _dtTransactionDate), true);
            for (int x = 0; x < _oICItemWarranties.Count; x++)
            {
                // The first equipment manufacturer warranty that is not allowed stops the loop.
                // Children already added in earlier iterations stay in the collection.
                if ((_oICItemWarranties[x].ItemWarrantyTypeID == (int)CoICItemWarranty.enumWarrantyType.EQUIPMENT_MANUFACTURER_WARRANTY) && (!bCanAddEquipmentWarranty))
                {
                    return null;
                }
                oTransWarranty = TransactionWarranties.CreateTransactionWarranty();
                oTransWarranty.WarrantyCodeID = _oICItemWarranties[x].WarrantyCode.WarrantyCodeID;
                // CreatedByItemWarranty tags the child as built from an item warranty code rather
                // than entered directly.
                oTransWarranty.CreatedByItemWarranty = true;
                oTransWarranty.PartUsageCoverage = _oICItemWarranties[x].WarrantyCode.PartUsageCoverage;
                oTransWarranty.LaborUsageCoverage = _oICItemWarranties[x].WarrantyCode.LaborUsageCoverage;
                oTransWarranty.LaborCoverage = _oICItemWarranties[x].WarrantyCode.LaborCoverage;
                oTransWarranty.PartCoverage = _oICItemWarranties[x].WarrantyCode.PartCoverage;
                oTransWarranty.WarrantyTypeID = _oICItemWarranties[x].WarrantyCode.WarrantyTypeID;
                oTransWarranty.COGSGLID = _oICItemWarranties[x].WarrantyCode.COGSGLID;
                oTransWarranty.DepartmentID = _oICItemWarranties[x].WarrantyCode.DepartmentID;
                oTransWarranty.WarrantyMeterTypeID = _oICItemWarranties[x].WarrantyCode.WarrantyMeterTypeID;
                oTransWarranty.UserWarrantyNotice = _oICItemWarranties[x].WarrantyCode.UserWarrantyNotice;


                if (_oICItemWarranties[x].WarrantyCode.PartCoverage)
                {
                    // A calendar end date is the transaction date advanced by the code's warranty
                    // period. The period is loaded once for each item warranty that uses it.
                    if (_oICItemWarranties[x].WarrantyCode.PartCalenderCoverage)
                    {
                        oWarrantyPeriod = new CoICWarrantyPeriod();
                        oWarrantyPeriod.Load(_oICItemWarranties[x].WarrantyCode.PartWarrantyPeriodID);
                        oTransWarranty.PartEndDate = oWarrantyPeriod.AddPeriod(_dtTransactionDate);
                        oWarrantyPeriod = null;
                    }
                    if (_oICItemWarranties[x].WarrantyCode.PartUsageCoverage)
                    {
                        // A usage end meter needs a meter reading group with a reading of the
                        // child's meter type. Without one, the end meter is left unset here and
                        // can be set later by ProcessMeterReadingGroup during Save.
                        if (_oMeterReadingGroup != null)
                        {
                            if(_oMeterReadingGroup.GetMeterReadingByTypeID(oTransWarranty.WarrantyMeterTypeID)!= null)
                            {
                                    // The end meter is the current reading of the matching type
                                    // plus the code's interval. For example, Actual 300 and
                                    // interval 1000 give 1300.
                                    oTransWarranty.PartEndMeter = (_oMeterReadingGroup.GetMeterReadingByTypeID(oTransWarranty.WarrantyMeterTypeID).Actual) + _oICItemWarranties[x].WarrantyCode.PartUsageInterval;
                            }

                        }
                    }
                }

                if (_oICItemWarranties[x].WarrantyCode.LaborCoverage)
                {
                    if (_oICItemWarranties[x].WarrantyCode.LaborCalenderCoverage)
                    {
                        oWarrantyPeriod = new CoICWarrantyPeriod();
                        oWarrantyPeriod.Load(_oICItemWarranties[x].WarrantyCode.LaborWarrantyPeriodID);
                        oTransWarranty.LaborEndDate = oWarrantyPeriod.AddPeriod(_dtTransactionDate);
                        oWarrantyPeriod = null;
                    }
                    if (_oICItemWarranties[x].WarrantyCode.LaborUsageCoverage)
                    {
                        if (_oMeterReadingGroup != null)
                        {
                            if(_oMeterReadingGroup.GetMeterReadingByTypeID(oTransWarranty.WarrantyMeterTypeID) != null)
                            {
                                oTransWarranty.LaborEndMeter = (_oMeterReadingGroup.GetMeterReadingByTypeID(oTransWarranty.WarrantyMeterTypeID).Actual) + _oICItemWarranties[x].WarrantyCode.LaborUsageInterval;
                            }

                        }
                    }
                }
                TransactionWarranties.Add(oTransWarranty);
            }

            return null;

        }

        public CoICItemWarranties LoadItemWarranties(int lItemID, int lEquipmentID)
        {
            return LoadItemWarranties(lItemID, lEquipmentID, 1);
        }

        public CoICItemWarranties LoadItemWarranties(int lItemID)
        {
            return LoadItemWarranties(lItemID, -1, 1);

        }
        /// <summary>
        /// Returns the cached verdict once evaluated. While unevaluated, a group whose warranties
        /// never expire by usage passes outright; otherwise the meters decide. The outcome is
        /// stored and mirrored into InvalidMeterConfiguration, which Save checks before writing
        /// anything.
        /// </summary>
        public bool CanTrackWarranties()
        {
            bool bRetVal = false;
            bRetVal = false;
            switch (_eConfigurationRequirements)
            {
                case enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_PASSED:
                    bRetVal = true;
                    break;
                case enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_FAILED:
                    bRetVal = false;
                    break;
                case enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_INITIALIZED:
                    // Both meter reading group cases defer to MeterReadingGroupHasWarrantyMeters,
                    // which itself handles a missing group.
                    if (WarrantiesExpireByUsage)
                    {
                        if (_oMeterReadingGroup == null)
                        {
                            bRetVal = MeterReadingGroupHasWarrantyMeters();
                        }
                        else
                        {
                            bRetVal = MeterReadingGroupHasWarrantyMeters();
                        }
                    }
                    else
                    {
                        bRetVal = true;
                    }

                    if (bRetVal)
                    {
                        _eConfigurationRequirements = enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_PASSED;
                        _bInvalidMeterConfiguration = false;
                    }
                    else
                    {
                        _eConfigurationRequirements = enumConfigurationRequirementCheck.WARRANTY_CONFIGURATION_CHECKS_FAILED;
                        _bInvalidMeterConfiguration = true;
                    }
                    break;

            }

            return bRetVal;
        }

        /// <summary>
        /// Decides whether usable warranty meters exist and links them to the children. It also
        /// sets UsedByWarranty on the meter reading group to the result when a group is present.
        /// </summary>
        private bool MeterReadingGroupHasWarrantyMeters()
        {

            bool bMatchingMetersByType = false;
            int lTypExcepionCount = 0;
            CoMTMeterType oMeterType = null;
            CoMTMeterReading oMeterReadingByType = null;
            #region When no matching by type - update the transaction warranties

            // With mixed meter types, each child resolves its own meter through FindRequiredMeter.
            // The check passes if at least one child succeeds; with no children, 0 equals 0 and it
            // fails.
            if (_lWarrantyMeterTypeID == 0)//No match in the Transaction warranties
            {
                lTypExcepionCount = 0;
                for (int x = 0; x < _oTransactionWarranties.Count; x++)
                {
                    //Construct the correct types and set the configuration notes
                    bMatchingMetersByType = _oTransactionWarranties[x].FindRequiredMeter();
                    if (!bMatchingMetersByType)
                    {
                        lTypExcepionCount++; //Bad config
                    }
                }

                bMatchingMetersByType = !(lTypExcepionCount == _oTransactionWarranties.Count);//If not alle exceptions then at least have val configs

                
            }
            #endregion
            #region Match at the Group Level- Check for specific meter type and validate in up
            else//Meter reading group has the correct reading - but the transaction warranty groups do not 
            {
                // Any value other than 0, including the initial -1, is treated as one shared meter
                // type. Without a meter reading group this fails, and every child records the
                // invalid configuration against the loaded meter type.
                if (_oMeterReadingGroup == null)// could be looking at item warranties so they are not uptodate 
                {

                    bMatchingMetersByType = false;//Meter reading group must be passed in from the user
                    oMeterType = new CoMTMeterType();
                    oMeterType.Load(WarrantyMeterTypeID);
                    for (int x = 0; x < _oTransactionWarranties.Count; x++)
                    {
                        _oTransactionWarranties[x].InvalidMeterConfiguration(oMeterType);
                    }
                    oMeterType = null;
                }
                else //Check for a match at the group level
                {
                    // The group has no reading of the shared type: it fails, and the children are
                    // marked invalid the same way as above.
                    oMeterReadingByType = _oMeterReadingGroup.GetMeterReadingByTypeID(WarrantyMeterTypeID);
                    if (oMeterReadingByType == null)
                    {
                        bMatchingMetersByType = false;
                        oMeterType = new CoMTMeterType();
                        oMeterType.Load(WarrantyMeterTypeID);
                        for (int x = 0; x < _oTransactionWarranties.Count; x++)
                        {
                            _oTransactionWarranties[x].InvalidMeterConfiguration(oMeterType);
                        }
                        oMeterType = null;
                    }
                    else //Have a match - initialize all with the new warranty meter
                    {
                        // A reading of the shared type exists. It becomes the group's and each
                        // child's MeterReading, which ProcessMeterReadingGroup later reads, and
                        // the result comes from MarkMetersAsRequired.
                        _oMTMeterReading = oMeterReadingByType;
                        for (int x = 0; x < _oTransactionWarranties.Count; x++)
                        {
                            _oTransactionWarranties[x].MeterReading = _oMTMeterReading;

                        }
                        bMatchingMetersByType = oMeterReadingByType.MarkMetersAsRequired();
                    }

                }
            }
            
            #endregion

            if (_oMeterReadingGroup != null)
            {
                _oMeterReadingGroup.UsedByWarranty = bMatchingMetersByType;
            }
            return bMatchingMetersByType;

        }

    
        #endregion


        /// <summary>Types that AddInvalidConfigurationNote takes.</summary>
        public static class InvalidConfigurationNoteType
        {
            /// <summary>The source equipment has no history tracking.</summary>
            public const int Source = 2;
        }

    }
}
