CREATE PROCEDURE AR_CalcFinCharges
	@vx_PeriodicRate float,
	@vm_MinCharge money,
	@vm_MaxCharge money,
	@vd_StartDate datetime,
	@vd_CutoffDate datetime,
	@vs_UserID varchar(8),
	@vb_AvgDailyBalanceMode bit,
	@vb_ChargeOnFinanceCharges bit,
	@vi_StartCustomerID int,
	@vi_EndCustomerID int
AS
BEGIN
	DECLARE @Days int;
	SET @Days = DATEDIFF(day, @vd_StartDate, @vd_CutoffDate);
	IF @Days < 1
	BEGIN
		SET @Days = 1;
	END

	INSERT INTO ARQFinChargeDetailDistributions (CustomerID, InvoiceID, ReceiptID, ReceivablePayableID, ReceivablePayableDistributionID, Description, Due, AvgDaily, CalcAmount, Amount, BranchID, DivisionID, CreatorID)
	SELECT rp.CustomerID, i.InvoiceID, r.ReceiptID, rp.ReceivablePayableID, d.ReceivablePayableDistributionID, rp.Reference, d.OpenAmount,
		CASE WHEN @vb_AvgDailyBalanceMode = 1 AND rp.Date > @vd_StartDate THEN ROUND(d.OpenAmount * DATEDIFF(day, rp.Date, @vd_CutoffDate) / @Days, 2) ELSE d.OpenAmount END,
		0, 0, d.BranchID, d.DivisionID, @vs_UserID
	FROM ARAPReceivablePayableDistributions d
		INNER JOIN ARAPReceivablePayables rp ON rp.ReceivablePayableID = d.ReceivablePayableID
		INNER JOIN ARCustomers c ON c.CustomerID = rp.CustomerID
		LEFT JOIN ARInvoices i ON i.ReceivablePayableID = rp.ReceivablePayableID
		LEFT JOIN ARReceipts r ON r.ReceivablePayableID = rp.ReceivablePayableID
	WHERE rp.CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID
		AND c.DoFinCharges = 1
		AND rp.DueDate < @vd_CutoffDate
		AND d.OpenAmount > 0
		AND (@vb_ChargeOnFinanceCharges = 1 OR i.InvoiceID IS NULL OR i.InvoiceID NOT IN (SELECT InvoiceID FROM ARFinChargeDetails WHERE InvoiceID IS NOT NULL));

	UPDATE ARQFinChargeDetailDistributions SET CalcAmount = ROUND(AvgDaily * @vx_PeriodicRate, 2)
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID;
	UPDATE ARQFinChargeDetailDistributions SET Amount = CalcAmount
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID;

	INSERT INTO ARQFinChargeDetails (CustomerID, AverageDaily, CalcAmount, Amount, Forgiven, DoFinCharges, Notes, CreatorID)
	SELECT CustomerID, SUM(AvgDaily), SUM(CalcAmount), SUM(CalcAmount), 0, 1, '', @vs_UserID
	FROM ARQFinChargeDetailDistributions
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID
	GROUP BY CustomerID;

	UPDATE ARQFinChargeDetails SET Amount = @vm_MinCharge
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID AND CalcAmount > 0 AND Amount < @vm_MinCharge;
	UPDATE ARQFinChargeDetails SET Amount = @vm_MaxCharge
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID AND @vm_MaxCharge > 0 AND Amount > @vm_MaxCharge;
	UPDATE ARQFinChargeDetailDistributions SET Amount = ROUND((SELECT d.Amount FROM ARQFinChargeDetails d WHERE d.CustomerID = ARQFinChargeDetailDistributions.CustomerID) * CalcAmount
		/ (SELECT d.CalcAmount FROM ARQFinChargeDetails d WHERE d.CustomerID = ARQFinChargeDetailDistributions.CustomerID), 2)
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID
		AND (SELECT d.CalcAmount FROM ARQFinChargeDetails d WHERE d.CustomerID = ARQFinChargeDetailDistributions.CustomerID) <> 0;
	UPDATE ARQFinChargeDetails SET DoFinCharges = 0
	WHERE CustomerID BETWEEN @vi_StartCustomerID AND @vi_EndCustomerID AND Amount <= 0;
END;
GO
