using System;
using System.Collections.Generic;
using System.Reflection;
using DG.DB.Attributes;
using DG.DB.Utils;

namespace DG.DB {
    /// <summary>Fills objects from result rows through their SQLField members.</summary>
    public static class Persistance {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static IEnumerable<KeyValuePair<MemberInfo, SQLFieldAttribute>> Fields(Type t) {
            foreach (MemberInfo m in t.GetMembers(Members)) {
                var a = (SQLFieldAttribute)Attribute.GetCustomAttribute(m, typeof(SQLFieldAttribute));
                if (a != null && (m is FieldInfo || m is PropertyInfo)) yield return new KeyValuePair<MemberInfo, SQLFieldAttribute>(m, a);
            }
        }

        private static Type TypeOf(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        private static void Set(object o, MemberInfo m, object value) {
            if (m is FieldInfo f) f.SetValue(o, value);
            else ((PropertyInfo)m).SetValue(o, value);
        }

        /// <summary>The value a member gets for NULL: "", DateNull, or the type's zero.</summary>
        private static object Empty(Type t) =>
            t == typeof(string) ? string.Empty : t == typeof(DateTime) ? Basic.DateNull : t.IsValueType ? Activator.CreateInstance(t) : null;

        /// <summary>Sets every SQLField member of the object from the current row.</summary>
        public static void Load(object o, Results rs) {
            foreach (KeyValuePair<MemberInfo, SQLFieldAttribute> f in Fields(o.GetType())) {
                Type t = TypeOf(f.Key);
                string name = f.Value.Name;
                object v = f.Value.Optional ? rs.NZ(name) : rs.FieldValue(name);
                if (v == null || v is DBNull) {
                    if (!f.Value.Optional && t != typeof(string)) throw new InvalidCastException("Column '" + name + "' is NULL.");
                    Set(o, f.Key, Empty(t));
                }
                else if (t == typeof(currency)) Set(o, f.Key, Results.ToCurrency(v));
                else if (t == typeof(DateTime)) Set(o, f.Key, Results.ToDateTime(v));
                else Set(o, f.Key, Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>One new T for each row from the current one on.</summary>
        public static List<T> LoadList<T>(Results rs) where T : new() {
            var list = new List<T>();
            for (; rs.HasMoreRecords(); rs.MoveNext()) {
                var o = new T();
                Load(o, rs);
                list.Add(o);
            }
            return list;
        }

        /// <summary>Runs the query and gives one new T for each row.</summary>
        public static List<T> LoadList<T>(SQLString sql) where T : new() {
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            try {
                return LoadList<T>(rs);
            } finally {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>Sets every SQLField member of the object to its empty value.</summary>
        public static void Clear(object o) {
            foreach (KeyValuePair<MemberInfo, SQLFieldAttribute> f in Fields(o.GetType())) Set(o, f.Key, Empty(TypeOf(f.Key)));
        }
    }
}
