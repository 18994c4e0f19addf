/*
 * Represents a service invoice on top of CoSCBillingBase: invoice number and type, terms and due
 * dates, mail-to and ship-to addresses, sales rep, tax code, GL override, remarks and batch, plus
 * the billing contracts it owns. It fixes its transaction type to the service invoice batch type
 * and uses InvoiceNumber as its reference number. GetTaxCodeIDString turns the tax detail lines
 * into a comma-separated list of distinct tax codes.
 */
using System;
using System.Data.SqlTypes;
using System.Security.Claims;
using System.Collections.Generic;
using System.Linq;

using DG.DB;

namespace DG.EA.BL
{
    public class CoSCBilling : CoSCBillingBase
    {
        /// <summary>
        /// Created with the object and returned by the Contracts override, so Contracts is not null
        /// unless internal code assigns null.
        /// </summary>
        private CoSCBillingContracts _Contracts = new CoSCBillingContracts();

        private const string ME_NAME = "CoSCBilling";

        public string InvoiceNumber { get; set; } = string.Empty;  // '{E58498AD-89C2-4E70-B1F6-36A421492922}'
        public string InvoiceType { get; set; } = string.Empty;  // '{E9CA42AC-5305-444E-A1DF-01AB340FF9CE}'
        public string Description { get; set; } = string.Empty; // '{30D0BB04-E652-447B-84E1-EFCA3E50DE1F}'
        
        public int ApplyToID { get; set; }// '{C3C9CF8F-981F-41A8-A014-AE6EFC45F093}'

        public int DatePeriod { get; set; }//'{02AD81CC-424C-412C-8A7B-41D51870A972}'
        public int Period { get; set; }//'{8F0ABBB7-C748-4125-8C4A-DC06BA0B5DF0}'

        public string PONumber { get; set; } = string.Empty;  // '{1621E552-2F98-4FF3-93B0-5254E04A31D4}'
        
        public int TermID { get; set; }  //'{4A67291E-D9FE-4FA5-A3C4-3A1AEFF200FA}'
        public double TermDiscountRate { get; set; }  //'{974212C3-3F53-47EF-85F6-AFB96F43E417}'
        /// <summary>
        /// DateNull marks a date that has not been set.
        /// </summary>
        public DateTime TermDiscountDate { get; set; } = DG.DB.Utils.Basic.DateNull; // '{1902DEB6-8689-4A66-BBBE-E031F31D34CE}'
        public DateTime DueDate { get; set; } = DG.DB.Utils.Basic.DateNull; // '{14369495-A7FE-47BA-9980-16DADB7C983B}'

        public string MailToAttn { get; set; } = string.Empty; // '{0C16AA02-9C64-4949-ADAD-1A52F4ED3137}'
        public string MailToName { get; set; } = string.Empty; // '{756A18B6-6634-4DAF-A27F-C6DE24C47FAC}'
        public string MailToAddress { get; set; } = string.Empty; // '{94C31DC7-B267-4F61-BBB1-0C005DD9BD68}'
        public string MailToCity { get; set; } = string.Empty; // '{5C95CA7A-77E5-4A2C-A6E3-128893E4CE89}'
        public string MailToState { get; set; } = string.Empty; // '{FF91A700-B7B9-45A2-BD37-BCFC4BD68E53}'
        public string MailToZip { get; set; } = string.Empty; // '{1A847D45-DCC1-4E2D-AC18-9C523E5F0CF2}'
        public string MailToCountry { get; set; } = string.Empty; // '{B9B44651-559C-46FA-9915-4C274FBBC7B5}'

        public string ShipToAttn { get; set; } = string.Empty; // '{51CAB5FE-C0C7-408A-89CB-C32A4F32864C}'
        public string ShipToName { get; set; } = string.Empty; // '{0CBE8EDF-2698-46EC-8190-DD42E63CA666}'
        public string ShipToAddress { get; set; } = string.Empty; // '{411B0538-ACC4-44B0-BA59-35117B5809BB}'
        public string ShipToCity { get; set; } = string.Empty; // '{082F0E4E-B2DD-4AF4-9246-335605276D53}'
        public string ShipToState { get; set; } = string.Empty; // '{73D306F2-B2BC-49B6-92A0-CBF9576F3617}'
        public string ShipToZip { get; set; } = string.Empty; // '{A9296001-E7FC-4A9B-92A5-08F10492BB7F}'
        public string ShipToCountry { get; set; } = string.Empty; // '{FCBAB36A-6774-42CD-8244-BCAC56460B7F}'

        public int SalesRepID { get; set; }  // '{BDF3E72D-2920-45CF-A2DC-4E6C5DB918DB}'
        public int TaxCodeID { get; set; }  // Added drop down to application 7/1/2010  '{6C6EB5BB-BF7B-4BBC-A177-850D115D4A4E}'
        public int GLID { get; set; }  // Can be set by program, will override other GL: and keep assigned property GL from preview mode 9/6/2011  '{BD432B85-7A50-423F-8D3A-3E0314C994DA}'

        public string Remarks { get; set; } = string.Empty; // '{971190FD-E5E4-4A5F-8585-6E4393A2BA26}'
        public string Batch { get; set; } = string.Empty; // '{13B05EFE-6D54-49A4-94CB-EC1A578B0430}'

        public int ARBranchID { get; set; }  //'{421228F7-D054-4CA9-BCF6-2D0FAA5D9038}'

        /// <summary>
        /// Replaces the base property, which returns null and ignores sets, with this backing
        /// field.
        /// </summary>
        public override CoSCBillingContracts Contracts { get { return _Contracts; } internal set { _Contracts = value; } }

        /// <summary>
        /// Any read of this property throws NotImplementedException.
        /// </summary>
        public override IBaseDetails BaseDetails { get { throw new NotImplementedException("Details not implemented."); } }

        /// <summary>
        /// Reading returns the service invoice batch type as an int; any attempt to set it throws.
        /// </summary>
        public override int TransactionTypeID { get { return (int)CO_BATCH_TYPE.CO_BATCH_TYPE_SERVICE_INVOICE;} set { throw new NotImplementedException("TransactionTypeID Set is not implemented."); } }

        public override string ReferenceNumber {
            get {                
                return InvoiceNumber;
            }
        }

        /// <summary>
        /// Collects each positive TaxCodeID from TaxDetails once, in first-seen order, and joins
        /// them with commas. Example: lines with codes 5, 0, 7, 5 give "5,7". A null or empty
        /// TaxDetails gives an empty string, and so do lines whose codes are all 0 or below.
        /// </summary>
        public string GetTaxCodeIDString()
        {
            List<int> oTaxCodes = new List<int>();

            if (TaxDetails != null && TaxDetails.Count > 0) {

                for (int i = 0; i < TaxDetails.Count; i++) {
                    if (TaxDetails[i].TaxCodeID > 0 && !oTaxCodes.Contains(TaxDetails[i].TaxCodeID))
                        oTaxCodes.Add(TaxDetails[i].TaxCodeID);
                }

                return string.Join(",", oTaxCodes);
            }
            else {
                return "";              
            }

        }
        /// <summary>
        /// Returns a new contract without adding it to Contracts.
        /// </summary>
        public CoSCBillingContract CreateBillingContract()
        {
            return new CoSCBillingContract();
        }
    }
}
