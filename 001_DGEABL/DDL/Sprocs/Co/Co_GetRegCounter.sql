-- Hands out the number that a registry value holds and stores the one after it. The trailing
-- digits are counted up and keep their width ('SO0099' is followed by 'SO0100'); a value that does
-- not exist yet starts at '1'.
CREATE PROCEDURE Co_GetRegCounter
    @vi_ParentID int,
    @vs_SubKey varchar(1000),
    @vs_Name varchar(255),
    @vs_Counter varchar(50) OUTPUT
AS
BEGIN
    DECLARE @vi_KeyID int;
    DECLARE @vi_Pos int;
    DECLARE @vs_Digits varchar(50);
    DECLARE @vs_Next varchar(50);
    EXEC Co_GetRegKeyID @vi_ParentID = @vi_ParentID, @vs_SubKey = @vs_SubKey, @vi_KeyID = @vi_KeyID OUTPUT, @vb_Create = 1;
    SET @vs_Counter = LTRIM(RTRIM(ISNULL((SELECT MIN(Value) FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name), '')));
    IF LEN(@vs_Counter) = 0
    BEGIN
        SET @vs_Counter = '1';
    END
    SET @vi_Pos = LEN(@vs_Counter);
    WHILE @vi_Pos > 0 AND SUBSTRING(@vs_Counter, @vi_Pos, 1) >= '0' AND SUBSTRING(@vs_Counter, @vi_Pos, 1) <= '9'
    BEGIN
        SET @vi_Pos = @vi_Pos - 1;
    END
    SET @vs_Digits = SUBSTRING(@vs_Counter, @vi_Pos + 1, 50);
    IF LEN(@vs_Digits) = 0
    BEGIN
        SET @vs_Next = '1';
    END
    ELSE
    BEGIN
        SET @vs_Next = CAST(CAST(@vs_Digits AS bigint) + 1 AS varchar(50));
        IF LEN(@vs_Next) < LEN(@vs_Digits)
        BEGIN
            SET @vs_Next = RIGHT('00000000000000000000' + @vs_Next, LEN(@vs_Digits));
        END
    END
    SET @vs_Next = LEFT(@vs_Counter, @vi_Pos) + @vs_Next;
    IF EXISTS (SELECT 1 FROM CoRegValues WHERE KeyID = @vi_KeyID AND Name = @vs_Name)
    BEGIN
        UPDATE CoRegValues SET Type = 'S', Value = @vs_Next WHERE KeyID = @vi_KeyID AND Name = @vs_Name;
    END
    ELSE
    BEGIN
        INSERT INTO CoRegValues (KeyID, Name, Type, Value) VALUES (@vi_KeyID, @vs_Name, 'S', @vs_Next);
    END
END;
GO
