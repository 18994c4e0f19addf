using System.Collections.Generic;
using DG.EA.BL;
using DG.DB;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class ARTests {
        static CoAR AR => CoConnection.Instance.AR;

        static CoARCustomer NewCustomer(string number, currency creditLimit) {
            CoARCustomer c = AR.CreateCustomer();
            c.CustomerNumber = number;
            c.CustomerName = "Customer " + number;
            c.CreditLimit = creditLimit;
            c.Active = true;
            AR.UpdateCustomer(c.CustomerID, c);
            return c;
        }

        [Fact]
        public void CustomerSavesHoldsChecksCreditAndDeletes() {
            CoARCustomer c = NewCustomer("ARC100", 500);
            c.Aliases = new List<string> { " Acme ", "ACME", "Acme Two" };
            AR.UpdateCustomer(c.CustomerID, c);
            int id = CoARCustomer.GetIdForNumber("ARC100");
            Assert.Equal(c.CustomerID, id);

            AR.SetCustomerHoldStatus(id, true);
            AR.SetCustomerActiveStatus(id, false);
            var loaded = AR.CreateCustomer();
            loaded.Load(null, id);
            Assert.True(loaded.Hold);
            Assert.False(loaded.Active);
            Assert.Equal(new[] { "Acme", "Acme Two" }, loaded.Aliases);

            Assert.True(AR.CreditCheck(id, 500));
            Assert.False(AR.CreditCheck(id, 501));

            AR.DeleteCustomer(id);
            Assert.Equal(DG.DB.Utils.Basic.IDNull, CoARCustomer.GetIdForNumber("ARC100"));
        }
    }
}
