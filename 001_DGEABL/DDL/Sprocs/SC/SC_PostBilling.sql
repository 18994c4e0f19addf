CREATE PROCEDURE SC_PostBilling @vi_InvoiceID int, @vs_UserID varchar(50), @vd_Date datetime
AS
BEGIN
    -- the contracts on the invoice count as billed (their billing dates were moved by the caller), and the invoice posts
    UPDATE SCContracts SET Billed = 1, UpdatorID = @vs_UserID, LastUpdate = GETDATE()
    WHERE ContractID IN (SELECT ContractID FROM SCBillingContracts WHERE InvoiceID = @vi_InvoiceID);
    -- a base billed on an accruing contract is unearned until accrued: on the contract, or on its lines when it sums their rates
    UPDATE SCContracts SET UnearnedBalance = ISNULL(UnearnedBalance, 0) + ISNULL((SELECT SUM(ISNULL(b.BaseAmount, 0) - ISNULL(b.DiscAmount, 0))
            FROM SCBillingContracts b WHERE b.InvoiceID = @vi_InvoiceID AND b.ContractID = SCContracts.ContractID AND b.Accrual = 1
            AND ISNULL(b.SumIndividualBaseRates, 0) = 0), 0)
    WHERE ContractID IN (SELECT ContractID FROM SCBillingContracts WHERE InvoiceID = @vi_InvoiceID AND Accrual = 1);
    UPDATE SCContractDetails SET UnearnedBalance = ISNULL(UnearnedBalance, 0) + ISNULL((SELECT SUM(ISNULL(e.BaseAmount, 0))
            FROM SCBillingEquipments e INNER JOIN SCBillingContracts b ON b.InvoiceID = e.InvoiceID AND b.ContractDetailID = e.ContractDetailID
            WHERE e.InvoiceID = @vi_InvoiceID AND e.SCContractDetailID = SCContractDetails.ContractDetailID AND b.Accrual = 1
            AND b.SumIndividualBaseRates = 1), 0)
    WHERE ContractDetailID IN (SELECT SCContractDetailID FROM SCBillingEquipments WHERE InvoiceID = @vi_InvoiceID);
    EXEC AR_PostInvoice @vi_InvoiceID = @vi_InvoiceID;
END
GO
