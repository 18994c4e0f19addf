IF NOT EXISTS (SELECT 1 FROM GLDivisions WHERE IsMainDivision = 1)
BEGIN
	INSERT INTO GLDivisions (DivisionNumber, DivisionName, IsMainDivision, Active, CreatorID, UpdatorID) VALUES ('MAIN', 'Main', 1, 1, 'Admin', 'Admin');
END
IF NOT EXISTS (SELECT 1 FROM GLBranches WHERE MainBranch = 1)
BEGIN
	INSERT INTO GLBranches (BranchNumber, BranchName, MainBranch, Active, CreatorID, UpdatorID) VALUES ('MAIN', 'Main', 1, 1, 'Admin', 'Admin');
	UPDATE GLBranches SET DefaultARBranchID = BranchID, DefaultAPBranchID = BranchID, DefaultPORemitBranchID = BranchID WHERE MainBranch = 1;
END
IF NOT EXISTS (SELECT 1 FROM GLBalanceSheetGroups WHERE IsMainBalanceSheetGroup = 1)
BEGIN
	INSERT INTO GLBalanceSheetGroups (BalanceSheetGroupNumber, BalanceSheetGroupName, IsMainBalanceSheetGroup, Active, CreatorID, UpdatorID) VALUES ('MAIN', 'Main', 1, 1, 'Admin', 'Admin');
END
IF NOT EXISTS (SELECT 1 FROM GLBalanceSheetGroupDetails)
BEGIN
	INSERT INTO GLBalanceSheetGroupDetails (BalanceSheetGroupID, BranchID, DivisionID, CreatorID, UpdatorID)
	SELECT g.BalanceSheetGroupID, b.BranchID, d.DivisionID, 'Admin', 'Admin'
	FROM GLBalanceSheetGroups g, GLBranches b, GLDivisions d
	WHERE g.IsMainBalanceSheetGroup = 1 AND b.MainBranch = 1 AND d.IsMainDivision = 1;
END
GO
