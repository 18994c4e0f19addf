using System;
using System.Data.SqlClient;
using DG.DB.Utils;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
    /// <summary> 
    ///     This class contains global methods for the CoSh layer.  It has no dependent objects.  Basically, a global 
    ///     class.
    /// </summary>
    public class CoSh
    {
        CoShAgents _objAgents;

        #region "Private Data Members"
        private const string ME_NAME = "CoSh";
        #endregion

        #region "Public Properties"
        /// <summary> 
        ///     To make an Agents collection available for creating the object
        ///     we have to create a property that can make it accessable
        /// </summary>
        public CoShAgents Agents
        {
            get
            {
                if (_objAgents == null)
                {
                    // Created on first access and then reused, so every CreateAgent call goes
                    // through the same agents collection.
                    _objAgents = new CoShAgents();
                }
                return _objAgents;
            }
        }
        #endregion

        #region "OLD NON-NET Object Creation Functions made Public for Creating Objects"
        /// <summary> 
        ///     This method returns a Agent object to be created 
        /// </summary>
        public CoShAgent CreateAgent()
        {
            return Agents.Create();
        }

        /// <summary>
        /// Saves the agent information using the agent object.
        /// </summary>
        /// <param name="a">Agent object</param>
        /// <returns>Identity value of agent to store back in Company</returns>
        /// <remarks></remarks>
		public int InsertAgent(CoShAgent a)
		{
			// Save runs before ID is read, so the returned ID is the one held by the agent after
			// saving.
			a.Save();
			return a.ID;
		}		

        /// <summary> 
        ///     This method returns a ServiceHour object to be created 
        /// </summary>
        public CoShServiceHours CreateServiceHours()
        {
            return new CoShServiceHours();
        }

        /// <summary> 
        ///     This method returns a OnHoldCode object to be created 
        /// </summary>
        public CoShOnHoldCode CreateOnHoldCode()
        {
            return new CoShOnHoldCode();
        }

        /// <summary>
        /// Deletes all the On Hold Code information for the list maintenance
        /// </summary>
        /// <param name="lOnHoldCodeID">On Hold Code ID that is being deleted</param>
        /// <returns>True or false for the successful completion of the delete</returns>
        public bool DeleteOnHoldCode(int lOnHoldCodeID)
        {
            // Delete rights are checked first; a user without them gets an exception before the
            // system-code check or the delete runs.
            Core.CheckRights("ShOnHoldCodes", Core.CO_RIGHTS_ENUM.coRightsDelete);		// CheckRights - Delete
            string strSQL = string.Empty;
            // Rows flagged SystemCode are refused with a message and false; only non-system codes
            // reach the DELETE.
            if (Connection.GetSingleDBValueBool("SystemCode", "ShOnHoldCodes", "OnHoldCodeID = " + lOnHoldCodeID.ToString()))
            {
                ErrMod.DisplayInfo("This is a system defined code and cannot be deleted.");
                return false;
            }
            else
            {
                // The ID is an int, so concatenating it into the statement cannot add extra SQL
                // text.
                strSQL = "DELETE FROM ShOnHoldCodes WHERE OnHoldCodeID = " + lOnHoldCodeID.ToString();
                Connection.Execute( strSQL);
                // True is returned after Execute without checking a row count, so an ID that
                // matches no row still reports success.
                return true;
            }
        }

        /// <summary> 
        ///     This method returns a Ship Method object to be created 
        /// </summary>
        public CoShShipMethod CreateShipMethod()
        {
            return new CoShShipMethod();
        }

        /// <summary> 
        ///     This method returns a tax authority object to be created. 
        /// </summary>
        public CoShTaxAuthority CreateTaxAuthority()
        {
            return new CoShTaxAuthority();
        }

        /// <summary> 
        ///     This method returns a list of tax codes based on the state, county, city and zip. 
        /// </summary>
        public bool GetTaxCodeList(string sState, string sCounty, string sCity, string sZip, bool bExtDB, ref Results rs)
        {
            return ShLists.SH_GetTaxCodeList(sState, sCounty, sCity, sZip, bExtDB, ref rs);
        }

        /// <summary>
        /// Creates a row in the find info table and returns the ID that was created to place in the link ID of a 
        /// collection.
        /// </summary>
        /// <param name="sLinkID">String ID containing the info to match up what is retrieved later on in the 
        /// form.</param>
        /// <returns>Identity row id for tax information.</returns>
		public int CreateFindTaxCode(string sLinkID)
		{
            return ShLists.Sh_CreateFindTaxCodeInfo(sLinkID);
		}

        /// <summary> 
        ///     This method returns the tax code object to be created. 
        /// </summary>
        public CoShTaxCode CreateTaxCode()
        {
            return new CoShTaxCode();
        }

        /// <summary> 
        ///     This method returns the tax details object to be created. 
        /// </summary>
        public CoShTaxDetails CreateTaxDetails()
        {
            return new CoShTaxDetails();
        }

        /// <summary> 
        ///     This method returns the tax detail object to be created. 
        /// </summary>
        public CoShTaxDetail CreateTaxDetail()
        {
            return new CoShTaxDetail();
        }

        /// <summary> 
        ///     This method returns a tax details collection 
        /// </summary>
        public CoShTaxDetails GetTaxDetails(int lTaxCodeID)
        {
            return ShLists.Sh_GetTaxDetails(lTaxCodeID);
        }

        /// <summary> 
        ///     This method gets the tax details for multiple tax codes 
        /// </summary>
        public CoShTaxDetails GetTaxDetailsForMultipleTaxCodes(string strTaxCodeIDs)
        {
			// A null or empty ID list falls back to the single-code lookup with Basic.IDNull
			// rather than passing an empty list to the multi-code query.
			if (String.IsNullOrEmpty(strTaxCodeIDs))
			{
				return ShLists.Sh_GetTaxDetails(Basic.IDNull);
			}
			return ShLists.Sh_GetTaxDetailsForMultipleTaxCodes(strTaxCodeIDs);
		}

        /// <summary> 
        ///     This method returns a terms object to be created 
        /// </summary>
        public CoShTerm CreateTerm()
        {
            return new CoShTerm();
        }

        /// <summary> 
        ///     This method returns a Date corresponding to the Term 
        ///     discount's date
        /// </summary>
        public System.DateTime TermDiscountDate(System.DateTime p_txn_date, int p_days)
        {
            return ShLists.Sh_TermDiscountDate(p_txn_date, p_days);
        }

        /// <summary> 
        ///     This method returns a Date corresponding to the Term 
        ///     due date
        /// </summary>
        public System.DateTime TermDueDate(System.DateTime dt, int iDuePeriod, int iDueDay, int iDueMonths, int iDueMinPeriod)
        {
            return ShLists.Sh_TermDueDate(dt, iDuePeriod, iDueDay, iDueMonths, iDueMinPeriod);
        }

        /// <summary>
        /// This method returns the identity (CodeID) of the CoSystemCode entry for a given type (company-configurable
        /// type string) and code name (text identifier in UI).
        /// </summary>
        /// <param name="strSysCodeType">String representing type of record to search</param>
        /// <param name="strCode">Code value from lookup (non-visible to user accessing the data)</param>
        /// <returns>ID of data that matches the lookup and type</returns>
        public int GetSysCodeID(string strSysCodeType, string strCode)
        {
            int lCodeID = 0;
            Results rsCodeID = null;
            string strSQL = string.Empty;

            // Both values go through Basic.SQLQuotedString before being joined into the statement.
            strSQL = "SELECT CodeID FROM CoSystemCodes WHERE CodeType = " + Basic.SQLQuotedString(strSysCodeType) + " AND CodeName = " + Basic.SQLQuotedString(strCode);
            // When no row matches, lCodeID keeps its starting value, so 0 means the type and code
            // pair was not found.
            if (Connection.GetResults(strSQL, out rsCodeID))
            {
                // Only the current row is read; if several rows share the same type and name, one
                // CodeID is returned.
                lCodeID = rsCodeID.FieldValueInt("CodeID");
            }
            // The results are closed whether or not a row was found; an exception before this line
            // skips the close, since there is no try block.
            Connection.CloseResults(rsCodeID);

            return lCodeID;
        }

        /// <summary>
        /// This method returns the description of the CoSystemCode entry for a given type (company-configurable
        /// type string) and code name (text identifier in UI).
        /// </summary>
        /// <param name="strSysCodeType">String representing type of record to search</param>
        /// <param name="strCode">Code value from lookup (non-visible to user accessing the data)</param>
        /// <returns>Description of data that matches the lookup and type</returns>
        public string GetSysCodeDescription(string strSysCodeType, string strCode)
        {
            string strCodeDesc = string.Empty;
            Results rsCodeDesc = null;
            string strSQL = string.Empty;

            strSQL = "SELECT CodeDescription FROM CoSystemCodes WHERE CodeType = " + Basic.SQLQuotedString(strSysCodeType) + " AND CodeName = " + Basic.SQLQuotedString(strCode);
            // With no match the method returns an empty string, the same as a matching row whose
            // description is empty.
            if (Connection.GetResults(strSQL, out rsCodeDesc))
            {
                strCodeDesc = rsCodeDesc.FieldValueString("CodeDescription");
            }
            // As in GetSysCodeID, the results are closed on both the found and not-found paths but
            // not if an exception is thrown first.
            Connection.CloseResults(rsCodeDesc);

            return strCodeDesc;
        }
        #endregion
    }
}
