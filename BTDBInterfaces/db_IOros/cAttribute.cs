using System;
using System.Data;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// This class implements the IAttribute interface.
	/// </summary>
	[DescriptionAttribute("Attribute")]
	[ComponentAccessControl(true)]
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("6770945A-8F3B-4d62-AA0A-885A230919B7")]
	[ProgId("garretra.abcm.Datatier.Attribute")]
	[Transaction(TransactionOption.Supported)]
	[MustRunInClientContext(false)]
	[EventTrackingEnabled(true)]
	[JustInTimeActivation(true)]
	[Synchronization(SynchronizationOption.Required)]
	public class cAttribute : ServicedComponent, IAttribute
	{
		/// <summary>
		/// Passed with a per-method tag to Global.CtxRaiseError to identify where an error was
		/// raised.
		/// </summary>
		private const string MODULE_NAME = "db_IOros:Attribute";
		private QueryGen queryGen = null;
		private QueryExecutor qE = null;
		/// <summary>
		/// Constructor
		/// </summary>
		public cAttribute()
		{
			try
			{
				// queryGen is created once per instance and reused by every method. qE comes from
				// QueryExecutor.Instance rather than being constructed here.
				this.queryGen = new QueryGen();
				this.qE = QueryExecutor.Instance;
			}
			catch (Exception e)
			{
				// The new exception carries the caught exception's message and its inner
				// exception, not the caught exception itself.
				throw new Exception(e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Gets all attribute definitions with attribute type names
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <returns>Dataset with all attribute definitions with attribute type names</returns>
		public _CABMDataSet GetAllAttributeDefs(int modelID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_NAME,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_REFNUM,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ISSYSTEM, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_CATEGORY }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.CreateOrderBy(OrderByDirection.orderbyASC, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE);
				string query = queryGen.GenerateQuery();
				dataSet = this.qE.RunSQLReturnDS(query, true, new DBParameter[0]);

				// Under JustInTimeActivation, SetComplete sets the done bit, so COM+ deactivates
				// the object when the method returns. It also votes to commit if a transaction is
				// present.
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				// SetAbort also sets the done bit, and it votes to abort any transaction this call
				// joined.
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllAttributeDefs()");
			}

			// Still null if the query failed and CtxRaiseError returned instead of throwing.
			return dataSet;
		}

		/// <summary>
		/// Gets all attributes associated with a given item
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="periodID">ID of the period (0 = All periods)</param>
		/// <param name="scenarioID">ID of the scenario (0 = All scenarios)</param>
		/// <param name="itemID">ID of the item</param>
		/// <returns>Dataset with all attributes associated with a given item</returns>
		public _CABMDataSet GetAllAttributes(int modelID, int periodID, int scenarioID, int itemID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_ID, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_TYPE,
														ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ATTRIBUTE_ID, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_VALUE,
														ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_AUTOGENFLAG, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_COMMENT }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_TIME_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_SCENARIO_ID, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// Values follow the order of the three compare conditions above: item, period,
				// scenario.
				DBParameter[] queryParams = {
												new DBParameter("ItemId", DbType.Int32, itemID),
												new DBParameter("PeriodId", DbType.Int32, periodID),
												new DBParameter("ScenarioId", DbType.Int32, scenarioID)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllAttributes()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets the IDs of all the dimension attribute types
		/// </summary>
		/// <param name="modelID">ID of the current model</param>
		/// <returns>Dataset with the IDs of all the dimension attribute types</returns>
		public _CABMDataSet GetAllDimensionsIDs(int modelID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = { ABCTYPESLib.ETables.ABC_TAB_DIMENSION_TYPE }; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_TYPE_ID}; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.CreateOrderBy(OrderByDirection.orderbyASC, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_TYPE_ID, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_TYPE);
				string query = queryGen.GenerateQuery();
				dataSet = this.qE.RunSQLReturnDS(query, true, new DBParameter[0]);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllDimensionIDs()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the items for the specified attribute
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="periodID">ID of the period (0 = All periods)</param>
		/// <param name="scenarioID">ID of the scenario (0 = All scenarios)</param>
		/// <param name="attributeID">ID of the attribute</param>
		/// <returns>Dataset with all the items for an attribute</returns>
		public _CABMDataSet GetAllItems(int modelID, int periodID, int scenarioID, int attributeID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_ID, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_TYPE,
														ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ATTRIBUTE_ID, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_VALUE,
														ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_AUTOGENFLAG, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_COMMENT,
														ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_MEMBER_NAME }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				// Maps each select column index to an index into eTables. Columns 0-5 come from
				// ABC_TAB_ITEM_ATTRIBUTE (table 0) and column 6, the member name, from
				// ABC_TAB_DIMENSION_MEMBER (table 1). Keep the map in step with eAttributes when
				// adding columns.
				queryGen.SetSelectColumnTableMap("0=0;1=0;2=0;3=0;4=0;5=0;6=1");
				queryGen.CreateJoin(JoinType.right, ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ITEM_ID, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_MEMBER_ID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_ATTRIBUTE_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_TIME_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ITEM_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_ITEM_ATTRIBUTE_SCENARIO_ID, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// Values follow the order of the compare conditions above: attribute, period,
				// scenario.
				DBParameter[] queryParams = {
												new DBParameter("AttributeId", DbType.Int32, attributeID),
												new DBParameter("PeriodId", DbType.Int32, periodID),
												new DBParameter("ScenarioId", DbType.Int32, scenarioID)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllItems()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the items for the specified attribute
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="periodID">ID of the period (0 = All periods)</param>
		/// <param name="scenarioID">ID of the scenario (0 = All scenarios)</param>
		/// <param name="attributeType">ID of the attribute type</param>
		/// <param name="dimID">ID of the dimension</param>
		/// <param name="attributeID">ID of the attribute</param>
		/// <returns>Dataset with all the items for an attribute</returns>
		public _CABMDataSet GetAllItemsForDimAttribute(int modelID, int periodID, int scenarioID, int attributeType, int dimID, int attributeID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				bool bUOM = false;

				// Only the two UOM dimension attribute entity types take the extra member filter
				// and the longer parameter list below. Any other attributeType value follows the
				// non-UOM path.
				if((attributeType == (int)ABCTYPESLib.ABC_ENTITY_TYPE.ABC_ET_DIMENSION_ATTRIBUTE_UOM) || 
					(attributeType == (int)ABCTYPESLib.ABC_ENTITY_TYPE.ABC_ET_DIMENSION_ATTRIBUTE_UOM_ALLOCATION_PERIODIC)
					)
				{
					bUOM = true;
				}

				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_DIMMEMBER_ID, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_A_ID,
														ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_AUTOGENFLAG }; //DSIDE: Form a String array of Attributes over here

				// The join column depends on dimID, so the same method matches a different
				// dimension attribute column for each dimension.
				string dimFieldName = Locals.FormDimensionFieldName(dimID);
				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				// All three selected columns are taken from ABC_TAB_DIMENSION_ATTRIBUTE (table 0).
				// The member table is used only by the join and the WHERE conditions.
				queryGen.SetSelectColumnTableMap("0=0;1=0;2=0");
				queryGen.CreateJoin(JoinType.left, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, dimFieldName, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_DIMMEMBER_ID);
				// Bound to the constant 0 in both parameter lists, so rows whose member Id is 0
				// are excluded.
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_MEMBER_ID, CompareOperator.notEqual);
				if(bUOM == true)
				{
					// This condition must stay between the notEqual condition and the period
					// condition. Otherwise attributeID would bind to the wrong placeholder.
					queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_MEMBER_ID, CompareOperator.equal);
				}

				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_PERIOD_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_SCENARIO_ID, CompareOperator.equal);
				// The nested clause is appended to the top-level WHERE as a group, so its two A_ID
				// tests are ORed with each other and ANDed with the rest. Both of them take the
				// last two parameter values, the Time and Type dimension type codes.
				WhereClauseCollection subClauses = queryGen.WherePhrase.SubClauses;
				WhereClause nestedwc = new WhereClause();
				nestedwc.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_A_ID, CompareOperator.equal);
				nestedwc.Relationship = WhereClauseRelationship.or;
				nestedwc.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_ATTRIBUTE_A_ID, CompareOperator.equal);
				subClauses.Add(nestedwc);

				string query = queryGen.GenerateQuery(true);
				// The two parameter lists differ because the UOM case adds one more condition.
				// Values bind in the order the conditions were added: member Id <> value, [member
				// Id = value], period, scenario, then the two values of the nested OR.
				if(bUOM == false)
				{
					// Five values for non-UOM types, e.g. (0, periodID, scenarioID, DimTypeTime,
					// DimTypeType). attributeID is not bound here, so it has no effect on this
					// branch.
					DBParameter[] queryParams = {
												new DBParameter("1", DbType.Int32, 0),
												new DBParameter("2", DbType.Int32, periodID),
												new DBParameter("3", DbType.Int32, scenarioID),
												new DBParameter("4", DbType.Int32, (int)ABCTYPESLib.abcDimTypes.DimTypeTime),
												new DBParameter("5", DbType.Int32, (int)ABCTYPESLib.abcDimTypes.DimTypeType)
											};
					dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);
				}
				else
				{
					// Six values for UOM types. attributeID comes second, e.g. (0, attributeID,
					// periodID, scenarioID, DimTypeTime, DimTypeType), so member Id must differ
					// from 0 and equal attributeID.
					DBParameter[] queryParams = {
												new DBParameter("1", DbType.Int32, 0),
												new DBParameter("2", DbType.Int32, attributeID),
												new DBParameter("3", DbType.Int32, periodID),
												new DBParameter("4", DbType.Int32, scenarioID),
												new DBParameter("5", DbType.Int32, (int)ABCTYPESLib.abcDimTypes.DimTypeTime),
												new DBParameter("6", DbType.Int32, (int)ABCTYPESLib.abcDimTypes.DimTypeType)
											};
					dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);
				}

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllItemsForDimAttribute()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the periodic attributes for the 
		/// attribute
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <returns>Dataset with all the periodic attributes for the model</returns>
		public _CABMDataSet GetAllPeriodicAttributes(int modelID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_PERIODIC_ATTRIBUTE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_ATTRIBUTE_ID, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_TIME_ID,
														ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_SCENARIO_ID, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_FITOPTIONS,
														ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_PROPSHARES }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				// No WHERE conditions are added, so this returns every periodic attribute row for
				// the model.
				string query = queryGen.GenerateQuery();
				dataSet = this.qE.RunSQLReturnDS(query, true, new DBParameter[0]);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetAllPeriodicAttributes()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the attributes that are children of this parent
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="parentID">ID of the current parent</param>
		/// <param name="parentTypeID">ID of the current parent type (attribute type)</param>
		/// <returns>Dataset with all the attributes that are children of parent</returns>
		public _CABMDataSet GetChildren(int modelID, int parentID, int parentTypeID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_NAME,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_REFNUM,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ISSYSTEM, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// The single value, parentID, binds to the ISSYSTEM comparison, the only condition
				// in this query. parentTypeID is not used.
				DBParameter[] queryParams = {
												new DBParameter("ParentId", DbType.Int32, parentID)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetChildren()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the dimension attributes that are children of this parent
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="parentID">ID of the current parent</param>
		/// <param name="parentTypeID">ID of the current parent type (attribute type)</param>
		/// <param name="dimensionID">ID of the dimension to filter on (0 means no filtering)</param>
		/// <returns>Dataset with all the attributes that are children of parent</returns>
		public _CABMDataSet GetDimAttributeChildren(int modelID, int parentID, int parentTypeID, int dimensionID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER}; //DSIDE: Form a String array of Tables over here
				string[] eAttributes = {"Id", "Name", "RefNum", "DimensionId"}; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_TYPE_ISSYSTEM, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_DIMENSION_MEMBER, ABCTYPESLib.EProperty.ABC_PROP_DIMENSION_TYPE_DIMENSIONID, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// Values follow the two conditions above: the ISSYSTEM comparison receives 0 and
				// the DIMENSIONID comparison receives dimensionID.
				DBParameter[] queryParams = {
												new DBParameter("ParentId", DbType.Int32, 0), // a little hack: will retrieve all dims
												new DBParameter("DimensionId", DbType.Int32, dimensionID)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetDimAttributeChildren()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the dimension attribute members that are children of this parent
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="parentID">ID of the current parent</param>
		/// <param name="parentTypeID">ID of the current parent type</param>
		/// <param name="dimensionID">ID of the dimension</param>
		/// <returns>Members from the child records</returns>
		public _CABMDataSet GetDimAttributeMemberChildren(int modelID, int parentID, int parentTypeID, int dimensionID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				// Member rows live in a table whose name is formed from modelID, so the SQL names
				// the table directly instead of going through queryGen.
				string memberTableName = Global.FormTableName(modelID, "DimMember");

				// The null-to-zero expression is written per database, NVL for Oracle and COALESCE
				// for SQL Server.
				string sNull = "";
				if(this.qE.DBType == EDbType.ABC_DB_TYPE_ORACLE)
				{
					sNull = "NVL(cm.Id, 0)";
				}
				else if(this.qE.DBType == EDbType.ABC_DB_TYPE_SQLSERVER)
				{
					sNull = "COALESCE(cm.Id, 0)";
				}
				
				// A left self-join pairs each member with its children in the same dimension.
				// NumChildren counts the joined rows whose child Id is not null. Example: a member
				// with 3 children yields 3 joined rows and NumChildren 3. A member with none
				// yields one row with a null cm.Id, mapped to 0, so NumChildren is 0. The GROUP BY
				// lists every non-aggregated column in the select list, as SQL requires.
				string phrase = " SELECT m.Id, m.Name, m.Refnum, m.DimensionId,sum(case " + sNull + " when 0 then 0 else 1 end) as NumChildren FROM "+
					memberTableName + " m left join " + memberTableName + " cm  on m.Id = cm.ParentId and m.DimensionId = cm.DimensionId  WHERE m.ParentId = ? and m.DimensionId = "+
					"? GROUP BY m.Id, m.DimensionId, m.Name, m.Refnum  ORDER BY m.Name";
										   
				// The two "?" placeholders bind by position, ParentId first and DimensionId
				// second, so this order must match the SQL text.
				DBParameter[] queryParams = {
												new DBParameter("ParentId", DbType.Int32, parentID),
												new DBParameter("DimensionId", DbType.Int32, dimensionID)
											};
				dataSet = this.qE.RunSQLReturnDS(phrase, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetDimAttributeMemberChildren()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets all the periodic attributes based on the time period
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <param name="periodID">ID of the period</param>
		/// <param name="scenarioID">ID of the scenario</param>
		/// <returns>Dataset with all periodic attributes based on the time period</returns>
		public _CABMDataSet GetPeriodicAttributes(int modelID, int periodID, int scenarioID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_PERIODIC_ATTRIBUTE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_ATTRIBUTE_ID, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_TIME_ID,
														ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_SCENARIO_ID, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_FITOPTIONS,
														ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_PROPSHARES }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_PERIODIC_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_TIME_ID, CompareOperator.equal);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_PERIODIC_ATTRIBUTE, ABCTYPESLib.EProperty.ABC_PROP_PERIODIC_ATTRIBUTE_SCENARIO_ID, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// Period then scenario, matching the order of the two conditions above.
				DBParameter[] queryParams = {
												new DBParameter("PeriodId", DbType.Int32, periodID),
												new DBParameter("ScenarioId", DbType.Int32, scenarioID)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetPeriodicAttributes()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets the root attribute
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <returns>Dataset with all the attribute definitions that are root definitions (children of the "root attribute type")</returns>
		public _CABMDataSet GetRoot(int modelID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_NAME,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_REFNUM,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ISSYSTEM, CompareOperator.equal);
				string query = queryGen.GenerateQuery();
				// The ISSYSTEM comparison is bound to 0, so this returns the same rows as
				// GetChildren with parentID 0, without ordering.
				DBParameter[] queryParams = {
												new DBParameter("ParentId", DbType.Int32, 0)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetChildren()");
			}

			return dataSet;
		}

		/// <summary>
		/// Gets the root attribute's children attribute types
		/// </summary>
		/// <param name="modelID">ID of the model</param>
		/// <returns>Dataset with all the attribute definitions that are under the root definitions (children of the "root attribute type" children)</returns>
		public _CABMDataSet GetRootChildren(int modelID)
		{
			_CABMDataSet dataSet = null;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {	ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_NAME,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_REFNUM,
														ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ENTITYTYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_VALUETYPE }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, modelID);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ISSYSTEM, CompareOperator.equal);
				queryGen.CreateOrderBy(OrderByDirection.orderbyASC, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID, ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE);
				string query = queryGen.GenerateQuery();
				// Same filter as GetRoot, with 0 bound to the ISSYSTEM comparison, but sorted by
				// ABCID ascending.
				DBParameter[] queryParams = {
												new DBParameter("ParentId", DbType.Int32, 0)
											};
				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetChildren()");
			}

			return dataSet;
		}

		/// <summary>
		/// Returns the attributes's name given its ID
		/// </summary>
		/// <param name="nModelId">The Kit Id</param>
		/// <param name="nAttrId">The Attribute Id</param>
		/// <param name="nType">The Attributes's type</param>
		/// <returns>The name</returns>
		public string GetAttributeNameById(int nModelId, int nAttrId, ref int nType)
		{
			_CABMDataSet dataSet = null;
			// An empty name is returned when no row matches nAttrId.
			string sName = "";
			// nType is reset before the query runs, so it stays 0 when no row is found, the Type
			// value has another type, or the query fails.
			nType = 0;

			try
			{
				ABCTYPESLib.ETables[] eTables = {ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE}; //DSIDE: Form a String array of Tables over here
				ABCTYPESLib.EProperty[] eAttributes = {ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_NAME, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ABCID }; //DSIDE: Form a String array of Attributes over here

				queryGen.FormSelectStmt(eTables, eAttributes, nModelId);
				queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ABC_TAB_ATTRIBUTE_TYPE, ABCTYPESLib.EProperty.ABC_PROP_ATTRIBUTE_TYPE_ID, CompareOperator.equal);
				string query = queryGen.GenerateQuery();

				DBParameter[] queryParams = {
												new DBParameter("Id", DbType.Int32, nAttrId) };

				dataSet = this.qE.RunSQLReturnDS(query, true, queryParams);

				// There were some cases where the attribute's type was missing,
				// and it caused an exception
				object oType = null;
				if(dataSet.RecordCount > 0)
				{
					if(dataSet.Read())
					{
						sName = (string)dataSet.GetCollect("Name");
						oType = dataSet.GetCollect("Type");
						// The Type column may come back as Int32 or Int16. Any other boxed type
						// leaves nType at 0.
						if(oType.GetType() == typeof(Int32))
						{
							nType = (int)dataSet.GetCollect("Type");
						}
						else if(oType.GetType() == typeof(Int16))
						{
							// A boxed short must be unboxed as short before widening. A direct
							// (int) cast on it would throw InvalidCastException.
							nType = (int)((short)oType);
						}
					}
				}
				// Terminate is reached only when the query and the reads succeed.
				dataSet.Terminate();

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::GetChildren()");
			}
			return sName;
		}

		#region ServicedComponent Overrides
		/// <summary>
		/// This function is called before object activation
		/// </summary>
		/// <param name="constructionString">Information about construction</param>
		protected override void Construct(string constructionString)
		{
		}

		/// <summary>
		/// This function is called after construction
		/// </summary>
		protected override void Activate()
		{
		}

		/// <summary>
		/// This function is called before deactivation
		/// </summary>
		protected override void Deactivate()
		{
		}

		/// <summary>
		/// This function returns whether the object can be pooled
		/// </summary>
		/// <returns>Returns true (can be pooled)</returns>
		protected override bool CanBePooled()
		{
			// Returning true only permits pooling. COM+ still decides whether the object is
			// pooled.
			return true;
		}

		/// <summary>
		/// This method is called to clean up before the GC cleans up
		/// </summary>
		/// <param name="disposing">True if called by client, false if called in Finalize</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}
		#endregion
	}
}
