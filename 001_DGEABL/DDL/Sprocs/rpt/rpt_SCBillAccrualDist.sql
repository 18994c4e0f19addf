-- rpt_SCBillAccrualDist is not used by this code.
GO
