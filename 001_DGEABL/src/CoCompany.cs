/*
 * Holds a company's name, address, phones, fax, EIN and remarks as plain string properties that
 * each start as an empty string rather than null, so callers can read or concatenate them before
 * anything is set.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    //////////////////////////////////////////////////////////////////////
    //
    // CoCompany
    //
    [ProgIdAttribute("CoCompany_NET.CoCompany")]
    public class CoCompany
    {
        public string CompanyName { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string Phone1 { get; set; } = string.Empty;
        public string Phone2 { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public string EIN { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
    }
}
