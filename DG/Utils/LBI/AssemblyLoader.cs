using System;
using System.Reflection;

namespace DG.Utils.LBI {
    /// <summary>Creates objects of add-in assemblies that are loaded by name at run time.</summary>
    public static class AssemblyLoader {
        /// <summary>
        /// A new object of the type sTypeName (its name or full name) in the assembly sAssemblyName;
        /// null when the assembly or the type cannot be had.
        /// </summary>
        public static object GetAssemblyObject(string sAssemblyName, string sTypeName) {
            if (string.IsNullOrEmpty(sTypeName)) return null;
            Assembly a;
            try {
                a = Assembly.Load(sAssemblyName);
            } catch (Exception) {
                return null;
            }
            foreach (Type t in a.GetTypes())
                if ((t.Name == sTypeName || t.FullName == sTypeName) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    return Activator.CreateInstance(t);
            return null;
        }
    }
}
