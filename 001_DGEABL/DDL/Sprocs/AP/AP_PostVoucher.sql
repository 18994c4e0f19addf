CREATE PROCEDURE AP_PostVoucher
	@vi_VoucherID int,
	@vs_VoucherNumber varchar(15),
	@vs_Type varchar(2),
	@vi_VendorID int,
	@vs_VendorNumber varchar(255) = NULL,
	@vs_VendorName varchar(255) = NULL,
	@vs_VoucherDescription varchar(255),
	@vd_Date datetime,
	@vi_DatePeriod int,
	@vi_Period int,
	@vs_UserID varchar(8),
	@vm_VoucherTotal money,
	@vi_TransactionTypeID int,
	@vi_ReceivablePayableID int = NULL
AS
BEGIN
	DECLARE @JournalID int;
	DECLARE @GLID int;
	DECLARE @BranchID int;
	DECLARE @Sum money;
	DECLARE @Description varchar(255);

	SELECT @GLID = GLID, @BranchID = ISNULL(APBranchID, BranchID) FROM APVouchers WHERE VoucherID = @vi_VoucherID;
	SET @Description = LEFT(ISNULL(@vs_VendorNumber, '') + ' ' + ISNULL(@vs_VoucherDescription, ''), 255);

	EXEC GL_PostJournal @vs_UserID = @vs_UserID, @vd_Date = @vd_Date, @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_Module = 'A/P',
		@vs_Source = @vs_Type, @vs_Reference = @vs_VoucherNumber, @vs_Description = @Description, @vb_Reversing = 0, @ri_JournalID = @JournalID OUTPUT,
		@vi_TransTypeID = @vi_TransactionTypeID;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, JobID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 1, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, CustomerID, JobID, Amount, @vs_UserID
	FROM APVoucherDetails WHERE VoucherID = @vi_VoucherID AND GLID IS NOT NULL AND Amount <> 0;

	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, DetailID * 10 + 2, 'Tax', GLID, BranchID, DivisionID, BalanceSheetGroupID, Amount, @vs_UserID
	FROM APVoucherTaxDetails WHERE VoucherID = @vi_VoucherID AND GLID IS NOT NULL AND Amount <> 0;

	-- a P/O voucher's lines (POVoucherDetails, their cost rows for stocked lines): the share of the received cost clears the
	-- receipt's account, what the voucher adds to it goes to the purchase account (the stock, whose cost PO_PostVoucher adjusts)
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, CreatorID)
	SELECT @JournalID, Line, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, @vs_UserID FROM (
		SELECT c.VoucherDetailCostID * 10 + 3 Line, d.Description, d.ReceiptGLID GLID, d.ReceiptDeptID DeptID, c.ReceiptBranchID BranchID,
			c.ReceiptDivisionID DivisionID, c.ReceiptBalanceSheetGroupID BalanceSheetGroupID,
			CASE WHEN r.Quantity <> 0 THEN ROUND(r.Amount * c.Quantity / r.Quantity, 2) ELSE c.Amount END Amount
		FROM POVoucherDetailCosts c INNER JOIN POVoucherDetails d ON d.VoucherID = c.VoucherID AND d.DetailID = c.DetailID
			LEFT JOIN POReceiptDetailCosts r ON r.ReceiptDetailCostID = c.ReceiptDetailCostID
		WHERE c.VoucherID = @vi_VoucherID
		UNION ALL
		SELECT c.VoucherDetailCostID * 10 + 4, d.Description, d.PurchaseGLID, d.PurchaseDeptID, c.PurchaseBranchID, c.PurchaseDivisionID,
			c.PurchaseBalanceSheetGroupID, c.Amount - CASE WHEN r.Quantity <> 0 THEN ROUND(r.Amount * c.Quantity / r.Quantity, 2) ELSE c.Amount END
		FROM POVoucherDetailCosts c INNER JOIN POVoucherDetails d ON d.VoucherID = c.VoucherID AND d.DetailID = c.DetailID
			LEFT JOIN POReceiptDetailCosts r ON r.ReceiptDetailCostID = c.ReceiptDetailCostID
		WHERE c.VoucherID = @vi_VoucherID
		UNION ALL
		SELECT d.DetailID * 10 + 5, d.Description, d.ReceiptGLID, d.ReceiptDeptID, d.ReceiptBranchID, d.ReceiptDivisionID, d.ReceiptBalanceSheetGroupID,
			CASE WHEN rd.Quantity <> 0 THEN ROUND(rd.Amount * d.Quantity / rd.Quantity, 2) ELSE 0 END
		FROM POVoucherDetails d LEFT JOIN POReceiptDetails rd ON rd.ReceiptID = d.ReceiptID AND rd.DetailID = d.ReceiptDetailID
		WHERE d.VoucherID = @vi_VoucherID AND d.Stocked = 0
		UNION ALL
		SELECT d.DetailID * 10 + 6, d.Description, d.PurchaseGLID, d.PurchaseDeptID, d.PurchaseBranchID, d.PurchaseDivisionID, d.PurchaseBalanceSheetGroupID,
			d.Amount - CASE WHEN rd.Quantity <> 0 THEN ROUND(rd.Amount * d.Quantity / rd.Quantity, 2) ELSE 0 END
		FROM POVoucherDetails d LEFT JOIN POReceiptDetails rd ON rd.ReceiptID = d.ReceiptID AND rd.DetailID = d.ReceiptDetailID
		WHERE d.VoucherID = @vi_VoucherID AND d.Stocked = 0
	) l WHERE GLID IS NOT NULL AND Amount <> 0;

	SET @Sum = ISNULL((SELECT SUM(Amount) FROM GLJournalDetails WHERE JournalID = @JournalID), 0);
	INSERT INTO GLJournalDetails (JournalID, DetailID, Description, GLID, BranchID, Amount, CreatorID)
	VALUES (@JournalID, 1, @Description, @GLID, @BranchID, -@Sum, @vs_UserID);

	UPDATE GLAccounts SET Balance = ISNULL(Balance, 0) + ISNULL((SELECT SUM(d.Amount) FROM GLJournalDetails d WHERE d.JournalID = @JournalID AND d.GLID = GLAccounts.AccountID), 0)
	WHERE AccountID IN (SELECT GLID FROM GLJournalDetails WHERE JournalID = @JournalID);

	UPDATE APVouchers SET Posted = 1 WHERE VoucherID = @vi_VoucherID;
END;
GO
