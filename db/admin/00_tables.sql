-- Admin database: tables the data tier reads and writes with the admin connection
-- (QueryExecutor.Run*(..., false, ...)) and the tables behind the AD_* procedures.

-- model databases known to the admin database (cDDLQueries: SELECT NAME FROM MODELDATABASE)
CREATE TABLE ModelDatabase (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL
);

-- default model database (cDataSource.GetDefaultModelDatabase / GetDefaultModelDbName)
CREATE TABLE MODEL_PROPERTY (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NULL,
	IntValue int NULL,
	IsDefault int NULL
);

-- model catalog (cModels, AD_Model_Add / AD_Model_Delete); Options holds the ModelOptions XML
CREATE TABLE Model (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Guid varchar(38) NULL,
	Name varchar(255) NOT NULL,
	Description varchar(1024) NULL,
	DatabaseId int NULL,
	Type int NULL,
	Options text NULL
);

CREATE TABLE Users (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	NTSid varchar(255) NOT NULL,
	Name varchar(255) NULL,
	DefaultModelId int NULL,
	OrgRoleId int NULL,
	IsAdmin int NOT NULL DEFAULT 0
);

-- organization roles; the columns after Name are the ones cModelManager joins on
CREATE TABLE OrgRole (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL,
	OrgRoleId int NULL,
	UserId int NULL,
	PropertyId int NULL,
	PropertyValueNum int NULL
);

CREATE TABLE OpRole (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL
);

CREATE TABLE UserOrgRole (
	UserId int NOT NULL,
	OrgRoleId int NOT NULL,
	PRIMARY KEY (UserId, OrgRoleId)
);

CREATE TABLE UserOpRole (
	UserId int NOT NULL,
	OpRoleId int NOT NULL,
	PRIMARY KEY (UserId, OpRoleId)
);

-- rights (AccessType) of an organization role on a model (AD_ModelOrgRoleRights_*, AD_Rights*_Get,
-- cModelManager.GetRightsForModelsByUser)
CREATE TABLE Accesses (
	ModelId int NOT NULL,
	OrganizationRoleId int NOT NULL,
	AccessType int NOT NULL DEFAULT 0,
	PRIMARY KEY (ModelId, OrganizationRoleId)
);

-- the other tables of cModelManager's rights queries, with the columns they name
CREATE TABLE AccessesOrgRole (
	OrgRoleId int NOT NULL PRIMARY KEY
);

CREATE TABLE ModelAccesses (
	ABCAccess int NOT NULL,
	UserId int NOT NULL,
	ModelType int NULL,
	PRIMARY KEY (ABCAccess, UserId)
);

CREATE TABLE ModelProperties (
	OrgRoleId int NOT NULL,
	PropertyGroupID int NOT NULL,
	PropertyValueNum int NULL,
	PRIMARY KEY (OrgRoleId, PropertyGroupID)
);

CREATE TABLE Models (
	ModelId int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	FolderType int NULL,
	PropertyId int NULL,
	PropertyValueNum int NULL
);

-- licences granted to a user, per product (AD_UserLicense_Get, AD_UserLicenseByProduct_Get)
CREATE TABLE UserLicense (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	UserId int NOT NULL,
	ProductGUID varchar(38) NOT NULL
);

-- admin log (cLogInfo.WriteAdminLog / GetLogInfoFromAdminDB / GetAdminLogText)
CREATE TABLE AdminLog (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	UserName varchar(255) NULL,
	EntryType int NULL,
	EntryTime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
	LogText text NULL,
	OperationId varchar(255) NULL,
	OperationType int NULL
);

-- schema version (SM_CurrentVersion_Get with the admin connection)
CREATE TABLE DbVersion (
	Version varchar(32) NOT NULL,
	InstallDate datetime NOT NULL DEFAULT CURRENT_TIMESTAMP
);
INSERT INTO DbVersion (Version) VALUES ('6.3.1.0');
