-- Per-model tables, run by QueryExecutor.CreateModelInModelDatabase: {id} is replaced by the
-- model id and statements are separated by lines holding only GO.
-- The dimension coordinate columns Dim<dimensionId> (int NULL) are added to M{id}_AccountCenter
-- and M{id}_DimMemberAttributes when a dimension is created.

-- accounts/centers (items), one row per item and period/scenario; M{id}_Account_Add leaves the cost sums
-- at 0, which entered costs and assignments add to
CREATE TABLE M{id}_AccountCenter (
	Id int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	ModuleId int NULL,
	Type int NULL,
	Name varchar(255) NULL,
	Refnum varchar(255) NULL,
	DriverId int NULL,
	TotalDriverQuantity double NULL,
	TotalDriverQuantityBasic double NULL,
	TotalDriverQuantityCalculated double NULL,
	UserTotalDriverQuantity double NULL,
	UserOutputQuantity double NULL,
	AllocatedCost double NULL,
	AllocatedCostIn double NULL,
	CostPrimaryEntered double NULL DEFAULT 0,
	CostPrimaryAssigned double NULL DEFAULT 0,
	CostPrimaryBOC double NULL DEFAULT 0,
	CostReceivedBOC double NULL DEFAULT 0,
	CostReceivedAssigned double NULL DEFAULT 0,
	CostGivenBOC double NULL DEFAULT 0,
	UnitCostEntered double NULL,
	PRIMARY KEY (Id, PeriodId, ScenarioId)
)
GO
-- entered costs and assignments (flows from SourceId to DestinationId)
CREATE TABLE M{id}_CostElement (
	Id int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	ModuleId int NULL,
	Type int NULL,
	SourceId int NULL,
	DestinationId int NULL,
	Name varchar(255) NULL,
	Refnum varchar(255) NULL,
	FixedCost double NULL,
	VariableCost double NULL,
	AllocatedCost double NULL,
	FixedQuantity double NULL,
	VariableQuantity double NULL,
	QuantityBasic double NULL,
	QuantityCalculated double NULL,
	FixedWeight double NULL,
	VariableWeight double NULL,
	UserIdleQuantity double NULL,
	AssignedIdleQuantity double NULL,
	PRIMARY KEY (Id, PeriodId, ScenarioId)
)
GO
-- driver definitions and driver centers; rows 1-4 are added by cModels.AddDefaultDrivers. The Add*
-- methods write only some columns: ParentId defaults to 0 (the root), Type to EItemType.Driver (driver
-- centers give theirs), a center's ImplementationType/QuantityType to 0 (no driver), the flags read back
-- as numbers to 0
CREATE TABLE M{id}_Drivers (
	Id int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	ParentId int NULL DEFAULT 0,
	Type int NULL DEFAULT 7,
	Description varchar(1024) NULL,
	ImplementationType int NULL DEFAULT 0,
	QuantityType int NULL DEFAULT 0,
	Formula text NULL,
	UseFixedQuantities int NULL DEFAULT 0,
	UseVariableQuantities int NULL DEFAULT 0,
	UseWeightedQuantities int NULL DEFAULT 0,
	IdleFlowMethod int NULL DEFAULT 0,
	SequenceNo int NULL,
	FixedDQOverride int NULL DEFAULT 0,
	VariableDQOverride int NULL DEFAULT 0,
	UserEnteredCostAllocation int NULL DEFAULT 0
)
GO
CREATE TABLE M{id}_Dimension (
	Id int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	RefNum varchar(255) NULL,
	Icon int NULL,
	Description varchar(1024) NULL
)
GO
CREATE TABLE M{id}_DimLevel (
	DimensionId int NOT NULL,
	LevelId int NOT NULL,
	Name varchar(255) NULL,
	PRIMARY KEY (DimensionId, LevelId)
)
GO
CREATE TABLE M{id}_DimMember (
	Id int NOT NULL PRIMARY KEY,
	DimensionId int NULL,
	ParentId int NULL,
	LevelId int NULL,
	Name varchar(255) NULL,
	Refnum varchar(255) NULL
)
GO
CREATE TABLE M{id}_DimView (
	Id int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	IsSmartView int NOT NULL DEFAULT 0,
	ModuleId int NULL,
	IsDefault int NOT NULL DEFAULT 0
)
GO
-- the dimensions of a dimension view, in order
CREATE TABLE M{id}_DimensionView (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	DimViewId int NOT NULL,
	DimensionId int NOT NULL,
	SequenceNo int NULL
)
GO
-- the item tree of a dimension view (SchemaMap names its ItemId for EProperty.epItemId too)
CREATE TABLE M{id}_DimViewHierarchy (
	DimViewId int NOT NULL,
	ItemId int NOT NULL,
	ParentId int NULL,
	TerminalDimMemberId int NULL,
	IsLeaf int NOT NULL DEFAULT 0,
	Refnum varchar(255) NULL,
	Name varchar(255) NULL,
	PRIMARY KEY (DimViewId, ItemId)
)
GO
-- parent/child links of items: those of the dimension views (cAccountCenterUpdate.DeleteAccount)
CREATE VIEW M{id}_ItemHierarchy AS SELECT ParentId AS ParentItemId, ItemId AS ChildItemId FROM M{id}_DimViewHierarchy
GO
-- attributes, attribute centers and their definitions (cAttributeUpdate, cAttribute)
CREATE TABLE M{id}_Attribute (
	Id int NOT NULL PRIMARY KEY,
	Type int NULL,
	ParentId int NULL,
	RefNum varchar(255) NULL,
	Name varchar(255) NULL,
	Measure varchar(255) NULL,
	EntityType int NULL,
	ValueType int NULL,
	Category int NULL
)
GO
-- attribute values of items per period/scenario
CREATE TABLE M{id}_AttributeAssociation (
	Id int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	ItemId int NULL,
	ItemType int NULL,
	AttributeId int NULL,
	AttributeType int NULL,
	StringValue varchar(1024) NULL,
	NumericValue double NULL,
	AutoGenFlag int NOT NULL DEFAULT 0,
	Comment varchar(1024) NULL,
	PRIMARY KEY (Id, PeriodId, ScenarioId)
)
GO
-- periodic numeric attributes
CREATE TABLE M{id}_NumericAttribute (
	Id int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	DefaultValue varchar(255) NULL,
	Formula text NULL,
	FitOptions int NULL,
	PropShares varchar(1024) NULL,
	PRIMARY KEY (Id, PeriodId, ScenarioId)
)
GO
-- dimension-attribute values of items per period/scenario (Dim<n> columns hold the members)
CREATE TABLE M{id}_DimMemberAttributes (
	Id int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	AttributeId int NULL,
	DriverId int NULL,
	AutoGenFlag int NOT NULL DEFAULT 0,
	PRIMARY KEY (Id, PeriodId, ScenarioId)
)
GO
-- id counters (cTakeANumberUpdate); "ItemId" is the default group, its numbers follow the default drivers 1-4
CREATE TABLE M{id}_Properties (
	PropertyGroupName varchar(255) NOT NULL PRIMARY KEY,
	NextNumber int NOT NULL DEFAULT 1
)
GO
INSERT INTO M{id}_Properties (PropertyGroupName, NextNumber) VALUES ('ItemId', 5)
GO
-- total driver quantities per period (BusTierHelpers.OnAssignment)
CREATE TABLE M{id}_TDQPeriod (
	TDQId int NOT NULL,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL,
	UnitId int NOT NULL,
	FixedQuantity double NULL,
	VariableQuantity double NULL,
	QuantityBasic double NULL,
	QuantityCalculated double NULL,
	FixedWeight double NULL,
	VariableWeight double NULL,
	PRIMARY KEY (TDQId, PeriodId, ScenarioId, UnitId)
)
GO
-- reciprocal cycles found by the calculation (cModelSummary)
CREATE TABLE M{id}_ReCycle (
	Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	PeriodId int NOT NULL,
	ScenarioId int NOT NULL
)
GO
-- activity drivers of accounts per dimension view (BusTierHelpers.OnAccountDelete)
CREATE TABLE M{id}_Fact_ActivityDriver (
	DimViewId int NOT NULL,
	AccountDriverId int NOT NULL,
	PRIMARY KEY (DimViewId, AccountDriverId)
)
GO
-- the model's modules (cModelModule.GetModules)
CREATE TABLE M{id}_ModelModule (
	Id int NOT NULL PRIMARY KEY,
	Name varchar(255) NULL,
	ModelName varchar(255) NULL
)
GO
-- this model's rows of the shared PeriodScenario (QueryGen names it M<id>_PeriodScenario when the
-- caller passes the model id, as cModelSummary does)
CREATE VIEW M{id}_PeriodScenario AS SELECT * FROM PeriodScenario WHERE ModelId = {id}
