CREATE PROCEDURE AR_PostReceipt
	@vi_ReceiptID int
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
	DECLARE @UnappliedGLID int;
	DECLARE @BranchID int;
	DECLARE @DivisionID int;
	DECLARE @BSGID int;
	DECLARE @Amount money;
	DECLARE @Fee money;
	DECLARE @Applied money;
	DECLARE @Sum money;
	DECLARE @FromUnapplied money;

	SELECT @UserID = CreatorID, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @Module = ISNULL(Module, 'A/R'), @Type = Type,
		@Number = LEFT(ReceiptNumber, 15), @Description = Description, @TransTypeID = TransactionTypeID, @CustomerID = CustomerID,
		@GLID = GLID, @UnappliedGLID = UnappliedGLID, @BranchID = BranchID, @DivisionID = DivisionID, @BSGID = BalanceSheetGroupID,
		@Amount = ISNULL(Amount, 0), @Fee = ISNULL(Fee, 0)
	FROM ARReceipts WHERE ReceiptID = @vi_ReceiptID;

	EXEC GL_PostJournal @vs_UserID = @UserID, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = @Module,
		@vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @TransTypeID;

	IF @Amount <> 0
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
		VALUES (@JournalID, 1, @Description, @GLID, @BranchID, @DivisionID, @BSGID, @CustomerID, @Amount - @Fee, @UserID);
	END

	IF @Fee <> 0
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
		SELECT @JournalID, 2, 'Fee', FeeGLID, FeeDeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, @Fee, @UserID
		FROM ARReceipts WHERE ReceiptID = @vi_ReceiptID AND FeeGLID IS NOT NULL;
	END

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, @Description, GLID, @BranchID, @DivisionID, @BSGID, @CustomerID, -(Amount + ISNULL(TermDiscount, 0)), @UserID
	FROM ARReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND InvoiceID IS NOT NULL AND GLID IS NOT NULL AND (Amount + ISNULL(TermDiscount, 0)) <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, d.DetailID * 10 + 1, @Description, ISNULL(r.UnappliedGLID, d.GLID), @BranchID, @DivisionID, @BSGID, @CustomerID, -d.Amount, @UserID
	FROM ARReceiptDetails d INNER JOIN ARReceipts r ON r.ReceiptID = d.ApplyToReceiptID WHERE d.ReceiptID = @vi_ReceiptID AND d.Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, 'Term discount', TermDiscountGLID, TermDiscountDeptID, @BranchID, @DivisionID, @BSGID, @CustomerID, TermDiscount, @UserID
	FROM ARReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND TermDiscountGLID IS NOT NULL AND TermDiscountGLID <> 0 AND ISNULL(TermDiscount, 0) <> 0;

	SET @Applied = ISNULL((SELECT SUM(Amount + ISNULL(TermDiscount, 0)) FROM ARReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND InvoiceID IS NOT NULL), 0);
	SET @Sum = ISNULL((SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = @JournalID), 0);
	SET @FromUnapplied = ISNULL((SELECT SUM(Amount) FROM ARReceiptDetails WHERE ReceiptID = @vi_ReceiptID AND ApplyToReceiptID IS NOT NULL), 0);
	IF @Sum <> 0
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, Amount, CreatorID)
		VALUES (@JournalID, 3, 'Unapplied', ISNULL(@UnappliedGLID, @GLID), @BranchID, @DivisionID, @BSGID, @CustomerID, -@Sum, @UserID);
	END

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	UPDATE ARCustomers SET Invoices = ISNULL(Invoices, 0) - @Applied, Unapplied = ISNULL(Unapplied, 0) + @Sum + @FromUnapplied WHERE CustomerID = @CustomerID;

	IF @Amount <> 0
	BEGIN
		INSERT INTO CBRegister (GLID, Date, Period, DatePeriod, Module, Source, Reference, Description, Method, CheckNumber, Amount, Cleared, ReceiptID, CreatorID, UpdatorID)
		SELECT GLID, Date, Period, DatePeriod, 'A/R', Type, ReceiptNumber, Description, Method, CheckNumber, Amount, 'N', ReceiptID, CreatorID, CreatorID
		FROM ARReceipts WHERE ReceiptID = @vi_ReceiptID;
	END

	UPDATE ARReceipts SET Posted = 1 WHERE ReceiptID = @vi_ReceiptID;
END;
GO
