-- IC_ComputePrice is not used by this code.
GO
