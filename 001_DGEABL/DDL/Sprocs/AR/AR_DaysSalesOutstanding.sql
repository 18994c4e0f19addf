-- AR_DaysSalesOutstanding is not used by this code.
GO
