-- rpt_UserRights is not used by this code.
GO
