-- AR_PostFinCharges is not used by this code.
GO
