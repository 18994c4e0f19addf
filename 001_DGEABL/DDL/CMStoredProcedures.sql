CREATE PROCEDURE CM_Contacts_Merge
	@vi_MergeID int,
	@vi_MergeIntoID int,
	@vb_VerifyMode bit,
	@vs_User varchar(10),
	@ri_Msg_Severity int = 0 OUTPUT
AS
BEGIN
	SET @ri_Msg_Severity = 0;
	IF @vi_MergeID = @vi_MergeIntoID
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'A contact cannot be merged into itself.' AS Msg;
		RETURN;
	END
	IF NOT EXISTS (SELECT 1 FROM CMContacts WHERE ContactID = @vi_MergeID) OR NOT EXISTS (SELECT 1 FROM CMContacts WHERE ContactID = @vi_MergeIntoID)
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'Both contacts must exist.' AS Msg;
		RETURN;
	END
	IF @vb_VerifyMode = 0
	BEGIN
		UPDATE ARCustomerContact SET ContactID = @vi_MergeIntoID WHERE ContactID = @vi_MergeID
			AND CustomerID NOT IN (SELECT CustomerID FROM ARCustomerContact WHERE ContactID = @vi_MergeIntoID);
		DELETE FROM ARCustomerContact WHERE ContactID = @vi_MergeID;
		UPDATE CMContactCategory SET ContactID = @vi_MergeIntoID WHERE ContactID = @vi_MergeID
			AND CategoryID NOT IN (SELECT CategoryID FROM CMContactCategory WHERE ContactID = @vi_MergeIntoID);
		DELETE FROM CMContactCategory WHERE ContactID = @vi_MergeID;
		UPDATE CMActivities SET ContactID = @vi_MergeIntoID WHERE ContactID = @vi_MergeID;
		UPDATE TMDevices SET ContactID = @vi_MergeIntoID WHERE ContactID = @vi_MergeID;
		UPDATE ARInvoices SET OrderedByContactID = @vi_MergeIntoID WHERE OrderedByContactID = @vi_MergeID;
		UPDATE ARInvoices SET SendContactID = @vi_MergeIntoID WHERE SendContactID = @vi_MergeID;
		UPDATE ARCustomers SET ARContactID = @vi_MergeIntoID WHERE ARContactID = @vi_MergeID;
		UPDATE ARCustomers SET EquipmentContactID = @vi_MergeIntoID WHERE EquipmentContactID = @vi_MergeID;
		UPDATE ARCustomers SET EquipmentShipToContactID = @vi_MergeIntoID WHERE EquipmentShipToContactID = @vi_MergeID;
		UPDATE ARCustomers SET DecisionContactID = @vi_MergeIntoID WHERE DecisionContactID = @vi_MergeID;
		UPDATE ARCustomers SET MeterContactID = @vi_MergeIntoID WHERE MeterContactID = @vi_MergeID;
		DELETE FROM CMContacts WHERE ContactID = @vi_MergeID;
	END
	SELECT 'None' AS Msg WHERE 1 = 0;
END;
GO
