/*
 * Keeps a list of CoICDetailBin objects and works on them as a whole. After adding bins, callers
 * can set conversion factors and balance sheet groups, spread a new quantity over the bins, or
 * split a money amount over them by quantity. MergeDuplicates folds bins that share a warehouse
 * and bin ID into the first of them. CreateConsolidatedDetailBins does the same on a copy, so the
 * original split stays intact.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Summary description for CoICDetailBins.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICDetailBins_NET.CoICDetailBins")]
    public class CoICDetailBins : DG.Utils.ICoCollection<CoICDetailBin>, IEnumerable<CoICDetailBin>
    {
        private const string ME_NAME = "CoICDetailBins";

        #region Backing Store

        DG.Utils.CoCollection<CoICDetailBin> _m_col = null;

        /// <summary>
        /// Created on first access, so a new collection reports Count 0 and can be enumerated at
        /// once.
        /// </summary>
        DG.Utils.CoCollection<CoICDetailBin> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new DG.Utils.CoCollection<CoICDetailBin>();
                }
                return _m_col;
            }

            set { _m_col = value; }
        }

        #endregion

        #region Properties

        public virtual int Count
        {
            get
            {
                return _col.Count;
            }
        }

        public virtual CoICDetailBin this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        #endregion

        #region Wrapper ICoCollection

        public int Add(CoICDetailBin detail, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public virtual int Add(CoICDetailBin detail)
        {
            return _col.Add((CoICDetailBin)detail);
        }

        public virtual void Remove(int i)
        {
            _col.Remove(i);
        }

        public virtual void Clear()
        {
            _col.Clear();
        }

        #endregion

        /// <summary>
        /// Loop through every record after the first and search for a match with a prior cnd all bins
        /// with identical warehouse & bin ids are merged together.
        /// </summary>
        public virtual void MergeDuplicates()
        {
            // Checks each bin from index 1 on against the bins before it. On a match, the earlier
            // bin takes over its Quantity and the later bin is removed. For example, (W1,B1,2),
            // (W2,B5,1), (W1,B1,3) becomes (W1,B1,5), (W2,B5,1). Only Quantity is combined; every
            // other field of a removed bin is dropped.
            int lDupe = Consts.INDEX_INVALID;
            int i = 1;

            while (i < this._col.Count)
            {
                //See if any prior cnd bin reference the same warehouse & bin
                lDupe = FindPriorBinWarehouseMatch(this._col[i].WarehouseID, this._col[i].BinID, i);
                if (lDupe != Consts.INDEX_INVALID)
                {
                    this._col[lDupe].Quantity += this._col[i].Quantity;
                    this._col.Remove(i);
                }
                else
                {
                    // The index moves on only when nothing was removed, so after a removal the
                    // same index is checked again.
                    i++;
                }
            }//done merging dups
        }

        /// <summary>
        /// Copies each bin and merges the copies. This collection keeps its separate entries, while
        /// the result holds one bin per warehouse and bin pair.
        /// </summary>
        public CoICDetailBins CreateConsolidatedDetailBins()
        {
            CoICDetailBin oNew = null;
            CoICDetailBins oClone = new CoICDetailBins();

            for (int i = 0; i < this._col.Count; i++)
            {
                oNew = this._col[i].CopyOf() as CoICDetailBin;
                oClone.Add(oNew);
                oNew = null;
            }

            oClone.MergeDuplicates();

            return oClone;
        }

        /// <summary>
        /// Builds a new collection whose elements come from each bin's own CopyOf, in the same
        /// order.
        /// </summary>
        public CoICDetailBins CopyOf()
        {
            CoICDetailBin oNew = null;
            CoICDetailBins oClone = new CoICDetailBins();

            for (int i = 0; i < this._col.Count; i++)
            {
                oNew = this._col[i].CopyOf() as CoICDetailBin;
                oClone.Add(oNew);
                oNew = null;
            }

            return oClone;
        }

        /// <summary>
        /// Clears this collection first, then fills it with copies of the bins of oRVal, in their
        /// order.
        /// </summary>
        public void Assign(CoICDetailBins oRVal)
        {
            CoICDetailBin obj = null;

            this.Clear();
            for (int i = 0; i < oRVal.Count; i++)
            {
                obj = oRVal[i].CopyOf() as CoICDetailBin;
                this.Add(obj);
                obj = null;
            }
        }

        /// <summary>
        /// Scans indexes 0 to lStopCount - 1 and returns the first bin whose warehouse and bin IDs
        /// both match, or Consts.INDEX_INVALID if none does. MergeDuplicates passes the current
        /// index, so a bin never matches itself.
        /// </summary>
        private int FindPriorBinWarehouseMatch(int lWarehouseID, int lBinID, int lStopCount)
        {
            int i = 0;
            bool found = false;

            for (i = 0; i < lStopCount; i++)
            {
                if (this._col[i].WarehouseID == lWarehouseID && this._col[i].BinID == lBinID)
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                return Consts.INDEX_INVALID;
            }

            return i;
        }

        /// <summary>
        /// Disposes every bin but leaves them in the collection.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < this._col.Count; i++)
            {
                this._col[i].Dispose();
            }
        }

        #region Population Methods

        /// <summary>
        /// Gives every bin the same factor. CalculateBinDistributions later reads each bin's factor
        /// when working out its open quantity.
        /// </summary>
        public void ResetConvFactor(double dblConvFactor)
        {
            for (int i = 0; i < this._col.Count; i++)
            {
                this._col[i].ConvFactor = dblConvFactor;
            }
        }

		public void ResetBalanceSheetGroupIDsOnBins()
		{
			for (int i = 0; i < this._col.Count; i++)
			{
				CoICDetailBin bin = this._col[i];
				// Each bin's group is looked up from its own BranchID and DivisionID. If a lookup
				// throws, the bins before it already hold their new IDs.
				bin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(bin.BranchID, bin.DivisionID, "CoICDetailBin");
				bin = null;
			}
		}

        /// <summary>
        /// Splits curAmount by each bin's share of dblQuantity, rounded to two decimals. The last
        /// bin takes the remainder so the total matches exactly. For example, 100.00 over
        /// quantities 1, 1, 1 of 3 gives 33.33, 33.33, 33.34.
        /// </summary>
        public void DistributeAmountToBins(currency curAmount, double dblQuantity)
        {
            currency curBalance = (currency)0;
            currency curDist = (currency)0;
            int lLastIndex = 0;
            CoICDetailBin bin = null;
            currency curTotalDist = (currency)0;

            curBalance = curAmount;
            lLastIndex = this._col.Count - 1;
            curTotalDist = (currency)0;

            for (int i = 0; i < this._col.Count; i++)
            {
                bin = this._col[i];
                // A zero dblQuantity skips the division for every bin. Each DistAmount stays as it
                // was and the running total stays at zero.
                if (dblQuantity == 0)
                {
                    //done, nothing to distribute, we cannot divide by zero
                }
                else
                {
                    if (i == lLastIndex)//last one
                    {
                        // The last bin takes whatever the earlier rounded shares left, which
                        // absorbs the rounding difference.
                        curDist = curBalance;//remaining balance
                    }
                    else
                    {
                        // The bin's share of curAmount is rounded to the cent after multiplying.
                        curDist = (currency)System.Math.Round((double)curAmount * ((double)bin.Quantity / dblQuantity), 2);
                    }

                    bin.DistAmount = curDist;
                    curTotalDist += curDist;//running
                    curBalance -= curDist;//runnng
                }
                bin = null;
            }

            // A nonzero amount ends up here with a zero dblQuantity or an empty collection,
            // because then nothing is distributed.
            if (curTotalDist != curAmount)
            {
                throw new InformationalException("The amount distribution of the bins does not match.");
            }
        }

        /// <summary>
        /// Sets bin quantities from a new line quantity. A single bin simply takes it. Several bins
        /// are filled only when bAutoAllocateQtyToMultipleBins is set, and otherwise no bin
        /// changes. A zero quantity is ignored unless blnQuantityCanBeZero is true.
        /// </summary>
        public void CalculateBinDistributions(double dblNewQuantity, double dblConvFactor, bool blnQuantityCanBeZero, bool bAutoAllocateQtyToMultipleBins)
        {
            double dblRemainingNewQty = 0;
            double dblOpenDetailBinQty = 0;

            // Because | binds tighter than &&, this reads Count == 1 && (dblNewQuantity != 0 |
            // blnQuantityCanBeZero).
            if (this._col.Count == 1 && !(dblNewQuantity == 0) | blnQuantityCanBeZero)
            {
                if (dblConvFactor != 0)
                {
                    this._col[0].Quantity = dblNewQuantity * dblConvFactor;
                }
                else
                {
                    this._col[0].Quantity = dblNewQuantity;
                }
            }
            else if ((!(dblNewQuantity == 0) | blnQuantityCanBeZero) & bAutoAllocateQtyToMultipleBins)
            {
                // With a zero dblConvFactor the new quantity is used unscaled.
                if (dblConvFactor != 0)
                {
                    dblRemainingNewQty = dblNewQuantity * dblConvFactor;
                }
                else
                {
                    dblRemainingNewQty = dblNewQuantity;
                }

                // Bins are filled in order, each taking up to its open quantity until the
                // remainder is used up. Later bins are set to 0. A remainder larger than all the
                // open quantities together is left unassigned. For example, 10 with open
                // quantities 4, 3 and 5 gives 4, 3 and 3.
                for (int i = 0; i < this._col.Count; i++)
                {
                    if (dblRemainingNewQty != 0)
                    {
                        // Open quantity is the source bin quantity minus its canceled and
                        // processed quantities and this bin's CanceledQty. It is scaled by the
                        // bin's own ConvFactor unless that factor is 1.
                        dblOpenDetailBinQty = this._col[i].SourceDetailBinQuantity - this._col[i].SourceDetailBinCanceledQty - this._col[i].SourceDetailBinProcessedQty - this._col[i].CanceledQty;
                        if (this._col[i].ConvFactor != 1)
                        {
                            dblOpenDetailBinQty *= this._col[i].ConvFactor;
                        }

                        if (dblOpenDetailBinQty > 0)
                        {
                            if (dblOpenDetailBinQty < dblRemainingNewQty)
                            {
                                this._col[i].Quantity = dblOpenDetailBinQty;
                                dblRemainingNewQty = dblRemainingNewQty - dblOpenDetailBinQty;
                            }
                            else
                            {
                                this._col[i].Quantity = dblRemainingNewQty;
                                dblRemainingNewQty = 0;
                            }
                        }
                        else
                        {
                            // When the open quantity is not positive, a positive remainder goes
                            // wholly to this bin: remaining 2 with open 0 gives the bin 2. A
                            // negative remainder is filled toward the open quantity: remaining -5
                            // with open -2 gives the bin -2 and leaves -3.
                            if (dblOpenDetailBinQty > dblRemainingNewQty)
                            {
                                this._col[i].Quantity = dblOpenDetailBinQty;
                                dblRemainingNewQty = dblRemainingNewQty - dblOpenDetailBinQty;
                            }
                            else
                            {
                                this._col[i].Quantity = dblRemainingNewQty;
                                dblRemainingNewQty = 0;
                            }
                        }
                    }
                    else
                    {
                        this._col[i].Quantity = 0;
                    }
                }
            }
        }
        #endregion

        #region IEnumerable Implementation

        // Implement IEnumerable            
        public IEnumerator<CoICDetailBin> GetEnumerator()
        {
            // Both enumerators return the backing collection's enumerator, so foreach over this
            // class walks the same bins the indexer reads.
            return this._col.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._col.GetEnumerator();
        }

        #endregion

    }
}
