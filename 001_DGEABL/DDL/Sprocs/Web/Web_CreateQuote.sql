-- Web_CreateQuote is not used by this code.
GO
