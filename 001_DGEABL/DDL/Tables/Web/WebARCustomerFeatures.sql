CREATE TABLE WebARCustomerFeatures (
	CustomerID int NOT NULL PRIMARY KEY,
	Features int NULL DEFAULT (0)
);
GO
