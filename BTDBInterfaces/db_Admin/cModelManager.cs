using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Data;
using ABCTYPESLib;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_Admin
{
	#region cModelManager Class

	/// <summary>
	/// Model Manager Interactions Class
	/// </summary>
	/// 
	[
	ProgId("garretra.abcm.Datatier.ModelManager"),
	Guid("6BCD6039-6E43-4763-B9CB-3CB13BB8EE83"),
	ClassInterface(ClassInterfaceType.None),
	JustInTimeActivation(true),
	SynchronizationAttribute(SynchronizationOption.Required),
	ComponentAccessControl(true),
    TransactionAttribute(TransactionOption.Supported),
	EventTrackingEnabled(true),
	MustRunInClientContext(false),
	Description("Admin Model Manager.")
	]
	public class cModelManager : ServicedComponent, IModelManager
	{
		private const string MODULE_NAME = "ModelManager";

		#region Private Member Variables

		QueryGen oQGen = null;
		DAL.QueryExecutor queryExecutor = null;		

		#endregion

		/// <summary>
		/// QueryGen is per instance and survives pooling, so each method forms a fresh statement
		/// before generating. QueryExecutor is the shared instance.
		/// </summary>
		public cModelManager() 
		{
			oQGen = new QueryGen();
			queryExecutor = DAL.QueryExecutor.Instance;
		}

		/// <summary>
		/// Gets the current ePart database name
		/// </summary>
		/// <returns>Model database name</returns>
		public string GetModelDbName()
		{
			// Stays empty when the data source call fails and CtxRaiseError returns.
			string strDbname = "";
			IDataSource iDs = null;
			try
			{
				// Get data source
				iDs = new BTDBInterfaces.AbcUtil.cDataSource();
				strDbname = iDs.GetDefaultModelDbName();

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelDbName()");
			}
			finally
			{
				// Released on success and failure alike.
				if (iDs != null)
				{
					((IDisposable) iDs).Dispose();
				}
			}
			return strDbname;
		}

		/// <summary>
		/// Gets model rights for a user
		/// </summary>
		/// <param name="nUserId">user id</param>
		/// <param name="strProductId">product id</param>
		/// <returns>Model rights</returns>
		public _CABMDataSet GetRightsForModelsByUser(int nUserId, string strProductId)
		{
			string strSql = null;
			_CABMDataSet DS = null;
			int nType = 0;

			try
			{
				// If we are loading ePart
				if(strProductId == "{C992D441-98BA-44c9-9B51-6D7390A0F5BC}")
				{
					ETables[] tables = {ETables.tABCModelAccesses}; 
				
					EProperty[] columns = {EProperty.pABCAccess, 
										   EProperty.pPropertyId, EProperty.pPropertyValueNum,
										   EProperty.pModelType};
				
					// Bound as the Type parameter; the other path uses 1.
					nType = 2;

					oQGen.FormSelectStmt(tables, columns, -1);
					oQGen.SetSelectColumnTableMap("0=0;1=1;2=3;3=0");
					// Aggregate type 5 applies to column 3, aliased Rights below, which is why the
					// GROUP BY lists only the other three columns.
					oQGen.AddColumnAggregations("3=5");
					oQGen.AddColumnAliases("2=Name;3=Rights");

					oQGen.CreateJoin(JoinType.INNER, ETables.tABCModelAccesses, ETables.tABCOrgRole,
						EProperty.pUserId, EProperty.pUserId);
	
					oQGen.CreateJoin(JoinType.INNER, ETables.tABCOrgRole, ETables.tABCAccessesOrgRole,
						EProperty.pPropertyId, EProperty.pOrgRoleId);
	
					oQGen.CreateJoin(JoinType.INNER, ETables.tABCModelAccesses, ETables.tABCModelProperties,
						EProperty.pABCAccess, EProperty.pOrgRoleId);

					oQGen.WherePhrase.AddCompareCondition(ETables.tABCModelAccesses, 
						EProperty.pModelType, CompareOperator.IS_EQUAL);
					oQGen.WherePhrase.Relationship = WhereClauseRelationship.AND;
					oQGen.WherePhrase.AddCompareCondition(ETables.tABCOrgRole, EProperty.pPropertyId,
						CompareOperator.EQUAL);
					oQGen.WherePhrase.Relationship = WhereClauseRelationship.AND;
					oQGen.WherePhrase.AddCompareCondition(ETables.tABCModelProperties, 
						EProperty.pPropertyGroupID, CompareOperator.EQUAL);

					ETables[] groupTables = {ETables.tABCModelAccesses, ETables.tABCOrgRole,
												 ETables.tABCModelProperties}; 
					EProperty[] groupColumns = {EProperty.pABCAccess, 
												EProperty.pPropertyId, EProperty.pPropertyValueNum};
					oQGen.CreateGroupBy(groupTables, groupColumns);

					strSql = oQGen.GenerateQuery();

					// One parameter per WHERE condition above, in the same order: model type,
					// user, property group.
					DS = queryExecutor.RunSQLReturnDS(strSql, false, 
						new DBParameter("Rights", DbType.Int32, 0),
						new DBParameter("UserId", DbType.Int32, nUserId),
						new DBParameter("Type", DbType.Int32, nType));

					// Casts the success vote before leaving early, because the shared return at
					// the end is not reached on this path.
					ContextUtil.SetComplete();
					return DS;
				}
			
				ETables[] oTables;
				string[] oColumns;

				// Set up new style SQL Join statement
				oTables = new ETables[5]{ETables.tABCAccesses, 
											ETables.tABCUsers, 
											ETables.tABCModels, 
											ETables.tABCOrgRole, 
											ETables.tABCAccessesOrgRole};
				// Plain column names here, since the same names exist in several joined tables and
				// the map below picks the table.
				oColumns = new string[4]{"DefaultModelId", "UserId", "Name", "AccessType"};
				nType = 1;
				oQGen.FormSelectStmt(oTables, oColumns, -1);

				// Configure the columns for the Select statement. Since the column names are duplicated
				// across multiple tables, we need to be more specific. This mapping enables this by
				// utilizing a numeric ID, '0' would refer to columns[0].
				// The Map contained is a String, used as a representation of an associative
				// list between the column id and the table id.  It looks like:
				// '0=1;1=3;2=2;3=0'
				// '0' refers to columns[0]
				// '1' refers to the table at index 1, in this case tABCUsers.
				oQGen.SetSelectColumnTableMap("0=1;1=3;2=2;3=0");

				// Add Aggregation functions to the specific collected columns.
				// Typically used to sum up values of a particular column.  The string representation of
				// aggregations looks very similar to the ColumnTable Mapping:
				// The first number refers to the column to apply the aggregate function on.
				// The second number refers to the Aggregate type.
				oQGen.AddColumnAggregations("3=5");
				// The result exposes column 0 as ModelId and the aggregated column 3 as Rights.
				oQGen.AddColumnAliases("0=ModelId;3=Rights");

			
				// We now form the Join Statement
				oQGen.CreateJoin(JoinType.INNER, ETables.tABCAccesses,
					ETables.tABCUsers, EProperty.pModelId, EProperty.pOrgRoleId);
				oQGen.CreateJoin(JoinType.INNER, ETables.tABCAccesses,
					ETables.tABCModels, EProperty.pModelId, EProperty.pModelId);
				oQGen.CreateJoin(JoinType.INNER, ETables.tABCAccesses,
					ETables.tABCOrgRole, "OrganizationRoleId", "OrgRoleId");
				oQGen.CreateJoin(JoinType.INNER, ETables.tABCOrgRole,
					ETables.tABCAccessesOrgRole, EProperty.pPropertyId, 
					EProperty.pOrgRoleId);
		
				// Each WhereClause holds its own conditions, and the two are combined with OR
				// below. A row qualifies through the user's own access or through a model
				// reachable by a role.
				WhereClauseCollection oSubWhereClause = oQGen.WherePhrase.SubClauses;
				WhereClause oWhereClause;
				// On the first whereclause, we'll get access defined for a specific user
				oWhereClause = new WhereClause();
				oWhereClause.AddCompareCondition(ETables.tABCAccesses,
					"AccessType", CompareOperator.IS_EQUAL);
				oWhereClause.AddCompareCondition(ETables.tABCOrgRole,
					EProperty.pPropertyId, CompareOperator.EQUAL);
				oSubWhereClause.Add(oWhereClause);

				// We'll now form an OR where condition to retrieve access sent to models
				// accessible to an organizational role.
				oWhereClause = new WhereClause();
				oWhereClause.AddCompareCondition(ETables.tABCModels, 
					EProperty.pPropertyId, CompareOperator.EQUAL);
				// Protected Only.  Public is not allowed to operate on Models
				oWhereClause.AddCompareCondition(ETables.tABCModels, "FolderType", CompareOperator.IS_NOT_EQUAL);

				// Set up the Relationship of an SQLPhrase
				oSubWhereClause.Add(oWhereClause);

				// Anyone accesses the User or the Organization Role.
				oQGen.WherePhrase.Relationship = WhereClauseRelationship.OR;

				// We still need to create an aggregate
				ETables[] oTableGroup = {ETables.tABCUsers, 
											ETables.tABCOrgRole, 
											ETables.tABCModels}; 
				EProperty[] oColumnGroup = {EProperty.pDefaultModelId, 
											   EProperty.pPropertyId, EProperty.pPropertyValueNum};
				oQGen.CreateGroupBy(oTableGroup, oColumnGroup);

				// Create an Sql Statement
				strSql = oQGen.GenerateQuery();


				// UserId is bound twice because both sub-clauses compare a PropertyId with the
				// user. The order follows the four conditions: access type, user, user, folder
				// type.
				DS = queryExecutor.RunSQLReturnDS(strSql, false, 
					new DBParameter("AccessType", DbType.Int32, 0),
					new DBParameter("UserId", DbType.Int32, nUserId),
					new DBParameter("UserId", DbType.Int32, nUserId),
					new DBParameter("FolderType", DbType.Int32, 1)); // FolderType <> the public folder type

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetRightsForModelsByUser()");
			}
			
			return DS;
		}

		/// <summary>
		/// Gets any accessible models for the specified organization role
		/// </summary>
		/// <param name="nRoleId">Organization role id</param>
		/// <returns>Dataset with models</returns>
		public _CABMDataSet GetAccessibleModelsByOrgRole(int nRoleId)
		{
			_CABMDataSet DS = null;
			try
			{
				// No transaction vote and no CtxRaiseError here, so failures reach the caller
				// directly. GetOrgRoleModelRights behaves the same way.
				DS = queryExecutor.RunSPReturnDS("AD_AccesbleModelsByOrgRole_Get", false,
					new DBParameter("OrgRoleId", DbType.Int32, nRoleId));
			}
			catch(Exception e)
			{
				throw e;
			}
			return DS;

		}

		/// <summary>
		/// Gets rights associated to the Model folder by org role
		/// </summary>
		/// <param name="nModelId">model id</param>
		/// <param name="nRoleId">org role id</param>
		/// <returns>dataset of rights</returns>
		public _CABMDataSet GetOrgRoleModelRights(int nModelId, int nRoleId)
		{
			_CABMDataSet DS = null;
			try
			{
				DS = queryExecutor.RunSPReturnDS("AD_ModelOrgRoleRights_Get", false,
					new DBParameter("ModelId", DbType.Int32, nModelId),
					new DBParameter("OrgRoleId", DbType.Int32, nRoleId));
			}
			catch(Exception e)
			{
				throw e;
			}
			return DS;
		}

		/// <summary>
		/// Updates the rights to the specified Model for a corresponding org role
		/// </summary>
		/// <param name="nModelId">model id</param>
		/// <param name="nRoleId">org role id</param>
		/// <param name="nRights">rights</param>
		public void UpdateOrgRoleModelRights(int nModelId, int nRoleId, int nRights)
		{
			try
			{
				queryExecutor.RunSP("AD_ModelOrgRoleRights_Update", false,
					new DBParameter("ModelId", DbType.Int32, nModelId),
					new DBParameter("OrgRoleId", DbType.Int32, nRoleId),
					new DBParameter("Rights", DbType.Int32, nRights));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateOrgRoleModelRights()");
			}
		}

		/// <summary>
		/// Gets users associated to a model
		/// </summary>
		/// <param name="nModelId">model id</param>
		/// <returns>dataset of model users</returns>
		public _CABMDataSet GetModelUsers(int nModelId)
		{
			_CABMDataSet DS = null;
			try
			{
				// The model database name is sent as a string parameter sized to its own length.
				DS = queryExecutor.RunSPReturnDS("AD_ModelUsers_Get", false,
					new DBParameter("ModelId", DbType.Int32, nModelId),
					new DBParameter("ModelName", DbType.String, GetModelDbName().Length, 
					GetModelDbName()));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUsers()");
			}
			return DS;
		}

		/// <summary>
		/// Gets rights for all users and modelTypes by model
		/// </summary>
		/// <param name="nModelId">model id</param>
		/// <returns>dataset of model user rights</returns>
		public _CABMDataSet GetModelUserRightsByModel(int nModelId)
		{
			_CABMDataSet DS = null;
			try
			{
				// Fetched first so its length can size the parameter. An empty name gives a
				// zero-length parameter.
				string strModelNm = GetModelDbName();
				DS = queryExecutor.RunSPReturnDS("AD_RightsByModel_Get", false,
					new DBParameter("modelName", DbType.String, strModelNm.Length, strModelNm),
					new DBParameter("modelId", DbType.Int32, nModelId));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUserRightsByModel()");
			}
			return DS;
		}

		/// <summary>
		/// Gets rights for a user for all models and modelTypes
		/// </summary>
		/// <param name="nUserId">user id</param>
		/// <returns>dataset of rights</returns>
		public _CABMDataSet GetModelUserRightsByUser(int nUserId)
		{
			_CABMDataSet DS = null;
			try
			{
				string strModelNm = GetModelDbName();
				DS = queryExecutor.RunSPReturnDS("AD_RightsByUser_Get", false,
					new DBParameter("userId", DbType.Int32, nUserId),
					new DBParameter("modelName", DbType.String, strModelNm.Length, strModelNm));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUserRightsByUser()");
			}
			return DS;
		}
		
		/// <summary>
		/// Gets all rights for all models
		/// </summary>
		/// <returns>dataset with rights</returns>
		public _CABMDataSet GetModelUserRights()
		{
			_CABMDataSet DS = null;
			try
			{
				string strModelNm = GetModelDbName();
				DS = queryExecutor.RunSPReturnDS("AD_Rights_Get", false,
					new DBParameter("modelName", DbType.String, strModelNm.Length, strModelNm));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUserRights()");
			}
			return DS;
		}

		/// <summary>
		/// Gets the user rights for a specific modelType
		/// </summary>
		/// <param name="nModelType">modelType</param>
		/// <returns>dataset of user rights</returns>
		public _CABMDataSet GetModelUserRightsByType(int nModelType)
		{
			_CABMDataSet DS = null;
			try
			{
				string strModelNm = GetModelDbName();
				DS = queryExecutor.RunSPReturnDS("AD_RightsByType_Get", false,
					new DBParameter("modelName", DbType.String, strModelNm.Length, strModelNm),
					new DBParameter("modelType", DbType.Int32, nModelType));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUserRightsByType()");
			}
			return DS;
		}
		
		/// <summary>
		/// Gets user rights for a specific user and modelType
		/// </summary>
		/// <param name="nUserId">user id</param>
		/// <param name="nModelType">model type</param>
		/// <returns>dataset of rights</returns>
		public _CABMDataSet GetModelUserRightsByUserAndType(int nUserId, int nModelType)
		{
			_CABMDataSet DS = null;
			try
			{
				string strModelNm = GetModelDbName();
				DS = queryExecutor.RunSPReturnDS("AD_RightsByUserAndType_Get", false,
					new DBParameter("modelName", DbType.String, strModelNm.Length, strModelNm),
					new DBParameter("userId", DbType.Int32, nUserId),
					new DBParameter("modelType", DbType.Int32, nModelType));

				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelUserRightsByUserAndType()");
			}
			return DS;
		}


		/// <summary>
		/// Required method for Enterprise Services
		/// </summary>
		protected override void Construct(string constructionString)
		{
		}

		protected override void Activate()
		{
		}

		protected override void Deactivate()
		{
		}

		/// <summary>
		/// Pooled instances keep their fields between activations, including oQGen.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{

			// Be sure to call the base class's Dispose method.
			base.Dispose(disposing);
		}
	}

	#endregion
}
