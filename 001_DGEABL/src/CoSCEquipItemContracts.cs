/*
 * Keeps the list of service contracts returned by SC_GetContractsForCustomer for an equipment,
 * item, contract or customer, as CoSCEquipItemContract objects. Load replaces the list with one
 * object per result row, each filled through the object's InitData. The rest of the class answers
 * questions over that list by linear scans: counts, lookup by ContractID, whether a contract is
 * current, and a SQL filter of matching active contracts. Entries can also be added, removed or
 * cleared by hand, and the list is created on first access, so every query works on an empty list
 * before any Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.DB.Utils;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.Exceptions;

// Collection class for service contracts 
namespace DG.EA.BL
{
    [ProgId("CoSCEquipmentContracts_NET.CoSCEquipmentContracts")]
    public class CoSCEquipItemContracts
    {
        private const string ME_NAME = "CoSCEquipItemContracts";
        private CoCollection<CoSCEquipItemContract> _m_col;
        private int _lEquipmentID;

        private CoCollection<CoSCEquipItemContract> _col
        {
            get
            {
                if (_m_col == null) _m_col = new CoCollection<CoSCEquipItemContract>();
                return _m_col;
            }
            set { _m_col = value; }
        }

        public void Load(int iEquipmentID, DateTime TransDate, int iContractID, int iCustomerID)
        {
            // Passes Basic.IDNull as the item, so only the equipment, contract, customer and date
            // drive the query.
            Load(iEquipmentID, Basic.IDNull, TransDate, iContractID, iCustomerID);
        }

        public void Load(int lEquipmentID, int iItemID, DateTime TransDate, int lContractID, int lCustomerID)
        {
            Command cmd;
            Results rs = null;
            CoSCEquipItemContract oItem;
            string sTmp = string.Empty;

            try
            {
                // A fresh list is created before the guard, so a call that runs no query still
                // empties the collection, and reloading never appends to an earlier result.
                _col = new CoCollection<CoSCEquipItemContract>();
                _lEquipmentID = lEquipmentID;

                // Negative values mess up the incoming IDs prevent the stored procedure
                //
                if (lEquipmentID > 0 || lContractID > 0 || lCustomerID > 0)
                {
                    // The query runs only if the equipment, contract or customer ID is positive;
                    // the item ID is not part of this guard, so Load(0, 57, date, 0, 0) leaves the
                    // list empty.
                    cmd = new Command();
                    cmd.SetProcedure("SC_GetContractsForCustomer", 5);
                    cmd.AddDate("@vd_Date", TransDate);
                    cmd.AddInt("@vi_EquipmentID", lEquipmentID);
                    cmd.AddInt("@vi_ItemID", iItemID);
                    cmd.AddInt("@vi_ContractID", lContractID);
                    cmd.AddInt("@vi_CustomerID", lCustomerID);
                    if (Connection.ExecuteCommandWithRs(cmd, out rs))
                    {
                        // The do-while adds the current row before testing HasMoreRecords, so one
                        // entry is added whenever ExecuteCommandWithRs returns true; MoveNext then
                        // steps to the next row.
                        do  // Load rs into entries for collection
                        {
                            oItem = new CoSCEquipItemContract();
                            oItem.InitData(rs);
                            _col.Add(oItem);
                            rs.MoveNext();
                        }
                        while (rs.HasMoreRecords());
                    }
                    oItem = null;
                    Connection.CloseResults(rs);
                    cmd = null;
                }
            }
            catch (Exception ex)
            {
                Connection.CloseResults(rs);
                // Errors are rethrown through ReissuedException after the result set is closed,
                // rather than with the bare throw the single-contract Load uses.
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
        }

        internal void InitData(int iEquipmentID, int iItemID, DateTime TransDate, int iContractID, int iCustomerID)
        {
            Load(iEquipmentID, iItemID, TransDate, iContractID, iCustomerID);
        }

        internal void InitData(int iEquipmentID, DateTime TransDate, int iContractID, int iCustomerID)
        {
            Load(iEquipmentID, TransDate, iContractID, iCustomerID);
        }

        internal void InitData(int iEquipmentID, DateTime TransDate, int iContractID)
        {
            // Passes -1 as the customer, the same value the single-contract Load always sends for
            // that parameter.
            InitData(iEquipmentID, TransDate, iContractID, -1);
        }

        // Return the number of items in the collection
        public int Count
        {
            get { return _col.Count; }
        }

        // Return the number of items that are current and active in the collection
        public int CountOfCurrentAndActive
        {
            get
            {
                int iCount = 0;
                for (int i = 0; i < _col.Count; i++)
                {
                    if (_col[i].CurrentAndActive)
                    {
                        iCount++;
                    }
                }
                return iCount;

            }
        }
        // Return an item that is current and active in the collection
        public CoSCEquipItemContract GetFirstCurrentAndActiveContract
        {
            get
            {
                // Returns null when no entry is current and active; otherwise the earliest such
                // entry in load order.
                CoSCEquipItemContract ret = null;
                for (int i = 0; i < _col.Count; i++)
                {
                    if (_col[i].CurrentAndActive)
                    {
                        ret = _col[i];
                        break;
                    }
                }
                return ret;
            }
        }   
           
        // Return items within range of element values
        public CoSCEquipItemContract this[int i]
        {
            get { return _col[i]; }
        }

        // Add a entry
        public int Add(CoSCEquipItemContract detail)
        {
            // The return value is the count after adding, so the first Add on an empty list
            // returns 1, the new entry's position counted from one.
            _col.Add(detail);

            // Return the index to the current entry
            return _col.Count;
        }

        // Remove a item
        public void Remove(int vIndex)
        {
            _col.Remove(vIndex);
        }

        // Clear all items
        public void Clear()
        {
            _col.Clear();
        }

        // Create a new item
        public CoSCEquipItemContract Create()
        {
            // The new object is not added to the list; pass it to Add for that.
            return new CoSCEquipItemContract();
        }

        //------------------------------------------------------------
        // Determine if a contractID is in the collection
        public CoSCEquipItemContract GetContract(int lContractID)
        {
            // find current and active contract first
            for (int i = 0; i < _col.Count; i++)
            {
                // When the same ContractID appears in several rows, a current and active row wins
                // over an earlier inactive one: rows (7, inactive) and (7, current) return the
                // second.
                if (_col[i].ContractID == lContractID && _col[i].CurrentAndActive == true)
                {
                    return _col[i];
                }
            }

            // if current and active not found, find any contract
            for (int i = 0; i < _col.Count; i++)
            {
                if (_col[i].ContractID == lContractID)
                {
                    return _col[i];
                }
            }

            return null;
        }

        //------------------------------------------------------------
        // Determine if the equiment is on a contract (any contract)
        public bool IsEquipmentOnContract(int lContractID)
        {
            bool bRet = false;
            // find any contract matching the details
            for (int i = 0; i < _col.Count; i++)
            {
                // Status is ignored here: any row with the ID gives true, even an expired or
                // inactive one.
                if (_col[i].ContractID == lContractID)
                {
                    bRet = true;
                    break;
                }
            }


            return bRet;
        }

        // Determine if the first matching contract is current
        public bool IsContractCurrent(int lContractID)
        {
            bool bRet = false;
            for (int i = 0; i < _col.Count; i++)
            {
                var tmpContract = _col[i];
                // Only the first row with the ID decides: rows (7, inactive) and (7, current) give
                // false, while GetContract would return the current one.
                if (tmpContract.ContractID == lContractID)
                {
                    if (tmpContract.CurrentAndActive == false)
                    {
                        break;
                    }
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        // Build a sql fragment containing all the active contracts which match the equipment customer.
        public string GetContractLookupConstraint()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Empty);

            // find contracts matching the details
            CoSCEquipItemContract contract;
            for (int i = 0; i < _col.Count; i++)
            {
                contract = _col[i];
                // Only contracts that are Active and flagged ContractEquipCustomerMatch are
                // listed; an ID that occurs in two qualifying rows is listed twice, which does not
                // change what the IN list matches.
                if (contract.Active && contract.ContractEquipCustomerMatch)
                {
                    sb.Append(contract.ContractID.ToString() + ",");
                }
            }
            contract = null;

            if (sb.ToString().Length > 0)
            {
                // Drops the trailing comma: entries 12 and 20 build "12,20," and become
                // "c.ContractID IN (12,20)". The fragment expects the caller's query to alias the
                // contract table as c.
                sb = new StringBuilder("c.ContractID IN (" + sb.ToString().Substring(0, sb.ToString().Length - 1) + ")");
            }
            else
            {
                // With no qualifying contract the fragment compares against -1 instead of
                // producing an empty IN () list, which is not valid SQL.
                sb = new StringBuilder("c.ContractID = -1");
            }
            

            return sb.ToString();
        }
    }
}
