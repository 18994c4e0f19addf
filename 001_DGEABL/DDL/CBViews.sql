CREATE VIEW CBReceiptDistributions AS
SELECT r.ReceiptID, ISNULL(r.CashbookBalanceSheetGroupID, r.BalanceSheetGroupID) AS BalanceSheetGroupID, -r.Amount AS Amount
FROM ARReceipts r;
GO
