-- The e-agent procedures are not used by this code.
GO
