-- SO_UpdateOrders is not used by this code.
GO
