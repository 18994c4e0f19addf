-- Splits @vs_String at the first @vs_Delimiter: the text before it and the rest after it.
CREATE PROCEDURE Co_StrToken
    @vs_String varchar(4000),
    @vs_Delimiter varchar(10),
    @vs_Token varchar(4000) OUTPUT,
    @vs_Remainder varchar(4000) OUTPUT
AS
BEGIN
    DECLARE @vi_Pos int;
    SET @vi_Pos = CHARINDEX(@vs_Delimiter, ISNULL(@vs_String, ''));
    IF @vi_Pos > 0
    BEGIN
        SET @vs_Token = LEFT(@vs_String, @vi_Pos - 1);
        SET @vs_Remainder = SUBSTRING(@vs_String, @vi_Pos + LEN(@vs_Delimiter), 4000);
    END
    ELSE
    BEGIN
        SET @vs_Token = ISNULL(@vs_String, '');
        SET @vs_Remainder = '';
    END
END;
GO
