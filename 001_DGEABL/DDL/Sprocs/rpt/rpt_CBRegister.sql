-- rpt_CBRegister is not used by this code.
GO
