namespace DG.EA.BL
{
    using System;
    using System.Data;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;
    using System.Runtime.InteropServices;
    /// <summary>
    /// Represents an instance WebCustomLink.
    /// </summary>
    [ProgId("CoWebCustomLink_NET.CoWebCustomLink")]
    public class CoWebCustomLink
    {

        /// <summary>
        /// Inserts this WebCustomLink instance into the database.
        /// </summary>
        /// <returns>The ID of the new web custom link.</returns>
        public int Insert()
        {
            int ret = 0;
            // Both audit dates share this one timestamp so that a new row starts with CreateDate
            // equal to LastUpdate.
            DateTime ctime = System.DateTime.Now;

            SQLStatement st = null;
            // check rights
            Core.CheckRights("WebCustomLinks", Core.CO_RIGHTS_ENUM.CO_ADD);

            // insert
            st = new SQLStatement("WebCustomLinks");
            st.addString("WebCustomLinkName", this.Name);
            st.addString("WebCustomLinkDisplayName", this.DisplayName);
            st.addString("WebCustomLink", this.URL);
            st.addBool("Active", this.Active);
            st.addString("CreatorID", Common.AppUserName);
            st.addString("UpdatorID", Common.AppUserName);
            st.addDateTime("CreateDate", ctime);
            st.addDateTime("LastUpdate", ctime);
            ret = Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_INSERT);
            return ret;
        }

        /// <summary>
        /// Updates a WebCustomLink.
        /// </summary>
        /// <param name="linkID">The ID of the web custom link to update.</param>
        public void Update(int linkID)
        {
            string sSQL = null;
            // The rights check runs before any SQL is built, so a caller without update rights
            // changes nothing.
            Core.CheckRights("WebCustomLinks", Core.CO_RIGHTS_ENUM.CO_UPDATE);

            sSQL = "UPDATE WebCustomLinks SET ";
            sSQL = sSQL + "WebCustomLinkName = " + Basic.SQLQuotedString(this.Name) + ",";
            sSQL = sSQL + "WebCustomLinkDisplayName = " + Basic.SQLQuotedString(this.DisplayName) + ",";
            sSQL = sSQL + "WebCustomLink = " + Basic.SQLQuotedString(this.URL) + ",";
            // Active is written as -1 for true and 0 for false, matching the value the rest of
            // this code uses for a set flag.
            sSQL = sSQL + "Active = " + ((this.Active) ? "-1" : "0") + ",";
            sSQL = sSQL + "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            // LastUpdate comes from the database clock here, whereas Insert uses the application
            // clock, so the two dates on one row can come from different clocks.
            sSQL = sSQL + "LastUpdate = getdate() ";
            sSQL = sSQL + "WHERE WebCustomLinkID = " + linkID.ToString() + "; ";
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Deletes a WebCustomLink.
        /// </summary>
        /// <param name="linkID">The ID of the web custom link to delete.</param>
        public static void Delete(int linkID)
        {
            // The delete fails at the rights check before any statement reaches the database.
            Core.CheckRights("WebCustomLinks", Core.CO_RIGHTS_ENUM.CO_DELETE);
            string sSQL = string.Empty;
            sSQL = "DELETE FROM WebCustomLinks WHERE WebCustomLinkID = " + linkID.ToString() + "; ";
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Gets or sets the name of the web custom link.
        /// </summary>
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets the display name of the web custom link.
        /// </summary>
        public string DisplayName { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets the url of the web custom link.
        /// </summary>
        public string URL { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets an indicator of whether or not the web custom link is active.
        /// </summary>
        public bool Active { get; set; }

    }
}
