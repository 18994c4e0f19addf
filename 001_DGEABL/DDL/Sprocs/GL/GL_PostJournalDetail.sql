CREATE PROCEDURE GL_PostJournalDetail
	@vs_UserID varchar(8),
	@vi_JournalID int,
	@vi_DetailID int,
	@vs_Description varchar(255),
	@vi_GLID int,
	@vi_DeptID int = NULL,
	@vm_Amount money,
	@vi_BranchID int = NULL,
	@vi_DivisionID int = NULL,
	@vi_BalanceSheetGroupID int = NULL,
	@vi_CustomerID int = NULL,
	@vi_IntercompanyBalanceSheetGroupID int = NULL,
	@vi_JobID int = NULL
AS
BEGIN
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, IntercompanyBalanceSheetGroupID, CustomerID, JobID, Amount, CreatorID)
	VALUES (@vi_JournalID, @vi_DetailID, @vs_Description, @vi_GLID, @vi_DeptID, @vi_BranchID, @vi_DivisionID, @vi_BalanceSheetGroupID, @vi_IntercompanyBalanceSheetGroupID, @vi_CustomerID, @vi_JobID, ISNULL(@vm_Amount, 0), @vs_UserID);
	-- The year close posts twice, by period and by date (date period yy98); the balance follows the period close.
	IF NOT EXISTS (SELECT 1 FROM GLJournal WHERE JournalID = @vi_JournalID AND DatePeriod % 100 = 98)
	BEGIN
		UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL(@vm_Amount, 0) WHERE AccountID = @vi_GLID;
	END
END;
GO
