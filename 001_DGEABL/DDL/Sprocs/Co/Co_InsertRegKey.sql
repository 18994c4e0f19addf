-- Adds the registry key @vs_Name below @vi_ParentID (0 is the root); an existing key is returned as it is.
CREATE PROCEDURE Co_InsertRegKey
    @vi_ParentID int,
    @vs_Name varchar(255),
    @vi_KeyID int OUTPUT
AS
BEGIN
    SET @vi_KeyID = ISNULL((SELECT MIN(KeyID) FROM CoRegKeys WHERE ParentID = @vi_ParentID AND Name = @vs_Name), -1);
    IF @vi_KeyID = -1
    BEGIN
        INSERT INTO CoRegKeys (ParentID, Name) VALUES (@vi_ParentID, @vs_Name);
        SET @vi_KeyID = SCOPE_IDENTITY();
    END
END;
GO
