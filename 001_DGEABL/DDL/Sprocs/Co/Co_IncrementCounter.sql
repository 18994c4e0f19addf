-- Counts up the counter of a table's ID column by @vi_Increment, starting it when it does not exist.
CREATE PROCEDURE Co_IncrementCounter
    @vs_TableName varchar(128),
    @vs_ColumnName varchar(128),
    @vi_Increment int = 1
AS
BEGIN
    IF EXISTS (SELECT 1 FROM CoCounters WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName)
    BEGIN
        UPDATE CoCounters SET Counter = Counter + @vi_Increment WHERE TableName = @vs_TableName AND ColumnName = @vs_ColumnName;
    END
    ELSE
    BEGIN
        INSERT INTO CoCounters (TableName, ColumnName, Counter) VALUES (@vs_TableName, @vs_ColumnName, @vi_Increment);
    END
END;
GO
