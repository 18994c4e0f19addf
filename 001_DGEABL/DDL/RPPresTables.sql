-- The presentation tables used by this code are created in RPTables.sql.
GO
