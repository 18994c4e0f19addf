CREATE PROCEDURE SC_PostBilling @vi_InvoiceID int, @vs_UserID varchar(50), @vd_Date datetime
AS
BEGIN
    -- the contracts on the invoice count as billed (their billing dates were moved by the caller), and the invoice posts
    UPDATE SCContracts SET Billed = 1, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE ContractID IN (SELECT ContractID FROM SCBillingContracts WHERE InvoiceID = @vi_InvoiceID);
    EXEC AR_PostInvoice @vi_InvoiceID = @vi_InvoiceID;
END
GO
