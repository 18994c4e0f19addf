namespace DG {
    public static class Globals {
        /// <summary>The module a special message belongs to (ShSpecialMessages module value; 0 is none).</summary>
        public enum SpecialMessageModuleFilter { Customer = 1, Equipment = 2, Order = 3, PO = 4 }
    }
}
