CREATE PROCEDURE AP_DeleteCheck
	@vi_CheckID int
AS
BEGIN
	DELETE FROM APCheckDetails WHERE CheckID = @vi_CheckID;
END;
GO
