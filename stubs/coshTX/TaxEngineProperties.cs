// Stand-in for the settings store of the maker's tax add-in (coshTX): an engine's named settings
// are kept in the company registry under Config\S/H\TaxEngines\<engine>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.DB.Utils;
using DG.EA.BL;

namespace coshTX {
    public class TaxEngineProperties : ITaxEngineProperties {
        readonly string _sSubKey;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public TaxEngineProperties(string sEngineName, bool bEnabled) {
            _sSubKey = Core.GetRegSubKeyText(Core.REG_SUBKEY_ENUM.SH) + @"\TaxEngines\" + sEngineName;
            _values["Enabled"] = bEnabled;
        }

        public bool GetBoolValue(string sName) {
            object v;
            return _values.TryGetValue(sName, out v) && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        public void SetValue(string sName, object oValue) => _values[sName] = oValue;

        /// <summary>Stored values replace the defaults; a value never stored keeps its default.</summary>
        public void Load() {
            foreach (string sName in _values.Keys.ToList()) {
                object v = Core.GetRegValue(Core.REG_ROOT.HKEY_LOCAL_MACHINE, _sSubKey, sName);
                if (v != null) _values[sName] = v;
            }
        }

        public void Save() {
            foreach (KeyValuePair<string, object> kv in _values)
                Core.SetRegValueString(Core.REG_ROOT.HKEY_LOCAL_MACHINE, _sSubKey, kv.Key, Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
        }
    }
}
