-- rpt_GLTBBegBal is not used by this code.
GO
