-- DGIEmitIt is not used by this code.
GO
