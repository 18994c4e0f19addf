-- WebUtil_GetWorkingTime is not used by this code.
GO
