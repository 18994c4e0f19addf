/*
 * Entry point for PREmployees rows: Create returns a blank CoPREmployee, the indexer loads one by
 * EmployeeID, and Delete removes one after a delete-rights check.
 */
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoPREmployees_NET.CoPREmployees")]
	public class CoPREmployees
	{
		private const string ME_NAME = "CoPREmployees";
		
		public CoPREmployee Create()
		{
			CoPREmployee obj = new CoPREmployee();
			obj.InitNew();
			return obj;
		}
		
		public CoPREmployee this[int lEmployeeID]
		{
			get
			{
				CoPREmployee obj = null;
				Results RS = null;
				string strSQL = string.Empty;

				strSQL = "SELECT * FROM PREmployees WHERE EmployeeID = " + lEmployeeID.ToString();

				// Returns null when no row matches; the results are closed either way.
				if (Connection.GetResults(strSQL, out RS) == true)
				{
					obj = new CoPREmployee();
					obj.InitData(RS);
				}

				Connection.CloseResults(RS);

				return obj;
			}
		}

		public void Delete(int lEmployeeID)
		{
			string strSQL = string.Empty;

			// Rights are checked before the delete statement runs.
			DG.DB.Utils.Core.CheckRights("PREmployees", DG.DB.Utils.Core.CO_RIGHTS_ENUM.eDelete);

			strSQL = "DELETE FROM PREmployees WHERE EmployeeID = " + lEmployeeID.ToString();
			Connection.Execute(strSQL);
		}

    }
}
