-- IC_PostMfgHelper is not used by this code.
GO
