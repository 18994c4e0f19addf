using System.Xml.XPath;
using DG.EA.BL;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        private const string ME_NAME = "SCBillings";
        /// <summary>
        /// Static, so shared by every SCBillings use in the process; each read returns whatever the
        /// last write left.
        /// </summary>
        private static bool _bNoContractBilled;

        private const int MODE_BILLING = 1;
        private const int MODE_ACCRUAL = 2;
        private const int cintDateModeBilling = MODE_BILLING;
        private const int cintDateModeAccrual = MODE_ACCRUAL;

        /// <summary>How a preview loads the billed history: as a billing (1) or, backfilling, as an accrual (2).</summary>
        private enum enumAccrualAmountForBilledEndDate { jumptoflatcontraintcharges = MODE_BILLING, backfillforward = MODE_ACCRUAL }

        /// <summary>MessageAcknowledgeFlag: 2 is a message that must be acknowledged before posting.</summary>
        private static class enumContractMessageFlag
        {
            public const int ymfNone = 0;
            public const int ymfRequired = 2;
        }

        /// <summary>
        /// Despite the name, this reports only whether the last run billed no contract, not other
        /// errors.
        /// </summary>
        public static bool SC_GetContractError()
        {
            return _bNoContractBilled;
        }
    }
}
