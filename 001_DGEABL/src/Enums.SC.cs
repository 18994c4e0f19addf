namespace DG.EA.BL
{
    public static partial class Enums
    {
        /// <summary>A receivable distribution's GLTypeID: 1 is the debit line.</summary>
        public static class SET_GLType
        {
            public const int Debit = 1;
        }

        /// <summary>A receivable distribution's DistTypeID: an invoice's lines, which carry its tax, are type 1.</summary>
        public static class SET_GLDistribution
        {
            public const int Tax = 1;
        }
    }
}
