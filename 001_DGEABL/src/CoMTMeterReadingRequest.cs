/*
 * Builds and emails meter reading requests for a set of equipment records. The array-based
 * SendMeterReadingRequest first fetches request data through a stored procedure, then hands the
 * first result set to the DataSet overload, which renders it as HTML with an XSLT stylesheet
 * embedded in the executing assembly and sends it. Only after the send returns are the equipment
 * rows and the request contact stamped, the contact by the access code the procedure returned. If
 * the procedure returns no rows, an informational exception is raised and nothing is sent or
 * updated.
 */
using System;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Xml.Xsl;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL {
	public class CoMTMeterReadingRequest 
	{
		#region CONSTANTS
		public const string ME_NAME = "CoMTMeterReadingRequest";
		#endregion
		#region Methods
		public Results GetMeterRequestData(int[] EquipmentIDs, string EmailAddress, int ContactID) 
		{
			return GetMeterRequestData(EquipmentIDs, EmailAddress, ContactID, false);
		}
		public Results GetMeterRequestData(int[] EquipmentIDs, string EmailAddress, int ContactID, bool TestMode) 
		{
			Results oData = null;
			Command oCmd = new Command();			
			oCmd.SetProcedure("MT_GetMeterReadingRequestData", 4);		// Num Parameters
			// The IDs reach the procedure as one comma-joined string, so {12, 40, 7} becomes
			// "12,40,7"; an empty array gives an empty string.
			oCmd.AddString("@vs_EquipmentIDs", string.Join(",", Array.ConvertAll<int, string>(EquipmentIDs, Convert.ToString)));
			oCmd.AddString("@vs_EmailAddress", EmailAddress);
			oCmd.AddInt("@vi_ContactID", ContactID);
			oCmd.AddBool("@vb_TestMode", TestMode);
			Connection.ExecuteNestedCommandWithRs(oCmd, out oData);
			oCmd = null;
			return oData;
		}
		public string GetRequestMessage(DataSet ds)
		{
			string Body = "";

			// Create the xslt transformer we will use to create the message body
			XsltArgumentList xslArguments = new XsltArgumentList();
			Assembly CommonAssembly = Assembly.GetExecutingAssembly();

			XMLTransformer oTransform = new XMLTransformer();
			// The transformer registers itself as an extension object under the "urn:dg"
			// namespace, so the stylesheet can call its methods while it runs.
			xslArguments.AddExtensionObject("urn:dg", oTransform);

			// The stylesheet is found by its resource name inside the assembly taken above, so it
			// must be embedded in that same assembly.
			Body= oTransform.TransformDataSetFromResource(ds, "xsl.MeterReadingRequest.xslt", xslArguments, CommonAssembly ) ;

			return Body;
		}
		/// <summary>
		/// Takes the equipment IDs and emails the Meter reading requests to the adress specified using the SMTP settings provided. 
		/// Dataset to be provided is equivalent to resulset returned by GetMeterReadingRequestData
		/// </summary>
		public  void SendMeterReadingRequest(string sTo, string sCC, string sSubject, int[] EquipmentIDs, int ContactID, string MessageHeader, 
											 string MessageFooter, SMTPSettings s)
		{
			Results RS = GetMeterRequestData(EquipmentIDs, sTo, ContactID);
			if (RS.HasMoreRecords()) {
				SendMeterReadingRequest(sTo, sCC, sSubject, RS._InternalRs, MessageHeader, MessageFooter, s);
				// Runs only after the send returns, so an exception from the send leaves both
				// tables untouched; the access code comes from the current record of the result
				// set.
				UpdateLastRequestDate(EquipmentIDs, RS.FieldValueString("AccessCode"));
			} else {
				throw new DG.Exceptions.InformationalException(DG.Resources.Strings.StringGet(ME_NAME, "ThereAreNoMetersReadingsToRequest"));
			}
		}
		public  void SendMeterReadingRequest(string sTo, string sCC, string sSubject, DataSet ds, string MessageHeader, 
											 string MessageFooter, SMTPSettings s)
		{
			// With a MAPI emailer and the registry flag set, the vendor emailer is chosen before
			// the settings are applied below.
			if (s.EmailerType == Emailer.enmEmailerType.emtMAPI && Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.REG_SUBKEY_EA, "ForceBuiltInEmailerForMRR")) {
				s.EmailerType = Emailer.enmEmailerType.emtVendor;
			}
			Emailer oEmail = new Emailer();
			oEmail.ApplySMTPSettings(s);
			// Checked after the settings are applied, so it sees the emailer type as switched
			// above.
			if (oEmail.EmailerType == Emailer.enmEmailerType.emtMAPI) {
				oEmail.MAPIAttachHTMLName = DG.Resources.Strings.StringGet(ME_NAME, "MeterReadingRequest");
			}

			string sBody = MessageHeader + "\r\n" + GetRequestMessage(ds) + "\r\n" + MessageFooter;

			oEmail.ToAddress = sTo;
			oEmail.CCAddress = sCC;
			oEmail.Subject = sSubject;
			oEmail.Body = sBody;
			oEmail.IsHTML = true;

			oEmail.SendEmail();
		}
		private void UpdateLastRequestDate(int[] EquipmentIDs, string AccessCode)
		{
			// Update last request date
			Connection.Execute("UPDATE SCEquipments SET LastMeterRequest = GETDATE() WHERE EquipmentID IN (" + string.Join(",", Array.ConvertAll<int, string>(EquipmentIDs, Convert.ToString)) + ")");
			// Only contact rows whose access code matches the one returned with the request data
			// are marked successful.
			Connection.Execute("UPDATE MTReadingRequestContacts SET Successful = 1 WHERE AccessCode = " + Basic.SQLQuotedString(AccessCode));
		}
		#endregion
	}
}
