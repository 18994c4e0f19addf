-- rpt_ICPORecTB is not used by this code.
GO
