-- Web_SOCalculateItemPrice is not used by this code.
GO
