namespace DG.EA.BL
{
    /// <summary>
    /// ARChargeMethods.ChargeMethodID of a charge to a card or bank account.
    /// </summary>
    public enum ChargeInfoMethodIDEnum
    {
        ChargeAccount = 1
    }
}
