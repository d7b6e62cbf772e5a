namespace ABCTYPESLib
{
	/// <summary>
	/// The tables the query generator names. The files spell one table in several ways: each
	/// spelling is an alias of the table's value. 0 is "no table" (default(ETables)). The
	/// physical names are in garretra.abcm.Datatier.QG.SchemaMap.
	/// </summary>
	public enum ETables
	{
		// no table
		eNone = 0,
		tNone = eNone,
		TABLES_NONE = eNone,
		ttNil = eNone,
		NULL = eNone,
		CTables_Undefined = eNone,
		eNIL = eNone,
		None = eNone,
		eTableDefault = eNone,
		eTbl_Unknown = eNone,
		eUnknown = eNone,
		MTDATAMODELSPEC = eNone,
		clsObjects = eNone,
		ModelObject = eNone,
		// AccountCenter
		ITEM = 1,
		CTables_ITEM = ITEM,
		eAccount = ITEM,
		DRIVERS = ITEM,
		TABLES_DRIVER = ITEM,
		eTbl_HRGDriverAssignmentDetail = ITEM,
		HDim_Account = ITEM,
		Fact_Account = ITEM,
		eModelCdf = ITEM,
		eModelCaf = ITEM,
		eModelStageBasicData = ITEM,
		etblCube1 = ITEM,
		eTableBasicProps = ITEM,
		etDataType = ITEM,
		QGMT_ALLOCATIONS = ITEM,
		BTTier8OutputCostObject1 = ITEM,
		ttCostElementToDriver = ITEM,
		ABC_ASSIGNMENTS = ITEM,
		// AccountCenter (a second reference, beside TABLES_DRIVER in one FROM)
		TABLES_ACCOUNT = 2,
		// CostElement
		ttCostElement = 3,
		eModelCef = ttCostElement,
		eTbl_AllocationRule = ttCostElement,
		DRIVERPVT = ttCostElement,
		TABLES_MAPPING = ttCostElement,
		BTTier8OutputCostObject2 = ttCostElement,
		QGMT_EXPENSES = ttCostElement,
		// DimMember
		etblDimMembers = 4,
		etDimMember = etblDimMembers,
		ABC_TAB_DIMENSION_MEMBER = etblDimMembers,
		CTables_DIMMEMBER = etblDimMembers,
		eDimension = etblDimMembers,
		eModelStageDimensionItems = etblDimMembers,
		eDimAttributeMembers = etblDimMembers,
		eTableUnit = etblDimMembers,
		// Dimension
		eTableDim = 5,
		ABC_TAB_DIMENSION_TYPE = eTableDim,
		eDimAttributeProps = eTableDim,
		DIMVIEWORDER = eTableDim,
		// DimLevel
		eTableDimStruct = 6,
		// DimView
		etDimView = 7,
		DIMVIEW = etDimView,
		eModelStageDimViews = etDimView,
		AccountDimension = etDimView, // the views of a module (OnAccountDelete)
		// DimViewHierarchy
		etDimViewHierarchy = 8,
		DIMVIEWHIERARCHY = etDimViewHierarchy,
		CTables_DIMVIEWITEM = etDimViewHierarchy,
		eModelStageDimViewColumns = etDimViewHierarchy,
		TABLES_HIERARCHY = etDimViewHierarchy,
		etDimViewHierarchyRef = etDimViewHierarchy,
		// DimensionView
		DIMENSIONVIEW = 9,
		eModelStageDimViewItems = DIMENSIONVIEW,
		// ItemHierarchy
		ITEMHIERARCHY = 10,
		// Drivers
		ABC_DRIVERS = 33,
		AbcDriversTable = ABC_DRIVERS,
		eTableDrivers = ABC_DRIVERS,
		Model_DriverDefinition = ABC_DRIVERS,
		ttDriver = ABC_DRIVERS,
		QGMT_DRIVERS = ABC_DRIVERS,
		AbcCommonColTable = ABC_DRIVERS,
		// AttributeAssociation
		eAttributeAssociation = 11,
		ABC_TAB_ITEM_ATTRIBUTE = eAttributeAssociation,
		// Attribute
		ePointEntity = 12,
		ABC_TAB_ATTRIBUTE_TYPE = ePointEntity,
		// NumericAttribute
		eNumericAttribute = 13,
		ABC_TAB_PERIODIC_ATTRIBUTE = eNumericAttribute,
		eAttribute = eNumericAttribute,
		// DimMemberAttributes
		eDimMemberAttributes = 14,
		ABC_TAB_DIMENSION_ATTRIBUTE = eDimMemberAttributes,
		eDimAttribute = eDimMemberAttributes,
		// TDQPeriod
		eTDQPeriod = 15,
		// ReCycle
		QGMT_RE_CYCLE = 16,
		// Fact_ActivityDriver
		Fact_ActivityDriver = 17,
		// Properties
		tABCProperties = 18,
		// PeriodScenario
		ePeriodScenarios = 19,
		MTPERIODSCENARIO = ePeriodScenarios,
		QGMT_PERIOD = ePeriodScenarios,
		eModelsOverview = ePeriodScenarios,
		TABLES_DIMVIEW = ePeriodScenarios,
		// Period
		eTblPeriod = 20,
		ePeriod = eTblPeriod,
		// PeriodLevel
		eTablePeriodLevel = 21,
		// Scenario
		eScenario = 22,
		// ScenarioLevel
		eScenarioLevel = 23,
		// ModelModule
		eTblModel = 24,
		// Report
		MTREPORT = 25,
		// CurrencyDefinition
		eCurrency = 26,
		ett_CurrencyDefinition = eCurrency,
		// CurrencyRate
		eCyRate = 27,
		ett_CurrencyRate = eCyRate,
		// CurrencyRegimeItem
		eCyRegimeItem = 28,
		// PropertyColumnMap
		eTablePropertyColumnMap = 29,
		// PropertyCategory
		ePropertyCategories = 30,
		// Property
		ePropertyCategory = 31,
		// ItemProperty
		eProperty = 32,
		// PropertyCategoryProperty
		ePropertyCategoryProperty = 34,
		// ModelLog
		TABLE_AutoBOMTemplate = 35,
		// WksHierarchy
		clsWksHierarchy = 36,
		// WksModels
		clsModels = 37,
		eTableOutput = clsModels,
		// WksFolderTypes
		clsWksFolderTypes = 38,
		// LockedObjects
		clsLockedObjects = 39,
		// AccessControl
		clsAccessControl = 40,
		// UserData
		clsUserData = 41,
		// ModelIndicator
		eTableIndicator = 42,
		// Model
		eTableModel = 43,
		CTables_MODELOPTION = eTableModel,
		clsModelObjects = eTableModel,
		// MODEL_PROPERTY
		MODEL_PROPERTY = 44,
		// AdminLog
		TABLE_AutoBOMTemplateLogger = 45,
		// Users
		eUser = 46,
		tABCUsers = eUser,
		// OrgRole
		kADOrgRoleTable = 47,
		tABCOrgRole = kADOrgRoleTable,
		// OpRole
		kADOpRoleTable = 48,
		// Accesses
		tABCAccesses = 49,
		// AccessesOrgRole
		tABCAccessesOrgRole = 50,
		// ModelAccesses
		tABCModelAccesses = 51,
		// ModelProperties
		tABCModelProperties = 52,
		// Models
		tABCModels = 53,
		// alias of a FROM sub-query ("NONE")
		NONE = 54,
		eTbl_NONE = NONE,
		eTableInvalid = NONE,
		// alias of a FROM sub-query ("DIM")
		CTables_DIM = 55,
		scAliasTables = CTables_DIM
	}
}
