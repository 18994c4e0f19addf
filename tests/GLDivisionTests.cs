using DG.EA.BL;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class GLDivisionTests {
        [Fact]
        public void SavedDivisionLoadsBackByNumber() {
            var division = new CoGLDivision { DivisionNumber = "D100", DivisionName = "North" };
            int id = division.Save();
            var loaded = new CoGLDivision();
            loaded.Load(CoGLDivision.GetIDForNumber("D100"));
            Assert.Equal(id, loaded.DivisionID);
            Assert.Equal("North", loaded.DivisionName);
            loaded.Delete(id);
            Assert.Equal(DG.DB.Utils.Basic.IDNull, CoGLDivision.GetIDForNumber("D100"));
        }
    }
}
