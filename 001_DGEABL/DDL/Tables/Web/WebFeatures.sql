CREATE TABLE WebFeatures (
	FeatureID int NOT NULL PRIMARY KEY,
	Description varchar(255) NULL
);
GO
