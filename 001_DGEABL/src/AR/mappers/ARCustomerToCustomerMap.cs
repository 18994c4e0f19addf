/*
 * Converts a CoARCustomer into the domain Customer, taking CustomerNumber as Code and passing
 * Aliases through. A null input throws ArgumentNullException.
 */
using System;
using DG.EA.BL.AR.domain.ports;
using DG.EA.BL.AR.models;
using DG.EA.BL.ports;

namespace DG.EA.BL.AR.mappers
{
    internal class ARCustomerToCustomerMap : IMap<CoARCustomer, ICustomer>
    {
        public ICustomer Map(CoARCustomer arCustomer)
        {
            if (arCustomer == null)
            {
                throw new ArgumentNullException(nameof(arCustomer));
            }

            return new Customer(arCustomer.CustomerNumber, arCustomer.Aliases);
        }
    }
}
