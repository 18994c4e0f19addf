using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using static DG.Utils.Consts;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId exposes this class to COM callers under this name.
	/// </summary>
	[ProgId("CoShTGEntryTypes_NET.CoShTGEntryTypes")]
	public class CoShTGEntryTypes: CoShTGLinkListInterface
	{
		private const string ME_NAME = "CoShTGEntryTypes";

		/// <summary>
		/// Previous/next links let an entry type sit as a node in a CoShTGLinkList. NextNode and
		/// PreviousNode cast any assigned node to this type.
		/// </summary>
		CoShTGEntryTypes _oNextNode; 
		CoShTGEntryTypes _oPreviousNode;

		private int _lTransActionPeriod;
		private DateTime _dTransActionDate = Basic.DateNull;
		private string _sTransActionReference = string.Empty;
		private string _sTransActionSubReference = string.Empty;
		private int _sTransActionReferenceID;
		private int _lTransActionTypeID;

		private int _lngEntryTypeID;	 
		private string _strEntryName = string.Empty;
		private string _strDescription = string.Empty;
		private string _strEquipmentHistoryDesc = string.Empty;
		private int _intTypeID;
		private bool _blnActive;
		private int _lngTrackingConfigEntryTypeID;
		private int _lngTrackingConfigID;
		private int _lngTrackingValueGroupID;
		private int _lngTrackingGroupID;
		private int _lngBaseTypeID;
		private string _strRemarks = string.Empty;
		private string _strHistoryDescription = string.Empty;

		private int _lngLinkID = Basic.IDNull;

		private string _strCaption = string.Empty;
		private string _strToolTipText = string.Empty;
		private int _iDisplayMode;
		private ITGParent _oParent;
		private object _oMasterParent;
		private CoShTGLinkList _AttributeList;
		private CoShTGLinkList _OriginalAttributeList;
		private DialogOpenMode _enmOpenMode = DialogOpenMode.Invalid;
		private string _strTag = string.Empty;
		private bool _bIsDirty;
		private string _sHeader1 = string.Empty;
		private string _sHeader2 = string.Empty;
		private string _sHeader3 = string.Empty;
		private string _sHeader4 = string.Empty;
		private string _sHeader5 = string.Empty;
		private string _sHeader6 = string.Empty;
		private string _sTitleHeader1 = string.Empty;
		private string _sTitleHeader2 = string.Empty;
		private string _sTitleHeader3 = string.Empty;
		private string _sTitleHeader4 = string.Empty;
		private string _sTitleHeader5 = string.Empty;
		private string _sTitleHeader6 = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public CoShTGEntryTypes()
		{
			// The attribute list exists from construction, so Init, Add and Count can use it
			// before any load.
			_AttributeList = new CoShTGLinkList();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~CoShTGEntryTypes()
		{
			_oNextNode = null;
			_oPreviousNode = null;

			// Clear detaches every attribute from this parent and drops both lists.
			Clear();
			_AttributeList = null;
			_OriginalAttributeList = null;
			_oParent = null;	
			_oMasterParent = null;
		}

		/// <summary>
		/// The entry counts as dirty when it has never been given a value group (ID still IDNull),
		/// when MakeDirty set the flag, or when any attribute reports IsChanged. The loop moves the
		/// attribute list cursor and leaves it at the first changed node, or at EOF.
		/// </summary>
		public bool IsDirty() 
		{
			bool blnReturnValue = false;

			// Check whether previous top level item was dirty.
			if (_lngTrackingValueGroupID == Basic.IDNull)
			{
				return true;
			}
			if (_bIsDirty)
				return true;

			// Cycle through child nodes and check whether they are dirty.
			blnReturnValue = false;
			_AttributeList.MoveFirst();
			while (_AttributeList.EOF() == false)
			{
				CoShTGAttributes oTempNode = (CoShTGAttributes)_AttributeList.CurrentNode;
				if (oTempNode.IsChanged == true)
				{
					blnReturnValue = true;
					break;
				}
				else
				{
					oTempNode = null;
				}
				_AttributeList.MoveNext();		
			}

			return blnReturnValue;
		}

		/// <summary>
		/// Clearing an attribute also clears its Parent. Both lists end up null, not empty.
		/// </summary>
		public void Clear() 
		{
			// Clear AttributeList collection.
			if (_AttributeList != null)
			{
				if (_AttributeList.MoveFirst())
				{
					while (!_AttributeList.EOF())
					{
						CoShTGAttributes oTempNode = (CoShTGAttributes)_AttributeList.CurrentNode;
						if (oTempNode != null)
						{
							oTempNode.Parent = null;
							oTempNode.Clear();
						}
						oTempNode = null;
						_AttributeList.MoveNext();
					}
				}
				_AttributeList.Clear();
				_AttributeList = null;
			}

			// Clear OriginalAttributeList collection.
			if (_OriginalAttributeList != null)
			{
				if (_OriginalAttributeList.MoveFirst())
				{
					while (!_OriginalAttributeList.EOF())
					{

						CoShTGAttributes oTempNode = (CoShTGAttributes)_OriginalAttributeList.CurrentNode;
						if (oTempNode != null)
						{
							oTempNode.Parent = null;
							oTempNode.Clear();
						}
						oTempNode = null;
						_OriginalAttributeList.MoveNext();
					}
				}
				_OriginalAttributeList.Clear();
				_OriginalAttributeList = null;
			}

			// Clear Child objects.
			_oParent = null;
			_oMasterParent = null;
		}

		public void Add(CoShTGAttributes oAttribute) 
		{
			_AttributeList.Add(oAttribute);
		}
		/// <summary>
		/// After removal, an attribute whose Parent is another object is added back to that parent.
		/// So removing a borrowed attribute hands it back, and removing an owned one simply drops
		/// it.
		/// </summary>
		public bool Remove(CoShTGLinkListInterface oRemoveObj)
		{
			bool returnVal = false;
			CoShTGAttributes oAttribute = (CoShTGAttributes)oRemoveObj;
			returnVal = this._AttributeList.Remove(oRemoveObj);
			if(oAttribute != null && oAttribute.Parent != null && oAttribute.Parent != this)
			{
				oAttribute.Parent.Add(oAttribute);
			}
			return returnVal;
		}
		/// <summary>
		/// Fills only defaults that are exactly "" from the matching attribute (same ID) in
		/// oTempEntry. Non-empty defaults are never overwritten. A whitespace-only default counts
		/// as filled here, unlike CreateComposite, which trims.
		/// </summary>
		public void ForwardAttributeValues(CoShTGEntryTypes oTempEntry)
		{
			if (this.MoveFirst())
			{
				while (!this.EOF())
				{
					CoShTGAttributes newNode = oTempEntry.GetNode(this.CurrentNode.ID);
					if(newNode!= null && this.CurrentNode.DefaultValue == "")
					{
						this.CurrentNode.DefaultValue = newNode.DefaultValue;
					}
					this.MoveNext();
				}
			}
		}

		/// <summary>
		/// This function is called by the Activities wizard when a new transaction is being 
		/// associated to the FileRef via the Entries.
		/// So the Transaction object has cycled through all these objects and now we need
		/// to remove any they asked to remove (e.g. if they take out the location or media types)
		/// We also need to add any new one in.
		/// </summary> 
		///<param name="oTempEntry"></param>
		///<param name="OverwriteIncomingValues"></param>
		public bool CreateComposite(CoShTGEntryTypes oTempEntry, bool OverwriteIncomingValues)
		{
			CoShTGAttributes oTempAttribute;
			CoShTGAttributes oTempAttribute1;
			CoTG oTempTG;

			// Check whether we have just created the function.
			if (_OriginalAttributeList == null)
				_OriginalAttributeList = new CoShTGLinkList();
			if (_OriginalAttributeList.MoveFirst() == false)
			{
				// Create the Original List.
				oTempTG = new CoTG();
				_OriginalAttributeList.Clear();		
				_OriginalAttributeList.SortAlpha = true;
				if (_AttributeList.MoveFirst())
				{
					while (_AttributeList.EOF() == false)
					{
						// The snapshot holds copies, so later edits to the live attributes do not
						// change it.
						oTempAttribute = oTempTG.CreateEmptyAttribute();
						oTempAttribute.Copy((CoShTGAttributes)_AttributeList.CurrentNode);

						// Add a copy over to the original list.
						_OriginalAttributeList.Add(oTempAttribute);

						oTempAttribute = null;

						_AttributeList.MoveNext();
					}
				}
				oTempTG = null;
			}

			// Cycle through composite and remove anything not in the orginal list.
			CoShTGAttributes oTempAttribute3;
			if (_AttributeList.MoveFirst())
			{			
				while (_AttributeList.EOF() == false)
				{

					oTempAttribute3 = (CoShTGAttributes)_OriginalAttributeList.GetNode(_AttributeList.CurrentNode.ID);

					// We must remove it from the list we cycle - otherwise the 2nd loop below does not
					// properly process it.
					oTempAttribute1 = (CoShTGAttributes)_AttributeList.CurrentNode;
					// The cursor advances before Remove, so removing the current node does not
					// break the walk.
					_AttributeList.MoveNext();

					if (oTempAttribute3 == null)
					{
						// Remove this normally as it has been removed by the are type cycle code.
						Remove(oTempAttribute1);
					}
					else
					{
						
						// Handle Hidden
						oTempAttribute1.Hidden = oTempAttribute3.Hidden;

						// Handle Required
						oTempAttribute1.Required = oTempAttribute3.Required;

						// Default Value
						oTempAttribute1.DefaultValue = oTempAttribute1.DefaultValue.Trim() == "" ? oTempAttribute3.DefaultValue : oTempAttribute1.DefaultValue;					
					}
				}
				oTempAttribute1 = null;			
			}
		
			// Merges the incoming entry. Matching attributes OR their Required and Hidden flags,
			// so a flag set on either side stays set. The incoming non-blank default replaces the
			// existing one only when OverwriteIncomingValues is false. Unmatched attributes move
			// out of oTempEntry into this list. For example, live {A}, incoming {A,B} ends as live
			// {A,B} and incoming {A}.
			if (oTempEntry != null && oTempEntry.MoveFirst())
			{
				while (oTempEntry.EOF() == false)
				{
					oTempAttribute3 = (CoShTGAttributes)_AttributeList.GetNode(oTempEntry.CurrentNode.ID);
					oTempAttribute1 = oTempEntry.CurrentNode;
					if (oTempAttribute3 != null)
					{
						// Handle Required
						oTempAttribute3.Required = oTempAttribute3.Required || oTempEntry.CurrentNode.Required;

						// Handle Hidden - Complete Hidden unlike Required
						oTempAttribute3.Hidden = oTempAttribute3.Hidden || oTempEntry.CurrentNode.Hidden;

						// Default Value - If being overwritten use new value.
						if (OverwriteIncomingValues == false)
							oTempAttribute3.DefaultValue = oTempEntry.CurrentNode.DefaultValue.Trim() != "" ? oTempEntry.CurrentNode.DefaultValue : oTempAttribute3.DefaultValue ;
						oTempEntry.MoveNext();
					}
					else
					{
						// The advance comes first because Remove takes the node out of the list
						// being walked.
						oTempEntry.MoveNext();
						// We have to remove it from the oTempEntry list and move it to this one - so we dont
						// need to pick it up twice.
						oTempEntry.Remove(oTempAttribute1);					
						_AttributeList.Add(oTempAttribute1);
					}
					oTempAttribute1 = null;
				}
			}

			// ********************** Attribute processing - Encase etc.  **************** 
			oTempAttribute1 = null;
			// Meter Reading Groups.  If it is a meter being saved.
			if (_AttributeList.MoveFirst())
			{
				// Only the first meter reading attribute with a positive ID is expanded. Its
				// sub-attributes are appended to this list, and then the loop stops. A null
				// sub-list stops the loop without adding anything.
				while (_AttributeList.EOF() == false)
				{
					oTempAttribute1 = (CoShTGAttributes)_AttributeList.CurrentNode;
					if (oTempAttribute1.SystemDefinitionID == CoShTGAttributes.eSystemDefinition.MeterReading && oTempAttribute1.ID > 0)
					{
						// If there are no sub attributes then end it here....
						if (oTempAttribute1.MeterReadingAttributeList == null)
						{
							break;
						}
						// Add all the associated attributes as this is a meter reading record. They are only
						// able to edit the textvalue.
						for (int i = 0; i < oTempAttribute1.MeterReadingAttributeList.Count ; i++)
						{
							oTempAttribute3 = oTempAttribute1.MeterReadingAttributeList[i];
							_AttributeList.Add(oTempAttribute3);								
						}
						break;
					}
					_AttributeList.MoveNext();
				}
				oTempAttribute1 = null;
			}

			// Remove ShTrackEncase records if contained in this entry and there 
			// are other attributes.
			if (_AttributeList.Count > 1)
			{
				// Drop the Encase object.
				if (_AttributeList.MoveFirst())
				{
					while (_AttributeList.EOF() == false)
					{
						oTempAttribute1 = (CoShTGAttributes)_AttributeList.CurrentNode;
						if (oTempAttribute1.SystemDefinitionID == CoShTGAttributes.eSystemDefinition.EncaseAssociation)
						{
							break;
						}
						else
						{
							oTempAttribute1 = null;
						}
						_AttributeList.MoveNext();					
					}
					if (oTempAttribute1 != null)
					{
						_AttributeList.Remove(oTempAttribute1);
						oTempAttribute1 = null;
					}
				}
			}
			// This overload returns false on every path, so callers cannot use the result to
			// detect success.
			return false;

		}

		public bool CreateComposite(CoShTGEntryTypes oTempEntry) 
		{

			return CreateComposite(oTempEntry, false);
		
		}

		public bool CreateComposite() 
		{
			return CreateComposite(null, false);
		}

		/// <summary>
		/// With bOnlyDisplayWhenReq true, the result only checks that every required attribute is
		/// answered. A required meter reading defers to its group's RequirementsAreMet, and a null
		/// group passes. With it false, at least one visible optional attribute must also hold
		/// text, unless there are no optional attributes. For example, required answered plus two
		/// blank optionals gives false, while required answered plus no optionals gives true.
		/// </summary>
		public bool AreAllAttributesAnswered(bool bOnlyDisplayWhenReq) 
		{
			bool returnVal = false;
			bool bInformationAdded = false;
			CoShTGAttributes oTempAttribute;
			int lngTotalAttributes;

			returnVal = true;
			bInformationAdded = false;
			lngTotalAttributes = 0;
			if (_AttributeList != null && _AttributeList.MoveFirst())
			{
				while (_AttributeList.EOF() == false)
				{
					oTempAttribute = (CoShTGAttributes)_AttributeList.CurrentNode;
					if (oTempAttribute != null)
					{
						if (oTempAttribute.Required)
						{
							// Handle meterreading attribute types
							if (oTempAttribute.SystemDefinitionID == CoShTGAttributes.eSystemDefinition.MeterReading && oTempAttribute.ID > 0)
							{
								if (oTempAttribute.MeterReadingGroup != null)
								{
									if (!oTempAttribute.MeterReadingGroup.RequirementsAreMet)
									{
										returnVal = false;
									}
								}
							}
							else if (oTempAttribute.textvalue.Trim() == "")
							{
								returnVal = false;
							}
						}
						else if (oTempAttribute.Hidden == false && oTempAttribute.textvalue.Trim() != "")
						{
							bInformationAdded = true;
							// Optional attributes are counted whether or not they are answered. A
							// zero count is what lets an all-required entry pass the stricter
							// mode.
							lngTotalAttributes = lngTotalAttributes + 1;
						}
						else
						{
							lngTotalAttributes = lngTotalAttributes + 1;
						}
					}
					oTempAttribute = null;
					_AttributeList.MoveNext();
				}
			}
			// Retrun function reflecting true or false	
			if (bOnlyDisplayWhenReq == true)
			{
				return returnVal;
			}
			else
			{
				// Non-short-circuit & and | are used, but on bools the result is the same as &&
				// and ||.
				return returnVal & (bInformationAdded | (lngTotalAttributes == 0));
			}
		}

		public bool AreAllAttributesAnswered() 
		{
			return (AreAllAttributesAnswered(true));
		}

		/// <summary>
		/// Validates attributes that hold text, and meter readings always. Validation stops at the
		/// first failure, or at the first attribute with a negative ID. The cursor is saved first
		/// and restored by ID afterwards, so callers walking the list keep their position. An empty
		/// or null list validates as true.
		/// </summary>
		public bool ValidateAttributes() 
		{
			
			bool returnVal = false;
			CoShTGAttributes oTempAttribute = null;
			CoShTGAttributes oTempAttribute1 = null;

			returnVal = true; 

			// Cycle through attributes...
			if (_AttributeList != null)
			{
				oTempAttribute1 = (CoShTGAttributes)_AttributeList.CurrentNode;
				if (_AttributeList.MoveFirst())
				{
					while (_AttributeList.EOF() == false)
					{
						oTempAttribute = (CoShTGAttributes)_AttributeList.CurrentNode;
						if (oTempAttribute.ID < 0)
						{
							// No reason to continue, no data to worry about.
							break;
						}
						// We need to override the date as the validation function will always attempt 
						// to make sure that the date falls within the TransDate - to be updated if 
						// they haven't input the date
						// or if they are updating a piece of information and not the transdate itself.
						if (oTempAttribute.textvalue.Trim() != "" || oTempAttribute.SystemDefinitionID == CoShTGAttributes.eSystemDefinition.MeterReading)
						{
							// This runs before Validate so the date check uses this entry's
							// parent. It reassigns the parent of the attribute's parent.
							if (Parent != null)
							{
								// Override the Parent's TransDate for validation.
								oTempAttribute.Parent.Parent = this.Parent;
							}

							if (oTempAttribute.Validate() == false)
							{
								returnVal = false;
								break;
							}
						}
						oTempAttribute = null;
						_AttributeList.MoveNext();
					}
				}
			}
			if (oTempAttribute1 != null)
			{
				oTempAttribute = (CoShTGAttributes)_AttributeList.SetNode(oTempAttribute1.ID);
			}
			oTempAttribute1 = null;
			oTempAttribute = null;

			return returnVal;
		}
   
		/// <summary>
		/// This function is designed to determine whether a ShTrackingAtribute is 
		/// either not required to be displayed or if all the attributes are hidden
		/// due to ProcessList rules.
		/// </summary>
		public bool Hidden
		{	
			get
			{
				bool returnVal = false;
				CoShTGAttributes oTempAttribute = null;
				CoShTGAttributes oTempAttribute1 = null;

				returnVal = true; 

				// Cycle through attributes...
				if (_AttributeList != null)
				{
					oTempAttribute1 = (CoShTGAttributes)_AttributeList.CurrentNode;

					if (_AttributeList.MoveFirst())
					{
						while (_AttributeList.EOF() == false)
						{
							oTempAttribute = (CoShTGAttributes)_AttributeList.CurrentNode;
							if (oTempAttribute.Hidden == false)
							{
								returnVal = false;
								break;
							}
							oTempAttribute = null;
							_AttributeList.MoveNext();
						}
					}
				}
				
				if (oTempAttribute1 != null)
				{
					oTempAttribute = (CoShTGAttributes)_AttributeList.SetNode(oTempAttribute1.ID);
				}
				oTempAttribute1 = null;
				oTempAttribute = null;

				return returnVal;
			}
		}

		public CoShTGAttributes CurrentNode 
		{
			get { return (CoShTGAttributes)_AttributeList.CurrentNode; }
		}

		public ITGParent Parent 
		{
			get { return _oParent; }
			set	 { _oParent = value; }
		}

		public object MasterParent 
		{
			get { return _oMasterParent; }
			set { _oMasterParent = value; }
		}

		public string Tag 
		{
			get { return _strTag; }
			set { _strTag = value; }
		}

		public DialogOpenMode OpenMode	
		{
			get { return _enmOpenMode; }
			set { _enmOpenMode = value; }
		}

		public int DisplayMode
		{
			get { return _iDisplayMode; }
			set { _iDisplayMode = value; }
		}

		public bool MakeDirty
		{
			set { _bIsDirty = value; }
		}

		public int Count
		{
			get { return _AttributeList.Count; }
		}

		public int TrackingValueGroupID
		{
			get { return _lngTrackingValueGroupID; }
			set { _lngTrackingValueGroupID = value; }
		}

		public int TrackingGroupID
		{
			get { return _lngTrackingGroupID; }
			set { _lngTrackingGroupID = value; }
		}

		/// <summary>
		/// The setter is ignored unless OpenMode is Edit. Set OpenMode before assigning this.
		/// </summary>
		public int TrackingConfigID
		{
			get { return _lngTrackingConfigID; }
			set 
			{
				if (_enmOpenMode == DialogOpenMode.Edit)
				{
					_lngTrackingConfigID = value; 
				}
			}
		}

		public int TrackingConfigEntryTypeID
		{
			get { return _lngTrackingConfigEntryTypeID; }
		}

		public string EquipmentHistoryDesc 
		{
			get { return _strEquipmentHistoryDesc; }
			set { _strEquipmentHistoryDesc = value; }
		}

		/// <summary>
		/// Setting the description also sets the tooltip text.
		/// </summary>
		public string Description 
		{
			get { return _strDescription; }
			set 
			{ 
				_strDescription = value;
				_strToolTipText = value;
			}
		}

		public bool Active 
		{
			get { return _blnActive;}
			set { _blnActive = value; }
		}

		/// <summary>
		/// Purpose: Returns and Receives the Transaction Type.
		/// </summary>		
		public int TransActionTypeID
		{
			get	{return _lTransActionTypeID;}
			set	{_lTransActionTypeID = value;}
		}

		/// <summary>
		/// Purpose: Returns and Receives the TransActionReferenceID.
		/// </summary>		
		public int TransActionReferenceID
		{
			get	{return _sTransActionReferenceID;}
			set	{_sTransActionReferenceID = value;}
		}

		/// <summary>
		/// Purpose: Returns and Receives the TransActionReference.
		/// </summary>		
		public string TransActionReference
		{
			get	{ return _sTransActionReference; }
			set	{ _sTransActionReference = value; }
		}

		/// <summary>
		/// Purpose: Returns and Receives the TransactionSubReference.
		/// </summary>		
		public string TransactionSubReference
		{
			get	{ return _sTransActionSubReference; }
			set	{ _sTransActionSubReference = value; }
		}

		/// <summary>
		/// Purpose: Returns and receives the TransActionPeriod.
		/// </summary>		
		public int TransActionPeriod
		{
			get	{return _lTransActionPeriod;}
			set	{_lTransActionPeriod = value;}
		}

		/// <summary>
		/// Purpose: Returns and Receives the TransactionDate.
		/// </summary>		
		public DateTime TransactionDate
		{
			get	{ return _dTransActionDate; }
			set	{ _dTransActionDate = value; }
		}

		/// <summary>
		/// Purpose:Returns and receives the TypeID.
		/// </summary> 
		public int TypeID 
		{
			get { return _intTypeID; }
			set { _intTypeID = value; }
		}

		public string Remarks
		{
			get	{ return _strRemarks; }
			set	{ _strRemarks = value; }
		}

		public string HistoryDescription 
		{
			get { return _strHistoryDescription; }
			set { _strHistoryDescription = value; }
		}

		/// <summary>
		/// Purpose: Returns the LinkID.
		/// </summary> 
		public int LinkID
		{
			get	
			{ 
				if (_oParent != null) 
				{
					return _oParent.LinkID;
				}
				else
				{
					return Basic.IDNull;
				}
			}
		}

		/// <summary>
		/// Purpose:Returns and receives the Name.
		/// </summary> 
		public string Name
		{
			get	{ return _strEntryName; }
			set	{ _strEntryName = value; }
		}

		/// <summary>
		/// Purpose:Returns the ID.
		/// </summary> 
		public int ID
		{
			get	{ return _lngEntryTypeID; }
		}

		public string Header1 { get => _sHeader1; set => _sHeader1 = value; }
		public string Header2 { get => _sHeader2; set => _sHeader2 = value; }
		public string Header3 { get => _sHeader3; set => _sHeader3 = value; }
		public string Header4 { get => _sHeader4; set => _sHeader4 = value; }
		public string Header5 { get => _sHeader5; set => _sHeader5 = value; }
		public string Header6 { get => _sHeader6; set => _sHeader6 = value; }
		public string TitleHeader1 { get => _sTitleHeader1; set => _sTitleHeader1 = value; }
		public string TitleHeader2 { get => _sTitleHeader2; set => _sTitleHeader2 = value; }
		public string TitleHeader3 { get => _sTitleHeader3; set => _sTitleHeader3 = value; }
		public string TitleHeader4 { get => _sTitleHeader4; set => _sTitleHeader4 = value; }
		public string TitleHeader5 { get => _sTitleHeader5; set => _sTitleHeader5 = value; }
		public string TitleHeader6 { get => _sTitleHeader6; set => _sTitleHeader6 = value; }

		public CoShTGLinkListInterface NextNode 
		{
			get { return _oNextNode; }
			set { _oNextNode = (CoShTGEntryTypes)value; }
		}

		public CoShTGLinkListInterface PreviousNode 
		{
			get { return _oPreviousNode; }
			set	{ _oPreviousNode = (CoShTGEntryTypes)value; }
		}

		/// <summary>
		/// Purpose: Returns/Receives the BaseTypeID
		/// </summary>
		public int BaseTypeID
		{
			get	{ return _lngBaseTypeID; }
			set	{ _lngBaseTypeID = value; }
		}

		/// <summary>
		/// Copies scalar fields. Dirty state is taken from the source's IsDirty(), which also moves
		/// the source's cursor. LinkID comes from the source's parent. With bCopyAttributeList, a
		/// new list of attribute copies replaces the current one. Its SortAlpha setting is not
		/// carried over, and the original list is not copied. A null source leaves this entry
		/// unchanged.
		/// </summary>
		public void Copy(CoShTGEntryTypes fromEntry, bool bCopyAttributeList)
		{
			CoTG oTempTG;
			CoShTGAttributes oTempAttribute;

			// Check for null oFromEntry object, if it is null then
			// exit sub.
			if (fromEntry == null)
			{
				return;
			}
			
			_lngEntryTypeID = fromEntry.ID;
			_strEntryName = fromEntry.Name;
			_strDescription = fromEntry.Description;
			_strEquipmentHistoryDesc = fromEntry.EquipmentHistoryDesc;

			_intTypeID = fromEntry.TypeID;

			_blnActive = fromEntry.Active;
			_lngTrackingConfigEntryTypeID = fromEntry.TrackingConfigEntryTypeID;
			_lngTrackingConfigID = fromEntry.TrackingConfigID;
			_lngTrackingValueGroupID = fromEntry.TrackingValueGroupID;
			_strRemarks = fromEntry.Remarks;
			_strHistoryDescription = fromEntry.HistoryDescription;
			
				_lngTrackingGroupID = fromEntry.TrackingGroupID;
				_lTransActionTypeID = fromEntry.TransActionTypeID;
				_dTransActionDate = fromEntry.TransactionDate;
				_lTransActionPeriod = fromEntry.TransActionPeriod;
				_sTransActionReference = fromEntry.TransActionReference;
				_sTransActionSubReference = fromEntry.TransactionSubReference;
				_sTransActionReferenceID = fromEntry.TransActionReferenceID;

				_bIsDirty = fromEntry.IsDirty();
				_lngLinkID = fromEntry.LinkID;

			if (bCopyAttributeList == true)
			{

				// Make sure the list is reset.
				_AttributeList = new CoShTGLinkList();
				
				// Check whether there is a list with anything in it.
				if (fromEntry.MoveFirst())
				{
					// Create TG - doesnt do much at all but remove a tg dependency for now.
					oTempTG = new CoTG();
					while(!fromEntry.EOF())
					{
						oTempAttribute = oTempTG.CreateEmptyAttribute();
						oTempAttribute.Copy(fromEntry.CurrentNode);
						_AttributeList.Add(oTempAttribute);
						oTempAttribute = null;
						fromEntry.MoveNext();
					}
					oTempTG = null;
				}
			}
		}
		/// <summary>
		/// 
		/// </summary> 
		///<param name="fromEntry"></param>
		public void Copy(CoShTGEntryTypes fromEntry)
		{
			Copy(fromEntry, false);
		}

		/// <summary>
		/// Restores text, ID value and default from the matching attribute (same ID) in oOrigEntry.
		/// Attributes absent from the original are removed, so the list shrinks to the original's
		/// IDs. A null original is a no-op.
		/// </summary>
		public void RevertToCopy(CoShTGEntryTypes oOrigEntry)
		{

			if (oOrigEntry == null)
			{
				return;
			}

			CoShTGAttributes oTempAttribute;
			CoShTGAttributes oTempAttribute1;

			if (MoveFirst())
			{
				while (!EOF())
				{
					oTempAttribute = CurrentNode;
					if (oTempAttribute != null)
					{
						oTempAttribute1 = oOrigEntry.GetNode(oTempAttribute.ID);
						if (oTempAttribute1 != null)
						{
							oTempAttribute.textvalue = oTempAttribute1.textvalue;
							oTempAttribute.IDValue = oTempAttribute1.IDValue;
							oTempAttribute.DefaultValue = oTempAttribute1.DefaultValue;
							MoveNext();
						}
						else
						{
							// The cursor advances before Remove so the walk continues past the
							// removed node.
							MoveNext();
							Remove(oTempAttribute);
						}
					}
					else
					{
						MoveNext();
					}
					oTempAttribute = null;
					oTempAttribute1 = null;
				}
			}
		}

		public void Init(int iDisplayMode, DialogOpenMode enmOpenMode, Results rs, ITGParent oParent)
		{
			Init(iDisplayMode, enmOpenMode, rs, oParent, null);
		}

		public void Init(int iDisplayMode, DialogOpenMode enmOpenMode, Results rs)
		{
			Init(iDisplayMode, enmOpenMode, rs, null, null);
		}

		public void Init(int iDisplayMode, DialogOpenMode enmOpenMode)
		{
			Init(iDisplayMode, enmOpenMode, null, null, null);
		}
		
		/// <summary>
		/// Resets every field to its null or default state before loading, so a reused object keeps
		/// no values from earlier. The attribute list itself is not emptied. With a result set,
		/// values come from the current row. Optional columns are read only when CheckField finds
		/// them, and otherwise stay at IDNull or empty. The result set is closed here, so callers
		/// must not reuse it.
		/// </summary>
		public void Init(int iDisplayMode, DialogOpenMode enmOpenMode, Results rs, ITGParent oParent, object oMasterParent)
		{
			OpenMode = enmOpenMode;
			DisplayMode = iDisplayMode;

			_lngEntryTypeID = Basic.IDNull;
			_intTypeID = 3;
			_strEntryName = "";
			_strDescription = ""; 
			_strEquipmentHistoryDesc = "";
			_blnActive = true;
			_strCaption = "";
			_strToolTipText = "";
			_lngTrackingConfigEntryTypeID = Basic.IDNull;
			_lngTrackingConfigID = Basic.IDNull;
			_lngTrackingValueGroupID = Basic.IDNull;
			_lngTrackingGroupID = Basic.IDNull;
			_strRemarks = "";
			_strHistoryDescription = "";

			_lngLinkID = Basic.IDNull;

			_lTransActionTypeID = Basic.IDNull;
			_dTransActionDate = Basic.DateNull;
			_lTransActionPeriod = -1;
			_sTransActionReference = "";
			_sTransActionSubReference = "";
			_sTransActionReferenceID = Basic.IDNull;

			_bIsDirty = false;
			_AttributeList.SortAlpha = true;
			// Populate Copy of Object...
			if (rs != null)
			{
				_lngEntryTypeID = rs.NZFieldValueInt("ShEntryTypeID");
				// A null TypeID falls back to the same default, 3, as a load without a result set.
				_intTypeID = (rs.NZFieldValueID("TypeID") == Basic.IDNull) ? 3 : (int)rs.FieldValueInt("TypeID");
				_strEntryName = rs.NZFieldValueString("EntryName");
				_strDescription = rs.NZFieldValueString("Description");
				_strCaption = rs.NZFieldValueString("EntryName");
				_strToolTipText = rs.NZFieldValueString("Description");
				_strEquipmentHistoryDesc = rs.NZFieldValueString("EquipmentHistoryDescription");
				_blnActive = rs.FieldValueBool("Active");
				if (CheckField(rs, "ShTrackingConfigEntryTypeID"))
				{
					_lngTrackingConfigEntryTypeID = rs.NZFieldValueID("ShTrackingConfigEntryTypeID");
				}
				else
				{
					_lngTrackingConfigEntryTypeID = Basic.IDNull;
				}
				if (CheckField(rs, "ShTrackingConfigID"))
				{
					_lngTrackingConfigID = rs.NZFieldValueID("ShTrackingConfigID");
				}
				else
				{
					_lngTrackingConfigID = Basic.IDNull;
				}
				if (CheckField(rs, "ShTrackingGroupID"))
				{
					_lngTrackingGroupID = rs.NZFieldValueID("ShTrackingGroupID");
				}
				else
				{
					_lngTrackingGroupID = Basic.IDNull;
				}
				_lngBaseTypeID = rs.NZFieldValueInt("BaseTypeID");
				
				_lTransActionTypeID = rs.NZFieldValueID("TransActionTypeID");
				if (CheckField(rs, "LinkID"))
				{
					_lngLinkID = rs.NZFieldValueID("LinkID");
				}
				if (CheckField(rs, "ShTrackingValueGroupID"))
				{
					_lngTrackingValueGroupID = rs.NZFieldValueID("ShTrackingValueGroupID");
				}
				if (CheckField(rs, "Remarks"))
				{
					_strRemarks = rs.NZFieldValueString("Remarks");
				}
				if (CheckField(rs, "HistoryDescription"))
				{
					_strHistoryDescription = rs.NZFieldValueString("HistoryDescription");
				}

				Connection.CloseResults(rs);
			}// End if (rs != null)

			// Assign Parent Object Reference...
			_oParent = oParent;
			_oMasterParent = oMasterParent;
		}

		/// <summary>
		/// Exact, case-sensitive column name match with a linear scan over all columns.
		/// </summary>
		private bool CheckField(Results rs, string p)
		{
			for (int i = 0; i < rs.ColumnCount(); i++)
			{
				if (rs.FieldName(i) == p)
					return true;
			}
			return false;
		}

		/// <summary>
		/// How the entry row is saved depends on DisplayMode and OpenMode. Any other combination
		/// throws. Attributes with a positive ID are then saved with this as their parent.
		/// Pre-commit commands run only when attributes were saved and the flag is set. Returns
		/// only the entry save result.
		/// </summary>
		public bool Save(bool bOnCollectCallPreCommitCode)
		{
			bool returnVal = false;

			CoShTGAttributes oTempAttribute;
			CoTG oTempTG;
			bool bSaveAttributes;

			oTempTG = new CoTG();
			bSaveAttributes = true;
			// DO NOT CALL THIS FUNCTION OUTSIDE THIS LIBRARY!!!!!!!!!!!!!
			// BECAUSE OF THE LOGIC BELOW.
			switch (this.DisplayMode)
			{
				case (int)TGDisplayMode.MaintainEntryTypes:
					switch (OpenMode)
					{
						case DialogOpenMode.Add:
						case DialogOpenMode.AssociateRecords:
						case DialogOpenMode.Invalid:
							returnVal = oTempTG.SaveEntryType(this);
							break; 
						case DialogOpenMode.Edit:
							returnVal = oTempTG.SaveEntryType(this, ref _lngEntryTypeID);
							break; 
						default:
							throw new ApplicationException("System Error:  Invalid Open Mode in CoSHTGEntryTypes.");
					}
					break;
				case (int)TGDisplayMode.MaintainTrackingCollectionsDefinition:
					switch (OpenMode)
					{
						case DialogOpenMode.Add:
						case DialogOpenMode.AssociateRecords:
						case DialogOpenMode.Invalid:
							// An add here switches to Edit before saving, so the next save takes
							// the Edit branch and writes into the ID returned by this one.
							OpenMode = DialogOpenMode.Edit;
							returnVal = oTempTG.SaveEntryType(this, ref _lngTrackingConfigEntryTypeID);
							break; 
						case DialogOpenMode.Edit:
							returnVal = oTempTG.SaveEntryType(this, ref _lngTrackingConfigEntryTypeID);
							break; 
						default:
							throw new ApplicationException("System Error:  Invalid Open Mode in CoSHTGEntryTypes.");
					}
					break;
				case (int)TGDisplayMode.GroupMode:
					switch (OpenMode)
					{
						case DialogOpenMode.Edit:
							// In group edit, an entry that is not dirty saves neither the entry
							// nor its attributes, and the method returns false.
							bSaveAttributes = false;
							if (IsDirty())
							{
								returnVal = oTempTG.SaveEntryType(this, ref _lngTrackingValueGroupID);
								bSaveAttributes = true;
							}
							break;
						case DialogOpenMode.Add:
							returnVal = oTempTG.SaveEntryType(this);
							break; 
						default:
							throw new ApplicationException("System Error:  Invalid Open Mode in CoSHTGEntryTypes.");
					}
					break;
				default:
					throw new ApplicationException("System Error:  Invalid Display Mode in CoSHTGEntryTypes.");
			}
			if (bSaveAttributes)
			{
				if ((_AttributeList != null) && (_AttributeList.MoveFirst() == true))
				{
					while (_AttributeList.EOF() == false)
					{
						oTempAttribute = (CoShTGAttributes)_AttributeList.CurrentNode;

						if (oTempAttribute.ID > 0)
						{
							oTempAttribute.Parent = this;
							oTempAttribute.Save();
							oTempAttribute = null;					
						}
						_AttributeList.MoveNext();		
					}
				}
				if (bOnCollectCallPreCommitCode == true)
				{
					oTempTG.ProcessPreCommitEntryCommands(this);
				}
			}
			oTempTG = null;
			return (returnVal);
		}

		public bool Save()
		{

			return (Save(false));

		}

		/// <summary>
		/// 
		/// </summary> 
		/// <param name="sSearchStr"></param>
		public CoShTGAttributes GetNode(string sSearchStr) 
		{
			return (CoShTGAttributes)_AttributeList.GetNode(sSearchStr);
		}

		/// <summary>
		/// 
		/// </summary> 
		/// <param name="lID"></param>
		public CoShTGAttributes GetNode(int lID) 
		{
			return (CoShTGAttributes)_AttributeList.GetNode(lID);
		}

		public bool EOF() 
		{
			return _AttributeList.EOF();
		}

		public bool BOF() 
		{
			return _AttributeList.BOF();
		}

		public bool MoveFirst() 
		{
			return _AttributeList.MoveFirst();
		}

		public bool MoveLast() 
		{
			return _AttributeList.MoveLast();
		}

		public bool MoveNext() 
		{
			return _AttributeList.MoveNext();
		}

		public bool MovePrevious() 
		{
			return _AttributeList.MovePrevious();
		}
	}
}
