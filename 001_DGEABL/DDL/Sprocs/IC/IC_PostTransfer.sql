CREATE PROCEDURE IC_PostTransfer @vi_TransferID int
AS
BEGIN
    DECLARE @Number varchar(50);
    DECLARE @Date datetime;
    DECLARE @Period int;
    DECLARE @TransTypeID int;
    DECLARE @Description varchar(255);
    DECLARE @User varchar(50);
    DECLARE @Row int;
    DECLARE @DetailID int;
    DECLARE @ItemID int;
    DECLARE @FromWarehouseID int;
    DECLARE @FromBinID int;
    DECLARE @ToWarehouseID int;
    DECLARE @ToBinID int;
    DECLARE @FromStockTypeID int;
    DECLARE @ToStockTypeID int;
    DECLARE @Serial varchar(50);
    DECLARE @Qty float;
    SELECT @Number = TransferNumber, @Date = Date, @Period = Period, @TransTypeID = TransactionTypeID, @Description = Description,
        @User = CreatorID
    FROM ICTransfers WHERE TransferID = @vi_TransferID;
    -- each bin row is a source bin; the line's warehouse and bin receive the quantity
    SET @Row = (SELECT MIN(TransferDetailBinID) FROM ICTransferDetailBins WHERE TransferID = @vi_TransferID);
    WHILE @Row IS NOT NULL
    BEGIN
        SELECT @DetailID = b.DetailID, @ItemID = d.ItemID, @FromWarehouseID = b.WarehouseID, @FromBinID = b.BinID, @ToWarehouseID = d.WarehouseID,
            @ToBinID = d.BinID, @FromStockTypeID = d.SourceStockTypeID, @ToStockTypeID = d.StockTypeID, @Serial = d.SerialNumber, @Qty = b.Quantity
        FROM ICTransferDetailBins b INNER JOIN ICTransferDetails d ON d.TransferID = b.TransferID AND d.DetailID = b.DetailID
        WHERE b.TransferDetailBinID = @Row;
        IF @ItemID IS NOT NULL
        BEGIN
            EXEC IC_Move @vi_ItemID = @ItemID, @vi_FromWarehouseID = @FromWarehouseID, @vi_FromBinID = @FromBinID, @vi_FromStockTypeID = @FromStockTypeID,
                @vi_ToWarehouseID = @ToWarehouseID, @vi_ToBinID = @ToBinID, @vi_ToStockTypeID = @ToStockTypeID, @vs_SerialNumber = @Serial,
                @vd_Quantity = @Qty, @vd_Date = @Date, @vi_Period = @Period, @vi_TransactionTypeID = @TransTypeID, @vi_TransactionID = @vi_TransferID,
                @vi_DetailID = @DetailID, @vs_TransactionNumber = @Number, @vs_Description = @Description, @vs_UserID = @User;
        END
        SET @Row = (SELECT MIN(TransferDetailBinID) FROM ICTransferDetailBins WHERE TransferID = @vi_TransferID AND TransferDetailBinID > @Row);
    END
    -- transfer orders and requests filled by this transfer
    UPDATE ICTransferOrderDetails SET Transfered = ISNULL(Transfered, 0) +
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderDetails.TOID
            AND d.TODetailID = ICTransferOrderDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM ICTransferDetails d WHERE d.TransferID = @vi_TransferID AND d.TOID = ICTransferOrderDetails.TOID
            AND d.TODetailID = ICTransferOrderDetails.DetailID);
    -- a request line is filled directly or through the transfer order line made from it
    UPDATE ICRequestDetails SET Transfered = ISNULL(Transfered, 0) +
        (SELECT SUM(d.Quantity) FROM ICTransferDetails d LEFT JOIN ICTransferOrderDetails tod ON tod.TOID = d.TOID AND tod.DetailID = d.TODetailID
            WHERE d.TransferID = @vi_TransferID AND ISNULL(d.RequestID, tod.RequestID) = ICRequestDetails.RequestID
            AND ISNULL(d.RequestDetailID, tod.RequestDetailID) = ICRequestDetails.DetailID)
    WHERE EXISTS (SELECT 1 FROM ICTransferDetails d LEFT JOIN ICTransferOrderDetails tod ON tod.TOID = d.TOID AND tod.DetailID = d.TODetailID
            WHERE d.TransferID = @vi_TransferID AND ISNULL(d.RequestID, tod.RequestID) = ICRequestDetails.RequestID
            AND ISNULL(d.RequestDetailID, tod.RequestDetailID) = ICRequestDetails.DetailID);
END
GO
