-- rpt_SCContractDetail is not used by this code.
GO
