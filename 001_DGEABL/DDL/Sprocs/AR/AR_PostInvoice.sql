CREATE PROCEDURE AR_PostInvoice
	@vi_InvoiceID int
AS
BEGIN
	DECLARE @JournalID int;
	DECLARE @UserID varchar(8);
	DECLARE @Date datetime;
	DECLARE @DatePeriod int;
	DECLARE @Period int;
	DECLARE @Module varchar(5);
	DECLARE @Type varchar(15);
	DECLARE @Number varchar(15);
	DECLARE @Description varchar(255);
	DECLARE @TransTypeID int;
	DECLARE @CustomerID int;
	DECLARE @GLID int;
	DECLARE @BranchID int;
	DECLARE @Total money;

	SELECT @UserID = CreatorID, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @Module = ISNULL(Module, 'A/R'), @Type = Type,
		@Number = LEFT(InvoiceNumber, 15), @Description = Description, @TransTypeID = TransactionTypeID, @CustomerID = CustomerID,
		@GLID = GLID, @BranchID = ISNULL(ARBranchID, BranchID), @Total = ISNULL(Total, 0)
	FROM ARInvoices WHERE InvoiceID = @vi_InvoiceID;

	IF EXISTS (SELECT 1 FROM ARInvoices WHERE InvoiceID = @vi_InvoiceID AND ((FreightGLID IS NULL AND Freight <> 0) OR (DiscountGLID IS NULL AND Discount <> 0)))
	BEGIN
		RAISERROR('The invoice''s freight or discount has no account.', 16, 1);
		RETURN;
	END;

	EXEC GL_PostJournal @vs_UserID = @UserID, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = @Module,
		@vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @TransTypeID;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, @CustomerID, -Amount, @UserID
	FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID AND GLID IS NOT NULL AND Amount <> 0;

	-- an S/O invoice keeps no lines of its own: the fulfillment lines that bill it credit their sales accounts
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, @CustomerID, -BillAmount, @UserID
	FROM SOFulFillDetails WHERE InvoiceID = @vi_InvoiceID AND GLID IS NOT NULL AND BillAmount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, 'Cost', CostGLID, CostDeptID, BranchID, DivisionID, BalanceSheetGroupID, @CustomerID, Cost, @UserID
	FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID AND CostGLID IS NOT NULL AND CostAppliedGLID IS NOT NULL AND Cost <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 3, 'Cost applied', CostAppliedGLID, CostAppliedDeptID, BranchID, ISNULL(CostAppliedDivisionID, DivisionID), ISNULL(CostAppliedBalanceSheetGroupID, BalanceSheetGroupID), @CustomerID, -Cost, @UserID
	FROM ARInvoiceDetails WHERE InvoiceID = @vi_InvoiceID AND CostGLID IS NOT NULL AND CostAppliedGLID IS NOT NULL AND Cost <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 4, 'Tax', GLID, BranchID, DivisionID, BalanceSheetGroupID, @CustomerID, -Amount, @UserID
	FROM ARInvoiceTaxDetails WHERE InvoiceID = @vi_InvoiceID AND GLID IS NOT NULL AND Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, 5, 'Freight', FreightGLID, FreightDeptID, BranchID, @CustomerID, -Freight, @UserID
	FROM ARInvoices WHERE InvoiceID = @vi_InvoiceID AND Freight <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, 6, 'Discount', DiscountGLID, DiscountDeptID, BranchID, @CustomerID, Discount, @UserID
	FROM ARInvoices WHERE InvoiceID = @vi_InvoiceID AND Discount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, CustomerID, Amount, CreatorID)
	VALUES (@JournalID, 1, @Description, @GLID, @BranchID, @CustomerID, @Total, @UserID);

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	UPDATE ARCustomers SET Invoices = ISNULL(Invoices, 0) + @Total WHERE CustomerID = @CustomerID;
	UPDATE ARInvoices SET Posted = 1 WHERE InvoiceID = @vi_InvoiceID;
END;
GO
