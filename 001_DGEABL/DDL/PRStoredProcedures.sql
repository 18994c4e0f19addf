-- The payroll procedures used by this code are in the Sprocs/PR folder.
GO
