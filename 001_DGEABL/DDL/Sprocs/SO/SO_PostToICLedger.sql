-- SO_PostToICLedger is not used by this code.
GO
