-- The VW tables are not used by this code.
GO
