-- Removes a registry value; a missing key or value is no error.
CREATE PROCEDURE Co_DeleteRegValue
    @vi_ParentID int,
    @vs_SubKey varchar(1000),
    @vs_Name varchar(255)
AS
BEGIN
    DECLARE @vi_KeyID int;
    EXEC Co_GetRegKeyID @vi_ParentID = @vi_ParentID, @vs_SubKey = @vs_SubKey, @vi_KeyID = @vi_KeyID OUTPUT;
    DELETE FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name;
END;
GO
