CREATE PROCEDURE AP_InsertCheck
	@vi_CheckID int
AS
BEGIN
	DECLARE @RPID int;
	SELECT @RPID = ReceivablePayableID FROM APChecks WHERE CheckID = @vi_CheckID;
	DELETE FROM APCheckDetails WHERE CheckID = @vi_CheckID;
	INSERT INTO APCheckDetails (CheckID, DetailID, VoucherID, ReceivablePayableID, Amount, TermDiscount, CreatorID, UpdatorID)
	SELECT @vi_CheckID, ISNULL(a.DetailID, 0), v.VoucherID, v.ReceivablePayableID, SUM(a.Amount), SUM(ISNULL(a.TermDiscount, 0)), MAX(c.CreatorID), MAX(c.CreatorID)
	FROM ARAPQReceivablePayableApplications a
		INNER JOIN APVouchers v ON v.ReceivablePayableID = a.ApplyToReceivablePayableID
		INNER JOIN APChecks c ON c.CheckID = @vi_CheckID
	WHERE a.ReceivablePayableID = @RPID AND (a.Amount <> 0 OR ISNULL(a.TermDiscount, 0) <> 0)
	GROUP BY a.DetailID, v.VoucherID, v.ReceivablePayableID;
END;
GO
