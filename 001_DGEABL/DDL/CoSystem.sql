-- The system database: the company list, system settings and rights templates.
CREATE TABLE CoCompanies (
    CompanyID varchar(20) NOT NULL PRIMARY KEY,
    CompanyName varchar(100) NULL,
    Address varchar(255) NULL,
    City varchar(50) NULL,
    State varchar(50) NULL,
    Zip varchar(20) NULL,
    Country varchar(50) NULL,
    Phone1 varchar(30) NULL,
    Phone2 varchar(30) NULL,
    Fax varchar(30) NULL,
    EIN varchar(30) NULL,
    Remarks varchar(max) NULL,
    DBName varchar(128) NOT NULL,
    DBTypeID int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoSysRegValues (
    Name varchar(255) NOT NULL PRIMARY KEY,
    Type char(1) NOT NULL DEFAULT ('S'),
    Value varchar(max) NULL
);
GO
CREATE TABLE CoCompanyRegValues (
    CompanyRegValueID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID varchar(20) NOT NULL,
    Name varchar(255) NOT NULL,
    Type char(1) NOT NULL DEFAULT ('S'),
    Value varchar(max) NULL
);
CREATE INDEX IX_CoCompanyRegValues_CompanyID ON CoCompanyRegValues (CompanyID);
GO
CREATE TABLE CoUserRights (
    UserRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID varchar(20) NOT NULL,
    UserID varchar(50) NOT NULL,
    SecuredObjectID varchar(50) NOT NULL,
    Rights int NOT NULL DEFAULT (0),
    Denials int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoGroupRights (
    GroupRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID varchar(20) NOT NULL,
    GroupID varchar(50) NOT NULL,
    SecuredObjectID varchar(50) NOT NULL,
    Rights int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoTemplates (
    TemplateName varchar(50) NOT NULL PRIMARY KEY,
    UserDefined bit NOT NULL DEFAULT (1),
    Description varchar(255) NULL,
    Active bit NOT NULL DEFAULT (1),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
GO
CREATE TABLE CoTemplateRights (
    TemplateRightID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TemplateName varchar(50) NOT NULL,
    SecuredObjectID varchar(50) NOT NULL,
    Rights int NOT NULL DEFAULT (0),
    CreatorID varchar(50) NULL,
    CreateDate datetime NOT NULL DEFAULT (GETDATE()),
    UpdatorID varchar(50) NULL,
    LastUpdate datetime NOT NULL DEFAULT (GETDATE())
);
CREATE INDEX IX_CoTemplateRights_TemplateName ON CoTemplateRights (TemplateName);
GO
CREATE PROCEDURE Co_SetSysRegValue
    @vs_Name varchar(255),
    @vs_Type char(1) = 'S',
    @vs_Value varchar(4000)
AS
BEGIN
    IF EXISTS (SELECT 1 FROM CoSysRegValues WHERE Name = @vs_Name)
    BEGIN
        UPDATE CoSysRegValues SET Type = @vs_Type, Value = @vs_Value WHERE Name = @vs_Name;
    END
    ELSE
    BEGIN
        INSERT INTO CoSysRegValues (Name, Type, Value) VALUES (@vs_Name, @vs_Type, @vs_Value);
    END
END;
GO
