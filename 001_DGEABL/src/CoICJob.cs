using System;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.Utils.Obsolete;

using DG.DB;
using DG.DB.Utils;


namespace DG.EA.BL
{
	/// <summary>
	/// Represents a single work order.
	/// </summary>
	[ProgId("CoICJob_NET.CoICJob")]
	public class CoICJob
	{
		private const string ME_NAME					= "CoICJob";

		private int _lngJobID							= Basic.IDNull;

		private string _strJobNumber					= string.Empty;
		private string _strDescription					= string.Empty;
		private string _strPONumber						= string.Empty;

		private DateTime _vntReqDate					= Basic.DateNull;
		private DateTime _vntEstOpenDate				= Basic.DateNull;
		private DateTime _vntEstCloseDate				= Basic.DateNull;
		private DateTime _vntOpenDate					= Basic.DateNull;
		private DateTime _vntCloseDate					= Basic.DateNull;

		private int _lngCompanyID						= Basic.IDNull;
		private int _lngBillToID						= Basic.IDNull;
		
		private bool _blnActive							= false;	// Issue 465

		public CoICJob()
		{
		}

		/******************************************************
		 * Load
		 *------------------------------------------------------
		 * Brief Description: Used to load a record that is the member gets passed 
		 * from an invoked function.
		 *
		 *				This function goes along with the CoICJob class
		 *				This is a public class, that is a member of CoICJobs
		 *				This is used to get the work order's property values.
		 *				This function should be used when the class is being used
		 *				one off and not as a collection 
		 *------------------------------------------------------
		 * Parameters:   
		 *	Results - results var that gets passed in to access the data
		 * Return Values   
		 *	none
		 ******************************************************/
		public void Load(Results rs)
		{
			// A null record set resets every field rather than failing; Contacts is left
			// untouched.
			if (rs == null)
			{
				_lngJobID				= Basic.IDNull;
				_strJobNumber			= "";
				_strDescription			= "";
				_strPONumber			= "";
				_vntReqDate				= Basic.DateNull;
				_vntEstOpenDate			= Basic.DateNull;
				_vntEstCloseDate		= Basic.DateNull;
				_vntOpenDate			= Basic.DateNull;
				_vntCloseDate			= Basic.DateNull;
				_lngCompanyID			= Basic.IDNull;
				_lngBillToID			= Basic.IDNull;
				// A reset job is active, unlike a newly constructed one, whose Active starts
				// false.
				_blnActive				= true;		// Issue 465
			}
			else
			{
				_lngJobID				= rs.FieldValueInt("JobID");
				_strJobNumber			= DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("JobNumber"));
				_strDescription			= DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("Description"));
				_strPONumber			= DG.Utils.Obsolete.Conversion.ConvertNull.Zns(rs.FieldValueString("PONumber"));
				_vntReqDate				= rs.NZFieldValueDateTime("ReqDate");
				_vntEstOpenDate			= rs.NZFieldValueDateTime("EstOpenDate");
				_vntEstCloseDate		= rs.NZFieldValueDateTime("EstCloseDate");
				_vntOpenDate			= rs.NZFieldValueDateTime("OpenDate");
				_vntCloseDate			= rs.NZFieldValueDateTime("CloseDate");
				_lngCompanyID			= rs.FieldValueInt("CompanyID");
				_lngBillToID			= rs.FieldValueInt("BillToID");
				_blnActive				= rs.FieldValueBool("Active");		// Issue 465
			}
		}

		/// <summary>
		/// ID as per interface (JobID as in the actual DB)
		/// </summary>
		public int ID
		{
			// Read-only; only Load sets the ID, so a job made with new keeps Basic.IDNull.
			get { return _lngJobID; }
		}
		/// <summary>
		/// JobID
		/// </summary>
		public int JobID
		{
			get { return _lngJobID; }
		}

		/// <summary>
		/// User defined ID
		/// </summary>
		public string TextID
		{
			// Same value as JobNumber, exposed read-only.
			get { return _strJobNumber;}
		}

		/// <summary>
		/// JobNumber
		/// </summary>
		public string JobNumber
		{
			get { return _strJobNumber; }
			set { _strJobNumber = value; }
		}

		/// <summary>
		/// Description
		/// </summary>
		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}

		public string PONumber
		{
			get { return _strPONumber; }
			set { _strPONumber = value; }
		}

		/// <summary>
		/// ReqDate
		/// </summary>
		public DateTime ReqDate
		{
			get { return _vntReqDate; }
			set { _vntReqDate = value; }
		}

		/// <summary>
		/// EstOpenDate
		/// </summary>
		public DateTime EstOpenDate
		{
			get { return _vntEstOpenDate; }
			set { _vntEstOpenDate = value; }
		}

		/// <summary>
		/// EstCloseDate
		/// </summary>
		public DateTime EstCloseDate
		{
			get { return _vntEstCloseDate; }
			set { _vntEstCloseDate = value; }
		}

		/// <summary>
		/// OpenDate
		/// </summary>
		public DateTime OpenDate
		{
			get { return _vntOpenDate; }
			set { _vntOpenDate = value; }
		}

		/// <summary>
		/// CloseDate
		/// </summary>
		public DateTime CloseDate
		{
			get { return _vntCloseDate; }
			set { _vntCloseDate = value; }
		}

		/// <summary>
		/// CompanyID
		/// </summary>
		public int CompanyID
		{
			get { return _lngCompanyID; }
			set { _lngCompanyID = value; }
		}

		public int BillToID
		{
			get { return _lngBillToID; }
			set { _lngBillToID = value; }
		}

		/// <summary>
		/// Issue 465
		/// </summary>
		public bool Active
		{
			get { return _blnActive; }
			set { _blnActive = value; }
		}

		/// <summary>
		/// Created with each job; Load never replaces or refills it.
		/// </summary>
		private CoCMContacts _objContacts = new CoCMContacts();

		/// <summary>
		/// Collection that contains the contacts linked to the job
		/// </summary>
		public CoCMContacts Contacts
		{
			get { return _objContacts; }
		}

		/// <summary>
		/// Creates a new job contact for the client.
		/// </summary>
		public CoCMContact CreateJobContact()
		{
			// The new contact is not added to Contacts; the caller has to attach it.
			return new CoCMContact();
		}

		/******************************************************
		 * GetIdForNumber
		 *------------------------------------------------------
		 * Brief Description: Gets an ID for a given number
		 ******************************************************/
		public static int GetIdForNumber(string sNumber, ref bool bActive)
		{
			Results		oRs			= null;

			try
			{
				SQLString oSQL = new SQLString();
				// The number is bound as a parameter, not concatenated into the text.
				oSQL.Append(" SELECT JobID, Active FROM ICJobs WHERE JobNumber = [@Number]");
				oSQL.addString("@Number", sNumber);
				if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
				{
					// bActive is written only when a row is found. With no match it keeps the
					// caller's value and Basic.IDNull is returned.
					bActive = oRs.FieldValueBool("Active");
					return oRs.FieldValueID("JobID");
				}
				else
				{
					return Basic.IDNull;
				}
			} 
			finally
			{
				// Runs on every exit, including an exception, so the results are closed in every
				// case.
				Connection.CloseResults(oRs);
			}
		}
	}
}
