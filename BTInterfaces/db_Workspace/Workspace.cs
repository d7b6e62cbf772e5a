/*
 * Serves as a COM+ data-tier component that reads and changes a workspace tree of folder and model
 * nodes, along with per-user UI state, item locks, storage text and object permissions. Writes
 * mostly go to named stored procedures through the shared QueryExecutor. Reads build SQL with a
 * QueryGen instance: each method starts a new statement, adds where conditions, generates the text
 * and runs it with DBParameter values for those conditions. Each public method wraps its work in
 * try/catch, votes SetComplete on success and SetAbort on any exception, and passes the exception
 * to Global.CtxRaiseError with the module and method name. Data sets returned to callers stay
 * open, while sets used only inside a method are released with Terminate.
 */
using System;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using System.Data;
using System.Globalization;

using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Workspace;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;

using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTInterfaces.db_Workspace
{
	/// <summary>
	/// These attributes make the class a COM+ serviced component. Just-in-time activation with
	/// Synchronization Required serializes calls on one instance, which matters because every
	/// method reuses the single queryGen field. Transaction Supported lets it join a caller's
	/// transaction, and the SetComplete or SetAbort call in each method casts its vote there.
	/// </summary>
	[ProgId("garretra.abcm.Datatier.Workspace")]
		[ClassInterface(ClassInterfaceType.None)]
		[DescriptionAttribute("Workspace Manager.")]
		[JustInTimeActivation(true)]
		[Transaction(TransactionOption.Supported)]
		[EventTrackingEnabled(true)]
		[MustRunInClientContext(false)]
		[Synchronization(SynchronizationOption.Required)]
		[Guid("51728EB2-9E28-4539-9C6F-7AA1E0455FCD")]
		[ComponentAccessControl]
		public class Workspace:ServicedComponent, IWorkspace
		{
			/// <summary>
			/// Model type value used as a fixed filter on the models table in GetNodeIdFromModelId
			/// and IsModelExists, and compared with the type read back in SetWSItemName.
			/// </summary>
			private const int MODEL_TYPE = 1;
			/// <summary>
			/// Module name passed to Global.CtxRaiseError together with each method name, so
			/// reported errors show where they came from.
			/// </summary>
			private const string MODULENAME = "db_Workspace";
			/// <summary>
			/// One query builder per instance, shared by all methods. Each method redefines the
			/// statement before generating it, so calls must not overlap; the Synchronization
			/// attribute keeps them serialized. It is disposed in Dispose.
			/// </summary>
			private QueryGen queryGen = null;
			/// <summary>
			/// Obtained from QueryExecutor.Instance rather than created here, so Dispose leaves it
			/// alone.
			/// </summary>
			private QueryExecutor queryExecutor = null;
			public Workspace()
			{
				queryGen = new QueryGen();
				queryExecutor = QueryExecutor.Instance;
			}
			//************************************************

			public void ChangeWSItemParent(int lNodeId, int lNewParentId)
			{
				// Moves a node under a new parent by calling WS_ChangeParent. Neither id is
				// checked here before the call.
				try
				{
					String strSPName = "WS_ChangeParent";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("NodeId", DbType.Int32, lNodeId),
						new DBParameter("NewParentId", DbType.Int32, lNewParentId)
						);

					// SetComplete votes to commit and, under just-in-time activation, marks the
					// object done so it deactivates when the call returns.
					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					// Any exception, including one raised by the procedure, votes to abort the
					// surrounding transaction before the error is reported.
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "ChangeWSItemParent()");
				}
			}

			/// <summary>
			/// Creates a workspace item through WS_Item_Create and returns the new node id. String
			/// lengths are passed as parameter sizes, so a null name, description or definition
			/// throws inside the try and goes to SetAbort and CtxRaiseError.
			/// </summary>
			public int CreateWSItem(int lType, string strName,
				string strDescription, string strDefinition,int lDefaultModelId,
				int lUserId, int lParentId, int lExistingObjectId)
			{
				// Stays 0 if the procedure call throws, so 0 is returned when the catch branch
				// completes.
				int lNodeID = 0;

				try
				{
					String strSPName = "WS_Item_Create";

					// An empty definition is replaced with the fixed marker string, so the
					// parameter is never sent with length zero. SaveWSItem, SetStorage and
					// SetWSItemState make the same substitution.
					if (strDefinition.Length <= 0)
					{
						strDefinition = "@#$&";
					}

					// NewNodeId is declared as an output parameter with no input value. The
					// integer result of RunSPReturnInteger becomes the returned node id.
					lNodeID = queryExecutor.RunSPReturnInteger(strSPName, true,
						new DBParameter("Type", DbType.Int32, lType),
						new DBParameter("Name", DbType.String,strName.Length, strName),
						new DBParameter("Description", DbType.String,strDescription.Length, strDescription),
						new DBParameter("Definition", DbType.String,strDefinition.Length, strDefinition),
						new DBParameter("DefaultModel", DbType.Int32,lDefaultModelId),
						new DBParameter("ExistingObjectId", DbType.Int32,lExistingObjectId),
						new DBParameter("ParentId", DbType.Int32,lParentId),
						new DBParameter("UserId", DbType.UInt32,lUserId),
						new DBParameter("NewNodeId", DbType.Int32,null, ParameterDirection.Output)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "CreateWSItem()");
				}

				return lNodeID;
			}

			/// <summary>
			/// Removes one node through WS_Item_Delete; the node id is sent under the name ItemId.
			/// </summary>
			public void DeleteWSItem(int lNodeId)
			{
				try
				{
					String strSPName = "WS_Item_Delete";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("ItemId", DbType.Int32, lNodeId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "DeleteWSItem()");
				}
			}

			/// <summary>
			/// Returns every column of each hierarchy row whose parent id equals nNodeId, one row
			/// per direct child. The set is empty when the node has no children and null if the
			/// query throws. The set is not terminated here.
			/// </summary>
			public _CABMDataSet GetChildren(int nNodeId)
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					//******** Create A Select Statement *****

					ETables[] eTables = new ETables[]{ETables.clsWksHierarchy};
					String[] sColumns = new String[]{"*"};

					queryGen.FormSelectStmt(eTables,sColumns,-1);

					//Set the Where Phrase
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.PARENT_ID , CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();
					// The ParentId value fills the single PARENT_ID condition added above.
					objComponentRS =queryExecutor.RunSQLReturnDS(sSQL, true,
						new DBParameter("ParentId", DbType.Int32, nNodeId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetChildren()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Maps a default model id to a workspace node in two lookups. First it finds the
			/// models row with that DefaultModelId and MODEL_TYPE. Then it finds the hierarchy node
			/// whose ObjectId is that row's Id and whose Type is null. It returns -1 when either
			/// lookup finds nothing.
			/// </summary>
			public int GetNodeIdFromModelId(int lModeId)
			{
				// Holds the models-table Id found by the first query; the second query uses it as
				// the ObjectId filter.
				int lModelObjectID = -1;
				int lNodeId = 0;
				_CABMDataSet objRS = null;

				try
				{
					ETables[] eTables = new ETables[]{ETables.clsModels};
					EProperty[] eProps = new EProperty[]{eProperties.clsModels.ID};
					queryGen.FormSelectStmt(eTables, eProps);
					// Two conditions, filled in the same order by the DefaultModelId and Type
					// parameters below.
					queryGen.WherePhrase.AddCompareCondition(ETables.clsModels, eProperties.clsModels.DEFAULT_MODEL_ID , CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsModels, eProperties.clsModels.MODEL_TYPE, CompareOperator.EQUAL_TO);
					string strQuery = queryGen.GenerateQuery();

					objRS = queryExecutor.RunSQLReturnDS(strQuery, true,
						new DBParameter("DefaultModelId", DbType.Int32, lModeId),
						new DBParameter("Type", DbType.Int32, MODEL_TYPE)
						);
					// If no model of MODEL_TYPE has that default model id, the method votes
					// complete, releases the set and returns -1 without running the second query.
					if (objRS.RecordCount != 0)
					{
						objRS.MoveFirst();
						// For example, if lModeId is 7 and the matching models row has Id 42,
						// lModelObjectID becomes 42, and the next query looks for the hierarchy
						// node whose ObjectId is 42.
						lModelObjectID = Convert.ToInt32(objRS.GetCollect("Id"), CultureInfo.InvariantCulture);
					}
					else
					{
						ContextUtil.SetComplete();
						objRS.Terminate();
						lNodeId = -1;
						return lNodeId;
					}
					// The first set is released before the arrays are reused for the second query.
					objRS.Terminate();
					// Reuses the table array by switching its only entry to the hierarchy table;
					// the property array is reused unchanged.
					eTables[0] = ETables.clsWksHierarchy;
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.OBJECT_ID , CompareOperator.EQUAL_TO);
					// Only nodes with a null Type match. SetWSItemName also treats a null Type as
					// a model node.
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.TYPE, null, false, CompareOperator.IsNull);
					strQuery = queryGen.GenerateQuery();

					objRS =queryExecutor.RunSQLReturnDS(strQuery, true,
						new DBParameter("ObjectId", DbType.Int32, lModelObjectID)
						);
					// Only the first row is read, so if several nodes match, the one returned
					// depends on row order.
					if (objRS.RecordCount != 0)
					{
						objRS.MoveFirst();
						lNodeId = (Convert.ToInt32(objRS.GetCollect("Id"), CultureInfo.InvariantCulture));
					}
					else
					{
						// Same early exit as above: returns -1 when the model has no null-typed
						// node.
						ContextUtil.SetComplete();
						objRS.Terminate();
						lNodeId = -1;
						return lNodeId;
					}
					objRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					// After an exception the method falls through and returns whatever lNodeId
					// held, which is 0 unless the second lookup had already set it.
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetNodeIdFromModelId()");
				}

				return lNodeId;

			}

			/// <summary>
			/// Reads the Storage text of the model behind a node. It joins models to the hierarchy
			/// on Models.Id = hierarchy ObjectId and filters on the node id. It returns "" when no
			/// row matches or the value is null.
			/// </summary>
			public string GetStorage(int lNodeId, int lUserId)
			{
				string strStorage = "";
				_CABMDataSet objComponentRS = null;

				try
				{
					//******** Create A Select Statement *****

					ETables[] eTables = new ETables[]{ETables.clsModels,ETables.clsWksHierarchy};
					EProperty[] eProps = new EProperty[]{eProperties.clsModels.STORAGE};
					queryGen.FormSelectStmt(eTables, eProps);

					//Create a join between models and workspace hierarchy table
					queryGen.CreateJoin(JoinType.InnerJoin, ETables.clsModels, ETables.clsWksHierarchy, eProperties.clsModels.ID ,eProperties.clsWksHierarchy.OBJECT_ID);

					//Set the Where Phrase
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.ID , CompareOperator.EQUAL_TO);
					String strQuery = queryGen.GenerateQuery();
					objComponentRS = queryExecutor.RunSQLReturnDS(strQuery,true,
						new DBParameter("Id", DbType.Int32, lNodeId)
						);
					// adoEOF true means the query returned no rows; that path votes complete,
					// releases the set and returns an empty string.
					if (!objComponentRS.adoEOF)
					{

						objComponentRS.MoveFirst();
						// Column 0 is Storage, the only selected column.
						if (!objComponentRS.IsDBNull(0))
						{
							strStorage = (string)objComponentRS.GetCollect("Storage");
						}
						else
						{
							strStorage = "";
						}
					}
					else
					{
						ContextUtil.SetComplete();
						objComponentRS.Terminate();
						return "";
					}
					objComponentRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetStorage()");
				}

				return strStorage;
			}

			/// <summary>
			/// Returns every row and column of the folder types table with no filter, so no
			/// parameters are passed.
			/// </summary>
			public _CABMDataSet GetWSFolderTypes()
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsWksFolderTypes};
					String[] sColumns = new String[]{"*"};

					queryGen.FormSelectStmt(eTables,sColumns,-1);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();

					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL,true);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetWSFolderTypes()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Returns the set produced by WS_Item_Get for one node; the set is handed to the
			/// caller without being terminated.
			/// </summary>
			public _CABMDataSet GetWSItem(int lNodeId)
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					String strSPName = "WS_Item_Get";

					objComponentRS = queryExecutor.RunSPReturnDS(strSPName, true,
						new DBParameter("NodeId", DbType.Int32, lNodeId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetWSItem()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Returns the model Type and the node's Definition text through out parameters. Both
			/// get defaults first, so they are assigned even when no row matches or the catch runs.
			/// </summary>
			public void GetWSItemDefinition(int lNodeId, out  int enItemType, out  string strDefinition)
			{

				_CABMDataSet objComponentRS = null;
				enItemType = 0;
				strDefinition = "";

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsModels,ETables.clsWksHierarchy};
					EProperty[] eProps = new EProperty[]{eProperties.clsModels.TYPE,eProperties.clsWksHierarchy.DEFINITION};
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.SetSelectColumnTableMap("0=0;1=0");

					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.ID , CompareOperator.EQUAL_TO);
					// The models table is tied to the hierarchy by this column-to-column condition
					// in the where phrase, rather than through CreateJoin as in GetStorage.
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.OBJECT_ID, ETables.clsModels,eProperties.clsModels.ID, CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();
					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL,true,
						new DBParameter("Id", DbType.Int32, lNodeId)
						);
					if (!objComponentRS.adoEOF)
					{
						objComponentRS.MoveFirst();
						enItemType = Convert.ToInt32(objComponentRS.GetCollect("Type"), CultureInfo.InvariantCulture);
						strDefinition = (string)objComponentRS.GetCollect("Definition");
					}
					else
					{
						strDefinition = "";
					}
					objComponentRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					// objComponentRS is still null if the failure came before the query returned,
					// so it is checked before Terminate.
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}
					Global.CtxRaiseError(e, MODULENAME, "GetWSItemDefinition()");
				}
			}

			/// <summary>
			/// Lists workspace items for a type code using one of three queries. Any code other
			/// than 11 is first looked up in the folder types table. If it is a folder type,
			/// hierarchy rows of that Type are returned. If not, the code is taken as a model type,
			/// and hierarchy rows joined to models with that MODEL_TYPE are returned. For example,
			/// a code with a folder types row gives seven hierarchy columns, while a code without
			/// one gives the twelve-column join.
			/// </summary>
			public _CABMDataSet GetWSItemListByType(int itemType)
			{
				_CABMDataSet objComponentRS = null;
				string strSQL = "";

				try
				{

					//******** Create A Folder Select Statement *****

					//* We need to check if it is a user defined folder, if so it does not have corresponding folder type.
					//* To distinguish user defined folders, FolderType = 11

					if (itemType != 11)
					{
						ETables[] eTables = new ETables[]{ ETables.clsWksFolderTypes};
						EProperty[] eProps = new EProperty[]{eProperties.clsWksFolderTypes.FOLDER_NAME,eProperties.clsWksFolderTypes.FOLDER_TYPES_ID};
						queryGen.FormSelectStmt(eTables, eProps);

						//Set the Where Phrase
						queryGen.WherePhrase.AddCompareCondition(ETables.clsWksFolderTypes,eProperties.clsWksFolderTypes.FOLDER_TYPES_ID, CompareOperator.EQUAL_TO);

						//Generate the SQL SELECT query
						strSQL = queryGen.GenerateQuery();
						objComponentRS = queryExecutor.RunSQLReturnDS(strSQL, true,
							new DBParameter("FolderType", DbType.Int32, itemType)
							);
						// HasRows is read before Terminate because the set is released on the next
						// line and only the yes/no answer is needed.
						bool ok = objComponentRS.HasRows;
						objComponentRS.Terminate();

						if (ok == false)
						{
							// Not a folder type, so the code is used as a model type. The inner
							// join on ObjectId = Models.Id leaves out nodes that have no models
							// row.
							ETables[] eTables1 = new ETables[]{ETables.clsWksHierarchy,ETables.clsModels};
							EProperty[] eProps1 = new EProperty[]{eProperties.clsWksHierarchy.ID,eProperties.clsWksHierarchy.NAME,eProperties.clsWksHierarchy.OWNER_ID,eProperties.clsWksHierarchy.OBJECT_ID,eProperties.clsWksHierarchy.PARENT_ID,eProperties.clsModels.MODEL_TYPE,eProperties.clsModels.MODEL_DESCRIPTION,eProperties.clsWksHierarchy.DEFINITION,eProperties.clsModels.DEFAULT_MODEL_ID,eProperties.clsWksHierarchy.DATE_CREATED,eProperties.clsWksHierarchy.DATE_MODIFIED,eProperties.clsModels.STORAGE};
							queryGen.FormSelectStmt(eTables1, eProps1);
							queryGen.SetSelectColumnTableMap("0=0;1=0;2=0;3=0;4=0;5=1;6=1;7=1;8=1;9=0;10=0;11=1");

							queryGen.CreateJoin(JoinType.InnerJoin, ETables.clsWksHierarchy, ETables.clsModels,eProperties.clsWksHierarchy.OBJECT_ID ,eProperties.clsModels.ID);
							queryGen.WherePhrase.AddCompareCondition(ETables.clsModels,eProperties.clsModels.MODEL_TYPE, CompareOperator.EQUAL_TO);
							strSQL = queryGen.GenerateQuery();
							objComponentRS = queryExecutor.RunSQLReturnDS(strSQL, true,
								new DBParameter("Type", DbType.Int32, itemType)
								);
						}
						else
						{
							// A folder type, so only hierarchy columns are selected, filtered by
							// the node's Type.
							eTables = new ETables[]{ETables.clsWksHierarchy};
							eProps = new EProperty[]{eProperties.clsWksHierarchy.ID,eProperties.clsWksHierarchy.NAME,eProperties.clsWksHierarchy.OWNER_ID,eProperties.clsWksHierarchy.OBJECT_ID,eProperties.clsWksHierarchy.PARENT_ID,eProperties.clsWksHierarchy.DATE_CREATED,eProperties.clsWksHierarchy.DATE_MODIFIED};
							queryGen.FormSelectStmt(eTables, eProps);
							queryGen.SetSelectColumnTableMap("0=0;1=0;2=0;3=0;4=0;5=0;6=0");
							queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.TYPE, CompareOperator.EQUAL_TO);
							strSQL = queryGen.GenerateQuery();
							objComponentRS = queryExecutor.RunSQLReturnDS(strSQL, true,
								new DBParameter("FolderType", DbType.Int32, itemType)
								);
						}
					}
					else //* Just a Normal Folder
					{
						// For type 11, this is the same twelve-column join as the model branch,
						// but filtered on the hierarchy Type instead of the model type. Only
						// type-11 nodes that have a matching models row appear.
						ETables[] eTables = new ETables[]{ETables.clsWksHierarchy,ETables.clsModels};
						EProperty[] eProps = new EProperty[]{eProperties.clsWksHierarchy.ID,eProperties.clsWksHierarchy.NAME,eProperties.clsWksHierarchy.OWNER_ID,eProperties.clsWksHierarchy.OBJECT_ID,eProperties.clsWksHierarchy.PARENT_ID,eProperties.clsModels.MODEL_TYPE,eProperties.clsModels.MODEL_DESCRIPTION,eProperties.clsWksHierarchy.DEFINITION,eProperties.clsModels.DEFAULT_MODEL_ID,eProperties.clsWksHierarchy.DATE_CREATED,eProperties.clsWksHierarchy.DATE_MODIFIED,eProperties.clsModels.STORAGE};
						queryGen.FormSelectStmt(eTables, eProps);
						queryGen.SetSelectColumnTableMap("0=0;1=0;2=0;3=0;4=0;5=1;6=1;7=1;8=1;9=0;10=0;11=1");

						queryGen.CreateJoin(JoinType.InnerJoin, ETables.clsWksHierarchy, ETables.clsModels,eProperties.clsWksHierarchy.OBJECT_ID ,eProperties.clsModels.ID);
						queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.TYPE, CompareOperator.EQUAL_TO);

						strSQL = queryGen.GenerateQuery();
						objComponentRS = queryExecutor.RunSQLReturnDS(strSQL, true,
							new DBParameter("FolderType", DbType.Int32, itemType)
							);
					}

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "GetWSItemListByType()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Returns the lock State text for a node's object when that object is locked by
			/// lUserId, joining locked objects to the hierarchy on ObjectId. It returns "" when
			/// there is no such lock row or the state is null.
			/// </summary>
			public string GetWSItemState(int lNodeId, int lUserId)
			{
				_CABMDataSet objComponentRS = null;
				string strState = "";

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsLockedObjects,ETables.clsWksHierarchy};
					EProperty[] eProps = new EProperty[]{eProperties.clsLockedObjects.STATE};
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.SetSelectColumnTableMap("0=0");

					queryGen.CreateJoin(JoinType.InnerJoin, ETables.clsLockedObjects, ETables.clsWksHierarchy,eProperties.clsLockedObjects.OBJECT_ID ,eProperties.clsWksHierarchy.OBJECT_ID);

					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.ID , CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsLockedObjects,eProperties.clsLockedObjects.LOCKED_BY_USER_ID, CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();
					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL,true,
						new DBParameter("Id", DbType.Int32, lNodeId),
						new DBParameter("UserId", DbType.Int32, lUserId)
						);
					if (!objComponentRS.adoEOF)
					{
						objComponentRS.MoveFirst();
						if (objComponentRS.IsDBNull(0))
						{
							strState = "";
						}
						else
						{
							// Read by index 0, the single State column.
							strState = (string)objComponentRS.GetCollect(0);
						}
					}
					objComponentRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}
					Global.CtxRaiseError(e, MODULENAME, "GetWSItemState()");
				}

				return strState;
			}


			/// <summary>
			/// Returns all columns of the hierarchy row with the given id, or an empty set when no
			/// such row exists.
			/// </summary>
			public _CABMDataSet GetWSNode(int lNodeId)
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsWksHierarchy};
					String[] sColumns = new String[]{"*"};

					queryGen.FormSelectStmt(eTables,sColumns,-1);
					//Set the Where Phrase
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.ID, CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();

					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL,true,
						new DBParameter("Id", DbType.Int32, lNodeId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}
					Global.CtxRaiseError(e, MODULENAME, "GetWSNode()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Returns every access control row for the object id, so one object can yield several
			/// role and access entries.
			/// </summary>
			public _CABMDataSet GetWSObjectPermissions(int lObjectId)
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsAccessControl};
					String[] sColumns = new String[]{"*"};

					queryGen.FormSelectStmt(eTables,sColumns,-1);
					//Set the Where Phrase
					queryGen.WherePhrase.AddCompareCondition(ETables.clsAccessControl,eProperties.clsAccessControl.OBJECT_ID , CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					String sSQL = queryGen.GenerateQuery();
					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL,true,
						new DBParameter("ObjectId", DbType.Int32, lObjectId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}
					Global.CtxRaiseError(e, MODULENAME, "GetWSObjectPermissions()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// Reads a user's saved UI state from the user data table, the counterpart of
			/// SetWSState. strState stays empty when the user has no row or the value is null.
			/// </summary>
			public void GetWSState(int lUserId, out String strState)
			{
				_CABMDataSet objComponentRS = null;
				strState = "";

				try
				{
					//******** Create A Select Statement *****
					ETables[] eTables = new ETables[]{ETables.clsUserData};
					EProperty[] eProps = new EProperty[]{eProperties.clsUserData.USER_DATA};
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.SetSelectColumnTableMap("0=0");

					queryGen.WherePhrase.AddCompareCondition(ETables.clsUserData,eProperties.clsUserData.USER_ID, CompareOperator.EQUAL_TO);

					//Generate the SQL SELECT query
					string sSQL = queryGen.GenerateQuery();
					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL, true,
						new DBParameter("UserId", DbType.Int32, lUserId)
						);
					if (!objComponentRS.adoEOF)
					{
						objComponentRS.MoveFirst();
						if (objComponentRS.IsDBNull(0))
						{
							strState = "";
						}
						else
						{
							strState = (string)objComponentRS.GetCollect(0);
						}
					}

					objComponentRS.Terminate();
					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}
					Global.CtxRaiseError(e, MODULENAME, "GetWSState()");
				}
			}

			/// <summary>
			/// Returns the DefaultModelId of a model of MODEL_TYPE whose node sits under lParentId
			/// with the given name. It returns -1 when none is found or the query throws.
			/// </summary>
			public int IsModelExists(string strModelName, int lParentId)
			{
				int lModelID = -1;
				_CABMDataSet objComponentRS = null;

				try
				{
					ETables[] eTables = new ETables[]{ETables.clsModels,ETables.clsWksHierarchy};
					EProperty[] eProps = new EProperty[]{eProperties.clsModels.DEFAULT_MODEL_ID};
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.SetSelectColumnTableMap("0=0");
					queryGen.CreateJoin(JoinType.InnerJoin, ETables.clsModels, ETables.clsWksHierarchy,eProperties.clsModels.ID ,eProperties.clsWksHierarchy.OBJECT_ID);

					queryGen.WherePhrase.AddCompareCondition(ETables.clsModels,eProperties.clsModels.MODEL_TYPE, CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.PARENT_ID , CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.NAME ,CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCaseFunctionToWhereColumns("2=1");
					string sSQL = queryGen.GenerateQuery();
					// Parameter order follows the where conditions: type, then parent id, then
					// name.
					objComponentRS = queryExecutor.RunSQLReturnDS(sSQL, true,
						new DBParameter("Type", DbType.Int32, MODEL_TYPE),
						new DBParameter("ParentId", DbType.Int32, lParentId),
						new DBParameter("Name", DbType.String,strModelName.Length, strModelName)
						);
					if (!objComponentRS.adoEOF)
					{
						objComponentRS.MoveFirst();
						lModelID = Convert.ToInt32(objComponentRS.GetCollect("DefaultModelId"), CultureInfo.InvariantCulture);
					}
					objComponentRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "IsModelExists()");
				}

				return lModelID;
			}

			/// <summary>
			/// Returns the WS_Custom_Hierarchy_Get result for one user; the set is left open for
			/// the caller.
			/// </summary>
			public _CABMDataSet ListCustomWorkspaceHierarchy(int lUserId)
			{
				_CABMDataSet objComponentRS = null;

				try
				{
					String strSPName = "WS_Custom_Hierarchy_Get";

					objComponentRS = queryExecutor.RunSPReturnDS(strSPName, true,
						new DBParameter("UserId", DbType.Int32, lUserId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					if (objComponentRS != null)
					{
						objComponentRS.Terminate();
					}

					Global.CtxRaiseError(e, MODULENAME, "ListCustomWorkspaceHierarchy()");
				}

				return objComponentRS;
			}

			/// <summary>
			/// The same pattern as the custom list, but it calls WS_Standard_Hierarchy_Get with no
			/// parameters.
			/// </summary>
			public _CABMDataSet ListStandardWorkspaceHierarchy()
			{
				_CABMDataSet objComponentRS = null ;

				try
				{
					String strSPName = "WS_Standard_Hierarchy_Get";

					objComponentRS = queryExecutor.RunSPReturnDS(strSPName, true);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "ListStandardWorkspaceHierarchy()");
				}

				return objComponentRS;
			}


			/// <summary>
			/// Saves the type, default model, name, description and definition of an existing item
			/// through WS_Item_Save. Every path that returns gives true; failures are reported only
			/// through CtxRaiseError.
			/// </summary>
			public bool SaveWSItem(int ItemId, int lType, int lDefModelId, string strName,
				string strDescription, string strDefinition)
			{
				try
				{
					String strSPName = "WS_Item_Save";

					if (strDefinition.Length <= 0)
					{
						strDefinition = "@#$&";
					}

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("ItemId", DbType.Int32, ItemId),
						new DBParameter("Type", DbType.Int32, lType),
						new DBParameter("DefModelId", DbType.Int32, lDefModelId),
						new DBParameter("Name", DbType.String,strName.Length, strName),
						new DBParameter("Description", DbType.String,strDescription.Length, strDescription),
						new DBParameter("Definition", DbType.String,strDefinition.Length, strDefinition)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SaveWSItem()");
				}

				return true;
			}


			/// <summary>
			/// Writes the storage text for a node and user through WS_ItemStorage_Set, replacing an
			/// empty string with the same marker used in CreateWSItem.
			/// </summary>
			public void SetStorage(int lNodeId, int lUserId, string strStorage)
			{
				try
				{
					String strSPName = "WS_ItemStorage_Set";

					if (strStorage.Length <= 0)
					{
						strStorage = "@#$&";
					}

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("NodeId", DbType.Int32, lNodeId),
						new DBParameter("UserId", DbType.Int32, lUserId),
						new DBParameter("StrStorage", DbType.String,strStorage.Length, strStorage)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetStorage()");
				}
			}

			/// <summary>
			/// Renames a node through WS_ItemName_Set. When the node's Type is null and its models
			/// row has MODEL_TYPE, it also renames the model object whose id is that row's
			/// DefaultModelId. The procedure runs first, so the follow-up lookups read the node
			/// after the rename.
			/// </summary>
			public void SetWSItemName(int lNodeId, string strName)
			{
				string strSql;
				_CABMDataSet objRS;

				try
				{
					String strSPName = "WS_ItemName_Set";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("ItemId", DbType.Int32, lNodeId),
						new DBParameter("ItemName", DbType.String,strName.Length, strName)
						);

					ETables[] eTables = new ETables[]{ETables.clsWksHierarchy};
					EProperty[] eProps = new EProperty[]{eProperties.clsWksHierarchy.OBJECT_ID,eProperties.clsWksHierarchy.TYPE};
					queryGen.FormSelectStmt(eTables, eProps);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsWksHierarchy,eProperties.clsWksHierarchy.ID , CompareOperator.EQUAL_TO);

					// Column 0 is ObjectId and column 1 is Type, in the order listed in eProps.
					objRS = queryExecutor.RunSQLReturnDS(queryGen.GenerateQuery(), true,
						new DBParameter("Id", DbType.Int32, lNodeId)
						);

					if (!objRS.adoEOF)
					{
						objRS.MoveFirst();
						if (objRS.IsDBNull(1))
						{ // For models & prices, need to update object table as well
							int lObjectID = Convert.ToInt32(objRS.GetCollect(0), CultureInfo.InvariantCulture);

							// The arrays from the first query are overwritten in place. The table
							// becomes models and the two columns become MODEL_TYPE and
							// DEFAULT_MODEL_ID, read back as columns 0 and 1.
							eTables[0] = ETables.clsModels;
							eProps[0] = eProperties.clsModels.MODEL_TYPE;
							eProps[1] = eProperties.clsModels.DEFAULT_MODEL_ID;
							queryGen.FormSelectStmt(eTables, eProps);
							queryGen.WherePhrase.AddCompareCondition(ETables.clsModels,eProperties.clsModels.ID , CompareOperator.EQUAL_TO);

							strSql = queryGen.GenerateQuery();
							// The first set is released and the variable cleared before it is
							// reassigned.
							objRS.Terminate();
							objRS = null;
							objRS = queryExecutor.RunSQLReturnDS(strSql, true,
								new DBParameter("Id", DbType.Int32, lObjectID)
								);
							if (!objRS.adoEOF)
							{
								objRS.MoveFirst();
								// Only type 1 continues. For example, a models row with type 1 and
								// DefaultModelId 42 updates the name where Objects.ID is 42; any
								// other type leaves that name unchanged.
								if (Convert.ToInt16(objRS.GetCollect(0), CultureInfo.InvariantCulture) == MODEL_TYPE)
								{ // MODEL_TYPE
									eProps = new EProperty[]{eProperties.clsObjects.NAME};

									// The update names the model objects table, while the column
									// and the condition use properties of the objects table.
									queryGen.FormUpdateStmt(ETables.clsModelObjects, eProps);
									queryGen.WherePhrase.AddCompareCondition(ETables.clsObjects, eProperties.clsObjects.ID ,CompareOperator.EQUAL_TO);

									strSql = queryGen.GenerateQuery();
									queryExecutor.RunSQL(strSql, false,
										new DBParameter("Name", DbType.String,strName.Length, strName),
										new DBParameter("Id", DbType.Int32, Convert.ToInt32(objRS.GetCollect(1), CultureInfo.InvariantCulture))
										);
								}
							}
						}

					}
					// Releases whichever set objRS last held: the node query if no model lookup
					// ran, otherwise the models query.
					objRS.Terminate();

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetWSItemName()");
				}
			}

			/// <summary>
			/// Passes the node together with both the old and the new owner id to WS_Owner_Set.
			/// </summary>
			public void SetWSItemOwner(int lNodeId, int lOldUserId, int lNewUserId)
			{
				try
				{
					String strSPName = "WS_Owner_Set";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("NodeId", DbType.Int32, lNodeId),
						new DBParameter("OldUserId", DbType.Int32, lOldUserId),
						new DBParameter("NewUserId", DbType.Int32, lNewUserId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetWSItemOwner()");
				}
			}

			/// <summary>
			/// Stores a node's state text for one user through WS_ItemState_Set, swapping an empty
			/// string for the marker as CreateWSItem does.
			/// </summary>
			public void SetWSItemState(int lNodeId, int lUserId, string strState)
			{
				try
				{
					String strSPName = "WS_ItemState_Set";

					if (strState.Length <= 0)
					{
						strState = "@#$&";
					}

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("NodeId", DbType.Int32, lNodeId),
						new DBParameter("UserId", DbType.Int32, lUserId),
						new DBParameter("strState", DbType.String,strState.Length, strState)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetWSItemState()");
				}
			}

			/// <summary>
			/// Sends one object, organisation role and access type to WS_Permissions_Set per call.
			/// </summary>
			public void SetWSObjectPermissions(int lObjectId, int lOrgRoleId, int lAccessType)
			{
				try
				{
					String strSPName = "WS_Permissions_Set";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("ObjectId", DbType.Int32, lObjectId),
						new DBParameter("OrgRoleId", DbType.Int32, lOrgRoleId),
						new DBParameter("AccessType", DbType.Int32, lAccessType)
						);
					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetWSObjectPermissions()");
				}
			}

			/// <summary>
			/// Unlike the other setters, this sends an empty state string as is, with length zero
			/// and no marker substitution.
			/// </summary>
			public void SetWSState(int lUserId, string strStateXml)
			{
				//******** Save User's UI State *****
				try
				{
					String strSPName = "WS_UserData_Set";

					queryExecutor.RunSP(strSPName, true,
						new DBParameter("strState", DbType.String,strStateXml.Length, strStateXml),
						new DBParameter("UserId", DbType.Int32, lUserId)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "SetWSState()");
				}
			}

			/// <summary>
			/// Stamps the item's DATE_CREATED column with the current time in UTC. Zero or negative
			/// ids skip the update but still vote complete.
			/// </summary>
			public void UpdateItemDate(int lNodeId)
			{
				try
				{
					if (lNodeId > 0)
					{
						EProperty[] eProps = new EProperty[]{eProperties.clsWksHierarchy.DATE_CREATED};
						queryGen.FormUpdateStmt(ETables.clsWksHierarchy, eProps);
						queryGen.WherePhrase.AddCompareCondition(ETables.clsObjects, eProperties.clsObjects.ID , CompareOperator.EQUAL_TO);
						string strQuery = queryGen.GenerateQuery();
						DateTime dtCurrentDate = DateTime.Now;
						// Converted to UTC before being bound as a DbType.Date parameter.
						dtCurrentDate = dtCurrentDate.ToUniversalTime();
						queryExecutor.RunSQL(strQuery,true,
							new DBParameter("DateCreated", DbType.Date,dtCurrentDate),
							new DBParameter("Id", DbType.Int32, lNodeId)
							);
					}

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "UpdateItemDate()");
				}
			}

			/// <summary>
			/// Sets MODEL_DESCRIPTION on rows matched by object name and type, so every row that
			/// shares that name and type is updated, not just one node.
			/// </summary>
			public void UpdateItemDescription(string itemName, int itemType, string strItemDesc)
			{
				try
				{
					EProperty[] eProps = new EProperty[]{eProperties.clsModels.MODEL_DESCRIPTION};
					queryGen.FormUpdateStmt(ETables.clsModels, eProps);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsObjects, eProperties.clsObjects.NAME , CompareOperator.EQUAL_TO);
					queryGen.WherePhrase.AddCompareCondition(ETables.clsObjects, eProperties.clsObjects.TYPE , CompareOperator.EQUAL_TO);
					string strQuery = queryGen.GenerateQuery();
					queryExecutor.RunSQL(strQuery,true,
						new DBParameter("Description", DbType.String,strItemDesc.Length, strItemDesc),
						new DBParameter("Name", DbType.String,itemName.Length, itemName),
						new DBParameter("Type", DbType.Int32, itemType)
						);

					ContextUtil.SetComplete();
				}
				catch (Exception e)
				{
					ContextUtil.SetAbort();
					Global.CtxRaiseError(e, MODULENAME, "UpdateItemDescription()");
				}
			}

			#region " C O M  +   A C T I V A T I O N "
			/// <summary>
			/// The COM+ lifecycle hooks are empty, so the queryGen and queryExecutor set up in the
			/// constructor carry over between activations.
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
			/// Returning true reports to COM+ that the instance may be pooled.
			/// </summary>
			protected override bool CanBePooled()
			{
				return true;
			}

			protected override void Dispose(bool disposing)
			{
				// Disposes the query builder owned by this instance before base disposal; the
				// shared QueryExecutor is not touched.
				queryGen.Dispose();
				base.Dispose(disposing);
			}

			#endregion " C O M  +   A C T I V A T I O N "
		}
}
