namespace DG.Environment {
    /// <summary>Tracking (TG) ids of the purchasing module.</summary>
    public static class CoAPConnection {
        /// <summary>Tracking entry type ids (ShEntryTypes) by where they are used.</summary>
        public enum COA_TG_APP_USAGES_ENUM { PURCHASING__PO_Vendors = 505 }
        /// <summary>Tracking group ids by the task that they belong to.</summary>
        public enum TaskReferenceEnum { PURCHASE_ORDERS__Vendors = 12 }
    }
}
