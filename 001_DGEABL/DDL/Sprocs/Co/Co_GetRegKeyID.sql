-- Walks the key path @vs_SubKey ("Config\G/L") down from @vi_ParentID. @vi_KeyID is -1 when a key
-- of the path does not exist; with @vb_Create = 1 the missing keys are added instead.
CREATE PROCEDURE Co_GetRegKeyID
    @vi_ParentID int,
    @vs_SubKey varchar(1000),
    @vi_KeyID int OUTPUT,
    @vb_Create bit = 0
AS
BEGIN
    DECLARE @vs_Rest varchar(4000);
    DECLARE @vs_Token varchar(4000);
    DECLARE @vi_NextID int;
    SET @vi_KeyID = @vi_ParentID;
    SET @vs_Rest = ISNULL(@vs_SubKey, '');
    WHILE LEN(@vs_Rest) > 0 AND @vi_KeyID <> -1
    BEGIN
        EXEC Co_StrToken @vs_String = @vs_Rest, @vs_Delimiter = '\', @vs_Token = @vs_Token OUTPUT, @vs_Remainder = @vs_Rest OUTPUT;
        IF LEN(@vs_Token) > 0
        BEGIN
            SET @vi_NextID = ISNULL((SELECT MIN(KeyID) FROM CoRegKeys WHERE ParentID = @vi_KeyID AND Name = @vs_Token), -1);
            IF @vi_NextID = -1 AND @vb_Create = 1
            BEGIN
                EXEC Co_InsertRegKey @vi_ParentID = @vi_KeyID, @vs_Name = @vs_Token, @vi_KeyID = @vi_NextID OUTPUT;
            END
            SET @vi_KeyID = @vi_NextID;
        END
    END
END;
GO
