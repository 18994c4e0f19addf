/*
 * Holds a company's database and log sizes and file names, its CoCompany details, and the posting
 * periods for each ledger together with the cost method, home country and tax consumption type.
 * Object-valued properties start as new empty instances and strings start as empty, so reading one
 * never yields null unless a caller assigns null. HomeCountry and TaxConsumptionType start at
 * their INVALID values until they are set.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;


    //////////////////////////////////////////////////////////////////////
    //
    // CoCompanyConfig
    //
    [ProgIdAttribute("CoCompanyConfig_NET.CoCompanyConfig")]
    public class CoCompanyConfig
    {
        public string Database { get; set; } = string.Empty;
        public int DataSize { get; set; }
        public string DataDeviceFileName { get; set; } = string.Empty;
        public int LogSize { get; set; }
        public string LogDeviceFileName { get; set; } = string.Empty;

        public CoCompany Company { get; set; } = new CoCompany();

        public DG.Utils.CoStrings GLPostPeriods { get; set; } = new DG.Utils.CoStrings();
        public CoGLPeriod GLPostPeriod { get; set; } = new CoGLPeriod();

        public int PostYearFlag { get; set; }

        public CoGLPeriod CBPostPeriod { get; set; } = new CoGLPeriod();
        public CoGLPeriod APPostPeriod { get; set; } = new CoGLPeriod();
        public CoGLPeriod ARPostPeriod { get; set; } = new CoGLPeriod();
        public string ICCostMethod { get; set; } = string.Empty;
        public CoGLPeriod ICPostPeriod { get; set; } = new CoGLPeriod();

        public CoGLPeriod PRPostPeriod { get; set; } = new CoGLPeriod();

        public DG.Utils.Consts.Countries HomeCountry { get; set; } = DG.Utils.Consts.Countries.HOME_COUNTRY_INVALID;
        public DG.Utils.Consts.TaxConsumptionTypes TaxConsumptionType { get; set; } = DG.Utils.Consts.TaxConsumptionTypes.TAX_CONSUMPTION_TYPE_INVALID;
    }
}
