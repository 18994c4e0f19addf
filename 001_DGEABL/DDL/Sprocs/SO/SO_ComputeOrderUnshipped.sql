-- SO_ComputeOrderUnshipped is not used by this code.
GO
