using privilix.mivonex.common;
using DG.DB.Utils;
using DG.Utils;
using System;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	/// <summary> 
	///     The CoSCWorkOrders class is a collection class that creates new work orders
	///     and fetches work orders from the database.
	/// </summary>
	[ProgId("CoSCWorkOrders_NET.CoSCWorkOrders")]
	public class CoSCWorkOrders
	{
		#region "Private Data Members"
		private const string ME_NAME = "CoSCWorkOrders";
		#endregion

		/// <summary> 
		///     This method returns a work order object .
		/// </summary>
		public CoSCWorkOrder Create()
		{
			return new CoSCWorkOrder();
		}

		/// <summary> 
		///     This method returns a Work Order object based on a key passed in.  A key
		///     that is not a string is used as the WorkOrderID and the matched work order
		///     is returned.
		/// </summary>
		/// <param name="vntKey">
		///     The Work Order ID.
		/// </param>
		/// <param name="lReportBillGroupID"></param>		
		/// <param name="bViewOnly"></param>		
		/// <returns> 
		///     This method returns a CoSCWorkOrder object, or null when no work order matches.
		/// </returns>
		public CoSCWorkOrder Item(object vntKey, int lReportBillGroupID, bool bViewOnly)
		{
			CoSCWorkOrder functionReturnValue = null;
			DG.DB.Results rsWO = null;
			try {
				functionReturnValue = null;
				CoSCWorkOrder objWO = null;
				string strSQL = string.Empty;
				DG.DB.SQLString SQLString = null;

				SQLString = new DG.DB.SQLString();
				// Rights are checked before any query runs, so a user without read rights on
				// SCCalls gets an exception and never reaches the database.
				DG.DB.Utils.Core.CheckRights("SCCalls", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coRightsRead);		// CheckRights - Read

				// A string key appends the still-empty strSQL, so only a non-string key builds a
				// real query; string keys are converted with Convert.ToInt32 nowhere.
				if (vntKey is System.String) {
					SQLString.Append(strSQL);
				} else {
					SQLString.Append("SELECT w.WorkOrderNumber , w.WorkOrderID , " + "Description = ISNULL(Description,''), " + "w.TransDate, w.CustomerID ," + "w.BilltoID , w.Status, w.TermID , w.TermDiscountRate, " + "MailToAttn , MailToName , MailToAddress , MailToCity , MailToState , MailToZip ," + "MailToCountry, ShipToID, ShipToAttn , ShipToName , ShipToAddress , ShipToCity , ShipToState , ShipToZip , ShipToCountry, w.TaxCodeID,w.Taxable," + " w.Remarks, w.ARBranchID, w.BranchID, w.PartnerID, w.PartnerReference, " + "w.CreatorID , w.CreateDate, w.ChargeMethodID, w.ChargeAccountInfo," + " u.UserName, w.NoteID, w.NoteFlag, w.InvoiceTo, w.InvoiceMethod, w.TaxExemptCodeID " + "FROM SCWorkOrders w " + "LEFT JOIN CoUsers u ON w.CreatorID = u.UserID " + "WHERE w.WorkOrderID = [@WorkOrderID]");
					// Convert.ToInt32 throws for a key that cannot be converted, and the catch
					// below still closes the results before rethrowing.
					SQLString.addInt("@WorkOrderID", System.Convert.ToInt32(vntKey));
				}

				// The work order object is built only when the query returns a result set;
				// otherwise objWO stays null and the caller receives null.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(SQLString, out rsWO)) {
					objWO = new CoSCWorkOrder();
					objWO.InitData(rsWO, lReportBillGroupID, bViewOnly);
				}

				// The results are closed on the normal path here and on the failure path in the
				// catch block, so the result set is released whether or not InitData throws.
				DG.DB.Connection.CloseResults(rsWO);
				SQLString = null;
				functionReturnValue = objWO;
				objWO = null;
				return functionReturnValue;
			} catch {
				DG.DB.Connection.CloseResults(rsWO);
				throw;
			}

		}

		/// <summary> 
		///     This method returns a CoSCWorkOrder object based on a key.  A key that is
		///     not a string is used as the WorkorderID and the matched Workorder is returned.
		/// </summary>
		/// <param name="vntKey">
		///     The Workorder ID.
		/// </param>
		/// <param name="lReportBillGroupID"></param>
		/// <returns> 
		///     This method returns a CoSCWorkOrder object, or null when no work order matches.
		/// </returns>
		public CoSCWorkOrder Item(object vntKey, int lReportBillGroupID)
		{
			// A report bill group of 0 with bViewOnly false is the default used by the shortest
			// overload as well.
			return Item(vntKey, lReportBillGroupID, false);
		}

		/// <summary> 
		///     This method returns a Work Order object based on a key passed in.  A key
		///     that is not a string is used as the WorkOrderID and the matched work order
		///     is returned.
		/// </summary>
		/// <param name="vntKey">
		///     The Work Order ID.
		/// </param>
		/// <returns> 
		///     This method returns a CoSCWorkOrder object, or null when no work order matches.
		/// </returns>
		public CoSCWorkOrder Item(object vntKey)
		{
			return Item(vntKey, 0, false);
		}
	}
}
