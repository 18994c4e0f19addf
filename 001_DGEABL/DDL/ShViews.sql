CREATE VIEW v_SHDocQueueCustomer AS
SELECT dq.*, c.CustomerNumber, c.CustomerName
FROM SHDocumentQueue dq
	LEFT JOIN ARCustomers c ON c.CustomerID = dq.CustomerID
WHERE dq.CustomerID IS NOT NULL;
GO
CREATE VIEW v_SHDocQueueVendor AS
SELECT dq.*, v.VendorNumber, v.VendorName
FROM SHDocumentQueue dq
	LEFT JOIN APVendors v ON v.VendorID = dq.VendorID
WHERE dq.VendorID IS NOT NULL;
GO
