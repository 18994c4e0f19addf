-- The next ID of a table's ID column: counts its counter up by one and returns it.
CREATE PROCEDURE Co_GetCounter
    @vs_TableName varchar(128),
    @vs_ColumnName varchar(128),
    @vi_Counter int OUTPUT
AS
BEGIN
    EXEC Co_IncrementCounter @vs_TableName = @vs_TableName, @vs_ColumnName = @vs_ColumnName, @vi_Increment = 1;
    SET @vi_Counter = (SELECT MAX(Counter) FROM CoCounters WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName);
END;
GO
