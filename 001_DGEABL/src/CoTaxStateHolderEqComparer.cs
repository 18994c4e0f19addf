/*
 * Treats tax state holders as equal when tax code, taxable flag and exempt code all match. Hash
 * example: code 3, exempt 2, not taxable gives 3 - 2000000 = -1999997.
 */
namespace DG.EA.BL
{
  using System.Collections.Generic;

  using DG.DB;

  public class CoTaxStateHolderEqComparer : IEqualityComparer<TaxStateHolder>
  {
    public int GetHashCode(TaxStateHolder obj)
    {
      return
        obj.TaxCodeID +
          (obj.TaxExemptCodeID != DG.DB.Utils.Basic.IDNull ? obj.TaxExemptCodeID * 1000000 : 0) * (obj.Taxable ? 1 : -1);
    }

    public bool Equals(TaxStateHolder obj1, TaxStateHolder obj2)
    {
      return
        obj1.TaxCodeID == obj2.TaxCodeID &&
        obj1.Taxable == obj2.Taxable &&
        obj1.TaxExemptCodeID == obj2.TaxExemptCodeID;
    }
  }
}
