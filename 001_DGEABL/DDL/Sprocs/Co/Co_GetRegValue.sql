-- Reads a registry value; @vs_Type and @vs_Value are NULL when it does not exist.
CREATE PROCEDURE Co_GetRegValue
    @vi_ParentID int,
    @vs_SubKey varchar(1000),
    @vs_Name varchar(255),
    @vs_Type char(1) OUTPUT,
    @vs_Value varchar(4000) OUTPUT
AS
BEGIN
    DECLARE @vi_KeyID int;
    EXEC Co_GetRegKeyID @vi_ParentID = @vi_ParentID, @vs_SubKey = @vs_SubKey, @vi_KeyID = @vi_KeyID OUTPUT;
    SET @vs_Type = (SELECT MIN(Type) FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name);
    SET @vs_Value = (SELECT MIN(Value) FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name);
END;
GO
