-- SO_ComputeQuote is not used by this code.
GO
