namespace DG.EA.BL
{
    /// <summary>
    /// Sources that a warehouse's synchronized address is taken from (ICWarehouses.SyncAddressSource).
    /// </summary>
    public static class CoARMaster
    {
        public enum ERMFieldSource
        {
            /// <summary>The warehouse's own address.</summary>
            rmfsvahmsAddress = 0
        }
    }
}
