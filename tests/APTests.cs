using System;
using DG.EA.BL;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class APTests {
        static CoAP AP => CoConnection.Instance.AP;

        [Fact]
        public void VendorWithOrderTosSavesLoadsAndDeletes() {
            CoAPVendor v = AP.CreateVendor();
            v.VendorNumber = "V-APT1"; v.VendorName = "Acme Supply"; v.City = "Springfield"; v.Active = true;
            CoAPOrderTo ot = v.OrderTos.Create();
            ot.OrderTo = "MAIN"; ot.City = "Shelbyville"; ot.Preferred = true;
            v.OrderTos.Add(ot);
            int id = AP.InsertVendor(v);
            Assert.Equal(id, CoAPVendor.GetIDForNumber("V-APT1"));
            CoAPVendor loaded = AP.Vendors[id];
            Assert.Equal("Acme Supply", loaded.VendorName);
            Assert.Equal(1, loaded.OrderTos.Count);
            int otID = loaded.OrderTos[0].OrderToID;
            Assert.True(AP.GetOrderTo(otID).Preferred);
            loaded.VendorName = "Acme Supply Co";
            AP.UpdateVendor(id, loaded);
            Assert.Equal("Acme Supply Co", AP.Vendors[id].VendorName);
            AP.DeleteVendor(id);
            Assert.Null(AP.Vendors[id]);
        }
    }
}
