-- Model database: shared (unprefixed) tables, used with the model connection
-- (QueryExecutor.Run*(..., true, ...)) and behind the MT_*, WS_* and SM_* procedures.

-- periods and scenarios are global; a model uses them through PeriodScenario
CREATE TABLE PeriodLevel (
	LevelId int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL
);

CREATE TABLE Period (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL,
	Refnum varchar(255) NULL,
	ParentId int NULL,
	LevelId int NULL,
	BeginDate datetime NULL,
	EndDate datetime NULL,
	PeriodId int NULL,
	PeriodTimeGroup int NULL,
	Description varchar(1024) NULL
);

CREATE TABLE ScenarioLevel (
	LevelId int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL
);

CREATE TABLE Scenario (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL,
	RefNum varchar(255) NULL,
	ParentId int NULL,
	LevelId int NULL,
	Description varchar(1024) NULL
);

-- the period/scenario pairs of each model (M<id>_PeriodScenario_Add/_Delete, cPeriodScenario(Update));
-- the template gives each model a view M<id>_PeriodScenario of its rows
CREATE TABLE PeriodScenario (
	ModelId int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	DataStatus int NULL,
	ViewerAccess int NULL,
	CalcStatus int NULL,
	LockStatus int NOT NULL DEFAULT 0,
	Note varchar(1024) NULL,
	PRIMARY KEY (ModelId, PeriodId, ScenarioId)
);

-- default output quantity per model (cModels.UpdateDefaultQuantity)
CREATE TABLE ModelIndicator (
	ModelId int NOT NULL PRIMARY KEY,
	DefaultoutputQty double NULL
);

-- report templates (Reports)
CREATE TABLE Report (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL,
	Description varchar(1024) NULL,
	ReportFileName varchar(1024) NULL,
	ReportFileNameClient varchar(1024) NULL,
	IsSystem int NOT NULL DEFAULT 0,
	Owner varchar(255) NULL
);

-- currencies (Currency, CurrencyUpdate, MT_CurrencyDefinition_Add, MT_CurrencyRate_Add)
CREATE TABLE CurrencyDefinition (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NOT NULL,
	FullName varchar(255) NULL,
	Code varchar(16) NULL,
	ISONumber int NULL,
	SymbolString varchar(16) NULL,
	SubUnits double NULL,
	SubCurrencyName varchar(255) NULL,
	StartDate datetime NULL,
	EndDate datetime NULL,
	IsOfficialRegimeCurrency int NOT NULL DEFAULT 0
);

CREATE TABLE CurrencyRate (
	CyFrom varchar(16) NOT NULL,
	CyTo varchar(16) NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	Origin smallint NULL,
	Rate double NULL,
	PRIMARY KEY (CyFrom, CyTo, PeriodId, ScenarioId)
);

CREATE TABLE CurrencyRegimeItem (
	RegimeCurrCode varchar(16) NOT NULL,
	MemberCurrCode varchar(16) NOT NULL,
	StartDate datetime NULL,
	EndDate datetime NULL,
	Rate double NULL
);

-- property metadata: the column behind each EProperty id (cPropertyDefinition)
CREATE TABLE PropertyColumnMap (
	Id int NOT NULL PRIMARY KEY,
	ColumnName varchar(128) NOT NULL,
	DataType int NOT NULL
);

-- property categories, definitions and their links to item types (Property)
CREATE TABLE PropertyCategory (
	Id int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	Description varchar(1024) NULL,
	DisplayOrder int NULL
);

CREATE TABLE Property (
	Id int NOT NULL PRIMARY KEY,
	DataType int NULL,
	DisplayName varchar(255) NULL,
	CompactDisplayName varchar(255) NULL,
	APIName varchar(255) NULL,
	ColumnName varchar(128) NULL,
	OrosEquivalent varchar(255) NULL,
	IsViewOnly int NOT NULL DEFAULT 0,
	IsLookup int NOT NULL DEFAULT 0,
	Description varchar(1024) NULL,
	DefaultColumnType int NULL,
	IsPublic int NOT NULL DEFAULT 0
);

CREATE TABLE ItemProperty (
	ItemTypeId int NOT NULL,
	PropertyId int NOT NULL,
	PropertyCategoryId int NULL,
	IsVisible int NOT NULL DEFAULT 0,
	IsSettable int NOT NULL DEFAULT 0,
	IsPeriodic int NOT NULL DEFAULT 0,
	IsEnabled int NOT NULL DEFAULT 0,
	PRIMARY KEY (ItemTypeId, PropertyId)
);

CREATE TABLE PropertyCategoryProperty (
	PropertyCategoryId int NOT NULL,
	PropertyId int NOT NULL,
	PRIMARY KEY (PropertyCategoryId, PropertyId)
);

-- model log (cLogInfo, MT_MODELLOG_ITEM_ADD / MT_ModelLog_Item_Delete)
CREATE TABLE ModelLog (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	UserName varchar(255) NULL,
	ModelId int NULL,
	EntryType int NULL,
	EntryTime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
	LogText text NULL,
	OperationId varchar(255) NULL,
	OperationType int NULL
);

-- workspace (Workspace, WS_* procedures)
CREATE TABLE WksHierarchy (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Name varchar(255) NULL,
	OwnerId int NULL,
	ObjectId int NULL,
	ParentId int NULL,
	Type int NULL,
	DateCreated datetime NULL,
	DateModified datetime NULL
);

-- the object behind a workspace node (WksHierarchy.ObjectId): type, definition and storage; for a
-- model, DefaultModelId is the model id (Workspace, cModels.GetModelInfo / UpdateModelInfo)
CREATE TABLE WksModels (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	DefaultModelId int NULL,
	Type int NULL,
	Name varchar(255) NULL,
	Description varchar(1024) NULL,
	Definition text NULL,
	Storage text NULL
);

CREATE TABLE WksFolderTypes (
	FolderTypesId int NOT NULL PRIMARY KEY,
	FolderName varchar(255) NULL
);

CREATE TABLE LockedObjects (
	ObjectId int NOT NULL,
	LockedByUserId int NOT NULL,
	State text NULL,
	PRIMARY KEY (ObjectId, LockedByUserId)
);

CREATE TABLE AccessControl (
	ObjectId int NOT NULL,
	OrgRoleId int NOT NULL,
	AccessType int NULL,
	PRIMARY KEY (ObjectId, OrgRoleId)
);

CREATE TABLE UserData (
	UserId int NOT NULL PRIMARY KEY,
	UserData text NULL
);

-- schema version (SM_CurrentVersion_Get with the model connection)
CREATE TABLE DbVersion (
	Version varchar(32) NOT NULL,
	InstallDate datetime NOT NULL DEFAULT CURRENT_TIMESTAMP
);
INSERT INTO DbVersion (Version) VALUES ('6.3.1.0');
