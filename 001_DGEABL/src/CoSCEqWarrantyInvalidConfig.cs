/*
 * Collectable item, registered under a COM ProgId, that carries only a settable Message string,
 * which starts empty rather than null.
 */
using DG.Utils;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
    [ProgId("CoSCEqWarrantyInvalidConfig_NET.CoSCEqWarrantyInvalidConfig")]
    public class CoSCEqWarrantyInvalidConfig : ICoCollectable
    {
        private const string ME_NAME = "CoSCEqWarrantyInvalidConfig";
        private string _sMessage = string.Empty;

        public CoSCEqWarrantyInvalidConfig() { }

        ~CoSCEqWarrantyInvalidConfig()
        {
        }
        public string Message { get => _sMessage; set => _sMessage = value; }
    }
}
