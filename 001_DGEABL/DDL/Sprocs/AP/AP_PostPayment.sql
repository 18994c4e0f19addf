CREATE PROCEDURE AP_PostPayment
	@vi_PaymentID int
AS
BEGIN
	DECLARE @JournalID int;
	DECLARE @UserID varchar(8);
	DECLARE @Date datetime;
	DECLARE @DatePeriod int;
	DECLARE @Period int;
	DECLARE @Type varchar(15);
	DECLARE @Number varchar(15);
	DECLARE @Description varchar(255);
	DECLARE @TransTypeID int;
	DECLARE @GLID int;
	DECLARE @UnappliedGLID int;
	DECLARE @BranchID int;
	DECLARE @DivisionID int;
	DECLARE @BSGID int;
	DECLARE @Amount money;
	DECLARE @Sum money;

	SELECT @UserID = CreatorID, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @Type = Type, @Number = LEFT(PaymentNumber, 15),
		@Description = Description, @TransTypeID = TransactionTypeID, @GLID = GLID, @UnappliedGLID = UnappliedGLID,
		@BranchID = BranchID, @DivisionID = DivisionID, @BSGID = BalanceSheetGroupID, @Amount = ISNULL(Amount, 0)
	FROM APPayments WHERE PaymentID = @vi_PaymentID;

	EXEC GL_PostJournal @vs_UserID = @UserID, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'A/P',
		@vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @TransTypeID;

	IF @Amount <> 0
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
		VALUES (@JournalID, 1, @Description, @GLID, @BranchID, @DivisionID, @BSGID, -@Amount, @UserID);
	END

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, @Description, GLID, @BranchID, @DivisionID, @BSGID, Amount - ISNULL(TermDiscount, 0), @UserID
	FROM APPaymentDetails WHERE PaymentID = @vi_PaymentID AND ApplyToPaymentID IS NULL AND GLID IS NOT NULL AND (Amount - ISNULL(TermDiscount, 0)) <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, d.DetailID * 10 + 1, @Description, ISNULL(p.UnappliedGLID, d.GLID), @BranchID, @DivisionID, @BSGID, d.Amount, @UserID
	FROM APPaymentDetails d INNER JOIN APPayments p ON p.PaymentID = d.ApplyToPaymentID WHERE d.PaymentID = @vi_PaymentID AND d.Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, 'Term discount', TermDiscountGLID, TermDiscountDeptID, @BranchID, @DivisionID, @BSGID, TermDiscount, @UserID
	FROM APPaymentDetails WHERE PaymentID = @vi_PaymentID AND TermDiscountGLID IS NOT NULL AND TermDiscountGLID <> 0 AND ISNULL(TermDiscount, 0) <> 0;

	-- A reversal carries no detail rows; it posts its reversed applications instead.
	IF NOT EXISTS (SELECT 1 FROM APPaymentDetails WHERE PaymentID = @vi_PaymentID)
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
		SELECT @JournalID, a.ReceivablePayableApplicationID * 10 + 1, @Description, a.GLID, @BranchID, @DivisionID, @BSGID, a.Amount + ISNULL(a.TermDiscount, 0), @UserID
		FROM APPayments p INNER JOIN ARAPReceivablePayableApplications a ON a.ReceivablePayableID = p.ReceivablePayableID
		WHERE p.PaymentID = @vi_PaymentID AND a.GLID IS NOT NULL AND (a.Amount + ISNULL(a.TermDiscount, 0)) <> 0;

		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
		SELECT @JournalID, a.ReceivablePayableApplicationID * 10 + 2, 'Term discount', a.TermDiscountGLID, a.TermDiscountDeptID, @BranchID, @DivisionID, @BSGID, -a.TermDiscount, @UserID
		FROM APPayments p INNER JOIN ARAPReceivablePayableApplications a ON a.ReceivablePayableID = p.ReceivablePayableID
		WHERE p.PaymentID = @vi_PaymentID AND a.TermDiscountGLID IS NOT NULL AND ISNULL(a.TermDiscount, 0) <> 0;
	END

	SET @Sum = ISNULL((SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = @JournalID), 0);
	IF @Sum <> 0
	BEGIN
		INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
		VALUES (@JournalID, 3, 'Unapplied', ISNULL(@UnappliedGLID, @GLID), @BranchID, @DivisionID, @BSGID, -@Sum, @UserID);
	END

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	IF @Amount <> 0
	BEGIN
		INSERT INTO CBRegister (GLID, Date, Period, DatePeriod, Module, Source, Reference, Description, Method, CheckNumber, Amount, Cleared, PaymentID, CreatorID, UpdatorID)
		SELECT GLID, Date, Period, DatePeriod, 'A/P', Type, PaymentNumber, Description, Method, CheckNumber, -Amount, 'N', PaymentID, CreatorID, CreatorID
		FROM APPayments WHERE PaymentID = @vi_PaymentID;
	END

	UPDATE APPayments SET Posted = 1 WHERE PaymentID = @vi_PaymentID;
END;
GO
