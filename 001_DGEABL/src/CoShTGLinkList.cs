/*
 * Keeps a doubly linked list of CoShTGLinkListInterface nodes with a root, an end, a count and a
 * movable cursor. Add places each node by Name, ID or Tag, depending on which sort flag is set, or
 * appends it when no flag is set; Sort relinks the existing nodes under the current flag. Lookups
 * by ID or Name walk from the root, and Remove relinks the neighbors and moves the cursor off a
 * removed node. Callers iterate with MoveFirst, MoveNext, EOF and the related methods, which share
 * one cursor that Add, Sort and SetNode also reposition.
 */
using System;
using DG.DB.Utils;
using System.Text;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoShTGLinkList_NET.CoShTGLinkList")]
    public class CoShTGLinkList
    {
        /// <summary>
        /// Number of linked nodes; Add increments it, Remove decrements it and Sort recomputes it.
        /// </summary>
        private int _lCount;
        private CoShTGLinkListInterface _oRoot;
        private CoShTGLinkListInterface _oEnd;
        /// <summary>
        /// The cursor shared by the Move methods, CurrentNode, EOF, Add, Remove, Sort and SetNode.
        /// </summary>
        private CoShTGLinkListInterface _oCurObj;
        private bool _bSortAlpha;
        private bool _bSortNumeric;
        private bool _bSortTag;
        public CoShTGLinkListInterface CurrentNode
        {
            get { return _oCurObj; }
        }

        public int Count
        {
            get { return _lCount; }
        }

        //sorts by Name
        public bool SortAlpha
        {
            get { return _bSortAlpha; }
            // Setting true clears the other two flags, and setting false leaves them as they were,
            // so the setters keep at most one flag true. Example: with SortTag true, setting
            // SortAlpha true makes SortTag false, while setting SortAlpha false keeps SortTag
            // true.
            set { _bSortAlpha = value; _bSortTag = (value == false && _bSortTag == true) ? true : false; _bSortNumeric = (value == false && _bSortNumeric == true) ? true : false; }
        }
        //sorts by ID
        public bool SortNumeric
        {
            get { return _bSortNumeric; }
            // Same rule as SortAlpha: true clears the other two flags, false leaves them
            // unchanged.
            set { _bSortNumeric = value; _bSortAlpha = (value == false && _bSortAlpha == true) ? true : false; _bSortTag = (value == false && _bSortTag == true) ? true : false; }
        }
        //Sort by Tag
        public bool SortTag
        {
            get { return _bSortTag; }
            set { _bSortTag = value; _bSortAlpha = (value == false && _bSortAlpha == true) ? true : false; _bSortNumeric = (value == false && _bSortNumeric == true) ? true : false; }
        }

        /// <summary>
        /// True when the cursor is null: on a new or emptied list, or after MoveNext or
        /// MovePrevious runs off an end.
        /// </summary>
        public bool EOF()
        {
            if (_oCurObj == null) { return true; } else { return false; }
        }

        /// <summary>
        /// Unlike EOF, this checks only whether the list is empty, not where the cursor is.
        /// </summary>
        public bool BOF()
        {
            return (_oRoot == null);
        }

        public bool MoveFirst()
        {
            _oCurObj = _oRoot;
            if (_oCurObj == null) { return false; } else { return true; }
        }

        public bool MoveLast()
        {
            _oCurObj = _oEnd;
            if (_oCurObj == null) { return false; } else { return true; }
        }

        /// <summary>
        /// Precondition: the cursor must not be null, that is EOF must be false, because its
        /// NextNode is read directly; the same holds for MovePrevious.
        /// </summary>
        public bool MoveNext()
        {
            _oCurObj = _oCurObj.NextNode;
            if (_oCurObj == null) { return false; } else { return true; }
        }

        public bool MovePrevious()
        {
            _oCurObj = _oCurObj.PreviousNode;
            if (_oCurObj == null) { return false; } else { return true; }
        }

        public void Add(CoShTGLinkListInterface obj)
        {
            // The GetNode lookup below throws when the node's ID equals Basic.IDNull and its Name
            // is empty, so such a node is rejected before any linking; the lookup also walks the
            // current list under the count guard.
            CoShTGLinkListInterface oNode = null;
            //check to see if it's already there.
            oNode = GetNode(obj.ID, obj.Name);
            //Insert the Node
            // case: empty list
            if (_oRoot == null)
            {
                // The first node becomes both root and end; its NextNode is cleared after the
                // branches.
                _oRoot = obj;
                _oRoot.PreviousNode = null;
                _oEnd = obj;
            }
            // case: sort alpha 
            else if (_bSortAlpha || (_bSortAlpha && _bSortNumeric && _bSortTag))
            {
                // Names are compared without regard to case by upper-casing both sides and using
                // string.CompareTo, which is culture-sensitive. A node that sorts before the root
                // becomes the new root, and one equal to or after the end is appended, so equal
                // names keep insertion order.
                if (_oRoot.Name.ToUpper().CompareTo(obj.Name.ToUpper()) > 0)
                {
                    obj.PreviousNode = null;
                    obj.NextNode = _oRoot;
                    _oRoot.PreviousNode = obj;
                    _oRoot = obj;
                }
                else if (obj.Name.ToUpper().CompareTo(_oEnd.Name.ToUpper()) >= 0)
                {
                    _oEnd.NextNode = obj;
                    obj.PreviousNode = _oEnd;
                    obj.NextNode = null;
                    _oEnd = obj;
                }
                else
                {
                    // Here the name lies after the root and before the end, so some adjacent pair
                    // brackets it and oNode.NextNode is not null before the match. Example: with
                    // A, C, E and new D, the test fails at A because D is not before C, and
                    // succeeds at C, so D is linked between C and E.
                    oNode = _oRoot;
                    // Added Int variable to fail-fast if list does not terminate
                    int icounter = 0;

                    // The counter caps the walk at 100000 steps; if the links loop back, the walk
                    // would otherwise never reach null.
                    while (oNode != null && icounter++ < 100000)
                    {
                        if ((oNode.Name.ToUpper().CompareTo(obj.Name.ToUpper()) <= 0)
                            && (obj.Name.ToUpper().CompareTo(oNode.NextNode.Name.ToUpper()) < 0))
                        {
                            obj.NextNode = oNode.NextNode;
                            oNode.NextNode.PreviousNode = obj;
                            oNode.NextNode = obj;
                            obj.PreviousNode = oNode;
                            break;
                        }
                        oNode = oNode.NextNode;
                    }

                    // Only a walk that used up all 100000 steps leaves the counter above the
                    // limit, because the failing test still increments it; a walk that breaks or
                    // reaches null stays at or below the limit.
                    if (icounter > 100000)
                    {
                        throw new ApplicationException("Infinitely iterative conditional operation.  Please do not panic.  It's not your fault.  Contact DORROREL support.");
                    }
                }
            }
            // case: sort numeric
            else if (_bSortNumeric)
            {
                // Same placement as the name case, comparing IDs as integers; a new node with an
                // ID equal to an existing one goes after it.
                if (_oRoot.ID > obj.ID)
                {
                    obj.PreviousNode = null;
                    obj.NextNode = _oRoot;
                    _oRoot.PreviousNode = obj;
                    _oRoot = obj;
                }
                else if (obj.ID >= _oEnd.ID)
                {
                    _oEnd.NextNode = obj;
                    obj.PreviousNode = _oEnd;
                    obj.NextNode = null;
                    _oEnd = obj;
                }
                else
                {
                    oNode = _oRoot;
                    while (oNode != null)
                    {
                        if ((oNode.ID <= obj.ID)
                            && (obj.ID < oNode.NextNode.ID))
                        {
                            obj.NextNode = oNode.NextNode;
                            oNode.NextNode.PreviousNode = obj;
                            oNode.NextNode = obj;
                            obj.PreviousNode = oNode;
                            break;
                        }
                        oNode = oNode.NextNode;
                    }
                }
            }
            // Sort by Tag
            else if (_bSortTag)
            {
                // Same placement again, comparing Tag values without regard to case.
                if (_oRoot.Tag.ToUpper().CompareTo(obj.Tag.ToUpper()) > 0)
                {
                    obj.PreviousNode = null;
                    obj.NextNode = _oRoot;
                    _oRoot.PreviousNode = obj;
                    _oRoot = obj;
                }
                else if (obj.Tag.ToUpper().CompareTo(_oEnd.Tag.ToUpper()) >= 0)
                {
                    _oEnd.NextNode = obj;
                    obj.PreviousNode = _oEnd;
                    obj.NextNode = null;
                    _oEnd = obj;
                }
                else
                {
                    oNode = _oRoot;
                    while (oNode != null)
                    {
                        if ((oNode.Tag.ToUpper().CompareTo(obj.Tag.ToUpper()) <= 0)
                            && (obj.Tag.ToUpper().CompareTo(oNode.NextNode.Tag.ToUpper()) < 0))
                        {
                            obj.NextNode = oNode.NextNode;
                            oNode.NextNode.PreviousNode = obj;
                            oNode.NextNode = obj;
                            obj.PreviousNode = oNode;
                            break;
                        }
                        oNode = oNode.NextNode;
                    }
                }
            }
            // insert in order added
            else
            {
                // With no sort flag set, the node is appended at the end.
                _oEnd.NextNode = obj;
                obj.PreviousNode = _oEnd;
                obj.NextNode = null;
                _oEnd = obj;
            }
            // The cursor moves to the new node. The end's NextNode is then cleared, which also
            // ends the chain when the first node arrives carrying a leftover NextNode.
            _oCurObj = obj;
            _oEnd.NextNode = null;
            _lCount = _lCount + 1;
        }

        private void ThrowMissingParams()
        {
            throw (new ApplicationException("You must supply at least one of the optional parameters!"));
        }

        private CoShTGLinkListInterface GetNode(int lID, string sSearchStr)
        {
            CoShTGLinkListInterface oNode = null;
            // At least one key is required: an ID other than Basic.IDNull or a non-empty string;
            // otherwise ThrowMissingParams throws.
            if (lID == Basic.IDNull && sSearchStr == "") { ThrowMissingParams(); }

            CoShTGLinkListInterface oObj = _oRoot;
            // Added Int variable to fail-fast if list does not terminate
            int icounter = 0;
            // The walk allows one step more than the count. Example: with a count of 3 it can test
            // four nodes; if a fifth node is reached, the links hold more nodes than counted or
            // loop, the counter ends at 5, which exceeds 4, and the method throws.
            while ((oObj != null) && icounter++ < _lCount + 1)
            {
                // A node matches on ID when an ID was given, or on an exact, case-sensitive Name
                // when a string was given; the first match from the root wins, and null is
                // returned when nothing matches.
                if (((lID != Basic.IDNull) && (oObj.ID == lID)) || ((sSearchStr != "") && (oObj.Name == sSearchStr)))
                {
                    oNode = oObj;
                    break;
                }
                oObj = oObj.NextNode;
            }

            if (icounter > _lCount + 1)
            {
                throw (new ApplicationException("Infinitely iterative conditional operation." +
                    "  Please do not panic, it's not your fault.  Contact DORROREL Support."));
            }

            return oNode;
        }

        public CoShTGLinkListInterface GetNode(string sSearchString)
        {
            return GetNode(Basic.IDNull, sSearchString);
        }

        public CoShTGLinkListInterface GetNode(int lID)
        {
            return GetNode(lID, "");
        }

        private bool Remove(CoShTGLinkListInterface oRemoveObj, int lID, string sSearchStr)
        {
            bool bSuccessful = false;
            CoShTGLinkListInterface oNode = null;
            // Without an object to remove, the node is found by ID or Name, so GetNode's
            // missing-key rule applies here too.
            if (oRemoveObj == null)
            {
                oNode = GetNode(lID, sSearchStr);
            }
            else
            {
                oNode = oRemoveObj;
            }

            if (oNode != null)
            {
                bSuccessful = true;
                // A node with no neighbors is treated as the only node, and the list is emptied.
                if (oNode.PreviousNode == null && oNode.NextNode == null)
                {
                    //If there is only one node in the list (i.e., no next node and no previous node
                    oNode = null;
                    _oRoot = null;
                    _oEnd = null;
                    _oCurObj = null;
                }
                else if (oNode.PreviousNode == null)
                {
                    // When the root is removed, a cursor on it moves forward to the new root.
                    if (oNode == _oCurObj)
                    {
                        _oCurObj = oNode.NextNode;
                    }
                    _oRoot = oNode.NextNode;
                    _oRoot.PreviousNode = null;
                    oNode.NextNode = null;
                    oNode = null;
                }
                else if (oNode.NextNode == null)
                {
                    // When the end is removed, a cursor on it moves back to the new end.
                    if (oNode == _oCurObj)
                    {
                        _oCurObj = oNode.PreviousNode;
                    }
                    _oEnd = oNode.PreviousNode;
                    _oEnd.NextNode = null;
                    oNode.PreviousNode = null;
                    oNode = null;
                }
                else
                {
                    // For an inner node, a cursor on it steps back to the previous node, and the
                    // two neighbors are linked to each other.
                    if (oNode == _oCurObj)
                    {
                        _oCurObj = oNode.PreviousNode;
                    }
                    oNode.NextNode.PreviousNode = oNode.PreviousNode;
                    oNode.PreviousNode.NextNode = oNode.NextNode;
                    oNode.NextNode = null;
                    oNode.PreviousNode = null;
                    oNode = null;
                }
                // The count drops only when a node was found; the removed node keeps no links into
                // the list.
                _lCount--;
            }
            return bSuccessful;
        }

        public bool Remove(string sSearchStr)
        {
            return Remove(null, Basic.IDNull, sSearchStr);
        }

        public bool Remove(int lID)
        {
            return Remove(null, lID, "");
        }

        public bool Remove(CoShTGLinkListInterface oRemoveObj)
        {
            // The ID and string are used only when a null object is passed, in which case the
            // lookup is by ID -1.
            return Remove(oRemoveObj, -1, "");
        }

        public void Sort()
        {
            CoShTGLinkListInterface oNode = null;
            CoShTGLinkListInterface oNewEnd = null;
            CoShTGLinkListInterface oCurNew = null;
            int lNewCount = 0;
            // With no sort flag set, the list is left untouched.
            if ((_bSortAlpha == false) && (_bSortNumeric == false) && (_bSortTag == false))
            {
                return;
            }
            CoShTGLinkListInterface oSwap = null;
            // This is an insertion sort: nodes are taken from the old chain in order and relinked
            // into a new chain that starts at oNode and ends at oNewEnd, using the same placement
            // rules as Add.
            if (MoveFirst())
            {
                while (!(EOF()))
                {
                    oSwap = CurrentNode;
                    // The cursor is advanced before oSwap is relinked, because relinking
                    // overwrites oSwap's NextNode and would otherwise lose the rest of the old
                    // chain.
                    if (!(MoveNext()) && oSwap == null)
                    {
                        oNewEnd.NextNode = null;
                        break;
                    }

                    // The first node taken starts the new chain as both its head and its end.
                    if (oNode == null)
                    {
                        oNode = oSwap;
                        oNode.PreviousNode = null;
                        oNewEnd = oSwap;
                    }
                    // case: sort alpha and name
                    else if ((_bSortAlpha || (_bSortAlpha && _bSortNumeric && _bSortTag)))
                    {
                        if (oNode.Name.ToUpper().CompareTo(oSwap.Name.ToUpper()) > 0)
                        {
                            oSwap.PreviousNode = null;
                            oSwap.NextNode = oNode;
                            oNode.PreviousNode = oSwap;
                            oNode = oSwap;
                        }
                        else if (oSwap.Name.ToUpper().CompareTo(oNewEnd.Name.ToUpper()) >= 0)
                        {
                            oNewEnd.NextNode = oSwap;
                            oSwap.PreviousNode = oNewEnd;
                            oNewEnd = oSwap;
                        }
                        else
                        {
                            oCurNew = oNode;
                            while (oCurNew != null)
                            {
                                if ((oCurNew.Name.ToUpper().CompareTo(oSwap.Name.ToUpper()) <= 0) && (oSwap.Name.ToUpper().CompareTo(oCurNew.NextNode.Name.ToUpper()) < 0))
                                {
                                    oSwap.NextNode = oCurNew.NextNode;
                                    oCurNew.NextNode.PreviousNode = oSwap;
                                    oCurNew.NextNode = oSwap;
                                    oSwap.PreviousNode = oCurNew;
                                    break;
                                }
                                oCurNew = oCurNew.NextNode;
                            }
                        }
                    }
                    // case: sort Numeric and ID
                    else if (_bSortNumeric)
                    {
                        if (oNode.ID > oSwap.ID)
                        {
                            oSwap.PreviousNode = null;
                            oSwap.NextNode = oNode;
                            oNode.PreviousNode = oSwap;
                            oNode = oSwap;
                        }
                        else if ((oSwap.ID >= oNewEnd.ID))
                        {
                            oNewEnd.NextNode = oSwap;
                            oSwap.PreviousNode = oNewEnd;
                            oNewEnd = oSwap;
                        }
                        else
                        {
                            oCurNew = oNode;
                            while (oCurNew != null)
                            {
                                if ((oCurNew.ID <= oSwap.ID) && (oSwap.ID < oCurNew.NextNode.ID))
                                {
                                    oSwap.NextNode = oCurNew.NextNode;
                                    oCurNew.NextNode.PreviousNode = oSwap;
                                    oCurNew.NextNode = oSwap;
                                    oSwap.PreviousNode = oCurNew;
                                    break;
                                }
                                oCurNew = oCurNew.NextNode;
                            }
                        }
                    }
                    // case: sort Tag and Tagname
                    else if (_bSortTag)
                    {
                        if (oNode.Tag.ToUpper().CompareTo(oSwap.Tag.ToUpper()) > 0)
                        {
                            oSwap.PreviousNode = null;
                            oSwap.NextNode = oNode;
                            oNode.PreviousNode = oSwap;
                            oNode = oSwap;
                        }
                        else if (oSwap.Tag.ToUpper().CompareTo(oNewEnd.Tag.ToUpper()) >= 0)
                        {
                            oNewEnd.NextNode = oSwap;
                            oSwap.PreviousNode = oNewEnd;
                            oNewEnd = oSwap;
                        }
                        else
                        {
                            oCurNew = oNode;
                            while (oCurNew != null)
                            {
                                if ((oCurNew.Tag.ToUpper().CompareTo(oSwap.Tag.ToUpper()) <= 0) && (oSwap.Tag.ToUpper().CompareTo(oCurNew.NextNode.Tag.ToUpper()) < 0))
                                {
                                    oSwap.NextNode = oCurNew.NextNode;
                                    oCurNew.NextNode.PreviousNode = oSwap;
                                    oCurNew.NextNode = oSwap;
                                    oSwap.PreviousNode = oCurNew;
                                    break;
                                }
                                oCurNew = oCurNew.NextNode;
                            }
                        }
                    }
                    // case: insert in order added
                    else
                    {
                        oNewEnd.NextNode = oSwap;
                        oSwap.PreviousNode = oNewEnd;
                        oNewEnd = oSwap;
                    }
                    // Cutting the new end here drops the NextNode that a node appended at the end
                    // still carries from the old chain.
                    oNewEnd.NextNode = null;
                    lNewCount = lNewCount + 1;
                }
                // The count becomes the number of nodes visited, and the cursor is placed on the
                // new root.
                _lCount = lNewCount;
                _oRoot = oNode;
                _oEnd = oNewEnd;
                _oCurObj = oNode;
            }
        }

        /// <summary>
        /// Builds a detached node with the given ID and Name, an empty Tag and no child list; it is
        /// not added to this list.
        /// </summary>
        public CoShTGLLIExtend CreateExtendedInterface(int lID, string sName)
        {
            CoShTGLLIExtend oObj = null;
            oObj = new CoShTGLLIExtend();
            oObj.ID = lID;
            oObj.Name = sName;
            oObj.Child = null;
            return oObj;
        }

        public void Clear () {
	        // Removes from the end until the list is empty; each removal moves _oEnd back one
	        // node, and removing the last node sets it to null.
	        while (_oEnd != null) {
		        Remove(_oEnd);
	        }
        }

        /// <summary>
        /// Works like GetNode but also moves the cursor to the found node; when nothing matches,
        /// the cursor stays where it was.
        /// </summary>
        private CoShTGLinkListInterface SetNode(int lID, string sSearchStr)
        {
            CoShTGLinkListInterface oNode = GetNode(lID, sSearchStr);
            if (oNode != null) { _oCurObj = oNode; }
            return oNode;
        }

        public CoShTGLinkListInterface SetNode(int lID)
        {
            return SetNode(lID, "");
        }

        public CoShTGLinkListInterface SetNode(string sSearchStr)
        {
            return SetNode(Basic.IDNull, sSearchStr);
        }

        /// <summary>
        /// Lists the nodes from the root, each as " (index,ID,Name) "; if the first node has ID 7
        /// and Name X, the output begins " (0,7,X) ". It throws only when Equals reports a node
        /// equal to its own NextNode, and it returns an empty string for an empty list.
        /// </summary>
        public string DebugDump()
        {
            CoShTGLinkListInterface oTemp = _oRoot;

            if (oTemp != null)
            {
                StringBuilder sb = new StringBuilder();
                int i = 0;
                while (oTemp != null) {
                    sb.Append(" (");
                    sb.Append(i++);
                    sb.Append(",");
                    sb.Append(oTemp.ID);
                    sb.Append(",");
                    sb.Append(oTemp.Name);
                    sb.Append(") ");
                    if (oTemp.Equals(oTemp.NextNode))
                        throw new ApplicationException("Error in linked list, circular reference.");
                    oTemp = oTemp.NextNode;
                }
                return sb.ToString();
            }
            return "";
        }

        public CoShTGLinkList()
        {
            _lCount = 0;
            _oRoot = null;
            _oEnd = null;
            _oCurObj = null;
        }

        ~CoShTGLinkList()
        {
            _oRoot = null;
            _oEnd = null;
            _oCurObj = null;
        }
    }
}
