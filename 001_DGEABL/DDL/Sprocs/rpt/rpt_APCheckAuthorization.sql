-- rpt_APCheckAuthorization is not used by this code.
GO
