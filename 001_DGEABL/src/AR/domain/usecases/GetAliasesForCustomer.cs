/*
 * Wraps the alias query in the use-case base class and supplies its condition checks. The selector
 * must be a non-empty array whose first element, the customer number, is not blank, and results
 * pass through unchanged.
 */
using System;
using System.Collections.Generic;
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;

namespace DG.EA.BL.AR.domain.usecases
{
    internal class GetAliasesForCustomer : QueryUseCaseWithParams<string, IEnumerable<string>>
    {
        public GetAliasesForCustomer(IQuery<string, IEnumerable<string>> query) : base(query) {}

        protected override string[] ApplyPreConditionRules(string[] selector)
        {
            if (selector == null || selector.Length == 0)
            {
                // An empty array is also reported as ArgumentNullException, not only a null
                // reference.
                throw new ArgumentNullException(nameof(selector));
            }

            if (string.IsNullOrWhiteSpace(selector[0]))
            {
                throw new FailedPreConditionException($"{nameof(selector)}cannot be empty.");
            }

            return selector;
        }

        protected override IEnumerable<string> ApplyPostConditionRules(IEnumerable<string> result)
        {
            return result;
        }
    }
}
