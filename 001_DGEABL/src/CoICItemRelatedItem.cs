/*
 * Represents one related-item link of an item, carrying the related item's code, description,
 * category, service code, sales code and web flag. Load maps these from a Results record. Populate
 * re-reads the descriptive fields straight from the item tables by RelatedItemID, so setting that
 * ID and calling Populate fills in the rest.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICItemRelatedItem_NET.CoICItemRelatedItem")]
    public class CoICItemRelatedItem : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoICItemRelatedItem";

        /// <summary>
        /// The ID properties start as Basic.IDNull, not zero, until they are loaded.
        /// </summary>
        public int RelatedItemID { get; set; } = Basic.IDNull;
        public string RelatedItem { get; set; } = "";
        public string RelatedItemDescription { get; set; } = "";
        public int CategoryID { get; set; } = Basic.IDNull;
        public string Category { get; set; } = "";
        public string CategoryDescription { get; set; } = "";
        public int ServiceCodeID { get; set; } = Basic.IDNull;
        public string ServiceCode { get; set; } = "";
        public string ServiceCodeDescription { get; set; } = "";
        public int OverrideYield { get; set; }
        public int SalesCodeID { get; set; } = Basic.IDNull;
        public bool WebEnabled { get; set; }

        /// <summary>
        /// The Yield column goes to OverrideYield. The text fields and the sales, service and
        /// category IDs use the NZ readers, while RelatedItemID and WebEnabled are read directly. A
        /// null row restores the IDNull defaults and empties the text.
        /// </summary>
        public void Load(DG.DB.Results rs)
        {
            if (rs != null)
            {
                RelatedItemID = rs.FieldValueInt("RelatedItemID");
                OverrideYield = rs.FieldValueInt("Yield");

                RelatedItem = rs.NZFieldValueString("Item");
                RelatedItemDescription = rs.NZFieldValueString("ItemDescription");
                Category = rs.NZFieldValueString("Category");
                CategoryDescription = rs.NZFieldValueString("CategoryDescription");
                ServiceCode = rs.NZFieldValueString("ServiceCode");
                ServiceCodeDescription = rs.NZFieldValueString("ServiceCodeDescription");
                WebEnabled = rs.FieldValueBool("WebEnabled");

				SalesCodeID = rs.NZFieldValueInt("SalesCodeID");
				ServiceCodeID = rs.NZFieldValueInt("ServiceCodeID");
				CategoryID = rs.NZFieldValueInt("CategoryID");
			}
			else
            {
                RelatedItemID = Basic.IDNull;
                OverrideYield = 0;
                RelatedItem = "";
                RelatedItemDescription = "";
                Category = "";
                CategoryDescription = "";
                ServiceCode = "";
                ServiceCodeDescription = "";
                WebEnabled = false;
                SalesCodeID = Basic.IDNull;
				ServiceCodeID = Basic.IDNull;
				CategoryID = Basic.IDNull;
			}
        }

        /// <summary>
        /// Refreshes only the descriptive fields and leaves RelatedItemID and OverrideYield as they
        /// are. If the query call reports failure, the fields keep their earlier values.
        /// </summary>
        public void Populate()
        {
            DG.DB.Results rs;
            SQLString sSQL = new SQLString();

            // The category join is inner, so an item whose CategoryID matches no category returns
            // no row. The service-code join is outer, so an item without a service code still
            // returns a row, with null service-code columns.
            sSQL.Append("SELECT i.Item, i.Description [ItemDescription], i.SalesCodeID, i.ServiceCodeID, i.WebEnabled, i.CategoryID, c.Category, c.Description [CategoryDescription], sv.ServiceCode, sv.Description [ServiceCodeDescription] " +
                            "FROM ICItems i " +
                                "INNER JOIN ICCategories c ON c.CategoryID = i.CategoryID " +
                                "LEFT JOIN ICServiceCodes sv ON sv.ServiceCodeID = i.ServiceCodeID " +
                            "WHERE i.ItemID = [@ItemID] ");
            // The ID is bound to the [@ItemID] placeholder as a parameter instead of being joined
            // into the text.
            sSQL.addInt("@ItemID", RelatedItemID);

            if (Connection.ExecuteSQLStringWithRs(sSQL, out rs))
            {
                RelatedItem = rs.NZFieldValueString("Item");
                RelatedItemDescription = rs.NZFieldValueString("ItemDescription");
                Category = rs.NZFieldValueString("Category");
                CategoryDescription = rs.NZFieldValueString("CategoryDescription");
                ServiceCode = rs.NZFieldValueString("ServiceCode");
                ServiceCodeDescription = rs.NZFieldValueString("ServiceCodeDescription");
                WebEnabled = rs.FieldValueBool("WebEnabled");
                SalesCodeID = rs.NZFieldValueInt("SalesCodeID");
                ServiceCodeID = rs.NZFieldValueInt("ServiceCodeID");
                CategoryID = rs.NZFieldValueInt("CategoryID");
            }
            // The results are closed whether or not the query call succeeded.
            Connection.CloseResults(rs);
        }
    }
}
