using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    /// Works out the price of an item line. The customer's custom price (ARCustomers
    /// .CustomPriceLevelID) comes first, then the price level and its base levels up the tree, then
    /// the item's default price. Within a level the row with the largest quantity break that the
    /// line reaches and whose dates cover the date is used. Methods (CoSystemCodes
    /// 'ICPRICINGMETHODSYSCODES'): A = the amount, M = that percent over the item cost, D = that
    /// percent off the price of the base level.
    /// </summary>
    [ProgId("CoICPriceManager_NET.CoICPriceManager")]
    public class CoICPriceManager
    {
        private const string ME_NAME = "CoICPriceManager";
        private const int PRICESOURCE_NONE = 0;
        private const int PRICESOURCE_CUSTOM = 1;
        private const int PRICESOURCE_PRICELEVEL = 2;
        private const int PRICESOURCE_DEFAULT = 3;

        private int _lItemID = Basic.IDNull;
        private int _lPriceLevelID = Basic.IDNull;
        private double _dblConvFactor = 1;
        private double _dblQuantity;
        private int _lCustomerID = Basic.IDNull;
        private DateTime _dtDate = Basic.DateNull;

        public int PriceSourceID { get; set; } = PRICESOURCE_NONE;
        public currency SystemComputedPrice { get; set; } = 0;
        /// <summary>
        /// Set when the price the user gave the line is to be kept as the customer's custom price.
        /// </summary>
        public bool SetToSave { get; set; }

        /// <summary>
        /// The item is given by ID, or by its number when the ID is not set. A customer ID of -1 or
        /// IDNull prices without a customer; a price level of IDNull or 0 takes the customer's level,
        /// else the default level.
        /// </summary>
        public void SetInfo(int lItemID, string strItem, int lPriceLevelID, double dblConvFactor, double dblQuantity, int lCustomerID, DateTime dtDate)
        {
            _lItemID = lItemID;
            if ((_lItemID == Basic.IDNull || _lItemID <= 0) && !string.IsNullOrEmpty(strItem))
                _lItemID = Connection.GetSingleDBValueNZInt("ItemID", "ICItems", "Item = " + Basic.SQLQuotedString(strItem));
            _lPriceLevelID = lPriceLevelID;
            _dblConvFactor = dblConvFactor == 0 ? 1 : dblConvFactor;
            _dblQuantity = dblQuantity;
            _lCustomerID = lCustomerID;
            _dtDate = Basic.IsDateNull(dtDate) ? DateTime.Today : dtDate;
        }

        /// <summary>
        /// Returns the price of one unit of the line (the base unit price times the conversion
        /// factor) and keeps it, with where it came from, in SystemComputedPrice and PriceSourceID.
        /// </summary>
        public currency ComputePrice()
        {
            double dblBaseQty = Math.Abs(_dblQuantity * _dblConvFactor);
            double? dblPrice = null;
            int lSource = PRICESOURCE_NONE;
            int lLevelID = _lPriceLevelID;
            Results rs = null;

            if (_lCustomerID > 0)
            {
                SQLString sql = new SQLString();
                // A customer that inherits custom prices takes those of its parent (LocationID).
                sql.Append("SELECT c.PriceLevelID, CustomPriceLevelID = CASE WHEN c.InheritParentCustomPrices = 1 AND c.LocationID IS NOT NULL THEN p.CustomPriceLevelID ELSE c.CustomPriceLevelID END, " +
                           "c.EnableCustomPricing FROM ARCustomers c LEFT JOIN ARCustomers p ON p.CustomerID = c.LocationID WHERE c.CustomerID = [@CustomerID]");
                sql.addInt("@CustomerID", _lCustomerID);
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    if (rs.NZFieldValueBool("EnableCustomPricing") && rs.NZFieldValueInt("CustomPriceLevelID") > 0)
                    {
                        dblPrice = LevelPrice(rs.NZFieldValueInt("CustomPriceLevelID"), dblBaseQty, false);
                        if (dblPrice.HasValue)
                            lSource = PRICESOURCE_CUSTOM;
                    }
                    if (lLevelID == Basic.IDNull || lLevelID <= 0)
                        lLevelID = rs.NZFieldValueInt("PriceLevelID");
                }
                Connection.CloseResults(rs);
            }

            if (!dblPrice.HasValue)
            {
                if (lLevelID == Basic.IDNull || lLevelID <= 0)
                    lLevelID = Connection.GetSingleDBValueNZInt("PriceLevelID", "ARPriceLevels", "DefPrice = 1 AND CustomerID IS NULL");
                if (lLevelID > 0)
                {
                    dblPrice = LevelPrice(lLevelID, dblBaseQty, true);
                    if (dblPrice.HasValue)
                        lSource = PRICESOURCE_PRICELEVEL;
                }
            }

            if (!dblPrice.HasValue && Connection.GetSingleDBValueNZBool("EnableDefaultPrice", "ICItems", "ItemID = " + _lItemID.ToString()))
            {
                dblPrice = Connection.GetSingleDBValueNZDouble("DefaultPrice", "ICItems", "ItemID = " + _lItemID.ToString());
                lSource = PRICESOURCE_DEFAULT;
            }

            PriceSourceID = lSource;
            SystemComputedPrice = (currency)Math.Round((dblPrice ?? 0) * _dblConvFactor, 4);
            return SystemComputedPrice;
        }

        /// <summary>
        /// The base unit price of the level, or null when it has no row for the item; with
        /// bWalkUp a level without a row takes the price of its base level.
        /// </summary>
        private double? LevelPrice(int lLevelID, double dblBaseQty, bool bWalkUp)
        {
            Results rs = null;
            string strMethod = null;
            double dblValue = 0;
            SQLString sql = new SQLString();

            sql.Append("SELECT TOP 1 Method, Price FROM ICItemPrices WHERE ItemID = [@ItemID] AND PriceLevelID = [@PriceLevelID] AND Quantity <= [@Quantity] " +
                       "AND (StartDate IS NULL OR StartDate <= [@Date]) AND (EndDate IS NULL OR EndDate >= [@Date]) ORDER BY Quantity DESC");
            sql.addInt("@ItemID", _lItemID);
            sql.addInt("@PriceLevelID", lLevelID);
            sql.addDouble("@Quantity", dblBaseQty);
            sql.addDate("@Date", _dtDate);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                strMethod = rs.NZFieldValueString("Method").Trim().ToUpper();
                dblValue = rs.NZFieldValueDouble("Price");
            }
            Connection.CloseResults(rs);

            int lBaseLevelID = Connection.GetSingleDBValueNZInt("BasePriceLevelID", "ARPriceLevels", "PriceLevelID = " + lLevelID.ToString());
            if (strMethod == null)
                return bWalkUp && lBaseLevelID > 0 && lBaseLevelID != lLevelID ? LevelPrice(lBaseLevelID, dblBaseQty, true) : null;

            switch (strMethod)
            {
                case "M":
                    return Connection.GetSingleDBValueNZDouble("Cost", "ICItems", "ItemID = " + _lItemID.ToString()) * (1 + dblValue / 100);
                case "D":
                    double? dblBase = lBaseLevelID > 0 && lBaseLevelID != lLevelID ? LevelPrice(lBaseLevelID, dblBaseQty, true) : null;
                    return dblBase.HasValue ? dblBase.Value * (1 - dblValue / 100) : (double?)null;
                default:
                    return dblValue;
            }
        }

        /// <summary>
        /// Keeps the price as the customer's custom price for the item (from quantity 0 on),
        /// making the customer's custom price level when it has none.
        /// </summary>
        public void SavePrice(currency curPrice)
        {
            bool bTrans = false;
            if (_lCustomerID <= 0 || _lItemID <= 0)
                return;
            try
            {
                Connection.BeginTrans("CoICPriceManager.SavePrice", ref bTrans);
                int lLevelID = Connection.GetSingleDBValueNZInt("CustomPriceLevelID", "ARCustomers", "CustomerID = " + _lCustomerID.ToString());
                if (lLevelID <= 0)
                {
                    CoARPriceLevel oLevel = new CoARPriceLevel();
                    oLevel.PriceLevel = "CP";
                    oLevel.Description = "Custom Customer Price Level";
                    oLevel.CustomerID = _lCustomerID;
                    oLevel.Save();
                    lLevelID = oLevel.ID;
                }
                SQLStatement stmt = new SQLStatement();
                stmt.Reset("ARCustomers");
                stmt.addInt("CustomPriceLevelID", lLevelID);
                stmt.addBool("EnableCustomPricing", true);
                stmt.Where.Append("CustomerID = [@CustomerID]");
                stmt.Where.addInt("@CustomerID", _lCustomerID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);

                stmt.Reset("ICItemPrices");
                stmt.Where.Append("ItemID = [@ItemID] AND PriceLevelID = [@PriceLevelID] AND Quantity = 0");
                stmt.Where.addInt("@ItemID", _lItemID);
                stmt.Where.addInt("@PriceLevelID", lLevelID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete, false);

                stmt.Reset("ICItemPrices");
                stmt.addInt("ItemID", _lItemID);
                stmt.addInt("PriceLevelID", lLevelID);
                stmt.addDouble("Quantity", 0);
                stmt.addString("Method", "A");
                stmt.addCurrency("Price", (currency)((double)curPrice / _dblConvFactor));
                stmt.addString("CreatorID", Common.AppUserName);
                stmt.addPreparedString("CreateDate", "GETDATE()");
                stmt.addString("UpdatorID", Common.AppUserName);
                stmt.addPreparedString("LastUpdate", "GETDATE()");
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);
                Connection.CommitTrans("CoICPriceManager.SavePrice", ref bTrans);
                SetToSave = false;
            }
            finally
            {
                if (bTrans)
                    Connection.RollbackTrans("CoICPriceManager.SavePrice", bTrans);
            }
        }
    }
}
