/*
 * Groups invoice details by tax treatment: two details are equal when tax code, taxable flag and
 * exemption code all match.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using System.Collections.Generic;

    public class CoARInvoiceDetailEqComparer : IEqualityComparer<CoARInvoiceDetail>
    {
        public int GetHashCode(CoARInvoiceDetail obj)
        {
            // Only the compared fields feed the hash, so equal details hash alike: TaxCodeID 5,
            // TaxExemptCodeID 3 and Taxable false give 5 + 3000000 * -1 = -2999995, while an
            // IDNull exemption code adds nothing.
            return obj.TaxCodeID + (obj.TaxExemptCodeID != Basic.IDNull ? obj.TaxExemptCodeID * 1000000 : 0) * (obj.Taxable ? 1 : -1);
        }

        public bool Equals(CoARInvoiceDetail obj1, CoARInvoiceDetail obj2)
        {
            return obj1.TaxCodeID == obj2.TaxCodeID && obj1.Taxable == obj2.Taxable && obj1.TaxExemptCodeID == obj2.TaxExemptCodeID;
        }
    }
}
