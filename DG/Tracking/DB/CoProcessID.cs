namespace DG.Tracking.DB {
    public static class CoProcessID {
        /// <summary>Tracking group ids by the process that they belong to.</summary>
        public static class PROCESSIDS {
            public const int SCC_CONTRACTDETAIL = 17;
        }
    }
}
