-- Web_QuoteDetailItems is not used by this code.
GO
