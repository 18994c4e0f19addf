CREATE PROCEDURE AP_Vendors_Merge
	@vi_MergeID int,
	@vi_MergeIntoID int,
	@vb_VerifyMode bit,
	@vs_User varchar(10),
	@ri_Msg_Severity int OUTPUT
AS
BEGIN
	SET @ri_Msg_Severity = 0;
	IF @vi_MergeID = @vi_MergeIntoID
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'A vendor cannot be merged into itself.' AS Msg;
		RETURN;
	END
	IF NOT EXISTS (SELECT 1 FROM APVendors WHERE VendorID = @vi_MergeID) OR NOT EXISTS (SELECT 1 FROM APVendors WHERE VendorID = @vi_MergeIntoID)
	BEGIN
		SET @ri_Msg_Severity = 1;
		SELECT 'Both vendors must exist.' AS Msg;
		RETURN;
	END
	IF @vb_VerifyMode = 0
	BEGIN
		UPDATE APVouchers SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE APVouchersRecurring SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE APQVouchers SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE APPayments SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE APChecks SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE APOrderTos SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE ARAPReceivablePayables SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		UPDATE ShTaxAuthorities SET VendorID = @vi_MergeIntoID WHERE VendorID = @vi_MergeID;
		DELETE FROM APVendors WHERE VendorID = @vi_MergeID;
	END
	SELECT 'None' AS Msg WHERE 1 = 0;
END;
GO
