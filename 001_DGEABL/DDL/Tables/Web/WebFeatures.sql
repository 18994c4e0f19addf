CREATE TABLE WebFeatures (
	FeatureID int NOT NULL PRIMARY KEY,
	Description varchar(255) NULL
);
GO
-- The features of the customer web site, one bit each, after its procedures (Sprocs\Web).
INSERT INTO WebFeatures (FeatureID, Description) VALUES (1, 'Account History');
INSERT INTO WebFeatures (FeatureID, Description) VALUES (2, 'Aging');
INSERT INTO WebFeatures (FeatureID, Description) VALUES (4, 'Service Calls');
INSERT INTO WebFeatures (FeatureID, Description) VALUES (8, 'Sales Orders');
INSERT INTO WebFeatures (FeatureID, Description) VALUES (16, 'Quotes');
GO
