CREATE PROCEDURE GL_GetClosingEntries
	@vb_PeriodClose bit,
	@vi_RetEarnGLID int,
	@vi_FiscalYear int
AS
BEGIN
	DECLARE @First int;
	DECLARE @Last int;
	SET @First = @vi_FiscalYear * 100 + 1;
	IF @vb_PeriodClose = 1
	BEGIN
		SET @Last = @vi_FiscalYear * 100 + 98;
		SELECT 'Close ' + a.AccountNumber AS Description, d.GLID, d.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, -SUM(d.Amount) AS Amount
		FROM GLJournalDetails d
			INNER JOIN GLJournal j ON j.JournalID = d.JournalID
			INNER JOIN GLAccounts a ON a.AccountID = d.GLID
			INNER JOIN GLAccountTypes t ON t.AccountTypeID = a.AccountTypeID
		WHERE t.AccountClass IN ('E', 'R', 'D') AND j.Period BETWEEN @First AND @Last
		GROUP BY a.AccountNumber, d.GLID, d.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID
		HAVING SUM(d.Amount) <> 0
		UNION ALL
		SELECT 'Retained earnings', @vi_RetEarnGLID, NULL, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, SUM(d.Amount)
		FROM GLJournalDetails d
			INNER JOIN GLJournal j ON j.JournalID = d.JournalID
			INNER JOIN GLAccounts a ON a.AccountID = d.GLID
			INNER JOIN GLAccountTypes t ON t.AccountTypeID = a.AccountTypeID
		WHERE t.AccountClass IN ('E', 'R', 'D') AND j.Period BETWEEN @First AND @Last
		GROUP BY d.BranchID, d.DivisionID, d.BalanceSheetGroupID
		HAVING SUM(d.Amount) <> 0;
	END
	ELSE
	BEGIN
		SET @Last = @vi_FiscalYear * 100 + 97;
		SELECT 'Close ' + a.AccountNumber AS Description, d.GLID, d.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, -SUM(d.Amount) AS Amount
		FROM GLJournalDetails d
			INNER JOIN GLJournal j ON j.JournalID = d.JournalID
			INNER JOIN GLAccounts a ON a.AccountID = d.GLID
			INNER JOIN GLAccountTypes t ON t.AccountTypeID = a.AccountTypeID
		WHERE t.AccountClass IN ('E', 'R', 'D') AND j.DatePeriod BETWEEN @First AND @Last
		GROUP BY a.AccountNumber, d.GLID, d.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID
		HAVING SUM(d.Amount) <> 0
		UNION ALL
		SELECT 'Retained earnings', @vi_RetEarnGLID, NULL, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, SUM(d.Amount)
		FROM GLJournalDetails d
			INNER JOIN GLJournal j ON j.JournalID = d.JournalID
			INNER JOIN GLAccounts a ON a.AccountID = d.GLID
			INNER JOIN GLAccountTypes t ON t.AccountTypeID = a.AccountTypeID
		WHERE t.AccountClass IN ('E', 'R', 'D') AND j.DatePeriod BETWEEN @First AND @Last
		GROUP BY d.BranchID, d.DivisionID, d.BalanceSheetGroupID
		HAVING SUM(d.Amount) <> 0;
	END
END;
GO
CREATE PROCEDURE GL_QCreateAssetJournalDetailDists
	@CreatorID varchar(255)
AS
BEGIN
	DELETE FROM GLQAssetJournalDetailDists WHERE CreatorID = @CreatorID;
	INSERT INTO GLQAssetJournalDetailDists (DetailID, AssetID, Amount, GLID, DeptID, CreatorID)
	SELECT q.DetailID, q.AssetID, ROUND(-q.AccumDepAmount * dc.Distribution / 100, 2), dc.GLID, dc.DeptID, @CreatorID
	FROM GLQAssetJournalDetails q
		INNER JOIN GLAssets a ON a.AssetID = q.AssetID
		INNER JOIN GLAssetDeprCodeDetails dc ON dc.AssetDeprCodeID = a.AssetDeprCodeID
	WHERE q.CreatorID = @CreatorID;
