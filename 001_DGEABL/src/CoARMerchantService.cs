/*
 * Loads one merchant-service definition from the ARMerchantServices table by ID and builds
 * "file.class" strings from its file name and its configure or process class. Those strings are
 * only valid after a successful Load, since all fields start unset. The class is exposed to COM
 * under the given ProgId.
 */
using DG.DB;
using DG.Exceptions;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoARMerchantService_NET.CoARMerchantService")]
    public class CoARMerchantService
    {
        #region Constants

        private const string ME_NAME = "CoARMerchantService";
        #endregion

        #region Variable Declarations
        public int MerchantServiceID { get; set; }
        public string MerchantService { get; set; }
        public string MerchantServiceFileName { get; set; }
        public string ConfigureClass { get; set; }
        public string ProcessClass { get; set; }
        public int AccountTypeFlag { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Runs a parameterised SELECT for the given ID. Fields are filled only when
        /// ExecuteSQLStringWithRs returns true; otherwise they keep their previous values.
        /// </summary>
        public void Load(int iMerchantServiceID)
        {
            Results rs = null;
            SQLString sqlString = new SQLString();
            sqlString.Append("SELECT * FROM ARMerchantServices WHERE MerchantServiceID = [@MerchantServiceID]");
            sqlString.addInt("@MerchantServiceID", iMerchantServiceID);
            if (Connection.ExecuteSQLStringWithRs(sqlString, out rs))
            {
                this.MerchantServiceID = iMerchantServiceID;
                this.MerchantService = rs.FieldValueString("MerchantService");
                this.MerchantServiceFileName = rs.FieldValueString("MerchantServiceFileName");
                this.ConfigureClass = rs.FieldValueString("ConfigureClass");
                this.ProcessClass = rs.FieldValueString("ProcessClass");
                this.AccountTypeFlag = rs.FieldValueInt("AccountTypeFlag");
            }
            // The result set is closed on both paths, but an exception thrown while reading fields
            // would skip this call.
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Joins the file name and the configure class with a dot; file "Svc" and class "Config"
        /// give "Svc.Config".
        /// </summary>
        public string GetConfigureCreateObjectString()
        {
            return this.MerchantServiceFileName + "." + this.ConfigureClass;
        }

        /// <summary>
        /// Same joining as the configure string, using ProcessClass instead.
        /// </summary>
        public string GetProcessCreateObjectString()
        {
            return this.MerchantServiceFileName + "." + this.ProcessClass;
        }
        #endregion
    }
}
