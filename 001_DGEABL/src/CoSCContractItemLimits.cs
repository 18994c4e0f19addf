/*
 * Holds the item limits of a service contract, either those set on the contract itself or those on
 * one contract detail, in a wrapped CoCollection that also supplies indexing and the Begin, Commit
 * and Rollback state calls. The load methods append rows read from SCContractItemLimits, each
 * joined to ICItems for the related item's code and description. The save methods pass the
 * contract keys down to each item's own Save. DeleteAll and SetToCopyMode change the items in
 * place and leave writing them to a later save.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.Exceptions;
    using DG.Utils;
    [ProgId("CoSCContractItemLimits_NET.CoSCContractItemLimits")]
    public class CoSCContractItemLimits : ICoCollection<CoSCContractItemLimit>
    {
        private CoCollection<CoSCContractItemLimit> _col = new CoCollection<CoSCContractItemLimit>();
        private const string ME_NAME = "CoSCContractItemLimits";

        public int Add(CoSCContractItemLimit Item) =>
            _col.Add(Item);

        public int Add(CoSCContractItemLimit Item, string sKey) =>
            throw new NotImplementedException("Add with key not implemented.");

        public void BeginState()
        {
            _col.BeginState();
        }

        public void BeginStateRef()
        {
            _col.BeginStateRef();
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Returns a new collection that holds each item's Clone in the same order as this one.
        /// </summary>
        public CoSCContractItemLimits Clone()
        {
            CoSCContractItemLimit item = null;
            CoSCContractItemLimits limits = null;
            if (this._col != null)
            {
                limits = new CoSCContractItemLimits();
                for (int i = 0; i < this._col.Count; i++)
                {
                    item = new CoSCContractItemLimit();
                    item = this._col[i].Clone();
                    limits.Add(item);
                    item = null;
                }
            }
            return limits;
        }

        public void CommitState()
        {
            _col.CommitState();
        }

        /// <summary>
        /// Flags every item Deleted instead of removing it, so the items stay in the collection and
        /// still reach their Save calls.
        /// </summary>
        public void DeleteAll()
        {
            for (int i = this._col.Count - 1; i >= 0; i--)
            {
                this._col[i].Deleted = true;
            }
        }

        /// <summary>
        /// Reads only contract-level limits, meaning rows with no ContractDetailID, and appends
        /// them to whatever the collection already holds; call Clear first to replace the contents.
        /// When GetResults returns false, the collection is left unchanged.
        /// </summary>
        public void LoadForContract(int lContractID)
        {
            DG.DB.Results oRs = null;
            string sSQL = string.Empty;
            CoSCContractItemLimit item = null;
            sSQL = "SELECT RelatedItem = it.Item, RelatedItemDesc = it.Description, tr.* FROM SCContractItemLimits tr INNER JOIN ICItems it ON it.ItemID = tr.RelatedItemID WHERE tr.ContractDetailID IS NULL AND tr.ContractID = " + lContractID.ToString();
            if (Connection.GetResults(sSQL, out oRs))
            {
                while (oRs.HasMoreRecords())
                {
                    item = new CoSCContractItemLimit();
                    item.LoadRS(oRs);
                    this.Add(item);
                    item = null;
                    oRs.MoveNext();
                }
            }
            Connection.CloseResults(oRs);
        }

        /// <summary>
        /// Maps rows the same way as LoadForContract, restricted to the limits attached to the
        /// given contract detail.
        /// </summary>
        public void LoadForContractDetail(int lContractID, int lContractDetailID)
        {
            DG.DB.Results oRs = null;
            string sSQL = string.Empty;
            CoSCContractItemLimit item = null;
            sSQL = "SELECT RelatedItem = it.Item, RelatedItemDesc = it.Description, tr.* FROM SCContractItemLimits tr INNER JOIN ICItems it ON it.ItemID = tr.RelatedItemID WHERE tr.ContractID = " + lContractID.ToString() + " AND tr.ContractDetailID = " + lContractDetailID.ToString();
            if (Connection.GetResults(sSQL, out oRs))
            {
                while (oRs.HasMoreRecords())
                {
                    item = new CoSCContractItemLimit();
                    item.LoadRS(oRs);
                    this.Add(item);
                    item = null;
                    oRs.MoveNext();
                }
            }
            Connection.CloseResults(oRs);
        }

        public void Remove(int index)
        {
            _col.Remove(index);
        }

        public void RollbackState()
        {
            _col.RollbackState();
        }

        /// <summary>
        /// Hands the contract ID to each item's Save, last item first.
        /// </summary>
        public void SaveForContract(int lContractID)
        {
            for (int i = this._col.Count - 1; i >= 0; i--)
            {
                this._col[i].Save(lContractID);
            }
        }

        /// <summary>
        /// Same as SaveForContract, but also passes the detail ID to each item's Save.
        /// </summary>
        public void SaveForContractDetail(int lContractID, int lContractDetailID)
        {
            for (int i = this._col.Count - 1; i >= 0; i--)
            {
                this._col[i].Save(lContractID, lContractDetailID);
            }
        }

        /// <summary>
        /// Readies the items to be stored against another contract: each one loses its row ID and
        /// starts with zero allocated and zero used quantities, while its other data stays as it
        /// is.
        /// </summary>
        public void SetToCopyMode()
        {
            for (int i = 0; i < this._col.Count; i++)
            {
                this._col[i].ContractItemLimitID = DG.DB.Utils.Basic.IDNull;
                this._col[i].QuantityAllocated = 0;
                this._col[i].QuantityUsed = 0;
            }
        }

        public int Count =>
            this._col.Count;

        public CoSCContractItemLimit this[int i] =>
            this._col[i];
    }
}
