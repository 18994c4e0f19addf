CREATE PROCEDURE CB_PostJournal
	@vi_JournalID int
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
	DECLARE @BSGID int;
	DECLARE @Sum money;

	SELECT @UserID = CreatorID, @Date = Date, @DatePeriod = DatePeriod, @Period = Period, @Type = Type, @Number = LEFT(JournalNumber, 15),
		@Description = Description, @TransTypeID = TransactionTypeID, @GLID = GLID, @BSGID = CashbookBalanceSheetGroupID
	FROM CBJournal WHERE JournalID = @vi_JournalID;

	EXEC GL_PostJournal @vs_UserID = @UserID, @vd_Date = @Date, @vi_DatePeriod = @DatePeriod, @vi_Period = @Period, @vs_Module = 'C/B',
		@vs_Source = @Type, @vs_Reference = @Number, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @TransTypeID;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, @UserID
	FROM CBJournalDetails WHERE JournalID = @vi_JournalID AND GLID IS NOT NULL AND Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, Description, GLID, BalanceSheetGroupID, Amount, @UserID
	FROM CBJournalTransfers WHERE JournalID = @vi_JournalID AND GLID IS NOT NULL AND Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 3, @Description, GLID, Amount, @UserID
	FROM CBJournalReceipts WHERE JournalID = @vi_JournalID AND GLID IS NOT NULL AND Amount <> 0;

	SET @Sum = ISNULL((SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = @JournalID), 0);
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BalanceSheetGroupID, Amount, CreatorID)
	VALUES (@JournalID, 1, @Description, @GLID, @BSGID, -@Sum, @UserID);

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	INSERT INTO CBRegister (GLID, Date, Period, DatePeriod, Module, Source, Reference, Description, Method, CheckNumber, Amount, Cleared, JournalID, CreatorID, UpdatorID)
	SELECT GLID, Date, Period, DatePeriod, 'C/B', Type, JournalNumber, Description, Method, CheckNumber, -@Sum, 'N', JournalID, CreatorID, CreatorID
	FROM CBJournal WHERE JournalID = @vi_JournalID;

	INSERT INTO CBRegister (GLID, Date, Period, DatePeriod, Module, Source, Reference, Description, Method, Amount, Cleared, JournalID, CreatorID, UpdatorID)
	SELECT t.GLID, j.Date, j.Period, j.DatePeriod, 'C/B', j.Type, j.JournalNumber, t.Description, 'TR', t.Amount, 'N', j.JournalID, j.CreatorID, j.CreatorID
	FROM CBJournalTransfers t INNER JOIN CBJournal j ON j.JournalID = t.JournalID
	WHERE t.JournalID = @vi_JournalID AND t.Amount <> 0 AND t.GLID IN (SELECT AccountID FROM CBAccounts);

	UPDATE CBJournal SET Posted = 1 WHERE JournalID = @vi_JournalID;
END;
GO
