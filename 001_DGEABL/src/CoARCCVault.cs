/*
 * Reads one credit-card vault row from ARCCVaults by ID into plain properties and joins its file
 * name and configure class into one dotted string.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Resources;
using DG.Environment;

using DG.Exceptions;

namespace DG.EA.BL
{
    public class CoARCCVault
    {
        private const string ME_NAME = "CoARCCVault";

        public int CCVaultID { get; set; }

        public string CCVaultName { get; set; } = "";

        public string CCVaultFileName { get; set; } = "";

        public string ConfigureClass { get; set; } = "";

        public int AccountTypeFlag { get; set; }
        public void Load(int lCCVaultID)
        {
            Results rs = null;
            SQLString strSql = new SQLString();
            strSql.Append("SELECT * FROM ARCCVaults WHERE CCVaultID = [@CCVaultID]");
            strSql.addInt("@CCVaultID", lCCVaultID);
            // When the query reports failure no property is set, so CCVaultID and the rest keep
            // their earlier values.
            if (Connection.ExecuteSQLStringWithRs(strSql, out rs))
            {
                this.CCVaultID = lCCVaultID;
                this.CCVaultName = rs.FieldValueString("CCVaultName");
                this.CCVaultFileName = rs.FieldValueString("CCVaultFileName");
                this.ConfigureClass = rs.FieldValueString("ConfigureClass");
                this.AccountTypeFlag = rs.FieldValueInt("AccountTypeFlag");
            }
            // Results are closed whether or not a row was read.
            Connection.CloseResults(rs);
            rs = null;
            strSql = null;

        }

        public string GetConfigureCreateObjectString 
        {
            get  
            {
                // For CCVaultFileName "Vault" and ConfigureClass "Setup" this gives "Vault.Setup";
                // before any Load it is just ".".
                return this.CCVaultFileName + "." + this.ConfigureClass;
            }
        }
    }
}
