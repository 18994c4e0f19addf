-- PR_ClockInOut is not used by this code.
GO
