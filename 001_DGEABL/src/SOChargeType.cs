namespace DG.EA.BL
{
    /// <summary>
    /// ARChargeMethods.ChargeMethodID of a sales order charged to the customer's card or bank
    /// account (ChargeInfoMethodIDEnum.ChargeAccount).
    /// </summary>
    public enum SOChargeType
    {
        catCustomerAccount = (int)ChargeInfoMethodIDEnum.ChargeAccount
    }
}
