CREATE FUNCTION dbo.f_EndOfMonthOrDayOfMonthDate (@vd_Date datetime, @vi_Day int)
RETURNS datetime
AS
BEGIN
	DECLARE @First datetime;
	DECLARE @Last int;
	SET @First = DATEADD(day, 1 - DAY(@vd_Date), @vd_Date);
	SET @Last = DAY(DATEADD(day, -1, DATEADD(month, 1, @First)));
	IF @vi_Day IS NULL OR @vi_Day <= 0 OR @vi_Day >= @Last
	BEGIN
		RETURN DATEADD(day, @Last - 1, @First);
	END
	RETURN DATEADD(day, @vi_Day - 1, @First);
END;
GO
CREATE FUNCTION dbo.f_ExtractDigitsFromString (@vs_Value varchar(255))
RETURNS varchar(255)
AS
BEGIN
	DECLARE @Result varchar(255);
	DECLARE @i int;
	DECLARE @c varchar(1);
	SET @Result = '';
	SET @i = 1;
	WHILE @i <= LEN(ISNULL(@vs_Value, ''))
	BEGIN
		SET @c = SUBSTRING(@vs_Value, @i, 1);
		IF @c >= '0' AND @c <= '9'
		BEGIN
			SET @Result = @Result + @c;
		END
		SET @i = @i + 1;
	END
	RETURN @Result;
END;
GO
CREATE PROCEDURE CoGetPeriodDates
	@vi_Period int,
	@vd_BegDate datetime OUTPUT,
	@vd_EndDate datetime OUTPUT
AS
BEGIN
	SET @vd_BegDate = DATEADD(month, (@vi_Period % 100) - 1, DATEADD(year, (@vi_Period / 100) - 1900, CONVERT(datetime, '19000101', 112)));
	SET @vd_EndDate = DATEADD(day, -1, DATEADD(month, 1, @vd_BegDate));
END;
GO
CREATE PROCEDURE Co_GetHierarchyMain
	@vi_HierarchyID int,
	@vi_BaseHierarchyID int = NULL,
	@vs_TableName varchar(64),
	@vs_IDColumnName varchar(64),
	@vs_BaseIDColumnName varchar(64),
	@vs_CodeColumnName varchar(64),
	@vs_CodeDescColumnName varchar(64)
AS
BEGIN
	DECLARE @Root int;
	DECLARE @Base int;
	DECLARE @Level int;
	DECLARE @Depth int;
	IF @vs_TableName = 'ARPriceLevels'
	BEGIN
		SET @Root = ISNULL(NULLIF(@vi_HierarchyID, 0), @vi_BaseHierarchyID);
		SET @Level = 0;
		SET @Depth = 0;
		SET @Base = (SELECT BasePriceLevelID FROM ARPriceLevels WHERE PriceLevelID = @Root);
		WHILE @Base IS NOT NULL AND @Depth < 32
		BEGIN
			SET @Root = @Base;
			SET @Level = @Level + 1;
			SET @Depth = @Depth + 1;
			SET @Base = (SELECT BasePriceLevelID FROM ARPriceLevels WHERE PriceLevelID = @Root);
		END
		SELECT p.PriceLevelID AS HierarchyID, p.BasePriceLevelID AS BaseHierarchyID,
			CASE WHEN b4.PriceLevelID IS NOT NULL THEN 4 WHEN b3.PriceLevelID IS NOT NULL THEN 3 WHEN b2.PriceLevelID IS NOT NULL THEN 2 WHEN b1.PriceLevelID IS NOT NULL THEN 1 ELSE 0 END AS HierarchyLevel,
			CASE WHEN b4.PriceLevelID IS NOT NULL THEN 4 WHEN b3.PriceLevelID IS NOT NULL THEN 3 WHEN b2.PriceLevelID IS NOT NULL THEN 2 WHEN b1.PriceLevelID IS NOT NULL THEN 1 ELSE 0 END - @Level AS RelativeLevel,
			p.PriceLevel AS Hierarchy, p.Description AS HierarchyDesc, b1.PriceLevel AS BaseHierarchy, b1.Description AS BaseHierarchyDesc,
			CASE WHEN p.PriceLevelID = @vi_HierarchyID THEN 1 ELSE 0 END AS IsMe
		FROM ARPriceLevels p
			LEFT JOIN ARPriceLevels b1 ON b1.PriceLevelID = p.BasePriceLevelID
			LEFT JOIN ARPriceLevels b2 ON b2.PriceLevelID = b1.BasePriceLevelID
			LEFT JOIN ARPriceLevels b3 ON b3.PriceLevelID = b2.BasePriceLevelID
			LEFT JOIN ARPriceLevels b4 ON b4.PriceLevelID = b3.BasePriceLevelID
		WHERE COALESCE(b4.PriceLevelID, b3.PriceLevelID, b2.PriceLevelID, b1.PriceLevelID, p.PriceLevelID) = @Root
		ORDER BY HierarchyLevel, Hierarchy;
	END
END;
GO
