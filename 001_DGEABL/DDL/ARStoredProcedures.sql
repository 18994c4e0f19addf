CREATE PROCEDURE AR_ConsolidatedBillingBatch
	@vs_TempTableName varchar(255)
AS
BEGIN
	DECLARE @sql varchar(4000);
	SET @sql = 'SELECT i.BillToID, i.ARBranchID, c.CustomerName, c.BlanketPO, c.ConsolidatedBillingNextBillingDate, c.ConsolidatedBillingCycleID, '
		+ 'c.ConsolidatedBillingMinBillingAmount, t.DuePeriod, t.DueDay, t.DueMonths, t.DueMinPeriod, 0 AS ConsolidatedBillingID, '
		+ 'i.InvoiceID, CAST(0 AS bit) AS Void, i.InvoiceNumber, tt.TransactionType, i.Total, i.Tax, '
		+ 'ISNULL(i.Total, 0) - ISNULL(i.Tax, 0) - ISNULL(i.Freight, 0) + ISNULL(i.Discount, 0) AS SubTotal, i.Date AS InvoiceDate, i.Freight, i.Discount, '
		+ 'ISNULL(i.Total, 0) - ISNULL(i.Tax, 0) - ISNULL(i.Freight, 0) + ISNULL(i.Discount, 0) AS ItemsTotal '
		+ 'FROM ' + @vs_TempTableName + ' x INNER JOIN ARInvoices i ON i.InvoiceID = x.InvoiceID '
		+ 'INNER JOIN ARCustomers c ON c.CustomerID = i.BillToID LEFT JOIN SHTerms t ON t.TermID = c.TermID '
		+ 'LEFT JOIN ShTransactionTypes tt ON tt.TransactionTypeID = i.TransactionTypeID '
		+ 'WHERE i.Consolidate = 1 AND i.ConsolidatedBillingID IS NULL AND i.VoidID IS NULL '
		+ 'AND i.InvoiceID NOT IN (SELECT VoidID FROM ARInvoices WHERE VoidID IS NOT NULL) '
		+ 'ORDER BY i.BillToID, i.ARBranchID, i.InvoiceID';
	EXEC (@sql);
END;
GO
CREATE PROCEDURE AR_Customer_ValidateInActivation
	@vi_CustomerID int,
	@rs_Msg varchar(2000) OUTPUT,
	@ri_Msg_Severity int OUTPUT
AS
BEGIN
	SET @rs_Msg = '';
	SET @ri_Msg_Severity = 0;
	IF EXISTS (SELECT 1 FROM ARInvoices WHERE CustomerID = @vi_CustomerID AND ISNULL(Due, 0) <> 0 AND VoidID IS NULL AND ISNULL(Void, 0) = 0)
	BEGIN
		SET @rs_Msg = 'The customer has open invoices.';
		SET @ri_Msg_Severity = 1;
		RETURN;
	END
	IF EXISTS (SELECT 1 FROM ARReceipts WHERE CustomerID = @vi_CustomerID AND ISNULL(OpenAmount, 0) <> 0 AND VoidID IS NULL)
	BEGIN
		SET @rs_Msg = 'The customer has unapplied receipts.';
		SET @ri_Msg_Severity = 1;
		RETURN;
	END
	IF EXISTS (SELECT 1 FROM ARCustomers WHERE (BillToID = @vi_CustomerID OR LocationID = @vi_CustomerID) AND CustomerID <> @vi_CustomerID AND Active = 1)
	BEGIN
		SET @rs_Msg = 'Other active customers are billed to or located under this customer.';
		SET @ri_Msg_Severity = 2;
	END
END;
GO
CREATE PROCEDURE AR_Customers_Merge
	@vi_MergeID int,
	@vi_MergeIntoID int,
	@vb_VerifyMode bit,
	@vs_User varchar(10),
	@ri_Msg_Severity int OUTPUT
AS
BEGIN
	SET @ri_Msg_Severity = 0;
	IF @vi_MergeID = @vi_MergeIntoID
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'A customer cannot be merged into itself.' AS Msg;
		RETURN;
	END
	IF NOT EXISTS (SELECT 1 FROM ARCustomers WHERE CustomerID = @vi_MergeID) OR NOT EXISTS (SELECT 1 FROM ARCustomers WHERE CustomerID = @vi_MergeIntoID)
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'Both customers must exist.' AS Msg;
		RETURN;
	END
	IF @vb_VerifyMode = 0
	BEGIN
		UPDATE ARInvoices SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARInvoices SET BillToID = @vi_MergeIntoID WHERE BillToID = @vi_MergeID;
		UPDATE ARInvoices SET LocationID = @vi_MergeIntoID WHERE LocationID = @vi_MergeID;
		UPDATE ARReceipts SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARAPReceivablePayables SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARConsolidatedBillings SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARChargeAccounts SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARCustomerContact SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID
			AND ContactID NOT IN (SELECT ContactID FROM ARCustomerContact WHERE CustomerID = @vi_MergeIntoID);
		DELETE FROM ARCustomerContact WHERE CustomerID = @vi_MergeID;
		UPDATE ARCustomerAliases SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARCustomerMessages SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARFinChargeDetails SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARPriceLevels SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE GLJournalDetails SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE CMActivities SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE PSRegisterDetails SET CustomerID = @vi_MergeIntoID WHERE CustomerID = @vi_MergeID;
		UPDATE ARCustomers SET BillToID = @vi_MergeIntoID WHERE BillToID = @vi_MergeID AND CustomerID <> @vi_MergeID;
		UPDATE ARCustomers SET LocationID = @vi_MergeIntoID WHERE LocationID = @vi_MergeID AND CustomerID <> @vi_MergeID;
		UPDATE ARCustomers SET
			Invoices = ISNULL(Invoices, 0) + ISNULL((SELECT m.Invoices FROM ARCustomers m WHERE m.CustomerID = @vi_MergeID), 0),
			Unapplied = ISNULL(Unapplied, 0) + ISNULL((SELECT m.Unapplied FROM ARCustomers m WHERE m.CustomerID = @vi_MergeID), 0),
			Orders = ISNULL(Orders, 0) + ISNULL((SELECT m.Orders FROM ARCustomers m WHERE m.CustomerID = @vi_MergeID), 0),
			UpdatorID = @vs_User, LastUpdate = GETDATE()
		WHERE CustomerID = @vi_MergeIntoID;
		DELETE FROM ARCustomers WHERE CustomerID = @vi_MergeID;
	END
	SELECT 'None' AS Msg WHERE 1 = 0;
END;
GO
