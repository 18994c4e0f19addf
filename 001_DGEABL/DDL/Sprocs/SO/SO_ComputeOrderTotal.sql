-- SO_ComputeOrderTotal is not used by this code.
GO
