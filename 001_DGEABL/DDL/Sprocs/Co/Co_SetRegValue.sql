-- Writes a registry value of type @vs_Type (S string, I integer, T date and time), adding the keys
-- of the path that are missing.
CREATE PROCEDURE Co_SetRegValue
    @vi_ParentID int,
    @vs_SubKey varchar(1000),
    @vs_Name varchar(255),
    @vs_Type char(1),
    @vs_Value varchar(4000)
AS
BEGIN
    DECLARE @vi_KeyID int;
    EXEC Co_GetRegKeyID @vi_ParentID = @vi_ParentID, @vs_SubKey = @vs_SubKey, @vi_KeyID = @vi_KeyID OUTPUT, @vb_Create = 1;
    IF EXISTS (SELECT 1 FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name)
    BEGIN
        UPDATE CoRegValues SET Type = @vs_Type, Value = @vs_Value WHERE KeyID = @vi_KeyID AND Name = @vs_Name;
    END
    ELSE
    BEGIN
        INSERT INTO CoRegValues (KeyID, Name, Type, Value) VALUES (@vi_KeyID, @vs_Name, @vs_Type, @vs_Value);
    END
END;
GO
