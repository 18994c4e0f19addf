CREATE PROCEDURE RPPresMappingsCopy
	@vi_ConfigurationID int,
	@vi_NewConfigID int OUTPUT
AS
BEGIN
	INSERT INTO RPPresConfiguration (ConfigName, Description, PresTypeID, SalesRepCount, SalesMgrCount, SalesSupCount, ServiceTechCount, ServiceMgrCount, ServiceDispCount, AdminCount, AdminWarehouseCount, Active, CreatorID, UpdatorID)
	SELECT LEFT('Copy of ' + ISNULL(ConfigName, ''), 255), Description, PresTypeID, SalesRepCount, SalesMgrCount, SalesSupCount, ServiceTechCount, ServiceMgrCount, ServiceDispCount, AdminCount, AdminWarehouseCount, Active, CreatorID, UpdatorID
	FROM RPPresConfiguration WHERE ConfigurationID = @vi_ConfigurationID;
	SET @vi_NewConfigID = SCOPE_IDENTITY();
	INSERT INTO RPPresMappings (ConfigurationID, AccountID, DeptID, ModelCategoryID, MeterTypeID, TransactionTypeID, PresAccountID, CategoryID, Percentage)
	SELECT @vi_NewConfigID, AccountID, DeptID, ModelCategoryID, MeterTypeID, TransactionTypeID, PresAccountID, CategoryID, Percentage
	FROM RPPresMappings WHERE ConfigurationID = @vi_ConfigurationID;
END;
GO
