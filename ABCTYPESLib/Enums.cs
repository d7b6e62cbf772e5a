namespace ABCTYPESLib
{
	/// <summary>
	/// Item kinds: the Type of accounts (AccountCenter) and cost elements (CostElement), the
	/// caller context of the driver side effects and the nodes of the period/scenario tree.
	/// One value space (values 2-4 of AccountCenter.Type are EAcctTypes and BillingCenterType).
	/// </summary>
	public enum EItemType
	{
		// accounts
		Account = 1,
		eit_Account = Account,
		FAMILYTYPE = 5,
		SUBFAMILYTYPE = 6,
		DRIVER = 7,
		Driver = DRIVER,
		eDriver = DRIVER,
		CItemType_Driver = DRIVER,
		COMMENT = 8,
		eInvolved = 10,
		CItemType_DimMember = eInvolved, // the view items OnDimMemberAdd makes and OnDimMemberDelete removes
		eDerivedImpacted = 11,
		// caller contexts
		AccountDriver = 12,
		ITEM_RES_DRIVER = 13,
		ITEM_ACT_DRIVER = 14,
		ITEMTYPE_EXPENSE_GROUP = 15,
		ITEMTYPE_EXPENSE_SAVE_IN_PLACE = 16,
		eABCEntity = AccountDriver, // GetDriverDefinitions reads an account's driver for it (OnAccountDriverChange, OnAssignment)
		// cost elements
		epDirect = 20,
		epCostElement = 21,
		epAcctToAcctAssign = 22,
		epInternalBillAssign = 23,
		epExternalBillAssign = 24,
		ePrimaryAssignment = epDirect, // an entered cost is primary cost (UpdateCeCostProps rolls it into CostPrimaryEntered)
		eCostDriverAssignment = 26,
		eAddedCost = 27,
		// period/scenario tree
		eActivity = 30,
		eDriverMeasure = 31,
		eOutput = 32,
		eOutputMeasure = 33,
		eDriverRegression = 34,
		eDimension = 35,
		eDimAttributeLeaf = 36,
		eDimAttributeMember = 37,
		ePeriodScenario = 38,
		ePeriodScenarioPeriod = 39,
		ePeriodScenarioScenario = 40
	}

	/// <summary>Operations.</summary>
	public enum EVerbType
	{
		eInsert = 1,
		eVerbInsert = eInsert,
		BTINVOKE_INSERT = eInsert,
		eUpdate = 2,
		eVerbUpdate = eUpdate,
		VERB_UPDATE = eUpdate,
		CVerbType_Update = eUpdate,
		eDelete = 3,
		CVerbType_Delete = eDelete,
		eAdd = 4,
		eSubtract = 5,
		eNodeSelect = 6,
		eLeafSelect = 7
	}

	/// <summary>
	/// Driver implementation types (Drivers.ImplementationType); EImplementationType writes the
	/// same values. -2 is "not set" (no member).
	/// </summary>
	public enum EDriverType
	{
		UNDEFINED = 0,
		CDriverType_Undefined = UNDEFINED,
		eDTActivity = 1,
		ActivityDriver = eDTActivity,
		CDriverType_Driver = eDTActivity,
		UNIFORM_DRIVER = 2,
		ConstantDriver = UNIFORM_DRIVER,
		eLEEPercentage = 3,
		CALC_DRIVER = 4,
		InputDriver = CALC_DRIVER,
		OC_OUTPUT_DRIVER = 5,
		NAIVE_DRIVER = 6,
		GLDriver = 7,
		eAllocation = 8,
		eUnits = 9,
		eLEEPercentageOfPool = 10,
		CDriverType_CombinationDriver = 11,
		CDriverType_Expression = 12,
		CDriverType_MultiValuedDriver = 13,
		CDriverType_SchemeDriver = 14,
		CDriverType_StatisticalDriver = 15,
		CDriverType_ValueDriver = 16
	}

	/// <summary>Implementation types of the default drivers (values of EDriverType).</summary>
	public enum EImplementationType
	{
		eFixedQuantityD = (int)EDriverType.UNIFORM_DRIVER,
		ePercentageD = (int)EDriverType.eLEEPercentage,
		eBillOfCostD = (int)EDriverType.CALC_DRIVER,
		eSalesMixD = (int)EDriverType.OC_OUTPUT_DRIVER
	}

	/// <summary>
	/// Driver quantity types (Drivers.QuantityType); EQuantityType writes the same values.
	/// Driver (0) is a node that is no driver (the DRIVERS root, driver centers). -2 is "not set".
	/// </summary>
	public enum EDriverQuantityType
	{
		Driver = 0,
		Unique = 1,
		Shared = 2,
		eDQTVariable = 3,
		eToDistance = 4,
		edqValueDriver = 5
	}

	/// <summary>Quantity types of the default drivers (values of EDriverQuantityType).</summary>
	public enum EQuantityType
	{
		eTransacional = (int)EDriverQuantityType.eDQTVariable,
		ePermanent = 6
	}

	/// <summary>Idle flow methods of capacity drivers (-1 = NA, 0 = off have no member).</summary>
	public enum ECAPDriverIdleFD
	{
		eCAPDriverIdleFD_COA_Cap = 2,
		eCAPDriverIdleFD_OUA_Cap = 3,
		eCAPDriverIdleFD_Ignore = 4
	}

	public enum EFunctionVerb
	{
		eFindChildren = 1
	}

	public enum abcDimTypes
	{
		DimTypeTime = 1,
		DimTypeType = 2
	}

	/// <summary>Attribute types; ENAttribType shares their value space.</summary>
	public enum ABC_ENTITY_TYPE
	{
		ABC_ET_DIMENSION_ATTRIBUTE_UOM = 1,
		ABC_ET_DIMENSION_ATTRIBUTE_UOM_ALLOCATION_PERIODIC = 2
	}

	public enum ENAttribType
	{
		ENAttrib_Value_Numeric_Calculated = 3
	}

	public enum ECalculateStatus
	{
		ECALCSTATUS_NEEDSUPDATE = 1
	}

	public enum EBoolean
	{
		eFalse = 0,
		eTrue = 1
	}

	/// <summary>PropertyColumnMap.DataType; EDataType and ColDataType name the same values.</summary>
	public enum EPropertyDataType
	{
		epNumeric = 1,
		epString = 2
	}

	public enum EDataType
	{
		dtText = (int)EPropertyDataType.epString
	}

	public enum ColDataType
	{
		colEnum_Double = (int)EPropertyDataType.epNumeric
	}

	/// <summary>Account types in AccountCenter.Type (value space of EItemType).</summary>
	public enum EAcctTypes
	{
		ACCT_DIRECT = (int)EItemType.Account,
		ACCT_BALANCE_ADJ = 2
	}

	/// <summary>Billing center types in AccountCenter.Type (value space of EItemType).</summary>
	public enum BillingCenterType
	{
		ACTUAL = 3,
		EXTERNAL = 4
	}

	/// <summary>The admin model property table and its columns, as ETables / EProperty values.</summary>
	public enum eModelProperty
	{
		MODEL_PROPERTY = (int)ETables.MODEL_PROPERTY,
		NAME = (int)EProperty.NAME,
		INTVALUE = 100
	}
}
