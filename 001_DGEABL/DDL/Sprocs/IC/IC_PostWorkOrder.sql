-- IC_PostWorkOrder is not used by this code.
GO
