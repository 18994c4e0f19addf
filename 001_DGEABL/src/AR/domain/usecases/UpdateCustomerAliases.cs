/*
 * Validates and normalises a customer for the alias update command given to the base class. Code
 * must not be blank and no alias may be blank; the aliases are then trimmed and de-duplicated into
 * a new Customer.
 */
using System;
using System.Linq;
using DG.EA.BL.AR.domain.ports;
using DG.EA.BL.AR.models;
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;

namespace DG.EA.BL.AR.domain.usecases
{
    internal class UpdateCustomerAliases : CommandUseCase<ICustomer>
    {
        public UpdateCustomerAliases(ICommand<ICustomer> command) : base(command) {}

        protected override ICustomer ApplyPreConditionRules(ICustomer data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (string.IsNullOrWhiteSpace(data.Code))
            {
                throw new FailedPreConditionException($"{nameof(data.Code)} cannot be null or whitespace.");
            }

            // A null Aliases sequence makes Any throw ArgumentNullException.
            var invalidAliases = data.Aliases.Any(a => string.IsNullOrWhiteSpace(a));
            
            if (invalidAliases)
            {
                throw new FailedPreConditionException($"{nameof(data.Aliases)} cannot contain empty alias.");
            }

            // Distinct keeps the first of each case-insensitive match under the current culture,
            // so [' Main ', 'main', 'Depot'] becomes ['Main', 'Depot']. ToList fixes that result
            // before it is stored.
            var distinctAliases = data.Aliases
                .Select(l => l.Trim())
                .Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

            return new Customer(data.Code, distinctAliases);
        }
    }
}
