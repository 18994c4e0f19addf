CREATE PROCEDURE SC_PostBilling @vi_InvoiceID int, @vs_UserID varchar(50), @vd_Date datetime
AS
BEGIN
    -- the contracts billed on the invoice move on to their next cycle
    UPDATE SCContracts SET
        BaseLastBillingDate = ISNULL((SELECT MAX(b.BaseFromDate) FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID AND b.ContractID = SCContracts.ContractID
            AND b.BaseToDate IS NOT NULL), BaseLastBillingDate),
        BaseBilledThruDate = ISNULL((SELECT MAX(b.BaseToDate) FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID
            AND b.ContractID = SCContracts.ContractID), BaseBilledThruDate),
        OverageLastBillingDate = ISNULL((SELECT MAX(b.OverageFromDate) FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID
            AND b.ContractID = SCContracts.ContractID AND b.OverageToDate IS NOT NULL), OverageLastBillingDate),
        OverageBilledThruDate = ISNULL((SELECT MAX(b.OverageToDate) FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID
            AND b.ContractID = SCContracts.ContractID), OverageBilledThruDate),
        Billed = 1, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE ContractID IN (SELECT ContractID FROM SCBillingContracts WHERE InvoiceID = @vi_InvoiceID);
    EXEC AR_PostInvoice @vi_InvoiceID = @vi_InvoiceID;
END
GO
