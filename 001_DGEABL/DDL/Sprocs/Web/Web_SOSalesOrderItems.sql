-- Web_SOSalesOrderItems is not used by this code.
GO