END;
GO
CREATE PROCEDURE GL_PostAssetJournal
	@vi_AssetJournalID int,
	@vs_JournalNumber varchar(32),
	@vs_Type varchar(15),
	@vd_Date datetime,
	@vi_DatePeriod int,
	@vi_Period int,
	@vs_JournalDescription varchar(255),
	@vs_UserID varchar(10),
	@vi_TransactionTypeID int = NULL,
	@vb_Void bit = 0,
	@vb_RollDates bit = 0,
	@vi_VoidID int = 0
AS
BEGIN
	DECLARE @JournalID int;
	DECLARE @Reference varchar(15);
	SET @Reference = LEFT(@vs_JournalNumber, 15);

	EXEC GL_PostJournal @vs_UserID = @vs_UserID, @vd_Date = @vd_Date, @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_Module = 'G/L',
		@vs_Source = @vs_Type, @vs_Reference = @Reference, @vs_Description = @vs_JournalDescription, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @vi_TransactionTypeID;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, @vs_JournalDescription, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, @vs_UserID
	FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID AND GLID IS NOT NULL AND Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, @vs_JournalDescription, AccumDepGLID, BranchID, DivisionID, BalanceSheetGroupID, AccumDepAmount, @vs_UserID
	FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID AND AccumDepGLID IS NOT NULL AND AccumDepAmount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, dd.DistID * 10 + 3,
		@vs_JournalDescription, dd.GLID, dd.DeptID, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, dd.Amount, @vs_UserID
	FROM GLAssetJournalDetailDists dd
		INNER JOIN GLAssetJournalDetails d ON d.JournalID = dd.JournalID AND d.DetailID = dd.DetailID
	WHERE dd.JournalID = @vi_AssetJournalID AND dd.GLID IS NOT NULL AND dd.Amount <> 0;

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	INSERT INTO GLAssetLedger (AssetID, JournalID, DetailID, Date, Period, DeprFromDate, DeprToDate, Amount, AccumDepAmount, CreatorID)
	SELECT AssetID, JournalID, DetailID, @vd_Date, @vi_Period, DeprFromDate, DeprToDate, Amount, AccumDepAmount, @vs_UserID
	FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID;

	UPDATE GLAssets SET
		CostOrBasis = ISNULL(CostOrBasis, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID), 0),
		AccumDeprBook = ISNULL(AccumDeprBook, 0) + ISNULL((SELECT SUM(d.AccumDepAmount) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID), 0),
		UpdatorID = @vs_UserID, LastUpdate = GETDATE()
	WHERE AssetID IN (SELECT AssetID FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID);

	IF @vs_Type = 'DR' AND ISNULL(@vb_RollDates, 0) = 0
	BEGIN
		UPDATE GLAssets SET
			DeprThruDate = (SELECT MAX(d.DeprToDate) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID),
			LastDeprDate = DATEADD(day, 1, (SELECT MAX(d.DeprToDate) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID))
		WHERE AssetID IN (SELECT AssetID FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID AND DeprToDate IS NOT NULL);
		UPDATE GLAssets SET
			NextDeprDate = DATEADD(day, ISNULL((SELECT bc.Days FROM SCBillingCycles bc WHERE bc.BillingCycleID = GLAssets.DeprCycleID), 0),
				DATEADD(month, ISNULL((SELECT bc.Months + bc.Years * 12 FROM SCBillingCycles bc WHERE bc.BillingCycleID = GLAssets.DeprCycleID), 1), LastDeprDate))
		WHERE AssetID IN (SELECT AssetID FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID AND DeprToDate IS NOT NULL);
	END

	IF @vs_Type = 'DR' AND @vb_RollDates = 1
	BEGIN
		UPDATE GLAssets SET
			NextDeprDate = LastDeprDate,
			LastDeprDate = (SELECT MIN(d.DeprFromDate) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID),
			DeprThruDate = DATEADD(day, -1, (SELECT MIN(d.DeprFromDate) FROM GLAssetJournalDetails d WHERE d.JournalID = @vi_AssetJournalID AND d.AssetID = GLAssets.AssetID))
		WHERE AssetID IN (SELECT AssetID FROM GLAssetJournalDetails WHERE JournalID = @vi_AssetJournalID AND DeprFromDate IS NOT NULL);
	END

	UPDATE GLAssetJournal SET GLJournalID = @JournalID WHERE JournalID = @vi_AssetJournalID;

	IF @vb_Void = 1 AND ISNULL(@vi_VoidID, 0) > 0
	BEGIN
		UPDATE GLAssetJournal SET Void = 1, VoidID = @vi_AssetJournalID WHERE JournalID = @vi_VoidID;
	END
