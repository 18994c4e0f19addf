/*
 * Decides when two ship-tos share the same tax setup: they are equal when TaxCodeID, Taxable and
 * TaxExemptCodeID all match.
 */
using DG.DB.Utils;
using System.Collections.Generic;

namespace DG.EA.BL {
	public class CoSOFulfillShipToEqComparer : IEqualityComparer<CoSOFulfillShipTo> {
		public int GetHashCode(CoSOFulfillShipTo obj) {
			// Example: TaxCodeID 3, TaxExemptCodeID 2, not taxable gives 3 + 2000000 * -1 =
			// -1999997. The sign applies only to the exempt part.
			return obj.TaxCodeID + (obj.TaxExemptCodeID != Basic.IDNull ? obj.TaxExemptCodeID * 1000000 : 0) * (obj.Taxable ? 1 : -1);
		}

		public bool Equals(CoSOFulfillShipTo obj1, CoSOFulfillShipTo obj2) {
			return (obj1.TaxCodeID == obj2.TaxCodeID && obj1.Taxable == obj2.Taxable && obj1.TaxExemptCodeID == obj2.TaxExemptCodeID);

		}
	}
}
