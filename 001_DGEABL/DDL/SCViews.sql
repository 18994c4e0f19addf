CREATE VIEW v_SCEquipmentPreview AS
SELECT e.EquipmentID, e.SerialNumberID, e.EquipmentNumber, cond.ConditionName AS EquipCondition,
    CASE WHEN ISNULL(e.Active, 0) = 1 THEN 'Active' ELSE 'Inactive' END AS EquipStatus,
    r.Display AS LastMeter, cu.CustomerName, loc.CustomerName AS LocationName, 1 AS BaseTypeID
FROM SCEquipments e
    LEFT JOIN SCEquipmentConditions cond ON cond.SCEquipmentConditionID = e.ConditionID
    LEFT JOIN MTMeterReadings r ON r.MeterReadingID = e.MostRecentDefaultMeterReadingID
    LEFT JOIN ARCustomers cu ON cu.CustomerID = e.CustomerID
    LEFT JOIN ARCustomers loc ON loc.CustomerID = e.LocationID;
GO
