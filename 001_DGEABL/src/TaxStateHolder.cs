/*
 * Holds a tax code ID, a tax exemption code ID and a taxable flag, all set through the constructor
 * and changeable through their properties.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Environment;
using DG.Utils;


#nullable disable
namespace DG.EA.BL
{
  public class TaxStateHolder
  {
    public int TaxCodeID { get; set; } = Basic.IDNull;

    public int TaxExemptCodeID { get; set; } = Basic.IDNull;

    public bool Taxable { get; set; }

    public TaxStateHolder(int iTaxCodeID, int iTaxExemptCodeID, bool bTaxable)
    {
      this.TaxCodeID = iTaxCodeID;
      this.TaxExemptCodeID = iTaxExemptCodeID;
      this.Taxable = bTaxable;
    }
  }
}
