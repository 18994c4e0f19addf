/*
 * Creates, fetches, deletes and deactivates agents. Delete removes an agent's rows from its
 * related tables in one transaction. MakeInActive sets Active to 0 in each role table where a row
 * exists, outside any transaction. Both check delete rights before touching data, and
 * GetIDForNumber maps an agent number to its AgentID.
 */
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	[ProgId("CoShAgents_NET.CoShAgents")]
	public class CoShAgents
	{
		private const string ME_NAME = "CoShAgents";


		/// <summary>
		/// Returns an agent prepared by InitNew without touching the database.
		/// </summary>
		public CoShAgent Create()
		{
			CoShAgent newShAgent = new CoShAgent();
			newShAgent.InitNew();
			return newShAgent;

		}

		/// <summary>
		/// Each read builds and loads a new CoShAgent, so two reads give separate objects; the
		/// result is null when Load returns false.
		/// </summary>
		public CoShAgent this[int lAgentID]
		{
			get
			{
      CoShAgent coRetVal;
			coRetVal = new CoShAgent();
			if (! coRetVal.Load(lAgentID) )
			{
				coRetVal = null;
			}
			return coRetVal;
			}
		}

		public void Delete(int iAgentID)
		{
			string sSQL = string.Empty;
			bool bNestedTran = false;

			try
			{
				DG.DB.Utils.Core.CheckRights("ShAgents", (DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE));
				// All eight deletes share one transaction. CommitTrans takes bNestedTran by ref,
				// and the finally block rolls back only while the flag is still true.
				DG.DB.Connection.BeginTrans("AR_Agents_Delete", ref bNestedTran);


				sSQL = "DELETE FROM SHAgentUnavailableHistory WHERE AgentID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM SCTechnicianQualifications WHERE TechnicianID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM SCTechnicians WHERE TechnicianID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM PREmployees WHERE EmployeeID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM APPurchasers WHERE PurchaserID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM ARSalesReps WHERE SalesRepID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM ShAgents WHERE AgentID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				sSQL = "DELETE FROM TMDevices WHERE AgentID = " + iAgentID;
				DG.DB.Connection.Execute(sSQL);

				DG.DB.Connection.CommitTrans("AR_Agents_Delete", ref bNestedTran);

			}

			finally
			{
				if (bNestedTran == true)
				{
					DG.DB.Connection.RollbackTrans("AR_Agents_Delete", bNestedTran);
				}
			}

		}

		/// <summary>
		/// Each of the five blocks checks that a row exists for the key and only then sets Active =
		/// 0, closing the results before the next block; a table with no row is skipped. The key is
		/// sent as a string parameter.
		/// </summary>
		public void MakeInActive(string vntKey)
		{
			DG.DB.SQLString sSQL = null;
			DG.DB.Results objRs = null ;

			DG.DB.Utils.Core.CheckRights("ShAgents", (DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE));

			sSQL = new DG.DB.SQLString();
			sSQL.Append("SELECT * FROM ShAgents WHERE AgentID = [@Key]");
			sSQL.addString("@Key", vntKey);
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) == true)
			{
				sSQL.Reset();
				sSQL.Append("UPDATE ShAgents SET Active = 0 WHERE AgentID = [@Key] ;");
				sSQL.addString("@Key", vntKey);
				DG.DB.Connection.ExecuteSQLString(sSQL);
			}
			DG.DB.Connection.CloseResults( objRs);

			sSQL.Reset();
			sSQL.Append("SELECT * FROM PREmployees WHERE EmployeeID = [@Key]");
			sSQL.addString("@Key", vntKey);
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) == true)
			{
				sSQL.Reset();
				sSQL.Append("UPDATE PREmployees SET Active = 0 WHERE EmployeeID = [@Key] ;");
				sSQL.addString("@Key", vntKey);
				DG.DB.Connection.ExecuteSQLString(sSQL);
			}
			DG.DB.Connection.CloseResults( objRs);

			sSQL.Reset();
			sSQL.Append("SELECT * FROM ARSalesReps WHERE SalesRepID = [@Key]");
			sSQL.addString("@Key", vntKey);
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) == true)
			{
				sSQL.Reset();
				sSQL.Append("UPDATE ARSalesReps SET Active = 0 WHERE SalesRepID = [@Key] ;");
				sSQL.addString("@Key", vntKey);
				DG.DB.Connection.ExecuteSQLString(sSQL);
			}
			DG.DB.Connection.CloseResults( objRs);

			sSQL.Reset();
			sSQL.Append("SELECT * FROM APPurchasers WHERE PurchaserID = [@Key]");
			sSQL.addString("@Key", vntKey);
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) == true)
			{
				sSQL.Reset();
				sSQL.Append("UPDATE APPurchasers SET Active = 0 WHERE PurchaserID = [@Key] ;");
				sSQL.addString("@Key", vntKey);
				DG.DB.Connection.ExecuteSQLString(sSQL);
			}
			DG.DB.Connection.CloseResults( objRs);
		
			sSQL.Reset();
			sSQL.Append("SELECT * FROM SCTechnicians WHERE TechnicianID = [@Key]");
			sSQL.addString("@Key", vntKey);
			if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) == true)
			{
				sSQL.Reset();
				sSQL.Append("UPDATE SCTechnicians SET Active = 0 WHERE TechnicianID = [@Key] ;");
				sSQL.addString("@Key", vntKey);
				DG.DB.Connection.ExecuteSQLString(sSQL);
			}
			 DG.DB.Connection.CloseResults( objRs);

		}

        /// <summary>
        /// Returns the AgentID read for the matching AgentNumber, or IDNull when the query returns
        /// no row. The finally block closes the results on both return paths.
        /// </summary>
        public static int GetIDForNumber(string sShAgent )
        {
            DG.DB.Results objRs = null;
            DG.DB.SQLString sSQL;

            try
            {
                sSQL = new DG.DB.SQLString();
                sSQL.Append(" SELECT AgentID FROM ShAgents WHERE AgentNumber = [@ShAgent]");
                sSQL.addString("@ShAgent", sShAgent);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out objRs) )
                {
                    return objRs.FieldValueInt("AgentID");
                }

                return DG.DB.Utils.Basic.IDNull;
            }
            finally
            {
                DG.DB.Connection.CloseResults(objRs);
            }

        }

    }

}
