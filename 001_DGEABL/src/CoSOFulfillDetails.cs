/*
 * Keeps the lines of a sales-order fulfillment as a tree in CoCollectionTree: Add places each line
 * under its ParentID, while the flat index still reaches every line. Parent links live twice, as
 * the ParentID field and as the tree's node links, and the repair methods bring one into line with
 * the other. RemoveMissingParentReferences clears dangling ParentIDs, ReuniteChildrenWithParents
 * moves nodes to the parents their ParentID and SOID name, and ResetMissingParentIDs rewrites
 * ParentID from the tree. AssignLineNumbers and CalcDisplayPrices walk the tree from the root, so
 * they reflect the structure as it stands when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOFulfillDetails_NET.CoSOFulfillDetails")]
    public class CoSOFulfillDetails : IBaseDetails, ICoCollection<CoSOFulfillDetail>
    {
        #region Constants

        private const string ME_NAME = "CoSOFulfillDetails";

        #endregion
        #region Private Properties

        /// <summary>
        /// The Root node is where the tree walks start; lines whose node parent is the root are
        /// top-level lines and get whole line numbers.
        /// </summary>
        private CoCollectionTree<CoSOFulfillDetail> _col = new CoCollectionTree<CoSOFulfillDetail>();
        private int _lngFulfillID;

        #endregion
        #region Public Subs and Functions

        public void SetSortOrder()
        {
            CoCollectionTreeNode<CoSOFulfillDetail> root = null;

            _col.SetRelationalSortOrder(ref root);
        }

        /// <summary>
        /// Linear search that returns the index of the first line the predicate accepts, or
        /// Consts.INDEX_INVALID when none does or the collection is empty.
        /// </summary>
        public int Find(Predicate<CoSOFulfillDetail> match)
        {
            int found = Consts.INDEX_INVALID;
            for (int i = 0; i < _col.Count; i++)
            {
                if (match(_col[i]))
                {
                    found = i;
                    break;
                }
            }

            return found;
        }

        #endregion

        #region Public Properties

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        /// <summary>
        /// Write-only: pushes the flag to each line present now; lines added later keep their own
        /// value.
        /// </summary>
        public bool ClearEquipmentOnTerminate
        {
            set
            {
                for (int i = 0; i < _col.Count; i++)
                {
                    _col[i].ClearEquipmentOnTerminate = value;
                }
            }
        }

        /// <summary>
        /// The new line knows this collection as its parent collection but is not added; the caller
        /// still has to call Add or AddWithCheck.
        /// </summary>
        public CoSOFulfillDetail Create()
        {
            CoSOFulfillDetail obj = null;

            obj = new CoSOFulfillDetail();
            obj.SetParentCollectionObject(this);

            return obj;
        }

        public CoSOFulfillDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        CoItemDetailBase IBaseDetails.this[int i]
        {
            get { return this[i]; }
        }

        /// <summary>
        /// Clears the ParentID field of each line whose parent, matched by DetailID and SOID, is
        /// not in the collection; the tree placement is not changed. The inner loop includes the
        /// line itself, so a line whose ParentID equals its own DetailID counts as having a parent.
        /// Cost grows with the square of Count.
        /// </summary>
        public void RemoveMissingParentReferences()
        {
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].ParentID > Basic.IDNull)
                {
                    bool foundParent = false;

                    for (int j = 0; j < Count; ++j)
                    {
                        if (this[i].ParentID == this[j].DetailID &&
                            this[i].SOID == this[j].SOID)
                        {
                            foundParent = true;
                            break;
                        }
                    }

                    if (foundParent == false)
                    {
                        this[i].ParentID = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first and sets every child's ParentID to its tree parent's
        /// DetailID. Children of a node without data keep their ParentID.
        /// </summary>
        public void ResetMissingParentIDs(CoCollectionTreeNode<CoSOFulfillDetail> root)
        {
            if (root == null) { root = _col.Root; }
            for (int i = 0; i < root.oChildren.Count; i++)
            {
                if (root.oData != null)
                {
                    root.oChildren[i].oData.ParentID = root.oData.DetailID;
                }
                ResetMissingParentIDs(root.oChildren[i]);
            }
        }

        public void ReuniteChildrenWithParents()
        {
            ReuniteChildrenWithParents(true);
        }
        public void ReuniteChildrenWithParents(bool CheckParentIsRoot)
        {
            for (int j = 0; j < _col.Count; j++)
            {
                if (_col[j].ParentID > Basic.IDNull)
                {
                    // With the check on, lines already placed under some other line stay where
                    // they are; with it off, every line with a ParentID is matched again.
                    if ((CheckParentIsRoot == false) || (_col.get_Node(j).oParent == _col.Root))
                    {
                        AssignParent(j, _col[j].ParentID, _col[j].SOID);
                    }
                }
            }

            // Second pass: links each kit component to its kit line by ParentKitID and SOID. The
            // loop does not stop at the first match, so with duplicates the last matching line
            // wins.
            for (int j = 0; j < Count; j++)
            {
                CoSOFulfillDetail staleComponentDetail = this[j];
                if (staleComponentDetail.ParentKitID > 0)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        if (this[i].DetailID == staleComponentDetail.ParentKitID &&
                            this[i].SOID == staleComponentDetail.SOID)
                        {
                            staleComponentDetail.KitParent = this[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches by reference only. When obj is already present it returns that line's zero-based
        /// index; otherwise it adds obj under its ParentID and returns the new Count, so the two
        /// outcomes return different kinds of number.
        /// </summary>
        public int AddWithCheck(CoSOFulfillDetail obj)
        {
            for (int i = 0; i < _col.Count; i++)
            {
                if (_col[i] == obj)
                {
                    return i;
                }
            }
            _col.Add(obj, obj.ParentID);

            return _col.Count;
        }

        public int Add(CoSOFulfillDetail obj)
        {
            _col.Add(obj, obj.ParentID);

            return _col.Count;
        }

        public int Add(CoSOFulfillDetail obj, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        /// <summary>
        /// A negative index returns null; for a top-level line the result is the root node's data.
        /// </summary>
        public CoSOFulfillDetail Parent(int lIndex)
        {
            if (lIndex < 0) { return null; }

            return _col.get_Node(lIndex).oParent.oData;
        }

        public int ChildCount(int lIndex)
        {
            return _col.get_Node(lIndex).oChildren.Count;
        }

        public CoSOFulfillDetail Child(int lIndex, int lChildIndex)
        {
            return _col.get_Node(lIndex).oChildren[lChildIndex].oData;
        }

        public int ChildIndex(int lIndex, int lChildIndex)
        {
            return _col.get_Node(lIndex).oChildren[lChildIndex].Index;
        }

        /// <summary>
        /// Only hides: a false bHide returns at once, so nothing is unhidden here. Every descendant
        /// of the line is hidden and marked dirty by recursing through each child's flat index; a
        /// negative index changes nothing.
        /// </summary>
        public void SetChildrenHidden(int lIndex, bool bHide)
        {
            if (bHide == false) { return; }

            CoCollectionTreeNode<CoSOFulfillDetail> node = null;

            if (lIndex >= 0)
            {
                node = _col.get_Node(lIndex);
                for (int i = 0; i < node.oChildren.Count; i++)
                {
                    node.oChildren[i].oData.Hidden = bHide;
                    node.oChildren[i].oData.IsDirty = true;
                    SetChildrenHidden(node.oChildren[i].Index, bHide);
                }
            }
        }

        public void SetChildrenRollup(int lIndex, bool bRollUpPrice)
        {
            if (bRollUpPrice == false) { return; }

            CoCollectionTreeNode<CoSOFulfillDetail> node = null;

            // Negative indexes are skipped, so only lines stored in the collection pass rollup
            // down.
            if (lIndex >= 0) // price may not be on if you are the top level parent
            {
                node = _col.get_Node(lIndex);
                for (int i = 0; i < node.oChildren.Count; i++)
                {
                    node.oChildren[i].oData.RollUpPrice = bRollUpPrice;
                    node.oChildren[i].oData.IsDirty = true;
                    SetChildrenRollup(node.oChildren[i].Index, bRollUpPrice);
                }
            }
        }

        /// <summary>
        /// With bDetailIDsSet, lParentID is a DetailID looked up across all lines without regard to
        /// SOID, and the node moves only when a different parent is found; an unknown or
        /// non-positive id leaves it in place. Without it, lParentID is handed unchanged to
        /// AssignParentByIndex.
        /// </summary>
        public void AssignParent(int lIndex, int lParentID, bool bDetailIDsSet)
        {
            if (bDetailIDsSet)
            {
                CoCollectionTreeNode<CoSOFulfillDetail> node = _col.get_Node(lIndex);
                CoCollectionTreeNode<CoSOFulfillDetail> parent = null;
                if (lParentID > Basic.IDNull)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        if (_col.get_Node(i).oData.DetailID == lParentID)
                        {
                            parent = _col.get_Node(i);
                            break;
                        }
                    }
                }
                if (node.oParent != parent && parent != null)
                {
                    _col.AssignParent(node, ref parent);
                }
            }
            else
            {
                _col.AssignParentByIndex(lIndex, lParentID);
            }
        }

        public void AssignParent(int lIndex, int lParentID)
        {
            _col.AssignParentByIndex(lIndex, lParentID);
        }

        /// <summary>
        /// The parent starts as the root, so a non-positive ParentID, or one that matches no line
        /// with the same SOID, moves the line to the top level. Otherwise the first line with
        /// matching DetailID and SOID becomes the parent, and the move happens only when that
        /// parent differs.
        /// </summary>
        public void AssignParent(int lIndex, int lParentID, int lSOID)
        {
            CoCollectionTreeNode<CoSOFulfillDetail> node = _col.get_Node(lIndex);
            CoCollectionTreeNode<CoSOFulfillDetail> parent = _col.Root;
            if (lParentID > Basic.IDNull)
            {
                for (int i = 0; i < _col.Count; i++)
                {
                    if (_col.get_Node(i).oData.DetailID == lParentID
                       && _col.get_Node(i).oData.SOID == lSOID)
                    {
                        parent = _col.get_Node(i);
                        break;
                    }
                }
            }
            if (node.oParent != parent)
            {
                _col.AssignParent(node, ref parent);
            }
            node = null;
            parent = null;
        }

        public void YankNode(int lIndex)
        {
            _col.YankNode(lIndex);
        }

        /// <summary>
        /// After the line leaves this tree, it is also removed from its ShipTo's FulfillDetails
        /// when that is another collection. Inside that collection the same check finds itself as
        /// the ShipTo's collection and stops, so the two removals do not call each other endlessly.
        /// </summary>
        public void Remove(int i)
        {
            CoSOFulfillDetail obj = _col[i];
            _col.Remove(i);
            if (obj.ShipTo != null && this != obj.ShipTo.FulfillDetails)
            {
                obj.ShipTo.FulfillDetails.Remove(obj);
            }
            obj = null;
        }

        /// <summary>
        /// Finds the line by reference and removes only the first occurrence; a line not in the
        /// collection is ignored.
        /// </summary>
        internal void Remove(CoSOFulfillDetail d)
        {
            for (int i = 0; i < _col.Count; i++)
            {
                if (_col[i] == d)
                {
                    Remove(i);
                    break;
                }
            }
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Adds up Quantity over every line whose SOID and SODetailID both match, whatever its
        /// place in the tree; returns 0 when none match.
        /// </summary>
        public double SumQtyFulfilled(int SOID, int SODetailID)
        {
            CoSOFulfillDetail obj = null;
            double dblTotalSellQuantity = 0;

            for (int i = 0; i < _col.Count; i++)
            {
                obj = _col[i];
                if (obj.SOID == SOID && obj.SODetailID == SODetailID)
                {
                    dblTotalSellQuantity += obj.Quantity;
                }
            }
            return dblTotalSellQuantity;
        }

        public void AssignLineNumbers(CoCollectionTreeNode<CoSOFulfillDetail> root, string ParentNumber)
        {
            if (root == null) { root = _col.Root; }
            string number = "";

            for (int i = 0; i < root.oChildren.Count; i++)
            {
                if (ParentNumber == "")
                {
                    number = (i + 1).ToString();
                }
                else
                {
                    number = ParentNumber + "." + (i + 1).ToString();
                }
                if (root.oChildren[i].oData.LineNumber != number)
                {
                    root.oChildren[i].oData.LineNumber = number;
                }
                AssignLineNumbers(root.oChildren[i], number);
            }
        }

        /// <summary>
        /// Counts only top-level lines: with four of them the next number is "5", however many
        /// child lines exist.
        /// </summary>
        public string NextLineNumber
        {
            get
            {
                return (_col.Root.oChildren.Count + 1).ToString();
            }
        }
        public int NextLineNumberInt
        {
            get
            {
                return (_col.Root.oChildren.Count + 1);
            }
        }

        /// <summary>
        /// Computes display figures bottom up. Each line first gets its own values. Then each child
        /// is computed, and when the child has RollUpPrice, its price and amounts are added into
        /// the parent and cleared on the child. Last, a non-kit parent whose children rolled up
        /// gets a unit price and discount worked back from its totals. Lines that are not billed
        /// show 0.
        /// </summary>
        public void CalcDisplayPrices(CoCollectionTreeNode<CoSOFulfillDetail> root)
        {
            if (root == null) { root = _col.Root; }
            if (root.oData != null)
            {
                root.oData.ChildrenHaveRollupPricing = false;
                if (root.oData.IsItemAKit)
                {
                    // A kit keeps the DisplayPrice it already has, and only the amount is derived,
                    // as price times (1 - Discount) times BillQuantity; for example, 10 at a 0.1
                    // discount on 3 gives 27.
                    root.oData.DisplayAmount = Numeric.RoundCurrency((currency)(root.oData.Bill ? (double)root.oData.DisplayPrice * (1 - root.oData.Discount) * root.oData.BillQuantity : 0));
                    root.oData.DisplayDiscount = root.oData.Discount;
                }
                else
                {
                    // Kit components show nothing and return before their own children are
                    // visited.
                    if (root.oData.IsItemAKitComponent)
                    {
                        root.oData.DisplayPrice = (currency)0;
                        root.oData.DisplayAmount = (currency)0;
                        root.oData.DisplayDiscount = 0.0;
                        return;
                    }
                    else
                    {
                        root.oData.DisplayPrice = root.oData.Bill ? root.oData.Price : (currency)0;
                        root.oData.DisplayDiscount = root.oData.Discount;
                        root.oData.DisplayAmount = Numeric.RoundCurrency(root.oData.Bill ? root.oData.BillAmount : (currency)0);
                        root.oData.DisplayAmountUnDiscounted = Numeric.RoundCurrency((currency)(root.oData.Bill ? root.oData.BillQuantity * (double)root.oData.Price : 0));
                    }
                }
            }
            for (int i = 0; i < root.oChildren.Count; i++)
            {
                CoSOFulfillDetail obj = root.oChildren[i].oData;
                if (root.oData == null)
                {
                    CalcDisplayPrices(root.oChildren[i]);
                }
                else
                {
                    CalcDisplayPrices(root.oChildren[i]);
                    if (obj.RollUpPrice)
                    {
                        // The parent takes the child's price and amount only when the parent is
                        // billed, but the undiscounted amount depends on the child's Bill. Child
                        // unit prices are added to the parent's unit price as they are, not scaled
                        // by quantity.
                        root.oData.DisplayPrice += Numeric.RoundCurrency(root.oData.Bill ? obj.DisplayPrice : (currency)0);
                        root.oData.DisplayAmount += Numeric.RoundCurrency(root.oData.Bill ? obj.DisplayAmount : (currency)0);
                        root.oData.DisplayAmountUnDiscounted += Numeric.RoundCurrency(obj.Bill ? obj.DisplayAmountUnDiscounted : (currency)0);
                        root.oData.ChildrenHaveRollupPricing = true;
                        obj.DisplayPrice = (currency)0;
                        obj.DisplayAmount = (currency)0;
                        obj.DisplayDiscount = 0.0;
                    }
                }
            }
            if (root.oData != null && root.oChildren.Count > 0)
            {
                if (root.oData.IsItemAKit == false
                    && root.oData.DisplayAmountUnDiscounted != (currency)0
                    && root.oData.ChildrenHaveRollupPricing == true)
                {
                    // Prices are worked back only for lines that are top level or do not roll up
                    // themselves; a rolling-up line passes its raw sums on to its parent.
                    if (root.oData.RollUpPrice == false || root.oParent == _col.Root)
                    {
                        // A zero BillQuantity skips the back-calculation, which divides by it.
                        if (root.oData.BillQuantity != 0)
                        {
                            // Unit price is the undiscounted amount divided by BillQuantity, to 4
                            // places; for example, 10 over 3 gives 3.3333. It is then shortened to
                            // currency rounding, or else to 3 places, when the shorter price times
                            // the quantity still rounds to the same undiscounted amount.
                            root.oData.DisplayPrice = (currency)System.Math.Round((double)root.oData.DisplayAmountUnDiscounted / root.oData.BillQuantity, 4);
                            if (Numeric.RoundCurrency((currency)((double)Numeric.RoundCurrency(root.oData.DisplayPrice) * root.oData.BillQuantity)) == root.oData.DisplayAmountUnDiscounted)
                            {
                                root.oData.DisplayPrice = Numeric.RoundCurrency(root.oData.DisplayPrice);
                            }
                            else if (Numeric.RoundCurrency((currency)(System.Math.Round((double)root.oData.DisplayPrice, 3) * root.oData.BillQuantity)) == root.oData.DisplayAmountUnDiscounted)
                            {
                                root.oData.DisplayPrice = (currency)System.Math.Round((double)root.oData.DisplayPrice, 3);
                            }
                            if (root.oData.DisplayAmountUnDiscounted != root.oData.DisplayAmount)
                            {
                                // Discount is (price × quantity - displayed amount) / (price ×
                                // quantity), to 4 places; for example, price 5, quantity 2 and
                                // amount 9 give 0.1. A nonzero discount also forces the price to
                                // currency rounding.
                                root.oData.DisplayDiscount = System.Math.Round((double)((currency)((double)root.oData.DisplayPrice * root.oData.BillQuantity) - root.oData.DisplayAmount) / ((double)root.oData.DisplayPrice * root.oData.BillQuantity), 4);
                                if (root.oData.DisplayDiscount != 0)
                                {
                                    root.oData.DisplayPrice = Numeric.RoundCurrency(root.oData.DisplayPrice);
                                }
                                // The discount is cut to 2 places, or else 3, when the amount it
                                // yields rounds the same as with the 4-place value.
                                if (Numeric.RoundCurrency((currency)((double)root.oData.DisplayPrice * root.oData.BillQuantity * (1 - System.Math.Round(root.oData.DisplayDiscount, 2)))) == Numeric.RoundCurrency((currency)((double)root.oData.DisplayPrice * root.oData.BillQuantity * (1 - root.oData.DisplayDiscount))))
                                {
                                    root.oData.DisplayDiscount = System.Math.Round(root.oData.DisplayDiscount, 2);
                                }
                                else if (Numeric.RoundCurrency((currency)((double)root.oData.DisplayPrice * root.oData.BillQuantity * (1 - System.Math.Round(root.oData.DisplayDiscount, 3)))) == Numeric.RoundCurrency((currency)((double)root.oData.DisplayPrice * root.oData.BillQuantity * (1 - root.oData.DisplayDiscount))))
                                {
                                    root.oData.DisplayDiscount = System.Math.Round(root.oData.DisplayDiscount, 3);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
