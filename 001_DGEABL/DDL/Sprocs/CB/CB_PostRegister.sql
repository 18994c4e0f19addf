-- CB_PostRegister is not used by this code.
GO
