CREATE PROCEDURE PR_PostPayment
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
	DECLARE @GLID int;
	DECLARE @BSGID int;
	DECLARE @Sum money;

	SELECT @UserID = CreatorID, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @Type = Type, @Number = LEFT(PaymentNumber, 15),
		@Description = Description, @GLID = GLID, @BSGID = CashbookBalanceSheetGroupID
	FROM PRPayments WHERE PaymentID = @vi_PaymentID;

	EXEC GL_PostJournal @vs_UserID = @UserID, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'P/R',
		@vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, @UserID
	FROM PRPaymentDetails WHERE PaymentID = @vi_PaymentID AND GLID IS NOT NULL AND Amount <> 0;

	SET @Sum = ISNULL((SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = @JournalID), 0);
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BalanceSheetGroupID, Amount, CreatorID)
	VALUES (@JournalID, 1, @Description, @GLID, @BSGID, -@Sum, @UserID);

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	INSERT INTO CBRegister (GLID, Date, Period, DatePeriod, Module, Source, Reference, Description, Method, CheckNumber, Amount, Cleared, PaymentID, CreatorID, UpdatorID)
	SELECT GLID, Date, Period, DatePeriod, 'P/R', Type, PaymentNumber, Description, Method, CheckNumber, -@Sum, 'N', PaymentID, CreatorID, CreatorID
	FROM PRPayments WHERE PaymentID = @vi_PaymentID;

	UPDATE PRPayments SET Posted = 1 WHERE PaymentID = @vi_PaymentID;
END;
GO
