CREATE PROCEDURE SC_PostReport @vs_UserID varchar(50), @vi_ReportBillGroupID int, @vi_Period int, @vb_Void bit = 0,
        @vi_ReceivablePayableID int = NULL,
    @ri_InvoiceID int = NULL OUTPUT, @rs_InvoiceNumber varchar(32) = NULL OUTPUT, @vd_VoidDate datetime = NULL, @vi_VoidDatePeriod int = NULL
AS
BEGIN
    DECLARE @Sign int;
    DECLARE @OrigInvoiceID int;
    DECLARE @Date datetime;
    DECLARE @DatePeriod int;
    DECLARE @Row int;
    DECLARE @ItemID int;
    DECLARE @Serial varchar(50);
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @Qty float;
    DECLARE @Total money;
    DECLARE @ReportID int;
    DECLARE @Detail int;
    SET @Sign = CASE WHEN @vb_Void = 1 THEN -1 ELSE 1 END;
    SELECT @OrigInvoiceID = InvoiceID, @Date = CASE WHEN @vb_Void = 1 THEN ISNULL(@vd_VoidDate, Date) ELSE Date END,
        @DatePeriod = CASE WHEN @vb_Void = 1 THEN ISNULL(@vi_VoidDatePeriod, DatePeriod) ELSE DatePeriod END
    FROM SCReportBillGroups WHERE ReportBillGroupID = @vi_ReportBillGroupID;
    -- the bill group becomes a receivables invoice (a credit memo when it is voided)
    IF NOT EXISTS (SELECT 1 FROM CoCounters WHERE TableName = 'ARInvoices' AND ColumnName = 'InvoiceID')
        INSERT INTO CoCounters (TableName, ColumnName, Counter) SELECT 'ARInvoices', 'InvoiceID', ISNULL(MAX(InvoiceID), 0) FROM ARInvoices;
    EXEC Co_GetCounter @vs_TableName = 'ARInvoices', @vs_ColumnName = 'InvoiceID', @vi_Counter = @ri_InvoiceID OUTPUT;
    SELECT @rs_InvoiceNumber = ReportBillGroupNumber FROM SCReportBillGroups WHERE ReportBillGroupID = @vi_ReportBillGroupID;
    INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, Type, CustomerID, BillToID, LocationID, ApplyToID, Description, Date, DatePeriod, Period,
        PONumber,
        TermID, TermDiscountRate, TermDiscountDate, DueDate, SalesRepID, Total, AdjTotal, Discount, Tax, Due, ReceivablePayableID, MailToName,
        MailToAttn,
        MailToAddress, MailToCity, MailToState, MailToZip, MailToCountry, ShipToName, ShipToAttn, ShipToAddress, ShipToCity, ShipToState, ShipToZip,
        ShipToCountry, TaxCodeID, Taxable, TaxExemptCodeID, GLID, Module, Source, Reference, ChargeMethodID, ChargeAccountInfo, BranchID, ARBranchID,
        Consolidate, SendContactID, SendMethodID, Void, CreatorID, UpdatorID)
    SELECT @ri_InvoiceID, ReportBillGroupNumber, CASE WHEN @vb_Void = 1 THEN 'CM' ELSE 'I' END, CustomerID, BillToID, ShipToID,
        CASE WHEN @vb_Void = 1 THEN @OrigInvoiceID ELSE NULL END, Description, @Date, @DatePeriod, @vi_Period, PONumber, TermID, TermDiscountRate,
        TermDiscountDate, DueDate, SalesRepID, @Sign * (ISNULL(Amount, 0) + ISNULL(Tax, 0)), @Sign * (ISNULL(Amount, 0) + ISNULL(Tax, 0)), 0,
        @Sign * ISNULL(Tax, 0), @Sign * (ISNULL(Amount, 0) + ISNULL(Tax, 0)), @vi_ReceivablePayableID, MailToName, MailToAttn, MailToAddress,
        MailToCity,
        MailToState, MailToZip, MailToCountry, ShipToName, ShipToAttn, ShipToAddress, ShipToCity, ShipToState, ShipToZip, ShipToCountry, TaxCodeID,
        Taxable, TaxExemptCodeID, GLID, 'S/C', 'Service', ReportBillGroupNumber, ChargeMethodID, ChargeAccountInfo, BranchID, ARBranchID,
        ISNULL(Consolidate, 0), SendContactID, SendMethodID, 0, @vs_UserID, @vs_UserID
    FROM SCReportBillGroups WHERE ReportBillGroupID = @vi_ReportBillGroupID;
    -- the reports' labor, material, travel, mileage and misc. charges become the invoice lines, each crediting its own account
    SET @Detail = 0;
    SET @ReportID = (SELECT MIN(ReportID) FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID);
    WHILE @ReportID IS NOT NULL
    BEGIN
        INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID,
            TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, CreatorID, UpdatorID)
        SELECT @ri_InvoiceID, @Detail + (SELECT COUNT(*) FROM SCReportLabors l2 WHERE l2.ReportID = l.ReportID AND l2.ReportLaborID <= l.ReportLaborID),
            ISNULL(r.ReportNumber, '') + ' Labor', l.GLID, l.DeptID, g.BranchID, r.DivisionID, r.BalanceSheetGroupID, @Sign * ISNULL(l.Amount, 0),
            l.TaxFlagID, l.TaxFlag, r.TaxCodeID, r.Taxable, r.TaxExemptCodeID, @vs_UserID, @vs_UserID
        FROM SCReportLabors l INNER JOIN SCReports r ON r.ReportID = l.ReportID
            INNER JOIN SCReportBillGroups g ON g.ReportBillGroupID = r.ReportBillGroupID
        WHERE l.ReportID = @ReportID AND ISNULL(l.Amount, 0) <> 0;
        SET @Detail = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @ri_InvoiceID), 0);
        INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID,
            TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, CreatorID, UpdatorID)
        SELECT @ri_InvoiceID, @Detail + (SELECT COUNT(*) FROM SCReportMaterials m2 WHERE m2.ReportID = m.ReportID AND m2.DetailID <= m.DetailID),
            m.Description, m.GLID, m.DeptID, ISNULL(m.BranchID, g.BranchID), ISNULL(m.DivisionID, r.DivisionID),
            ISNULL(m.BalanceSheetGroupID, r.BalanceSheetGroupID), @Sign * ISNULL(m.Amount, 0), m.TaxFlagID, m.TaxFlag, r.TaxCodeID, r.Taxable,
            r.TaxExemptCodeID, @vs_UserID, @vs_UserID
        FROM SCReportMaterials m INNER JOIN SCReports r ON r.ReportID = m.ReportID
            INNER JOIN SCReportBillGroups g ON g.ReportBillGroupID = r.ReportBillGroupID
        WHERE m.ReportID = @ReportID AND ISNULL(m.Amount, 0) <> 0;
        SET @Detail = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @ri_InvoiceID), 0);
        INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID,
            TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, CreatorID, UpdatorID)
        SELECT @ri_InvoiceID, @Detail + 1, ISNULL(r.ReportNumber, '') + ' Travel', r.TravelGLID, r.TravelDeptID, g.BranchID, r.DivisionID,
            r.BalanceSheetGroupID, @Sign * r.TravelAmount, r.TravelTaxFlagID, r.TravelTaxFlag, r.TaxCodeID, r.Taxable, r.TaxExemptCodeID, @vs_UserID,
            @vs_UserID
        FROM SCReports r INNER JOIN SCReportBillGroups g ON g.ReportBillGroupID = r.ReportBillGroupID
        WHERE r.ReportID = @ReportID AND ISNULL(r.TravelAmount, 0) <> 0;
        INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID,
            TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, CreatorID, UpdatorID)
        SELECT @ri_InvoiceID, @Detail + 2, ISNULL(r.ReportNumber, '') + ' Mileage', r.MileageGLID, r.MileageDeptID, g.BranchID, r.DivisionID,
            r.BalanceSheetGroupID, @Sign * r.MileageAmount, r.TravelTaxFlagID, r.TravelTaxFlag, r.TaxCodeID, r.Taxable, r.TaxExemptCodeID, @vs_UserID,
            @vs_UserID
        FROM SCReports r INNER JOIN SCReportBillGroups g ON g.ReportBillGroupID = r.ReportBillGroupID
        WHERE r.ReportID = @ReportID AND ISNULL(r.MileageAmount, 0) <> 0;
        INSERT INTO ARInvoiceDetails (InvoiceID, DetailID, Description, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, Amount, TaxFlagID,
            TaxFlag, TaxCodeID, Taxable, TaxExemptCodeID, CreatorID, UpdatorID)
        SELECT @ri_InvoiceID, @Detail + 3, ISNULL(r.MiscDescription, ISNULL(r.ReportNumber, '') + ' Misc.'), r.MiscGLID, r.MiscDeptID, g.BranchID,
            r.DivisionID, r.BalanceSheetGroupID, @Sign * r.MiscAmount, r.MiscTaxFlagID, r.MiscTaxFlag, r.TaxCodeID, r.Taxable, r.TaxExemptCodeID,
            @vs_UserID, @vs_UserID
        FROM SCReports r INNER JOIN SCReportBillGroups g ON g.ReportBillGroupID = r.ReportBillGroupID
        WHERE r.ReportID = @ReportID AND ISNULL(r.MiscAmount, 0) <> 0;
        SET @Detail = ISNULL((SELECT MAX(DetailID) FROM ARInvoiceDetails WHERE InvoiceID = @ri_InvoiceID), 0);
        SET @ReportID = (SELECT MIN(ReportID) FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID AND ReportID > @ReportID);
    END
    -- the materials used leave their bins (and come back on a void)
    SET @Row = (SELECT MIN(b.ReportMaterialBinID) FROM SCReportMaterialBins b
        INNER JOIN SCReports r ON r.ReportID = b.ReportID WHERE r.ReportBillGroupID = @vi_ReportBillGroupID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @ItemID = m.ItemID, @Serial = m.SerialNumber, @WarehouseID = b.WarehouseID, @BinID = b.BinID, @StockTypeID = ISNULL(b.StockTypeID,
        m.StockTypeID),
            @Qty = -@Sign * ISNULL(b.Quantity, 0)
        FROM SCReportMaterialBins b INNER JOIN SCReportMaterials m ON m.ReportID = b.ReportID AND m.DetailID = b.DetailID
        WHERE b.ReportMaterialBinID = @Row AND ISNULL(m.Stocked, 1) = 1;
        IF @ItemID IS NOT NULL AND @BinID IS NOT NULL AND @Qty <> 0
        BEGIN
            EXEC IC_UpdateInventory @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = NULL, @vd_Date = @Date, @vi_Period = @vi_Period,
        @vi_TransactionTypeID = NULL,
                @vi_TransactionID = @vi_ReportBillGroupID, @vi_DetailID = NULL, @vs_TransactionNumber = @rs_InvoiceNumber, @vs_Description = NULL,
                @vs_UserID = @vs_UserID, @rm_TotalCost = @Total OUTPUT;
        END
        SET @ItemID = NULL;
        SET @Row = (SELECT MIN(b.ReportMaterialBinID) FROM SCReportMaterialBins b
            INNER JOIN SCReports r ON r.ReportID = b.ReportID WHERE r.ReportBillGroupID = @vi_ReportBillGroupID AND b.ReportMaterialBinID > @Row);
    END
    IF @vb_Void = 1
    BEGIN
        UPDATE SCReportBillGroups SET Void = 1, VoidID = @ri_InvoiceID WHERE ReportBillGroupID = @vi_ReportBillGroupID;
        UPDATE SCCalls SET Status = 'C' WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID);
    END
    ELSE
    BEGIN
        UPDATE SCReportBillGroups SET InvoiceID = @ri_InvoiceID WHERE ReportBillGroupID = @vi_ReportBillGroupID;
        UPDATE SCReports SET InvoiceNumber = @rs_InvoiceNumber WHERE ReportBillGroupID = @vi_ReportBillGroupID;
        UPDATE SCCalls SET Status = 'I',
        ReportHoldID = NULL WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID);
        DELETE FROM SCQReportLabors WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID);
        DELETE FROM SCQReports WHERE CallID IN (SELECT CallID FROM SCReports WHERE ReportBillGroupID = @vi_ReportBillGroupID);
    END
    EXEC AR_PostInvoice @vi_InvoiceID = @ri_InvoiceID;
END
GO
