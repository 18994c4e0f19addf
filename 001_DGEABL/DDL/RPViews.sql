-- The RP views are not used by this code.
GO
