-- WebQuote_AddDetailLine is not used by this code.
GO
