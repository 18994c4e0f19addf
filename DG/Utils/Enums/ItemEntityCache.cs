namespace DG.Utils.Enums {
    public class ItemEntityCache {
        public class BaseEntities {
            /// <summary>The state of a serial number (ICSerialNumbers.SubStatus 'A' is Allocated).</summary>
            public enum SerialNumberStatus { Allocated = 2 }
        }
    }
}
