-- Web_AccountHistory is not used by this code.
GO
