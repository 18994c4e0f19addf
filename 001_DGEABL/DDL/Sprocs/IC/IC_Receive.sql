-- IC_Receive is not used by this code.
GO
