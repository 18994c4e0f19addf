CREATE TABLE TMDevices (
	DeviceID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ContactID int NULL,
	Description varchar(255) NULL,
	DefaultDevice bit NULL DEFAULT (0),
	Identification varchar(255) NULL,
	DeviceTypeID int NULL,
	AgentID int NULL,
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE TMDeviceTypes (
	DeviceTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Description varchar(255) NULL,
	Address varchar(255) NULL,
	CheckMaxLength bit NULL DEFAULT (0),
	CheckMaxSubjectLength bit NULL DEFAULT (0),
	CheckMaxMessageLength bit NULL DEFAULT (0),
	MaxSubjectLength int NULL,
	MaxMessageLength int NULL,
	Active bit NULL DEFAULT (0),
	CreatorID varchar(255) NULL,
	CreateDate datetime NULL DEFAULT (GETDATE()),
	UpdatorID varchar(255) NULL,
	LastUpdate datetime NULL DEFAULT (GETDATE())
);
GO
