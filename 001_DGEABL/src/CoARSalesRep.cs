/*
 * Holds a sales rep's active flag and remarks, and maps an agent number to a sales-rep ID by
 * joining ARSalesReps to SHAgents, where a rep's ID equals its agent ID. The result set is closed
 * whether the lookup succeeds or not.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.Environment;


namespace DG.EA.BL
{
	/// <summary>
	/// A sales representative.
	/// </summary>
	[ProgId("CoARSalesRep_NET.CoARSalesRep")]
	public class CoARSalesRep 
	{
		/// <summary>
		/// True if the sales rep is active.  False otherwise.
		/// </summary>
		public bool Active { get; set; }

		/// <summary>
		/// Comments.
		/// </summary>
		public string Remarks { get; set; } = string.Empty;

		public static int GetIDForNumber(string sSalesRep)
		{
			Results rs = null;
	
			try
			{
				SQLString ss = new SQLString();
				ss.Append(@"SELECT s.SalesRepID
                            FROM ARSalesReps s
                            INNER JOIN SHAgents a ON s.SalesRepID = a.AgentID
                            WHERE a.AgentNumber = [@SalesRep]");
				ss.addString("@SalesRep", sSalesRep);
				// Only the first row's SalesRepID is read. When ExecuteSQLStringWithRs returns
				// false, the method returns Basic.IDNull instead.
				if
				(
					Connection.ExecuteSQLStringWithRs(ss, out rs)
				)
				{
					return rs.FieldValueInt("SalesRepID");
				}
				else
				{
					return Basic.IDNull;
				}
			}
			finally	
			{
				Connection.CloseResults(rs);
			}
		}	
	}//class
}//namespace
