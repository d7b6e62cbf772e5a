/*
 * Turns the ETables and EProperty values that queries are built from into physical table and
 * column names, using three static dictionaries filled once when the class is first used.
 * TableName and the one-argument ColumnName return null for any value that has no entry, and
 * callers must handle that null. The two-argument ColumnName first checks a per-table override and
 * falls back to the general column name. A column named differently on just one table therefore
 * needs only an override entry, not a change to the general map. After initialization the
 * dictionaries are only read.
 */
using System.Collections.Generic;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.QG
{
	/// <summary>
	/// Physical names of the tables and columns of ABCTYPESLib.ETables / EProperty: one entry per
	/// value (aliases share it). Table names come without the M&lt;id&gt;_ prefix, which QueryGen adds;
	/// the alias of a FROM sub-query maps to that alias; "no table" has no name.
	/// </summary>
	public static class SchemaMap
	{
		/// <summary>
		/// Every key must be a distinct enum value. The collection initializer calls Add, which
		/// throws on a duplicate key, and a throw during static initialization makes every later
		/// use of SchemaMap fail with a TypeInitializationException. So an alias of a value already
		/// listed must not get an entry of its own. Names may repeat across keys, as AccountCenter,
		/// Users and Model do here, so several enum values can resolve to the same table.
		/// </summary>
		private static readonly Dictionary<ETables, string> tables = new Dictionary<ETables, string>
		{
			{ ETables.ITEM, "AccountCenter" },
			{ ETables.TABLES_ACCOUNT, "AccountCenter" },
			{ ETables.ttCostElement, "CostElement" },
			{ ETables.etblDimMembers, "DimMember" },
			{ ETables.eTableDim, "Dimension" },
			{ ETables.eTableDimStruct, "DimLevel" },
			{ ETables.etDimView, "DimView" },
			{ ETables.etDimViewHierarchy, "DimViewHierarchy" },
			{ ETables.DIMENSIONVIEW, "DimensionView" },
			{ ETables.ITEMHIERARCHY, "ItemHierarchy" },
			{ ETables.ABC_DRIVERS, "Drivers" },
			{ ETables.eAttributeAssociation, "AttributeAssociation" },
			{ ETables.ePointEntity, "Attribute" },
			{ ETables.eNumericAttribute, "NumericAttribute" },
			{ ETables.eDimMemberAttributes, "DimMemberAttributes" },
			{ ETables.eTDQPeriod, "TDQPeriod" },
			{ ETables.QGMT_RE_CYCLE, "ReCycle" },
			{ ETables.Fact_ActivityDriver, "Fact_ActivityDriver" },
			{ ETables.tABCProperties, "Properties" },
			{ ETables.ePeriodScenarios, "PeriodScenario" },
			{ ETables.eTblPeriod, "Period" },
			{ ETables.eTablePeriodLevel, "PeriodLevel" },
			{ ETables.eScenario, "Scenario" },
			{ ETables.eScenarioLevel, "ScenarioLevel" },
			{ ETables.eTblModel, "ModelModule" },
			{ ETables.MTREPORT, "Report" },
			{ ETables.eCurrency, "CurrencyDefinition" },
			{ ETables.eCyRate, "CurrencyRate" },
			{ ETables.eCyRegimeItem, "CurrencyRegimeItem" },
			{ ETables.eTablePropertyColumnMap, "PropertyColumnMap" },
			{ ETables.ePropertyCategories, "PropertyCategory" },
			{ ETables.ePropertyCategory, "Property" },
			{ ETables.eProperty, "ItemProperty" },
			{ ETables.ePropertyCategoryProperty, "PropertyCategoryProperty" },
			{ ETables.TABLE_AutoBOMTemplate, "ModelLog" },
			{ ETables.clsWksHierarchy, "WksHierarchy" },
			{ ETables.clsModels, "WksModels" },
			{ ETables.clsWksFolderTypes, "WksFolderTypes" },
			{ ETables.clsLockedObjects, "LockedObjects" },
			{ ETables.clsAccessControl, "AccessControl" },
			{ ETables.clsUserData, "UserData" },
			{ ETables.eTableIndicator, "ModelIndicator" },
			{ ETables.eTableModel, "Model" },
			{ ETables.MODEL_PROPERTY, "MODEL_PROPERTY" },
			{ ETables.TABLE_AutoBOMTemplateLogger, "AdminLog" },
			{ ETables.eUser, "Users" },
			{ ETables.kADOrgRoleTable, "OrgRole" },
			{ ETables.kADOpRoleTable, "OpRole" },
			{ ETables.tABCAccesses, "ABCAccesses" },
			{ ETables.tABCAccessesOrgRole, "Users" },
			{ ETables.tABCModelAccesses, "ABCModelAccesses" },
			{ ETables.tABCModelProperties, "Model" },
			{ ETables.tABCModels, "ABCModels" },
			{ ETables.tABCUsers, "ABCUsers" },
			{ ETables.tABCOrgRole, "UserOrgRole" },
			{ ETables.NONE, "NONE" },
			{ ETables.CTables_DIM, "DIM" }
		};

		/// <summary>
		/// The same duplicate-key rule applies here as in the table dictionary. Several properties
		/// share one column name: MODEL_ID and pABCAccess both give ModelId, and pUserId and
		/// pPropertyId both give UserId. This works because a column name is resolved by property
		/// alone and the table in the query decides which column is meant. Entries built from
		/// eProperties constants use the numeric values set there. The last entry converts an
		/// eModelProperty value to EProperty, so it is keyed by that value's number and must not
		/// equal any other key.
		/// </summary>
		private static readonly Dictionary<EProperty, string> columns = new Dictionary<EProperty, string>
		{
			{ EProperty.ID, "Id" },
			{ EProperty.NAME, "Name" },
			{ EProperty.PARENT_ID, "ParentId" },
			{ EProperty.TYPE, "Type" },
			{ EProperty.REFNUM, "Refnum" },
			{ EProperty.PERIODID, "PeriodId" },
			{ EProperty.SCENARIOID, "ScenarioId" },
			{ EProperty.MODULEID, "ModuleId" },
			{ EProperty.MODEL_ID, "ModelId" },
			{ EProperty.DRIVERID, "DriverId" },
			{ EProperty.SOURCEID, "SourceId" },
			{ EProperty.brDestinationId, "DestinationId" },
			{ EProperty.DIMENSION_ID, "DimensionId" },
			{ EProperty.DIMVIEW_ID, "DimViewId" },
			{ EProperty.ITEM_ID, "ItemId" },
			{ EProperty.TERMINALDIMMEMBER_ID, "TerminalDimMemberId" },
			{ EProperty.SEQUENCENO, "SequenceNo" },
			{ EProperty.eLevelId, "LevelId" },
			{ EProperty.ISDEFAULT, "IsDefault" },
			{ EProperty.epIsLeaf, "IsLeaf" },
			{ EProperty.epIsSmartView, "IsSmartView" },
			{ EProperty.DRIVERSDESCRIPTION, "Description" },
			{ EProperty.DRIVERSIMPLEMENTATIONTYPE, "ImplementationType" },
			{ EProperty.DRIVERSQUANTITYTYPE, "QuantityType" },
			{ EProperty.DRIVERSUSEFIXEDQUANITTIES, "UseFixedQuantities" },
			{ EProperty.DRIVERSUSEVARIABLEQUANTITIES, "UseVariableQuantities" },
			{ EProperty.DRIVERSUSEWEIGHTEDQUANTITIES, "UseWeightedQuantities" },
			{ EProperty.DFRMLAFORMULA, "Formula" },
			{ EProperty.DRIVERSIDLEFLOWMETHOD, "IdleFlowMethod" },
			{ EProperty.DRIVERSFIXEDQTYOVERRIDE, "FixedDQOverride" },
			{ EProperty.DRIVERSVARIABLEQTYOVERRIDE, "VariableDQOverride" },
			{ EProperty.DRIVERSUSERENTEREDCOSTALLOCATION, "UserEnteredCostAllocation" },
			{ EProperty.PROP_MI_ALLOCATEDCOST, "AllocatedCost" },
			{ EProperty.PROP_MI_ALLOCATEDCOSTIN, "AllocatedCostIn" },
			{ EProperty.epItemFixedCost, "FixedCost" },
			{ EProperty.epItemVariableCost, "VariableCost" },
			{ EProperty.epItemFixedQty, "FixedQuantity" },
			{ EProperty.epItemVariableQty, "VariableQuantity" },
			{ EProperty.epItemFixedWeight, "FixedWeight" },
			{ EProperty.epItemVariableWeight, "VariableWeight" },
			{ EProperty.QUANTITYBASIC, "TotalDriverQuantityBasic" },
			{ EProperty.QUANTITYCALCULATED, "TotalDriverQuantityCalculated" },
			{ EProperty.USERTOTALDRIVERQUANTITY, "UserTotalDriverQuantity" },
			{ EProperty.USEROUTPUTQUANTITY, "UserOutputQuantity" },
			{ EProperty.eCustomType_1, "TotalDriverQuantity" },
			{ EProperty.AttributeAssociationProp_NumericValue, "NumericValue" },
			{ EProperty.AttributeAssociationProp_StringValue, "StringValue" },
			{ EProperty.AttributeAssociationProp_AttributeId, "AttributeId" },
			{ EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_TYPE, "ItemType" },
			{ EProperty.ABC_PROP_ITEM_ATTRIBUTE_AUTOGENFLAG, "AutoGenFlag" },
			{ EProperty.ABC_PROP_ITEM_ATTRIBUTE_COMMENT, "Comment" },
			{ EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_FITOPTIONS, "FitOptions" },
			{ EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_PROPSHARES, "PropShares" },
			{ EProperty.ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE, "EntityType" },
			{ EProperty.ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE, "ValueType" },
			{ EProperty.ABC_PROP_ATTRIBUTE_TYPE_CATEGORY, "Category" },
			{ EProperty.NumericAttribProp_Measure, "Measure" },
			{ EProperty.NumericAttribProp_DefaultValue, "DefaultValue" },
			{ EProperty.ePSType, "DataStatus" },
			{ EProperty.eBeginDate, "BeginDate" },
			{ EProperty.eEndDate, "EndDate" },
			{ EProperty.ePeriodTimeGroup, "PeriodTimeGroup" },
			{ EProperty.eModelName, "ModelName" },
			{ EProperty.eNTSid, "NTSid" },
			{ EProperty.ep_CurrencyRate_CurrencyFromCode, "CyFrom" },
			{ EProperty.ep_CurrencyRate_CurrencyToCode, "CyTo" },
			{ EProperty.eCyrID, "RegimeCurrCode" },
			{ EProperty.ePropDefaultModelId, "DefaultModelId" },
			{ EProperty.eProperty_IsEnabled, "IsEnabled" },
			{ EProperty.eProperty_IsPublic, "IsVisible" },
			{ EProperty.ePropertyCategory_Visibility, "IsPublic" },
			{ EProperty.eProperty_PropertyCategoryId, "PropertyId" },
			{ EProperty.ePropertyCategoryProperty_PropertyCategoryId, "PropertyCategoryId" },
			{ EProperty.ePropertyCategory_DisplayName, "DisplayName" },
			{ EProperty.ePropertyCategory_DisplayOrder, "DisplayOrder" },
			{ EProperty.eItemProperty_ItemTypeId, "ItemTypeId" },
			{ EProperty.PROP_TP_LogText, "LogText" },
			{ EProperty.ChildItemId, "ChildItemId" },
			{ EProperty.ParentItemId, "ParentItemId" },
			{ EProperty.eTDQPeriod_TDQId, "TDQId" },
			{ EProperty.eTDQPeriod_UnitId, "UnitId" },
			{ EProperty.AccountDriverId, "AccountDriverId" },
			{ EProperty.pABCAccess, "ModelId" },
			{ EProperty.pPropertyId, "UserId" },
			{ EProperty.pPropertyValueNum, "Name" },
			{ EProperty.pModelType, "AccessType" },
			{ EProperty.pUserId, "UserId" },
			{ EProperty.pOrgRoleId, "Id" },
			{ EProperty.pPropertyGroupID, "Type" },
			{ eProperties.clsWksHierarchy.OBJECT_ID, "ObjectId" },
			{ eProperties.clsWksHierarchy.OWNER_ID, "OwnerId" },
			{ eProperties.clsWksHierarchy.DEFINITION, "Definition" },
			{ eProperties.clsWksHierarchy.DATE_CREATED, "DateCreated" },
			{ eProperties.clsWksHierarchy.DATE_MODIFIED, "DateModified" },
			{ eProperties.clsModels.STORAGE, "Storage" },
			{ eProperties.clsLockedObjects.STATE, "State" },
			{ eProperties.clsLockedObjects.LOCKED_BY_USER_ID, "LockedByUserId" },
			{ eProperties.clsUserData.USER_DATA, "UserData" },
			{ eProperties.clsWksFolderTypes.FOLDER_NAME, "FolderName" },
			{ eProperties.clsWksFolderTypes.FOLDER_TYPES_ID, "FolderTypesId" },
			{ (EProperty)eModelProperty.INTVALUE, "IntValue" }
		};

		// Columns named otherwise on one table: the item tree of a dimension view has no Id, its ItemId is the item's id
		// (cDimViewHierarchy reads it as epItemId, an alias of ID).
		private static readonly Dictionary<KeyValuePair<ETables, EProperty>, string> tableColumns = new Dictionary<KeyValuePair<ETables, EProperty>, string>
		{
			{ new KeyValuePair<ETables, EProperty>(ETables.etDimViewHierarchy, EProperty.ID), "ItemId" }
		};

		/// <summary>Physical table name without the model prefix, or null for "no table".</summary>
		public static string TableName(ETables table)
		{
			// TryGetValue needs this out variable and leaves it null when the key is missing, so
			// the lookup never throws KeyNotFoundException.
			string name;
			// For example, eTableDim gives Dimension and tABCAccessesOrgRole gives Users. Any
			// value not listed gives null, which the caller receives instead of an exception.
			return tables.TryGetValue(table, out name) ? name : null;
		}

		/// <summary>Physical column name, or null for a value that names no column.</summary>
		public static string ColumnName(EProperty property)
		{
			// This is only the general name, with no table known. A property that has a per-table
			// override still gets its general name here. For instance, ID gives Id even for the
			// dimension view hierarchy, so code that knows the table should call the two-argument
			// overload.
			string name;
			// A property with no entry, including any cast value missing from the dictionary,
			// gives null rather than throwing.
			return columns.TryGetValue(property, out name) ? name : null;
		}

		/// <summary>Physical name of the column on that table.</summary>
		public static string ColumnName(ETables table, EProperty property)
		{
			// The pair key matches only when both the table and the property are equal, so an
			// override never spreads to other tables that use the same property.
			string name;
			// For example, (etDimViewHierarchy, ID) hits the override and gives ItemId, while
			// (eTableDim, ID) misses it and falls back to the general entry, Id. A property with
			// neither an override nor a general entry gives null.
			return tableColumns.TryGetValue(new KeyValuePair<ETables, EProperty>(table, property), out name) ? name : ColumnName(property);
		}
	}
}
