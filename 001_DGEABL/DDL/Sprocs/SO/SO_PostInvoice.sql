-- SO_PostInvoice is not used by this code.
GO
