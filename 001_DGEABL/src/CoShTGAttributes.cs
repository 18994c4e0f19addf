/*
 * Holds one tracking attribute definition and its current value, as a node of a doubly linked list
 * that also owns its own list of child entry types. Callers fill it through one of the Init
 * overloads from a database recordset. They may pull a value forward from another entry with
 * GetForwardedValue, then persist it with Save, which picks what to write from DisplayMode and
 * OpenMode. For meter-reading attributes, the MeterReadingGroup property loads or builds a reading
 * group on first use from the parent entry's equipment. A static field shared by all instances
 * keeps the group last returned, so another attribute for the same group and equipment can reuse
 * it. Clear breaks the links to parent, children and group.
 */
using System;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
	/// <summary>
	/// Class for encapsulating entry attributes
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoShTGAttributes_NET.CoShTGAttributes")]
	public class CoShTGAttributes : CoShTGLinkListInterface, ICoCollectable
	{
		private const string ME_NAME = "CoShTGAttributes";

		/// <summary>ShAttributesSystemDefinitions.SystemDefinitionID: what the system reads an attribute as.</summary>
		public static class eSystemDefinition
		{
			public const int EquipmentStatus = 2;
			public const int MeterReading = 3;
			public const int EquipmentCondition = 4;
			public const int EquipmentLocation = 5;
			public const int EncaseAssociation = 6;
			public const int EquipmentBillCode = 7;
		}

		private CoShTGAttributes _oNextNode;
		private CoShTGAttributes _oPreviousNode;
		private int _lngAttributeID;
		private string _strAttributeName;
		private string _strDescription;
		private DG.Utils.Consts.enmControlDataType _enmDataType;
		private int _intSystemDefinitionID;
		private bool _blnIsActive;
		private string _strLookupCtrlType;
		private string _strResponseConstraint;
		private string _strCaption;
		private string _strToolTipText;
		/// <summary>
		/// _strCurValue is the value read from the database by Init and _strTextValue is the value
		/// being edited; IsChanged compares the two.
		/// </summary>
		private string _strCurValue;
		private int _lngCurAttributeValueID;
		private string _strTextValue;
		/// <summary>
		/// The ID value is kept as a decimal string and starts as the text of IDNull, so the
		/// Int32.Parse in the IDValue getter succeeds before any ID has been read.
		/// </summary>
		private string _sIDValue;
		private string _strDefaultValue;
		private int _lngAttributeConfigID;
		private bool _blnHidden;
		private bool _blnRequired;
		private bool _blnShowUser;
		private DG.Utils.Consts.DialogOpenMode _enmOpenMode;

		private int _iDisplayMode;
		private string _strTag;

		/// <summary>
		/// Owning entry, set last by Init; MeterReadingGroup reads its MasterParent as the
		/// equipment and copies its transaction fields into a newly built group.
		/// </summary>
		CoShTGEntryTypes _entParent;

		/// <summary>
		/// Child entry types owned by this attribute. Init turns on alphabetical sorting, while
		/// Copy and Clear set the list to null, after which Count, Add, Remove, GetNode and
		/// CurrentNode cannot be used.
		/// </summary>
		CoShTGLinkList _EntryTypeList;
		public CoShTGLinkList EntryTypeList
		{
			get { return _EntryTypeList; }
		}

		CoMTMeterReadingGroup _oMeterReadingGroup;

		/// <summary>
		/// Static, so it is shared by every instance: a one-entry cache holding the group last
		/// returned or assigned through MeterReadingGroup. Each Init call clears it.
		/// </summary>
		static CoMTMeterReadingGroup _oLastMeterReadingGroup;

		/// <summary>
		/// Stored group key; IDNull means there is no saved group, so the getter tries to build a
		/// new one instead of loading.
		/// </summary>
		int _lMeterReadingGroupID;

		public CoMTMeterReadingGroup MeterReadingGroup
		{
			get
			{
				// The explicit cast requires the parent's MasterParent to be a CoSCEquipment; with
				// no parent the equipment is null, and only loading by a known group ID remains
				// possible.
				CoSCEquipment oEquip = (_entParent == null) ? null : (CoSCEquipment)_entParent.MasterParent;

				// The cached group is reused only when its ID equals this attribute's stored group
				// ID and it belongs to the same equipment; otherwise the cache is dropped so a
				// group for other equipment is not handed out here.
				if (_oMeterReadingGroup == null && _oLastMeterReadingGroup != null)
				{
					if (_oLastMeterReadingGroup.ID == _lMeterReadingGroupID && oEquip != null && _oLastMeterReadingGroup.EquipmentID == oEquip.ID)
						_oMeterReadingGroup = _oLastMeterReadingGroup;
					else
						_oLastMeterReadingGroup = null;
				}

				if (_oMeterReadingGroup == null)
				{
					//1. If grp id is known, load it
					if (_lMeterReadingGroupID != DG.DB.Utils.Basic.IDNull)
					{
						// A failed load leaves the property null, and Exit then stores that null
						// in the shared cache too.
						_oMeterReadingGroup = new CoMTMeterReadingGroup();
						if (!_oMeterReadingGroup.Load(_lMeterReadingGroupID))
							_oMeterReadingGroup = null;
					}
					//2. If group id is not known, try and create one
					else if (_entParent != null)
					{
						if (oEquip != null)
						{
							// With neither a saved equipment ID nor a model ID nothing can be
							// built, and the result stays null.
							if (oEquip.ID != DG.DB.Utils.Basic.IDNull || oEquip.ModelID != DG.DB.Utils.Basic.IDNull)
							{
								//2a. If parent is known - create from parent (whether it's metered and consumed must have been evaluated already)
								if (oEquip.ID != DG.DB.Utils.Basic.IDNull)
								{
									// Unmetered equipment jumps straight to Exit with no group.
									if (oEquip.IsMetered)
									{
										_oMeterReadingGroup = new CoMTMeterReadingGroup();
										if (!_oMeterReadingGroup.LoadNewByEquipment(oEquip.ID))
										{
											_oMeterReadingGroup = null;
											goto Exit;
										}
									}
									else
										goto Exit;
								}
								//2b. VIRTUAL EQUIP - create from model (whether it's metered and consumed must have been evaluated already)
								else
								{
									// Equipment without its own ID is treated as virtual, and the
									// group is built from its model's meters.
									if (oEquip.IsModelMetered)
									{
										_oMeterReadingGroup = new CoMTMeterReadingGroup();
										if (!_oMeterReadingGroup.LoadNewByModel(oEquip.ModelID))
										{
											_oMeterReadingGroup = null;
											goto Exit;
										}
									}
									else
										goto Exit;
								}

								// in either case, can now set it up from the transaction:
								_oMeterReadingGroup.TransactionTypeID = Parent.TransActionTypeID;
								// A newly built group takes its transaction type, reference ID,
								// reference and sub-reference from the parent entry, with the
								// meter source fixed to income.
								_oMeterReadingGroup.MeterSourceID = (int)DG.Utils.Consts.enmMeterSource.meterSrcIncome;
								_oMeterReadingGroup.ReferenceID = Parent.TransActionReferenceID;
								_oMeterReadingGroup.Reference = Parent.TransActionReference;
								_oMeterReadingGroup.SubReference = Parent.TransactionSubReference;
							}
						}
						oEquip = null;
					}
				}

			// Every path through the getter, including failures, ends here and stores the result,
			// null or not, in the shared cache.
			Exit:
				_oLastMeterReadingGroup = _oMeterReadingGroup;

				return _oMeterReadingGroup;
			}
			set
			{
				// Assigning also replaces the shared cache but leaves the stored group ID
				// unchanged.
				_oMeterReadingGroup = value;
				_oLastMeterReadingGroup = value;
			}
		}

		public int MeterReadingGroupID
		{
			get { return _lMeterReadingGroupID; }
			set { _lMeterReadingGroupID = value; }
		}


		CoMTMeterReading _oMeterReading;

		public CoMTMeterReading MeterReading
		{
			get { return _oMeterReading; }
			set
			{
				_oMeterReading = value;
				// ID becomes the negative of the meter ID, or of the model meter ID when the meter
				// has none; for example MeterID 42 gives ID -42. The value must not be null, since
				// its members are read at once.
				_lngAttributeID = 0 - (_oMeterReading.MeterID == DG.DB.Utils.Basic.IDNull ? _oMeterReading.ModelMeterID : _oMeterReading.MeterID);
				_enmDataType = DG.Utils.Consts.enmControlDataType.etReading;
				// A display value of 0 or less shows as empty, and the default keeps the reading
				// only when the dialog is in copy mode.
				_strTextValue = _oMeterReading.Display > 0 ? _oMeterReading.Display.ToString() : "";
				_strDefaultValue = _enmOpenMode == DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_COPY ? _strTextValue : "";
				_blnHidden = _oMeterReading.IsVirtualMeter;
				_strAttributeName = "Meter: " + _oMeterReading.Meter.Name;
				_strCaption = _strAttributeName;
				_strDescription = "Reading for " + _strAttributeName;
				_blnShowUser = true;
				_intSystemDefinitionID = (int)DG.Utils.Consts.SystemDefinitions.CoGCTrackingDefTypeMETERREADING;
			}
		}

		/// <summary>
		/// Created empty on first read; Copy shares the source's list instance rather than copying
		/// its items.
		/// </summary>
		DG.Utils.CoCollection<CoShTGAttributes> _oMeterReadingAttributeList;
		internal DG.Utils.CoCollection<CoShTGAttributes> MeterReadingAttributeList
		{
			get
			{
				if (_oMeterReadingAttributeList == null)
					_oMeterReadingAttributeList = new DG.Utils.CoCollection<CoShTGAttributes>();

				return _oMeterReadingAttributeList;
			}
		}

		public CoShTGEntryTypes CurrentNode
		{
			get { return (CoShTGEntryTypes)_EntryTypeList.CurrentNode; }
		}

		public string Tag
		{
			get { return _strTag; }
			set { _strTag = value; }
		}

		public DG.Utils.Consts.DialogOpenMode OpenMode
		{
			get { return _enmOpenMode; }
			set { _enmOpenMode = value; }
		}

		public int DisplayMode
		{
			get { return _iDisplayMode; }
			set { _iDisplayMode = value; }
		}

		public int Count
		{
			get { return _EntryTypeList.Count; }
		}

		public int CurAttributeValueID
		{
			get { return _lngCurAttributeValueID; }
		}

		public bool ShowUser
		{
			get { return _blnShowUser; }
			set { _blnShowUser = value; }
		}

		public bool Hidden
		{
			get { return _blnHidden; }
			set { _blnHidden = value; }
		}

		public bool Required
		{
			get { return _blnRequired; }
			set { _blnRequired = value; }
		}

		public int TrackingConfigAttributeID
		{
			get { return _lngAttributeConfigID; }
			set { _lngAttributeConfigID = value; }
		}

		public bool IsChanged
		{
			// Example: a blank stored value that Init filled with a default of "5" already counts
			// as changed.
			get { return _strTextValue != _strCurValue; }
		}

		public int ID
		{
			get { return _lngAttributeID; }
		}
		public string Name
		{
			get { return _strAttributeName; }
			set { _strAttributeName = value; }
		}
		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}
		public DG.Utils.Consts.enmControlDataType DataType
		{
			get { return _enmDataType; }
			set { _enmDataType = value; }
		}
		public int SystemDefinitionID
		{
			get { return _intSystemDefinitionID; }
		}

		public bool IsActive
		{
			get { return _blnIsActive; }
			set { _blnIsActive = value; }
		}
		public string LookupCtrlType
		{
			get { return _strLookupCtrlType; }
			set { _strLookupCtrlType = value; }
		}
		public string ResponseConstraint
		{
			get { return _strResponseConstraint; }
			set { _strResponseConstraint = value; }
		}
		public string Caption
		{
			get { return _strCaption; }
		}

		public string ToolTipText
		{
			get { return _strToolTipText; }
		}
		public string CurValue
		{
			get { return _strCurValue; }
		}
		public CoShTGEntryTypes Parent
		{
			get { return _entParent; }
			set { _entParent = value; }
		}
		public string textvalue
		{
			get { return _strTextValue; }
			set { _strTextValue = value; }
		}
		public int IDValue
		{
			// Throws if the stored string is not an integer; the constructor, Init and Copy each
			// store one.
			get { return Int32.Parse(_sIDValue); }
			set { _sIDValue = value.ToString(); }
		}
		public string DefaultValue
		{
			get { return _strDefaultValue; }
			set { _strDefaultValue = value; }
		}

		/// <summary>
		/// Both link setters cast the incoming node to this class, so linking any other
		/// CoShTGLinkListInterface type throws.
		/// </summary>
		public CoShTGLinkListInterface NextNode
		{
			get { return _oNextNode; }
			set { _oNextNode = (CoShTGAttributes)value; }
		}
		public CoShTGLinkListInterface PreviousNode
		{
			get { return _oPreviousNode; }
			set { _oPreviousNode = (CoShTGAttributes)value; }
		}


		/// <summary>
		/// Constructor - Default
		/// </summary>
		public CoShTGAttributes()
		{
			// Fields start at IDNull or empty and a fresh entry-type list is created; Init resets
			// nearly all of them again.
			_lngAttributeID = (int)DG.DB.Utils.Basic.IDNull;
			_strAttributeName = string.Empty;
			_strDescription = string.Empty;
			_intSystemDefinitionID = (int)DG.DB.Utils.Basic.IDNull;
			_strLookupCtrlType = string.Empty;
			_strResponseConstraint = string.Empty;
			_strCaption = string.Empty;
			_strToolTipText = string.Empty;
			_strCurValue = string.Empty;
			_lngCurAttributeValueID = (int)DG.DB.Utils.Basic.IDNull;
			_strTextValue = string.Empty;
			_sIDValue = DG.DB.Utils.Basic.IDNull.ToString();
			_strDefaultValue = string.Empty;
			_lngAttributeConfigID = (int)DG.DB.Utils.Basic.IDNull;
			_enmOpenMode = (DG.Utils.Consts.DialogOpenMode)(-1);
			_strTag = string.Empty;
			_lMeterReadingGroupID = DG.DB.Utils.Basic.IDNull;
			_EntryTypeList = new CoShTGLinkList();
		}


		/// <summary>
		/// Constructor - Destructor
		/// </summary>
		~CoShTGAttributes()
		{
			_oMeterReadingGroup = null;
		}


		/// <summary>
		/// Looks up the attribute with the same ID on the given entry. Its default, text and ID
		/// value are taken only when that source has a non-blank default and this attribute's
		/// default is blank, so a default already set here is kept. A null entry or a missing
		/// attribute changes nothing.
		/// </summary>
		public void GetForwardedValue(CoShTGEntryTypes oEntry)
		{
			CoShTGAttributes oEntryAttribute = null;

			if (oEntry != null)
			{
				oEntryAttribute = oEntry.GetNode(ID);
				if (oEntryAttribute != null)
				{
					if (oEntryAttribute.DefaultValue.Trim() != "" && DefaultValue.Trim() == "")
					{
						DefaultValue = oEntryAttribute.DefaultValue;
						textvalue = oEntryAttribute.textvalue;
						IDValue = oEntryAttribute.IDValue;
					}
				}
				oEntryAttribute = null;
			}
		}


		/// <summary>
		/// Only meter-reading attributes with an already built group are checked. The field is read
		/// directly, so validation does not start the lazy load in MeterReadingGroup, and every
		/// other attribute passes.
		/// </summary>
		public bool Validate()
		{
			string strErrorMsg = string.Empty;

			if (_intSystemDefinitionID == (int)DG.Utils.Consts.SystemDefinitions.CoGCTrackingDefTypeMETERREADING)
				if (_oMeterReadingGroup != null)
					if (!_oMeterReadingGroup.AreAllReadingsValidated(ref strErrorMsg, true))
						return false;

			return true;
		}


		public void Add(CoShTGEntryTypes obj)
		{
			_EntryTypeList.Add(obj);
		}


		public bool Remove(string sSearchStr)
		{
			return _EntryTypeList.Remove(sSearchStr);
		}


		public bool Remove(int lID)
		{
			return _EntryTypeList.Remove(lID);
		}


		public bool Remove(CoShTGLinkListInterface oRemoveObj)
		{
			return _EntryTypeList.Remove(oRemoveObj);
		}

		public CoShTGEntryTypes GetNode(string sSearchStr)
		{
			return (CoShTGEntryTypes)_EntryTypeList.GetNode(sSearchStr);
		}

		public CoShTGEntryTypes GetNode(int lID)
		{
			return (CoShTGEntryTypes)_EntryTypeList.GetNode(lID);
		}

		/// <summary>
		/// Resets every value field, the stored group ID and the shared group cache before reading,
		/// so a reused instance keeps nothing from its previous row. With a null recordset the
		/// attribute stays blank with the user system definition.
		/// </summary>
		internal void Init(Int32 iDisplayMode, DG.Utils.Consts.DialogOpenMode enmOpenMode, Results rs, CoShTGEntryTypes Parent)
		{
			_iDisplayMode = iDisplayMode;
			_enmOpenMode = enmOpenMode;

			_lngAttributeID = DG.DB.Utils.Basic.IDNull;
			_strAttributeName = "";
			_strDescription = "";
			_enmDataType = DG.Utils.Consts.enmControlDataType.etUNKNOWN;
			_intSystemDefinitionID = (int)DG.Utils.Consts.SystemDefinitions.CoGCTrackingDefTypeUSER;
			_blnIsActive = false;
			_strLookupCtrlType = "";
			_strResponseConstraint = "";
			_strCaption = "";
			_strToolTipText = "";
			_strCurValue = "";
			_lngCurAttributeValueID = DG.DB.Utils.Basic.IDNull;
			_strTextValue = "";
			_sIDValue = DG.DB.Utils.Basic.IDNull.ToString();
			_strDefaultValue = "";
			_lngAttributeConfigID = DG.DB.Utils.Basic.IDNull;
			_strTag = "";
			_blnHidden = false;
			_blnRequired = false;
			_EntryTypeList.SortAlpha = true;
			_blnShowUser = true;
			_lMeterReadingGroupID = DG.DB.Utils.Basic.IDNull;
			_oMeterReadingGroup = null;
			_oLastMeterReadingGroup = null;

			if (rs != null)
			{
				_lngAttributeID = rs.NZFieldValueInt("ShAttributeID");
				_strAttributeName = rs.NZFieldValueString("AttributeName");
				_strDescription = rs.NZFieldValueString("Description");
				_enmDataType = (DG.Utils.Consts.enmControlDataType)rs.NZFieldValueInt("ShAttributeDataTypeID");
				// A null SystemDefinitionID column maps to the user definition.
				_intSystemDefinitionID = (rs.FieldValueIsNull("SystemDefinitionID") ? (int)DG.Utils.Consts.SystemDefinitions.CoGCTrackingDefTypeUSER : rs.FieldValueInt("SystemDefinitionID"));
				_blnIsActive = rs.FieldValueBool("IsActive");
				_strLookupCtrlType = rs.NZFieldValueString("LookupCtrlType");
				_strResponseConstraint = rs.NZFieldValueString("ResponseConstraint");
				_strCaption = rs.NZFieldValueString("AttributeName");
				_strToolTipText = rs.NZFieldValueString("Description");

				// Optional columns are read only when the recordset has them; CheckField ignores
				// case, so "Textval" finds the TextVal column.
				if (CheckField(rs, "Textval"))
					_strCurValue = rs.NZFieldValueString("TextVal");
				if (CheckField(rs, "CurrentValueID"))
					_lngCurAttributeValueID = (int)rs.NZFieldValueInt("CurrentValueID");
				if (CheckField(rs, "ShTrackingConfigAttributeID"))
					_lngAttributeConfigID = rs.NZFieldValueInt("ShTrackingConfigAttributeID");
				// A stored value wins over the DefaultValue column, and the text falls back to the
				// default. For example TextVal "" with DefaultValue "5" gives default and text
				// "5", while TextVal "7" gives "7" for both.
				_strDefaultValue = _strCurValue;
				if (CheckField(rs, "DefaultValue"))
					_strDefaultValue = _strCurValue != "" ? _strCurValue : rs.NZFieldValueString("DefaultValue");
				_strTextValue = _strCurValue == "" ? _strDefaultValue : _strCurValue;
				if (CheckField(rs, "IDVal"))
				{
					_sIDValue = rs.FieldValueIsNull("IDVal") ? DG.DB.Utils.Basic.IDNull.ToString() : rs.FieldValueInt("IDVal").ToString();
					// A -1 read from IDVal is stored as IDNull.
					if (_sIDValue == "-1")
						_sIDValue = DG.DB.Utils.Basic.IDNull.ToString();
				}

				if (CheckField(rs, "MeterReadingGroupID"))
					_lMeterReadingGroupID = rs.NZFieldValueInt("MeterReadingGroupID");

				if (CheckField(rs, "Hidden"))
					_blnHidden = rs.FieldValueBool("Hidden");

				if (CheckField(rs, "Required"))
					_blnRequired = rs.FieldValueBool("Required");

				if (CheckField(rs, "ShowUser"))
					_blnShowUser = rs.FieldValueBool("ShowUser");

				// The recordset is closed here, so callers must not read from it after Init.
				Connection.CloseResults(rs);
			}
			_entParent = Parent;
		}

		/// <summary>
		/// Scans the column names one by one for a case-insensitive match, so each call costs time
		/// in proportion to the column count.
		/// </summary>
		private bool CheckField(Results rs, string p)
		{
			for (int n = 0; n < rs.ColumnCount(); n++)
			{
				if (rs.FieldName(n).ToLower() == p.ToLower())
					return true;
			}
			return false;
		}

		internal void Init(Int32 iDisplayMode, DG.Utils.Consts.DialogOpenMode enmOpenMode, Results rs)
		{
			Init(iDisplayMode, enmOpenMode, rs, null);
		}
		internal void Init(Int32 iDisplayMode, DG.Utils.Consts.DialogOpenMode enmOpenMode)
		{
			Init(iDisplayMode, enmOpenMode, null, null);
		}

		/// <summary>
		/// DisplayMode chooses what is written: 1 the attribute definition, with the new ID written
		/// back on insert; 2 the configuration link; 3 the entered value, with its value ID written
		/// back. Any other DisplayMode, or an OpenMode not listed under its case, writes nothing.
		/// </summary>
		public void Save()
		{
			string strErrorMsg = string.Empty;

			bool blnStatusIsRequired = false;

			CoTG cTg = null;

			try
			{
				cTg = new CoTG();

				blnStatusIsRequired = false;

				switch (DisplayMode)
				{
					case 1:	//USER_ATTRIBUTE:	//Collector Attributes
						switch (OpenMode)
						{
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_INSERT:
								cTg.SaveAttribute(this, ref _lngAttributeID);
								break;

							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_UPDATE:
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_COPY:
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_REVERTASSIGNED:
								cTg.SaveAttribute(this);
								break;
						}
						break;

					case 2:	//USER_TRACKING_ATTRIB_STATUS:	//Assigned Attributes
						switch (OpenMode)
						{
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_INSERT:
								cTg.SaveAttribute(this, ref _lngAttributeConfigID);
								blnStatusIsRequired = true;
								break;

							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_UPDATE:
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_COPY:
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_REVERTASSIGNED:
								blnStatusIsRequired = true;
								// In mode 2, update, copy and revert are all saved as inserts, and
								// OpenMode stays INSERT on this object afterwards.
								OpenMode = DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_INSERT;
								cTg.SaveAttribute(this, ref _lngAttributeConfigID);
								break;
						}
						break;

					case 3:	//USER_TRACKING_ATTRIB_STATUS_ENTRY:	//Entered Attribute Values
						switch (OpenMode)
						{
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_INSERT:
							case DG.Utils.Consts.DialogOpenMode.DIALOG_OPEN_UPDATE:
								cTg.SaveAttribute(this, ref _lngCurAttributeValueID);
								break;
						}
						break;
				}

				// Only mode 2 writes status rows: one per child entry type, using the
				// configuration ID that the save above filled in. An empty list writes none.
				if (blnStatusIsRequired)
					if (_EntryTypeList != null && _EntryTypeList.MoveFirst())
					{
						while (!_EntryTypeList.EOF())
						{
							cTg.SaveAttributeStatus((int)TrackingConfigAttributeID, (int)_EntryTypeList.CurrentNode.ID);
							_EntryTypeList.MoveNext();
						}
					}
			}
			finally
			{
				cTg = null;
			}
		}

		/// <summary>
		/// Takes over the definition and value fields; reading fromAttrib.MeterReadingGroup may
		/// load or build the source's group. The group and the reading list are shared with the
		/// source only for meter-reading attributes whose parent is in the entry attribute group;
		/// otherwise this object's group fields are left as they were.
		/// </summary>
		public void Copy(CoShTGAttributes fromAttrib)
		{
			_lngAttributeID = (int)fromAttrib.ID;
			_strCaption = fromAttrib.Caption;
			_strTextValue = fromAttrib.textvalue;
			_sIDValue = fromAttrib.IDValue.ToString();
			_strCurValue = fromAttrib.CurValue;
			_enmDataType = fromAttrib.DataType;
			_strDescription = fromAttrib.Description;
			_blnIsActive = fromAttrib.IsActive;
			_intSystemDefinitionID = fromAttrib.SystemDefinitionID;
			_strLookupCtrlType = fromAttrib.LookupCtrlType;
			_strAttributeName = fromAttrib.Name;
			_strResponseConstraint = fromAttrib.ResponseConstraint;
			_strToolTipText = fromAttrib.ToolTipText;
			_lngAttributeConfigID = (int)fromAttrib.TrackingConfigAttributeID;
			_strDefaultValue = fromAttrib.DefaultValue;
			_blnHidden = fromAttrib.Hidden;
			_blnRequired = fromAttrib.Required;
			_blnShowUser = fromAttrib.ShowUser;
			// The entry-type list is dropped, not copied.
			_EntryTypeList = null;

			if (fromAttrib.Parent != null)
			{
				_entParent = fromAttrib.Parent;
				if (_entParent.TrackingGroupID == (int)DG.Utils.Consts.CoBASEAttributeGroupEASENTRY && fromAttrib.SystemDefinitionID == (int)DG.Utils.Consts.SystemDefinitions.CoGCTrackingDefTypeMETERREADING)
				{
					_lMeterReadingGroupID = fromAttrib.MeterReadingGroupID;
					_oMeterReadingGroup = fromAttrib.MeterReadingGroup;
					_oMeterReadingAttributeList = fromAttrib.MeterReadingAttributeList;
				}
			}
			else
				_entParent = null;
		}

		/// <summary>
		/// Clears each child entry type first, then empties and drops the list and releases the
		/// parent and the group, so the object can no longer serve as a list owner.
		/// </summary>
		public void Clear()
		{
			CoShTGEntryTypes oEntryTypeChild = null;

			string strErrorDesc = string.Empty;

			strErrorDesc = _strAttributeName;
			Parent = null;

			if (_EntryTypeList != null && _EntryTypeList.MoveFirst())
			{
				while (!_EntryTypeList.EOF())
				{
					oEntryTypeChild = (CoShTGEntryTypes)_EntryTypeList.CurrentNode;
					if (oEntryTypeChild != null)
					{
						strErrorDesc = oEntryTypeChild.Name;
						oEntryTypeChild.Clear();
					}
					oEntryTypeChild = null;
					_EntryTypeList.MoveNext();
				}
				_EntryTypeList.Clear();
			}
			_EntryTypeList = null;
			_entParent = null;
			_oMeterReadingGroup = null;
		}
	}
}
