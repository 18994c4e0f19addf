-- No United States defaults beyond the registry values that SetNewCountryDefaults writes are used by this code.
GO
