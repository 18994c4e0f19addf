-- rpt_ICSerializedItemHistory is not used by this code.
GO
