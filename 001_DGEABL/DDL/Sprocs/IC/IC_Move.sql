CREATE PROCEDURE IC_Move @vi_ItemID int, @vi_FromWarehouseID int, @vi_FromBinID int, @vi_FromStockTypeID int = NULL, @vi_ToWarehouseID int,
    @vi_ToBinID int, @vi_ToStockTypeID int = NULL, @vs_SerialNumber varchar(50) = NULL, @vd_Quantity float, @vd_Date datetime = NULL,
    @vi_Period int = NULL, @vi_TransactionTypeID int = NULL, @vi_TransactionID int = NULL, @vi_DetailID int = NULL,
    @vs_TransactionNumber varchar(50) = NULL, @vs_Description varchar(255) = NULL, @vs_UserID varchar(50) = NULL, @rm_TotalCost money = NULL OUTPUT
AS
BEGIN
    DECLARE @TotalCost money;
    DECLARE @UnitCost money;
    DECLARE @Neg float;
    IF ISNULL(@vd_Quantity, 0) = 0 RETURN;
    SET @Neg = -@vd_Quantity;
    EXEC IC_UpdateInventory @vi_ItemID = @vi_ItemID, @vi_WarehouseID = @vi_FromWarehouseID, @vi_BinID = @vi_FromBinID,
        @vi_StockTypeID = @vi_FromStockTypeID, @vs_SerialNumber = @vs_SerialNumber, @vd_Quantity = @Neg, @vm_Cost = NULL, @vd_Date = @vd_Date,
        @vi_Period = @vi_Period, @vi_TransactionTypeID = @vi_TransactionTypeID, @vi_TransactionID = @vi_TransactionID, @vi_DetailID = @vi_DetailID,
        @vs_TransactionNumber = @vs_TransactionNumber, @vs_Description = @vs_Description, @vs_UserID = @vs_UserID, @rm_TotalCost = @TotalCost OUTPUT;
    SET @rm_TotalCost = -@TotalCost;
    SET @UnitCost = -@TotalCost / @vd_Quantity;
    EXEC IC_UpdateInventory @vi_ItemID = @vi_ItemID, @vi_WarehouseID = @vi_ToWarehouseID, @vi_BinID = @vi_ToBinID,
        @vi_StockTypeID = @vi_ToStockTypeID, @vs_SerialNumber = @vs_SerialNumber, @vd_Quantity = @vd_Quantity, @vm_Cost = @UnitCost, @vd_Date = @vd_Date,
        @vi_Period = @vi_Period, @vi_TransactionTypeID = @vi_TransactionTypeID, @vi_TransactionID = @vi_TransactionID, @vi_DetailID = @vi_DetailID,
        @vs_TransactionNumber = @vs_TransactionNumber, @vs_Description = @vs_Description, @vs_UserID = @vs_UserID, @rm_TotalCost = @TotalCost OUTPUT;
END
GO
