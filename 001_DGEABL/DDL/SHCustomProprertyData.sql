INSERT INTO ShAttributesSystemDefinitions (SystemDefinitionID, SystemDefinition, ShowUser) VALUES (1, 'User defined', 1);
INSERT INTO ShAttributesSystemDefinitions (SystemDefinitionID, SystemDefinition, ShowUser) VALUES (2, 'Status', 1);
INSERT INTO ShAttributesSystemDefinitions (SystemDefinitionID, SystemDefinition, ShowUser) VALUES (3, 'Meter reading', 1);
INSERT INTO ShAttributesSystemDefinitions (SystemDefinitionID, SystemDefinition, ShowUser) VALUES (4, 'Condition', 1);
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName, TypeID, TableName, ColumnName, UseLinkID) VALUES (1, 'Items', 1, 'ICItems', 'ItemID', 1);
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName, TypeID, TableName, ColumnName, UseLinkID) VALUES (4, 'Equipment', 2, 'SCEquipments', 'EquipmentID', 1);
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName, TypeID, TableName, ColumnName, UseLinkID) VALUES (12, 'Vendors', 2, 'APVendors', 'VendorID', 1);
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName, TypeID, TableName, ColumnName, UseLinkID) VALUES (13, 'Purchase Orders', 2, 'POOrders', 'POID', 1);
INSERT INTO ShTrackingGroups (ShTrackingGroupID, GroupName, TypeID, TableName, ColumnName, UseLinkID) VALUES (15, 'GL Accounts', 2, 'GLAccounts', 'AccountID', 1);
SET IDENTITY_INSERT ShEntryTypes ON;
INSERT INTO ShEntryTypes (ShEntryTypeID, EntryName, Description, TypeID, Active) VALUES (500, 'Equipment Properties', 'Equipment custom properties', 2, 1);
INSERT INTO ShEntryTypes (ShEntryTypeID, EntryName, Description, TypeID, Active) VALUES (514, 'GL Account Properties', 'GL account custom properties', 2, 1);
SET IDENTITY_INSERT ShEntryTypes OFF;
INSERT INTO ShEntryTypeGroups (ShEntryTypeID, ShTrackingGroupID) VALUES (500, 4);
INSERT INTO ShEntryTypeGroups (ShEntryTypeID, ShTrackingGroupID) VALUES (514, 15);
GO