END;
GO
CREATE PROCEDURE GL_PostAssetQJournalToJournal
	@vi_JournalID int OUTPUT,
	@vs_JournalNumber varchar(32),
	@vi_AssetCodeID int,
	@vs_UserID varchar(10),
	@vd_Date datetime,
	@vi_Period int,
	@vi_DatePeriod int,
	@vs_Batch varchar(32),
	@vs_Description varchar(128),
	@vs_AssetCode varchar(32)
AS
BEGIN
	INSERT INTO GLAssetJournal (JournalNumber, Type, Date, DatePeriod, Period, Description, TransactionTypeID, Void, CreatorID, UpdatorID)
	VALUES (@vs_JournalNumber, 'DR', @vd_Date, @vi_DatePeriod, @vi_Period, @vs_Description, 57, 0, @vs_UserID, @vs_UserID);
	SET @vi_JournalID = SCOPE_IDENTITY();

	INSERT INTO GLAssetJournalDetails (JournalID, DetailID, AssetID, DeprFromDate, DeprToDate, Amount, GLID, BranchID, DivisionID, BalanceSheetGroupID, AccumDepAmount, AccumDepGLID, CreatorID, UpdatorID)
	SELECT @vi_JournalID, q.DetailID, q.AssetID, q.DeprFromDate, q.DeprToDate, q.Amount, q.GLID, q.BranchID, q.DivisionID, q.BalanceSheetGroupID, q.AccumDepAmount, q.AccumDepGLID, @vs_UserID, @vs_UserID
	FROM GLQAssetJournalDetails q INNER JOIN GLAssets a ON a.AssetID = q.AssetID
	WHERE q.CreatorID = @vs_UserID AND a.AssetCodeID = @vi_AssetCodeID;

	INSERT INTO GLAssetJournalDetailDists (JournalID, DetailID, Amount, GLID, DeptID, CreatorID, UpdatorID)
	SELECT @vi_JournalID, qd.DetailID, qd.Amount, qd.GLID, qd.DeptID, @vs_UserID, @vs_UserID
	FROM GLQAssetJournalDetailDists qd INNER JOIN GLAssets a ON a.AssetID = qd.AssetID
	WHERE qd.CreatorID = @vs_UserID AND a.AssetCodeID = @vi_AssetCodeID AND qd.Amount <> 0;

	EXEC GL_PostAssetJournal @vi_AssetJournalID = @vi_JournalID, @vs_JournalNumber = @vs_JournalNumber, @vs_Type = 'DR', @vd_Date = @vd_Date,
		@vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_JournalDescription = @vs_Description, @vs_UserID = @vs_UserID,
		@vi_TransactionTypeID = 57, @vb_Void = 0, @vb_RollDates = 0, @vi_VoidID = 0;

	DELETE FROM GLQAssetJournalDetailDists WHERE CreatorID = @vs_UserID AND AssetID IN (SELECT AssetID FROM GLAssets WHERE AssetCodeID = @vi_AssetCodeID);
	DELETE FROM GLQAssetJournalDetails WHERE CreatorID = @vs_UserID AND AssetID IN (SELECT AssetID FROM GLAssets WHERE AssetCodeID = @vi_AssetCodeID);
END;
GO
