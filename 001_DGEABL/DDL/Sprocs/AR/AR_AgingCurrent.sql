-- AR_AgingCurrent is not used by this code.
GO
