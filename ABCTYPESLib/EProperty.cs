/*
 * Gives each column a property can name one integer id: the first member of each group sets the
 * value and every later spelling is declared from it, so all spellings of one column compare
 * equal. Groups run from 1 to 90 in order, then 101 and 102; no member has a value from 91 to 100.
 * Because aliases share a value, ToString or Enum.GetName on such a value returns one of its names
 * with no promise which, and a switch cannot list two spellings of one group as separate cases. A
 * name belongs to a column by its value, not its wording, so check the group a name sits in before
 * using it.
 */
namespace ABCTYPESLib
{
	/// <summary>
	/// Property ids. One value per physical column: the spellings the files use for that column
	/// are aliases of it. The same ids are carried by the property column map and by the XML
	/// property lists. The column names are in garretra.abcm.Datatier.QG.SchemaMap.
	/// </summary>
	public enum EProperty
	{
		// Id
		ID = 1,
		/// <summary>
		/// Id differs from ID only in case; C# keeps both names apart, and here both are 1.
		/// </summary>
		Id = ID,
		ePropertyCategory_Id = ID,
		eId = ID,
		epId = ID,
		CProp_Id = ID,
		ePropId = ID,
		eIndexID = ID,
		eCommonID = ID,
		epIdProperty = ID,
		epItemId = ID,
		/// <summary>
		/// ItemId is 1, the Id column, while ITEM_ID and CProp_ItemId are 15; the two names reach
		/// different columns.
		/// </summary>
		ItemId = ID,
		PointEntityProp_ID = ID,
		ABC_PROP_ATTRIBUTE_TYPE_ID = ID,
		ABC_PROP_DIMENSION_MEMBER_ID = ID,
		ABC_PROP_DIMENSION_TYPE_ID = ID,
		ABC_PROP_DIMENSION_ATTRIBUTE_DIMMEMBER_ID = ID,
		ABC_PROP_PERIODIC_ATTRIBUTE_ATTRIBUTE_ID = ID,
		eAttributeId = ID,
		eAccount_Id = ID,
		ACCOUNTID = ID,
		PROP_MI_ACCOUNTID = ID,
		brId = ID,
		eModelApptId = ID,
		epnUserID = ID,
		AbcCommonColAutoId = ID,
		ep_CurrencyDefinition_DefinitionId = ID,
		BTTier8Id = ID,
		BTTier8Output_Id = ID,
		REPORT_ID = ID,
		kADOrgRoleID = ID,
		/// <summary>
		/// Each alias refers to ID rather than repeating 1, so renumbering ID moves the whole group
		/// with it.
		/// </summary>
		DRIVERSDRRELDRIVERTYPEID = ID,
		// Name
		NAME = 2,
		eName = NAME,
		epName = NAME,
		ePropName = NAME,
		ePeriodName = NAME,
		ItemName = NAME,
		epItemName = NAME,
		PointEntityProp_Name = NAME,
		ABC_PROP_ATTRIBUTE_TYPE_NAME = NAME,
		ABC_PROP_DIMENSION_MEMBER_NAME = NAME,
		/// <summary>
		/// AbcCommonColName is 2 (Name), while AbcNameColumn in the ParentId group is 3.
		/// </summary>
		AbcCommonColName = NAME,
		/// <summary>
		/// AbcArchTreeKeyCol is 2 (Name); AbcArchTreeParentIdCol sits in the Type group as 4.
		/// </summary>
		AbcArchTreeKeyCol = NAME,
		epViewName = NAME,
		ePropertyCategory_Name = NAME,
		REPORT_NAME = NAME,
		kADOrgRoleName = NAME,
		// ParentId
		PARENT_ID = 3,
		eParentId = PARENT_ID,
		epParentId = PARENT_ID,
		ePropParentId = PARENT_ID,
		CProp_ParentId = PARENT_ID,
		DRIVERSPARENTID = PARENT_ID,
		PointEntityProp_ParentID = PARENT_ID,
		/// <summary>
		/// AbcNameColumn takes PARENT_ID's value 3, so it names the ParentId column, not the Name
		/// column.
		/// </summary>
		AbcNameColumn = PARENT_ID,
		PROP_MI_PARENTID = PARENT_ID,
		/// <summary>
		/// Both ISSYSTEM spellings here equal PARENT_ID, so they resolve to the ParentId column
		/// (3).
		/// </summary>
		ABC_PROP_ATTRIBUTE_TYPE_ISSYSTEM = PARENT_ID,
		ABC_PROP_DIMENSION_TYPE_ISSYSTEM = PARENT_ID,
		// Type
		TYPE = 4,
		CProp_Type = TYPE,
		DRIVERSTYPE = TYPE,
		ePropType = TYPE,
		epItemType = TYPE,
		ItemType = TYPE,
		PointEntityProp_Type = TYPE,
		ABC_PROP_ATTRIBUTE_TYPE_ABCID = TYPE,
		AbcArchTreeParentIdCol = TYPE,
		// Refnum
		REFNUM = 5,
		epRefnum = REFNUM,
		ePeriodReference = REFNUM,
		epItemReference = REFNUM,
		ItemRefnum = REFNUM,
		PointEntityProp_RefNum = REFNUM,
		ABC_PROP_ATTRIBUTE_TYPE_REFNUM = REFNUM,
		/// <summary>
		/// ePropColumnId is REFNUM, 5: it names the Refnum column.
		/// </summary>
		ePropColumnId = REFNUM,
		// PeriodId
		PERIODID = 6,
		PERIOD_ID = PERIODID,
		ePeriodId = PERIODID,
		epPeriodId = PERIODID,
		brPeriodId = PERIODID,
		Period = PERIODID,
		ItemPeriodId = PERIODID,
		epItemPeriodId = PERIODID,
		PROP_MI_PERIODID = PERIODID,
		AttributeAssociationProp_PeriodId = PERIODID,
		ABC_PROP_ITEM_ATTRIBUTE_TIME_ID = PERIODID,
		ABC_PROP_PERIODIC_ATTRIBUTE_TIME_ID = PERIODID,
		ABC_PROP_DIMENSION_ATTRIBUTE_PERIOD_ID = PERIODID,
		BTTier8Output_PeriodId = PERIODID,
		BTTier8OutputCOE_PeriodId = PERIODID,
		eTDQPeriod_PeriodId = PERIODID,
		ep_CurrencyRate_PeriodId = PERIODID,
		PERIODDEFINITION_ID = PERIODID,
		/// <summary>
		/// eModelId is 6, the PeriodId column, while MODEL_ID and ePropModelId are 9.
		/// </summary>
		eModelId = PERIODID,
		ePeriodModelApptId = PERIODID,
		OORecordIndicator = PERIODID,
		ePropHasCalculations = PERIODID,
		// ScenarioId
		SCENARIOID = 7,
		SCENARIO_ID = SCENARIOID,
		eScenarioId = SCENARIOID,
		epScenarioId = SCENARIOID,
		brScenarioId = SCENARIOID,
		Scenario = SCENARIOID,
		ItemScenarioId = SCENARIOID,
		epItemScenarioId = SCENARIOID,
		PROP_MI_SCENARIOID = SCENARIOID,
		AttributeAssociationProp_ScenarioId = SCENARIOID,
		ABC_PROP_ITEM_ATTRIBUTE_SCENARIO_ID = SCENARIOID,
		ABC_PROP_PERIODIC_ATTRIBUTE_SCENARIO_ID = SCENARIOID,
		ABC_PROP_DIMENSION_ATTRIBUTE_SCENARIO_ID = SCENARIOID,
		BTTier8Output_ScenarioId = SCENARIOID,
		BTTier8OutputCOE_ScenarioId = SCENARIOID,
		eTDQPeriod_ScenarioId = SCENARIOID,
		ep_CurrencyRate_ScenarioId = SCENARIOID,
		SCENARIODEFINITION_ID = SCENARIOID,
		/// <summary>
		/// ePoolId is 7 and resolves to the ScenarioId column.
		/// </summary>
		ePoolId = SCENARIOID,
		eScenarioModelApptId = SCENARIOID,
		ResourceLevel = SCENARIOID,
		ePropHasBeenCalculated = SCENARIOID,
		// ModuleId
		MODULEID = 8,
		MODULE_ID = MODULEID,
		ModuleId = MODULEID,
		epModuleId = MODULEID,
		brModuleId = MODULEID,
		CProp_ModuleId = MODULEID,
		/// <summary>
		/// AccountType is 8, the ModuleId column.
		/// </summary>
		AccountType = MODULEID,
		ASSIGNSTARGETID = MODULEID,
		/// <summary>
		/// ePropDimViewId is 8 (ModuleId), while ePropDimId below is 14 (DimViewId); their values
		/// and wording point to different columns.
		/// </summary>
		ePropDimViewId = MODULEID,
		// ModelId
		MODEL_ID = 9,
		ePropModelId = MODEL_ID,
		PROP_TP_ModelID = MODEL_ID,
		pModelId = MODEL_ID,
		/// <summary>
		/// eCompleted is 9 and reaches the ModelId column.
		/// </summary>
		eCompleted = MODEL_ID,
		ePSModelId = MODEL_ID,
		ENTITYINSTANCE_ID = MODEL_ID,
		// DriverId
		DRIVERID = 10,
		eDriverId = DRIVERID,
		brDriverId = DRIVERID,
		CProp_DriverId = DRIVERID,
		epItemDriverId = DRIVERID,
		ItemDriverId = DRIVERID,
		DriverDefinitionId = DRIVERID,
		PROP_MI_DRIVERDEFNID = DRIVERID,
		/// <summary>
		/// eTotalDistanceDefinition_FromObject is 10, the DriverId column.
		/// </summary>
		eTotalDistanceDefinition_FromObject = DRIVERID,
		ASSIGNSOURCEID = DRIVERID,
		// SourceId
		SOURCEID = 11,
		eSourceId = SOURCEID,
		brSourceID = SOURCEID,
		epItemSourceId = SOURCEID,
		PROP_MI_SENDERID = SOURCEID,
		/// <summary>
		/// BTTier8OutputCOE_Tier8Id is 11 (SourceId), while BTTier8Id in the Id group is 1.
		/// </summary>
		BTTier8OutputCOE_Tier8Id = SOURCEID,
		// DestinationId
		brDestinationId = 12,
		epItemDestinationId = brDestinationId,
		PROP_MI_RECEIVERID = brDestinationId,
		/// <summary>
		/// BTTier8OutputCOE_CaseId is 12, the DestinationId column.
		/// </summary>
		BTTier8OutputCOE_CaseId = brDestinationId,
		// DimensionId
		DIMENSION_ID = 13,
		eDimensionId = DIMENSION_ID,
		epDimId = DIMENSION_ID,
		ABC_PROP_DIMENSION_TYPE_DIMENSIONID = DIMENSION_ID,
		/// <summary>
		/// ePropIsTerminal is 13 and names the DimensionId column.
		/// </summary>
		ePropIsTerminal = DIMENSION_ID,
		// DimViewId
		DIMVIEW_ID = 14,
		DimViewId = DIMVIEW_ID,
		epDimViewId = DIMVIEW_ID,
		/// <summary>
		/// ePropDimId is 14, the DimViewId column.
		/// </summary>
		ePropDimId = DIMVIEW_ID,
		// ItemId
		ITEM_ID = 15,
		CProp_ItemId = ITEM_ID,
		ePropItemId = ITEM_ID,
		AttributeAssociationProp_ItemId = ITEM_ID,
		ABC_PROP_ITEM_ATTRIBUTE_ITEM_ID = ITEM_ID,
		PROP_MI_MEMBERID = ITEM_ID,
		// TerminalDimMemberId
		TERMINALDIMMEMBER_ID = 16,
		CProp_TerminalDimMemberId = TERMINALDIMMEMBER_ID,
		/// <summary>
		/// ePropIsDimMemberColumn is 16, the TerminalDimMemberId column.
		/// </summary>
		ePropIsDimMemberColumn = TERMINALDIMMEMBER_ID,
		// SequenceNo
		SEQUENCENO = 17,
		ePropSequenceNo = SEQUENCENO,
		DRIVERSSEQUENCENO = SEQUENCENO,
		/// <summary>
		/// AbcDriverTree is 17 and names the SequenceNo column.
		/// </summary>
		AbcDriverTree = SEQUENCENO,
		// LevelId
		eLevelId = 18,
		eLevel = eLevelId,
		epLevel = eLevelId,
		eDimLevel = eLevelId,
		// IsDefault
		ISDEFAULT = 19,
		epIsDefaultView = ISDEFAULT,
		// IsLeaf
		epIsLeaf = 20,
		// IsSmartView
		epIsSmartView = 21,
		// Description
		DRIVERSDESCRIPTION = 22,
		UserData = DRIVERSDESCRIPTION,
		ePropertyCategory_Description = DRIVERSDESCRIPTION,
		// ImplementationType
		DRIVERSIMPLEMENTATIONTYPE = 23,
		ePropImplementationType = DRIVERSIMPLEMENTATIONTYPE,
		ImplementationType = DRIVERSIMPLEMENTATIONTYPE,
		/// <summary>
		/// AbcDriverQuantityTypeld is 23, the ImplementationType column; the QuantityType column is
		/// 24.
		/// </summary>
		AbcDriverQuantityTypeld = DRIVERSIMPLEMENTATIONTYPE,
		// QuantityType
		DRIVERSQUANTITYTYPE = 24,
		ePropQuantityType = DRIVERSQUANTITYTYPE,
		epDriverQuantityType = DRIVERSQUANTITYTYPE,
		AbcGen30ByteDescCol = DRIVERSQUANTITYTYPE,
		/// <summary>
		/// Type is 24 (QuantityType), while TYPE is 4; the names differ only in case, so they must
		/// not be swapped.
		/// </summary>
		Type = DRIVERSQUANTITYTYPE,
		// UseFixedQuantities
		DRIVERSUSEFIXEDQUANITTIES = 25,
		ePropUseFixedQuantities = DRIVERSUSEFIXEDQUANITTIES,
		AbcDriverFixedQuantityEnabled = DRIVERSUSEFIXEDQUANITTIES,
		/// <summary>
		/// All three flag spellings equal 25, so each names the UseFixedQuantities column.
		/// </summary>
		FixedQuantityFlag = DRIVERSUSEFIXEDQUANITTIES,
		// UseVariableQuantities
		DRIVERSUSEVARIABLEQUANTITIES = 26,
		ePropUseVariableQuantities = DRIVERSUSEVARIABLEQUANTITIES,
		AbcDriverVariableQuantityEnabled = DRIVERSUSEVARIABLEQUANTITIES,
		VariableQuantityFlag = DRIVERSUSEVARIABLEQUANTITIES,
		// UseWeightedQuantities
		DRIVERSUSEWEIGHTEDQUANTITIES = 27,
		ePropUseWeightedQuantities = DRIVERSUSEWEIGHTEDQUANTITIES,
		AbcDriverWeightedQuantityEnabled = DRIVERSUSEWEIGHTEDQUANTITIES,
		WeightedQuantityFlag = DRIVERSUSEWEIGHTEDQUANTITIES,
		// Formula
		DFRMLAFORMULA = 28,
		AbcDriverFormula = DFRMLAFORMULA,
		NumericAttribProp_Formula = DFRMLAFORMULA,
		/// <summary>
		/// AlternateValue is 28 and reaches the Formula column.
		/// </summary>
		AlternateValue = DFRMLAFORMULA,
		// IdleFlowMethod
		DRIVERSIDLEFLOWMETHOD = 29,
		AbcDriverIdleFlowM = DRIVERSIDLEFLOWMETHOD,
		IdleFlowMethod = DRIVERSIDLEFLOWMETHOD,
		// FixedDQOverride
		DRIVERSFIXEDQTYOVERRIDE = 30,
		AbcDriverFixedReplacement = DRIVERSFIXEDQTYOVERRIDE,
		/// <summary>
		/// IdleFlowPercent is 30, the FixedDQOverride column, not IdleFlowMethod's 29.
		/// </summary>
		IdleFlowPercent = DRIVERSFIXEDQTYOVERRIDE,
		// VariableDQOverride
		DRIVERSVARIABLEQTYOVERRIDE = 31,
		AbcDriverVariableReplacement = DRIVERSVARIABLEQTYOVERRIDE,
		IdleFlow = DRIVERSVARIABLEQTYOVERRIDE,
		// UserEnteredCostAllocation
		DRIVERSUSERENTEREDCOSTALLOCATION = 32,
		AbcDriverUECostEnabled = DRIVERSUSERENTEREDCOSTALLOCATION,
		/// <summary>
		/// UseAlternateValueIndicator is 32, the UserEnteredCostAllocation column.
		/// </summary>
		UseAlternateValueIndicator = DRIVERSUSERENTEREDCOSTALLOCATION,
		// AllocatedCost
		PROP_MI_ALLOCATEDCOST = 33,
		eModelCef_AC_AllocatedCost = PROP_MI_ALLOCATEDCOST,
		// AllocatedCostIn
		PROP_MI_ALLOCATEDCOSTIN = 34,
		eModelCaf_AllocatedCostIn = PROP_MI_ALLOCATEDCOSTIN,
		/// <summary>
		/// BTDriverList_Formula is 34 (AllocatedCostIn), not DFRMLAFORMULA's 28.
		/// </summary>
		BTDriverList_Formula = PROP_MI_ALLOCATEDCOSTIN,
		// FixedCost
		epItemFixedCost = 35,
		eModelCef_D_FixedCost = epItemFixedCost,
		eModelCef_D_FixedCostInc = epItemFixedCost,
		eModelCef_FC_FixedCost = epItemFixedCost,
		/// <summary>
		/// These four names are all 35, so a property list holding two of them names the FixedCost
		/// column twice.
		/// </summary>
		eModelCef_PC_FixedCost = epItemFixedCost,
		// VariableCost
		epItemVariableCost = 36,
		// FixedQuantity
		epItemFixedQty = 37,
		// VariableQuantity
		epItemVariableQty = 38,
		// FixedWeight
		epItemFixedWeight = 39,
		// VariableWeight
		epItemVariableWeight = 40,
		// TotalDriverQuantityBasic
		QUANTITYBASIC = 41,
		// TotalDriverQuantityCalculated
		QUANTITYCALCULATED = 42,
		// UserTotalDriverQuantity
		USERTOTALDRIVERQUANTITY = 43,
		// UserOutputQuantity
		USEROUTPUTQUANTITY = 44,
		// TotalDriverQuantity
		eCustomType_1 = 45,
		// NumericValue
		AttributeAssociationProp_NumericValue = 46,
		/// <summary>
		/// ABC_PROP_ITEM_ATTRIBUTE_VALUE is 46, the NumericValue column.
		/// </summary>
		ABC_PROP_ITEM_ATTRIBUTE_VALUE = AttributeAssociationProp_NumericValue,
		// StringValue
		AttributeAssociationProp_StringValue = 47,
		// AttributeId
		AttributeAssociationProp_AttributeId = 48,
		ABC_PROP_ITEM_ATTRIBUTE_ATTRIBUTE_ID = AttributeAssociationProp_AttributeId,
		/// <summary>
		/// Item and dimension attribute ids share 48, so both name the AttributeId column.
		/// </summary>
		ABC_PROP_DIMENSION_ATTRIBUTE_A_ID = AttributeAssociationProp_AttributeId,
		// ItemType
		ABC_PROP_ITEM_ATTRIBUTE_ITEM_TYPE = 49,
		// AutoGenFlag
		ABC_PROP_ITEM_ATTRIBUTE_AUTOGENFLAG = 50,
		/// <summary>
		/// The dimension spelling takes the item spelling's value 50, so both name the AutoGenFlag
		/// column.
		/// </summary>
		ABC_PROP_DIMENSION_ATTRIBUTE_AUTOGENFLAG = ABC_PROP_ITEM_ATTRIBUTE_AUTOGENFLAG,
		// Comment
		ABC_PROP_ITEM_ATTRIBUTE_COMMENT = 51,
		// FitOptions
		ABC_PROP_PERIODIC_ATTRIBUTE_FITOPTIONS = 52,
		// PropShares
		ABC_PROP_PERIODIC_ATTRIBUTE_PROPSHARES = 53,
		// EntityType
		ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE = 54,
		// ValueType
		ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE = 55,
		// Category
		ABC_PROP_ATTRIBUTE_TYPE_CATEGORY = 56,
		// Measure
		NumericAttribProp_Measure = 57,
		// DefaultValue
		NumericAttribProp_DefaultValue = 58,
		// DataStatus
		ePSType = 59,
		// BeginDate
		eBeginDate = 60,
		// EndDate
		eEndDate = 61,
		// PeriodTimeGroup
		ePeriodTimeGroup = 62,
		// ModelName
		eModelName = 63,
		// NTSid
		eNTSid = 64,
		// CyFrom
		ep_CurrencyRate_CurrencyFromCode = 65,
		/// <summary>
		/// eCrID is 65, the CyFrom column.
		/// </summary>
		eCrID = ep_CurrencyRate_CurrencyFromCode,
		// CyTo
		ep_CurrencyRate_CurrencyToCode = 66,
		// RegimeCurrCode
		eCyrID = 67,
		// DefaultModelId
		ePropDefaultModelId = 68,
		/// <summary>
		/// pDefaultModelId is 68, the DefaultModelId column.
		/// </summary>
		pDefaultModelId = ePropDefaultModelId,
		// IsEnabled
		eProperty_IsEnabled = 69,
		// IsVisible
		eProperty_IsPublic = 70,
		// IsPublic
		ePropertyCategory_Visibility = 71,
		// PropertyId (of ItemProperty and PropertyCategoryProperty)
		eProperty_PropertyCategoryId = 72,
		// DisplayName
		ePropertyCategory_DisplayName = 73,
		// DisplayOrder
		ePropertyCategory_DisplayOrder = 74,
		// ItemTypeId
		eItemProperty_ItemTypeId = 75,
		// LogText
		PROP_TP_LogText = 76,
		// ChildItemId
		ChildItemId = 77,
		// ParentItemId
		ParentItemId = 78,
		// TDQId
		eTDQPeriod_TDQId = 79,
		// UnitId
		eTDQPeriod_UnitId = 80,
		// AccountDriverId
		AccountDriverId = 81,
		// ABCAccess
		pABCAccess = 82,
		// PropertyId
		pPropertyId = 83,
		// PropertyValueNum
		pPropertyValueNum = 84,
		// ModelType
		pModelType = 85,
		// UserId
		pUserId = 86,
		// OrgRoleId
		pOrgRoleId = 87,
		// PropertyGroupID
		pPropertyGroupID = 88,
		// the cost of a cost element as callers set it: not FixedCost's aliases, since UpdateCostElement2 skips
		// epItemFixedCost and writes these to it
		epCostElementFixedCost = 89,
		/// <summary>
		/// 90 is a value of its own, not an alias of 89, so fixed cost and total cost stay two
		/// separate keys.
		/// </summary>
		epCostElementTotCost = 90,
		// PropertyCategoryId, the category column of PropertyCategoryProperty (eProperty_PropertyCategoryId is its PropertyId)
		ePropertyCategoryProperty_PropertyCategoryId = 101,
		// Icon of a dimension, as the property column map names it for cDimensionUpdate.UpdateDimension's property lists
		ABC_PROP_DIMENSION_TYPE_ICON = 102
	}
}
