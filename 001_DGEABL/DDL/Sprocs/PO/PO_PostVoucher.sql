CREATE PROCEDURE PO_PostVoucher @vi_VoucherID int, @vs_VoucherNumber varchar(15), @vs_Type varchar(2), @vi_VendorID int, @vs_VendorNumber varchar(50),
    @vs_VendorName varchar(255), @vs_VoucherDescription varchar(255), @vd_Date datetime, @vi_DatePeriod int, @vi_Period int, @vs_UserID varchar(50),
    @vm_VoucherTotal money, @vi_TransactionTypeID int, @vi_ReceivablePayableID int
AS
BEGIN
    DECLARE @Row int;
    DECLARE @ItemID int;
    DECLARE @WarehouseID int;
    DECLARE @BinID int;
    DECLARE @StockTypeID int;
    DECLARE @Serial varchar(50);
    DECLARE @Qty float;
    DECLARE @Amount money;
    DECLARE @ReceiptCostID int;
    DECLARE @ReceiptAmount money;
    DECLARE @ReceiptQty float;
    DECLARE @Diff money;
    -- the voucher itself posts as any payables voucher
    EXEC AP_PostVoucher @vi_VoucherID = @vi_VoucherID, @vs_VoucherNumber = @vs_VoucherNumber, @vs_Type = @vs_Type, @vi_VendorID = @vi_VendorID,
        @vs_VendorNumber = @vs_VendorNumber, @vs_VendorName = @vs_VendorName, @vs_VoucherDescription = @vs_VoucherDescription, @vd_Date = @vd_Date,
        @vi_DatePeriod = @vi_DatePeriod, @vi_Period = @vi_Period, @vs_UserID = @vs_UserID, @vm_VoucherTotal = @vm_VoucherTotal,
        @vi_TransactionTypeID = @vi_TransactionTypeID, @vi_ReceivablePayableID = @vi_ReceivablePayableID;
    -- the receipt lines it pays are vouchered
    UPDATE POReceiptDetails SET
        Vouchered = ISNULL(Vouchered, 0) + (SELECT SUM(v.Quantity) FROM POVoucherDetails v WHERE v.VoucherID = @vi_VoucherID
            AND v.ReceiptID = POReceiptDetails.ReceiptID AND v.ReceiptDetailID = POReceiptDetails.DetailID),
        UnVouchered = ISNULL(UnVouchered, 0) - (SELECT SUM(v.Amount) FROM POVoucherDetails v WHERE v.VoucherID = @vi_VoucherID
            AND v.ReceiptID = POReceiptDetails.ReceiptID AND v.ReceiptDetailID = POReceiptDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM POVoucherDetails v WHERE v.VoucherID = @vi_VoucherID AND v.ReceiptID = POReceiptDetails.ReceiptID
            AND v.ReceiptDetailID = POReceiptDetails.DetailID);
    UPDATE POReceipts SET UnVouchered = (SELECT SUM(ISNULL(d.UnVouchered, 0)) FROM POReceiptDetails d WHERE d.ReceiptID = POReceipts.ReceiptID)
    WHERE ReceiptID IN (SELECT ReceiptID FROM POVoucherDetails WHERE VoucherID = @vi_VoucherID);
    -- a voucher cost that differs from the received cost corrects the cost of the stock
    SET @Row = (SELECT MIN(VoucherDetailCostID) FROM POVoucherDetailCosts WHERE VoucherID = @vi_VoucherID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @ReceiptCostID = ReceiptDetailCostID, @ItemID = ItemID, @WarehouseID = WarehouseID, @BinID = BinID, @StockTypeID = StockTypeID,
            @Serial = SerialNumber, @Qty = Quantity, @Amount = Amount
        FROM POVoucherDetailCosts WHERE VoucherDetailCostID = @Row;
        SELECT @ReceiptAmount = Amount, @ReceiptQty = Quantity FROM POReceiptDetailCosts WHERE ReceiptDetailCostID = @ReceiptCostID;
        UPDATE POReceiptDetailCosts SET Vouchered = ISNULL(Vouchered, 0) + @Qty, UnVouchered = ISNULL(UnVouchered, 0) - @Amount
        WHERE ReceiptDetailCostID = @ReceiptCostID;
        IF ISNULL(@ReceiptQty, 0) <> 0 AND ISNULL(@Qty, 0) <> 0
        BEGIN
            SET @Diff = @Amount - ROUND(@ReceiptAmount * @Qty / @ReceiptQty, 2);
            IF @Diff <> 0
            BEGIN
                SET @Diff = @Diff / @Qty;
                EXEC IC_AdjustCost @vi_ItemID = @ItemID, @vi_WarehouseID = @WarehouseID, @vi_BinID = @BinID, @vi_StockTypeID = @StockTypeID,
                    @vs_SerialNumber = @Serial, @vd_Quantity = @Qty, @vm_Cost = @Diff, @vd_Date = @vd_Date, @vi_Period = @vi_Period,
                    @vi_TransactionTypeID = @vi_TransactionTypeID, @vi_TransactionID = @vi_VoucherID, @vi_DetailID = NULL,
                    @vs_TransactionNumber = @vs_VoucherNumber, @vs_Description = @vs_VoucherDescription, @vs_UserID = @vs_UserID;
            END
        END
        SET @Row = (SELECT MIN(VoucherDetailCostID) FROM POVoucherDetailCosts WHERE VoucherID = @vi_VoucherID AND VoucherDetailCostID > @Row);
    END
END
GO
