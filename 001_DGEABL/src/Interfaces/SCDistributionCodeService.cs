namespace DG.EA.BL.Interfaces
{
    using DG.EA.BL.DataStore;
    using DG.Utils;
    using System;

    internal class SCDistributionCodeService : ISCDistributionCodeService
    {
        #region private variables

        private ISCDistributionCodeStore _distributionCodeStore;

        #endregion

        #region Constants

        private const string _SeparatorCharactor = "/";

        #endregion

        #region constructors

        /// <summary>
        /// This is the class constructor.
        /// </summary>
        public SCDistributionCodeService()
            : this(new SCDistributionCodeStore())
        {
        }

        /// <summary>
		/// Instantiates a new instance of the <see cref="SCDistributionCodeService"/> class.
        /// </summary>
        /// <param name="distributionCodeStore"></param>
        internal SCDistributionCodeService(ISCDistributionCodeStore distributionCodeStore)
        {
            _distributionCodeStore = distributionCodeStore;
        }

        #endregion

        /// <summary>
        /// Generate Distribution Code For custom Distribution Type
        /// </summary>
        /// <param name="eForType">Distribution Type</param>
        /// <param name="contractNumber">Contract Number</param>
        /// <returns>Returns Distribution Code </returns>
        public string GenerateDistributionCode(Consts.enumCustomDistributionType eForType, string contractNumber)
        {
            var distributionCode = string.Empty;

            // The code is built as description/contract/, with the trailing separator, for example
            // "Billing/C100/".
            distributionCode = CoExtensionMethods.GetEnumDescription(eForType) + "/" + contractNumber + "/";
            // Billing codes keep the bare prefix with no sequence number. Every other type gets
            // the next number from the store, such as "X/C100/3".
            if (!(eForType == Consts.enumCustomDistributionType.Billing))
            {
                // The sequence number comes from the store's codes that share this prefix and
                // separator, so two callers at once could get the same number.
                var sequenceNumber = _distributionCodeStore.GetNextSequenceNumber(eForType, distributionCode, _SeparatorCharactor);
                var newdistributioncode = distributionCode + sequenceNumber;
                return newdistributioncode;
            }
            return distributionCode;
        }

        /// <summary>
        /// Replaces an old distribution code name with a new contract number name.
        /// </summary>
        /// <param name="oldContractNumber">Contract Number</param>
        /// <param name="newContractNumber">Contract Number</param>
        public void ReplaceDistributionCodeNames(string oldContractNumber, string newContractNumber)
        {
            // This renames in the store only, and nothing is checked here; null or empty contract
            // numbers are passed on unchanged.
            _distributionCodeStore.ReplaceDistributionCode(oldContractNumber, newContractNumber);
        }

    }
}
