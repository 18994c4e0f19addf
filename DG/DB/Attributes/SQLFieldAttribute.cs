using System;

namespace DG.DB.Attributes {
    /// <summary>
    /// Marks a field or property that Persistance fills from the result column of this name.
    /// An optional column may be missing or NULL; the member then gets its empty value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SQLFieldAttribute : Attribute {
        public string Name { get; }
        public bool Optional { get; }

        public SQLFieldAttribute(string name, bool optional = false) {
            Name = name;
            Optional = optional;
        }
    }
}
