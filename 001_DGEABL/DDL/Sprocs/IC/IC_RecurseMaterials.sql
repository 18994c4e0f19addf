CREATE PROCEDURE IC_RecurseMaterials @vi_MaterialID int, @vi_ParentID int, @vi_FoundID int = NULL OUTPUT
AS
BEGIN
    DECLARE @Child int;
    -- walks down the bill of materials of @vi_MaterialID; meeting @vi_ParentID there means adding it would loop
    SET @vi_FoundID = 0;
    IF @vi_MaterialID = @vi_ParentID
    BEGIN
        SET @vi_FoundID = @vi_ParentID;
        RETURN @vi_FoundID;
    END
    SET @Child = (SELECT MIN(MaterialID) FROM ICItemMaterials WHERE ItemID = @vi_MaterialID);
    WHILE @Child IS NOT NULL AND @vi_FoundID = 0
    BEGIN
        EXEC IC_RecurseMaterials @vi_MaterialID = @Child, @vi_ParentID = @vi_ParentID, @vi_FoundID = @vi_FoundID OUTPUT;
        SET @Child = (SELECT MIN(MaterialID) FROM ICItemMaterials WHERE ItemID = @vi_MaterialID AND MaterialID > @Child);
    END
    RETURN @vi_FoundID;
END
GO
