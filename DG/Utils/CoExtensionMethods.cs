using System;
using System.ComponentModel;

namespace DG.Utils {
    public static class CoExtensionMethods {
        /// <summary>The text of the value's [Description] attribute, else the value's name.</summary>
        public static string GetEnumDescription(this Enum value) {
            string sName = value.ToString();
            System.Reflection.FieldInfo fi = value.GetType().GetField(sName);
            DescriptionAttribute[] attrs = fi == null ? null : (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attrs != null && attrs.Length > 0 ? attrs[0].Description : sName;
        }

        /// <summary>A new unique text (a GUID), as a stand-in for a number that is not known yet.</summary>
        public static string GetGUID() => Guid.NewGuid().ToString();
    }
}
