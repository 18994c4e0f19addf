/*
 * Represents one row of SCContractItemLimits, a limit on a related item for a contract or one of
 * its details. Load reads the row by ID, joined to ICItems for the item code and description, or
 * LoadRS reads it from an open record set. Save then deletes, inserts or updates the row inside a
 * transaction. Limit type 1 is a quantity limit and any other value a meter-usage limit, which the
 * two display properties turn into text. Quantities are held as doubles but exposed as integers.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoSCContractItemLimit_NET.CoSCContractItemLimit")]
    public class CoSCContractItemLimit : ICoCollectable
    {
        private const string ME_NAME = "CoSCContractItemLimit";
        #region "Private Members"
        private bool _bDeleted = false;
        private string _sUpdatorID = string.Empty;
        private string _sCreatorID = string.Empty;
        private DateTime _dtLastUpdate = Basic.DateNull;
        private DateTime _dtCreateDate = Basic.DateNull;
        private int _lContractItemLimitID = 0;
        private int _lContractID = 0;
        private int _lContractDetailID = 0;
        private int _lRelatedItemID = 0;
        private int _lLimitType = 0;
        private double _lQuantityLimit = 0;
        private double _lUsageLimit = 0;
        private double _lQuantityUsed = 0;
        private double _lQuantityAllocated = 0;
        #endregion
        #region "Public Properties"
        public int ID
        {
            get
            {
                return _lContractItemLimitID;
            }
        }
        /// <summary>
        /// Any limit type other than 1 is shown as usage-based.
        /// </summary>
        public string LimitTypeString
        {
            get
            {
                if (_lLimitType == 1)
                    return "Quantity Limit";
                else
                    return "Meter Usage Based Limit";
            }
        }
        /// <summary>
        /// Examples: a quantity limit of 3 gives "Limited to 3 items.", while a limit of 1 or 0
        /// gives the singular "item.". A usage limit of 500 gives "Limited to 1 item for every 500
        /// meter units.".
        /// </summary>
        public string LimitString
        {
            get
            {
                string sRetVal = string.Empty;
                if (_lLimitType == 1)
                {
                    sRetVal = "Limited to " + _lQuantityLimit.ToString();
                    if (_lQuantityLimit > 1)
                        return sRetVal + " items.";
                    else
                        return sRetVal + " item.";
                }
                else
                    return "Limited to 1 item for every " + _lUsageLimit.ToString() + " meter units.";
            }
        }
        public int ContractItemLimitID
        {
            get
            {
                return _lContractItemLimitID;
            }
            set
            {
                _lContractItemLimitID = value;
            }
        }
        public int ContractID
        {
            get
            {
                return _lContractID;
            }
            set
            {
                _lContractID = value;
            }
        }
        public int ContractDetailID
        {
            get
            {
                return _lContractDetailID;
            }
            set
            {
                _lContractDetailID = value;
            }
        }
        public int RelatedItemID
        {
            get
            {
                return _lRelatedItemID;
            }
            set
            {
                _lRelatedItemID = value;
            }
        }
        /// <summary>
        /// Convert.ToInt32 rounds the stored double to the nearest integer with halves going to
        /// even, so 2.5 reads back as 2; the other quantity properties behave the same way.
        /// </summary>
        public int QuantityUsed
        {
            get
            {
                return Convert.ToInt32(_lQuantityUsed);
            }
            set
            {
                _lQuantityUsed = value;
            }
        }
        public int QuantityAllocated
        {
            get
            {
                return Convert.ToInt32(_lQuantityAllocated);
            }
            set
            {
                _lQuantityAllocated = value;
            }
        }
        public int LimitType
        {
            get
            {
                return _lLimitType;
            }
            set
            {
                _lLimitType = value;
            }
        }
        public int QuantityLimit
        {
            get
            {
                return Convert.ToInt32(_lQuantityLimit);
            }
            set
            {
                _lQuantityLimit = value;
            }
        }
        public int UsageLimit
        {
            get
            {
                return Convert.ToInt32(_lUsageLimit);
            }
            set
            {
                _lUsageLimit = value;
            }
        }
        public string RelatedItem { get; set; } = string.Empty;
        public string RelatedItemDesc { get; set; } = string.Empty;
        public string DebugDisplay
        {
            get
            {
                return "Not Set";
            }
        }
        public bool Deleted
        {
            get
            {
                return _bDeleted;
            }
            set
            {
                _bDeleted = value;
            }
        }
        #endregion
        #region "Public Methods"
        /// <summary>
        /// True when both have the same positive ContractItemLimitID, or when contract, contract
        /// detail and related item all match, so unsaved limits with ID 0 are compared by content.
        /// </summary>
        public bool Equal(CoSCContractItemLimit oRVal)
        {
            bool bRetVal = false;
            bRetVal = false;

            if (((oRVal.ContractItemLimitID == ContractItemLimitID) && (oRVal.ContractItemLimitID > 0)) || ((_lContractID == oRVal.ContractID) && (_lContractDetailID == oRVal.ContractDetailID) && (_lRelatedItemID == oRVal.RelatedItemID)))
                bRetVal = true;

            return bRetVal;
        }

        /// <summary>
        /// Copies identity, quantities, limit type and display text, but leaves the Deleted flag
        /// and the creator and update fields as they are. Quantities pass through the integer
        /// properties, so fractional values arrive rounded.
        /// </summary>
        public void Assign(CoSCContractItemLimit oRVal)
        {
            _lContractItemLimitID = oRVal.ContractItemLimitID;
            _lContractID = oRVal.ContractID;
            _lContractDetailID = oRVal.ContractDetailID;
            _lRelatedItemID = oRVal.RelatedItemID;
            _lQuantityUsed = oRVal.QuantityUsed;
            _lQuantityAllocated = oRVal.QuantityAllocated;
            _lLimitType = oRVal.LimitType;
            _lQuantityLimit = oRVal.QuantityLimit;
            _lUsageLimit = oRVal.UsageLimit;
            RelatedItem = oRVal.RelatedItem;
            RelatedItemDesc = oRVal.RelatedItemDesc;
        }

        /// <summary>
        /// The copy starts from a new object, so it is not marked deleted and carries no creator or
        /// update values.
        /// </summary>
        public CoSCContractItemLimit Clone()
        {
            CoSCContractItemLimit oRetVal = null;
            oRetVal = new CoSCContractItemLimit();
            oRetVal.Assign(this);
            return oRetVal;
        }

        /// <summary>
        /// Resets the data and display fields but leaves Deleted and the creator and update fields
        /// unchanged.
        /// </summary>
        public void InitializeValues()
        {
            _lContractItemLimitID = 0;
            _lContractID = 0;
            _lContractDetailID = 0;
            _lRelatedItemID = 0;
            _lQuantityUsed = 0;
            _lQuantityAllocated = 0;
            _lLimitType = 0;
            _lQuantityLimit = 0;
            _lUsageLimit = 0;
            RelatedItem = "";
            RelatedItemDesc = "";
        }

        /// <summary>
        /// Fills RelatedItem and RelatedItemDesc from ICItems for the current related item ID. If
        /// the query returns false the old text stays, and the results are closed either way.
        /// </summary>
        public void PopulateDisplayValues()
        {
            Results rs = null;
            string sSQL = string.Empty;

            sSQL = "SELECT RelatedItem=it.Item, RelatedItemDesc = it.Description FROM ICItems it WHERE it.ItemID = " + _lRelatedItemID.ToString();
            if (Connection.GetResults(sSQL, out rs))
            {
                RelatedItem = rs.FieldValueString("RelatedItem");
                RelatedItemDesc = rs.FieldValueString("RelatedItemDesc");
            }

            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Copies one record's columns into the fields, including the joined RelatedItem and
        /// RelatedItemDesc; the nullable columns use the NZ readers. Always returns true.
        /// </summary>
        public bool LoadRS(Results rs)
        {
            _lContractItemLimitID = rs.FieldValueInt("ContractItemLimitID");
            _lContractID = rs.FieldValueInt("ContractID");
            _lContractDetailID = rs.NZFieldValueInt("ContractDetailID");
            _lRelatedItemID = rs.FieldValueInt("RelatedItemID");
            _lQuantityUsed = rs.NZFieldValueDouble("QuantityUsed");
            _lQuantityAllocated = rs.NZFieldValueDouble("QuantityAllocated");
            _lLimitType = rs.FieldValueInt("LimitType");
            _lQuantityLimit = rs.NZFieldValueDouble("QuantityLimit");
            _lUsageLimit = rs.NZFieldValueDouble("UsageLimit");
            _sUpdatorID = rs.FieldValueString("UpdatorID");
            _sCreatorID = rs.FieldValueString("CreatorID");
            _dtLastUpdate = rs.FieldValueDateTime("LastUpdate");
            _dtCreateDate = rs.FieldValueDateTime("CreateDate");

            RelatedItem = rs.FieldValueString("RelatedItem");
            RelatedItemDesc = rs.FieldValueString("RelatedItemDesc");

            return true;
        }

        /// <summary>
        /// An ID below 1 resets the object and returns false without a query. Otherwise the limit
        /// is read with an inner join to ICItems, so a limit whose item is absent there is not
        /// found; a failed query also resets the object and returns false.
        /// </summary>
        public bool Load(int lContractItemLimitID)
        {
            bool bRetVal = false;
            string sSQL = string.Empty;
            Results rs = null;

            bRetVal = false;

            if (lContractItemLimitID < 1)
            {
                InitializeValues();
            }
            else
            {
                sSQL = "SELECT RelatedItem = it.Item, RelatedItemDesc = it.Description, tr.* FROM SCContractItemLimits tr INNER JOIN ICItems it ON it.ItemID = tr.RelatedItemID WHERE tr.ContractItemLimitID = " + lContractItemLimitID.ToString();

                if (Connection.GetResults(sSQL, out rs))
                    bRetVal = LoadRS(rs);
                else
                    InitializeValues();
            }

            Connection.CloseResults(rs);

            return bRetVal;
        }

        /// <summary>
        /// Writes the limit under lContractID and lContractDetailID, which also replace the stored
        /// IDs. A deleted limit is removed by ID. Otherwise ID 0 means insert, with creator and
        /// create date, and the new ID from the insert is kept; any other ID updates that row.
        /// Returns the ID, also after a delete.
        /// </summary>
        public int Save(int lContractID, int lContractDetailID)
        {
            int lRetVal = 0;
            bool bInsert = false;
            bool bTransStarted = false;
            SQLStatement oUpdate = new SQLStatement();

            try
            {
                _lContractID = lContractID;
                _lContractDetailID = lContractDetailID;

                // bTransStarted is passed by reference so the transaction calls can record whether
                // this call holds an open transaction; the finally block depends on that flag.
                Connection.BeginTrans("CoSCContractItemLimit_Save", ref bTransStarted);
                oUpdate.Reset("SCContractItemLimits");

                if (_bDeleted)
                {
                    oUpdate.Where.Append("ContractItemLimitID = [@ContractItemLimitID]");
                    oUpdate.Where.addInt("@ContractItemLimitID", _lContractItemLimitID);
                    Connection.ExecuteStatement(oUpdate, SQLStatement.StatementType.Delete);
                }
                else
                {
                    oUpdate.addInt("ContractID", _lContractID);
                    oUpdate.addInt("RelatedItemID", _lRelatedItemID);
                    oUpdate.addDouble("QuantityUsed", _lQuantityUsed);
                    oUpdate.addDouble("QuantityAllocated", _lQuantityAllocated);
                    oUpdate.addInt("LimitType", _lLimitType);
                    oUpdate.addZNDouble("QuantityLimit", _lQuantityLimit);
                    oUpdate.addZNDouble("UsageLimit", _lUsageLimit);
                    oUpdate.addString("UpdatorID", Common.AppUserName);
                    // The timestamp comes from the database server through GETDATE().
                    oUpdate.addPreparedString("LastUpdate", "GETDATE()");

                    // With no detail ID the column is left out, so an update keeps the stored
                    // ContractDetailID and an insert leaves it to the table.
                    if (_lContractDetailID > 0)
                        oUpdate.addZNInt("ContractDetailID", _lContractDetailID);

                    if (_lContractItemLimitID == 0)
                    {
                        bInsert = true;
                        oUpdate.addString("CreatorID", Common.AppUserName);
                        oUpdate.addPreparedString("CreateDate", "GETDATE()");
                        _lContractItemLimitID = Connection.ExecuteStatement(oUpdate, SQLStatement.StatementType.Insert);
                    }
                    else
                    {
                        bInsert = false;
                        oUpdate.Where.Append("ContractItemLimitID = [@ContractItemLimitID]");
                        oUpdate.Where.addInt("@ContractItemLimitID", _lContractItemLimitID);
                        Connection.ExecuteStatement(oUpdate, SQLStatement.StatementType.Update);
                    }
                }

                Connection.CommitTrans("CoSCContractItemLimit_Save", ref bTransStarted);
                lRetVal = _lContractItemLimitID;
                oUpdate = null;
            }
            finally
            {
                // if the transaction is still open due to an unexpected exception rollback and rethrow.
                if (bTransStarted == true)
                {
                    // An insert that did not commit has no row, so the ID goes back to 0 and a
                    // later Save inserts again. There is no catch, so the exception still reaches
                    // the caller after the rollback.
                    if (bInsert)
                    {
                        _lContractItemLimitID = 0;
                    }

                    Connection.RollbackTrans("CoSCContractItemLimit_Save", bTransStarted);
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Saves with detail ID 0, so ContractDetailID is not written.
        /// </summary>
        public int Save(int lContractID)
        {
            return Save(lContractID, 0);
        }
        #endregion

        #region "Constructor/Finalize/Dispose"

        public CoSCContractItemLimit()
        {
        }

        ~CoSCContractItemLimit()
        {
        }

        private void Dispose()
        {
        }

        #endregion
    }
}
