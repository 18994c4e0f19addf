/*
 * Immutable customer value that holds a code and the alias sequence exactly as passed in, with no
 * copying or checks.
 */
using System.Collections.Generic;
using DG.EA.BL.AR.domain.ports;

namespace DG.EA.BL.AR.models
{
    internal class Customer : ICustomer
    {
        public string Code { get; }
        public IEnumerable<string> Aliases { get; }

        public Customer(string code, IEnumerable<string> aliases)
        {
            Code = code;
            Aliases = aliases;
        }
    }
}
