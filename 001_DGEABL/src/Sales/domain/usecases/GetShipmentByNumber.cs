/*
 * Checks the requested shipment numbers before a query runs and checks the shipment it returns
 * afterwards. ApplyPreConditionRules drops blank numbers and keeps the rest in _ShipmentNumbers.
 * ApplyPostConditionRules reads that same field, so it depends on the pre-condition step having
 * run first on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.domain.ports;

namespace DG.EA.BL.Sales.domain.usecases
{
    internal class GetShipmentByNumber : QueryUseCaseWithParams<string, IShipment>
    {
        public GetShipmentByNumber(IQuery<string, IShipment> query)
            : base(query)
        {
        }

        /// <summary>
        /// For example, ["", "S1", "  "] becomes ["S1"], and all-blank input throws
        /// FailedPreConditionException. A null selector throws inside the List constructor.
        /// </summary>
        protected override string[] ApplyPreConditionRules(string[] selector)
        {
            // 1)  Remove all null or empty names.
            _ShipmentNumbers = new List<string>(selector)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

            // 2)  Verify at least one valid shipment name exists
            if (!_ShipmentNumbers.Any())
                throw new FailedPreConditionException("selector cannot be empty.");

            return _ShipmentNumbers;
        }

        /// <summary>
        /// The checks run in order: a null result, a code that was not requested, a blank ISO code,
        /// an ISO code longer than four characters, and a rate of zero or less. The first check
        /// that fails throws its exception.
        /// </summary>
        protected override IShipment ApplyPostConditionRules(IShipment result)
        {
            if (result == null)
                throw new NotFoundException();

            if (!_ShipmentNumbers.Contains(result.Code))
                throw new FailedPostConditionException($"The returned shipment's number, {result.Code}, is not found in the requested shipment numbers.");

            if (string.IsNullOrWhiteSpace(result.IsoCurrencyCode))
                throw new FailedPostConditionException($"The returned shipment's Iso code, {result.IsoCurrencyCode}, cannot be null or whitespace.");

            if (result.IsoCurrencyCode.Length > _IsoMaxLength)
                throw new FailedPostConditionException($"The returned shipment's Iso code, {result.IsoCurrencyCode}, is longer than the accepted max length of {_IsoMaxLength}.");

            if (result.ConversionRate <= 0.0M)
                throw new FailedPostConditionException($"The returned convsersion rate, {result.ConversionRate},is invalid. The conversion rate must be a positive value and non-zero.");

            return result;
        }

        private string[] _ShipmentNumbers;
        /// <summary>
        /// A three-letter code such as "USD" passes this limit, while a five-character code fails
        /// the post-condition.
        /// </summary>
        private readonly int _IsoMaxLength = 4;
    }
}
