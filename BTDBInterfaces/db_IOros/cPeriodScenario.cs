namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros 
{

	#region using
	using System;
	using System.EnterpriseServices;
	using System.Runtime.InteropServices;
	using System.Globalization;
	using System.Collections;
	using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
	using garretra.abcm.Datatier.DAL;
	using garretra.abcm.Datatier.QG;
	using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
	#endregion

	#region class iPeriodScenario
	[ ProgId("garretra.abcm.Datatier.PeriodScenario")]
		[ Transaction( TransactionOption.Supported ), EventTrackingEnabled( true )]
		[ Guid("645D139B-15F0-4b2c-B89C-EAD4FFD94A20")]
		[ ClassInterface( ClassInterfaceType.None )]
		[ MustRunInClientContext( false )]
		[ Synchronization( SynchronizationOption.Required )]
		[ JustInTimeActivation(true) ]
		[ComponentAccessControl(true)]
		[ Description("Period Scenario")]
		public class cPeriodScenario : ServicedComponent, IPeriodScenario, IDisposable
	{
		#region declarations
		private string modName = "DB_IOROS.PeriodScenario";
		QueryGen qgen = null;
		QueryExecutor qE = null;
		#endregion

		#region pregenerated code
		/// <summary>
		/// qgen is per instance and reused across calls; qE is the shared QueryExecutor.Instance.
		/// </summary>
		public cPeriodScenario()
		{
			qgen = new QueryGen();
			qE = QueryExecutor.Instance;
		}

		#endregion

		#region GetModelPeriodScenarios
		/// <summary>
		/// Returns the completed period scenario rows for the model, six identifying columns each.
		/// </summary>
		public _CABMDataSet GetModelPeriodScenarios(int modelID)
		{
			_CABMDataSet dsRetVal = null;
			
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.ePeriodScenarios
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eModelId,
					ABCTYPESLib.EProperty.ePoolId,
					ABCTYPESLib.EProperty.ePSType,
					ABCTYPESLib.EProperty.eScenarioModelApptId,
					ABCTYPESLib.EProperty.ePeriodModelApptId,
					ABCTYPESLib.EProperty.ePSModelId
				};

				qgen.FormSelectStmt(eRetTables, eRetColumns);
				qgen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);

				// Grouping on all six returned columns leaves one row per distinct combination.
				qgen.CreateGroupBy(eRetTables, eRetColumns);

				string strSql = qgen.GenerateQuery();

				dsRetVal = qE.RunSQLReturnDS(strSql, true, new DBParameter("ModelId",System.Data.DbType.Int32, modelID));
				
				ContextUtil.SetComplete();
			}
			catch(Exception err)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(err,modName,"AddLevel");
			}
			
			return dsRetVal;
		}
		#endregion

		#region GetActivePeriodScenarioPairs
		//! get unique period scenario pairs in the formulas directly on the given attribute
		/*!
		 * given an attribute, add to the period scenario tree, all period scenario pairs for any formula member
		 * on the given attribute (min scope, max scope, calculation)
		 * 
		 * \param modelID int: id of the model this query is to be run against
		 * \param itemID int: id of the attribute these ps pairs are to be in formulas
		 * \param action int action being performed on the pair
		 * \return dsRetVal
		 * 
		 */
		public _CABMDataSet GetActivePeriodScenarioPairs(int modelID, int itemID, int itemType, int action)
		{
			_CABMDataSet dsRetVal = null;
			// itemType and action arrive as plain ints and are cast without a range check. A value
			// that matches no branch leaves dsRetVal null, and the caller then gets an empty set.
			ABCTYPESLib.EVerbType eAction = (ABCTYPESLib.EVerbType) action;
			ABCTYPESLib.EItemType eItemType = (ABCTYPESLib.EItemType) itemType;
			try
			{
				// The item type picks the query. An activity is handled only for eNodeSelect, and
				// a bare pair only for eNodeSelect; any other action on them yields an empty set.
				if (eItemType == ABCTYPESLib.EItemType.eDriver)
				{
					dsRetVal = GetDriverSql(modelID, itemID, eAction);	
				}else if((eItemType == ABCTYPESLib.EItemType.eDriverMeasure) || (eItemType == ABCTYPESLib.EItemType.eOutput) || 
					(eItemType == ABCTYPESLib.EItemType.eOutputMeasure) || (eItemType == ABCTYPESLib.EItemType.eDriverRegression))
				{
					dsRetVal = GetAttributeSQL(modelID, itemID, eAction);
				}
				else if((eItemType == ABCTYPESLib.EItemType.eActivity) && (eAction == ABCTYPESLib.EVerbType.eNodeSelect))
				{
					dsRetVal = GetAttributeCtrSQL(modelID, itemID, eAction);
				}
				else if (eItemType == ABCTYPESLib.EItemType.eDimAttributeLeaf)
				{
					dsRetVal = GetDimAttributeLeafSql(modelID, itemID, eAction);
				}
				else if (eItemType == ABCTYPESLib.EItemType.eDimAttributeMember)
				{
					dsRetVal = GetDimAttributeMemberSql(modelID, itemID,  eAction);
				}
				else if (eItemType == ABCTYPESLib.EItemType.eDimension)
				{
					dsRetVal = GetDimensionAttributeSql(modelID, itemID, eAction);
				}
				else if ( (eItemType == ABCTYPESLib.EItemType.ePeriodScenarioPeriod ) || 
					     ( eItemType == ABCTYPESLib.EItemType.ePeriodScenarioScenario ) ) 
				{
						dsRetVal = GetPeriodScenarioSql(modelID, itemID, eItemType, eAction);
				}
				else if (eItemType == ABCTYPESLib.EItemType.ePeriodScenario )  // a period scenario pair called directly, not part of another tree
				{
					if( eAction == ABCTYPESLib.EVerbType.eNodeSelect ) // if something underneath me needs updateing
					{
						ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
						{
							ABCTYPESLib.ETables.ePeriodScenarios,
							ABCTYPESLib.ETables.ePeriod,
							ABCTYPESLib.ETables.eScenario
						};

						ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
						{
							ABCTYPESLib.EProperty.eName,
							ABCTYPESLib.EProperty.eName,
							ABCTYPESLib.EProperty.ePSType
						};

						QueryGen q = new QueryGen();
						q.FormSelectStmt(eRetTables, eRetColumns);
						// Each entry maps a column index to a table index. Column 0 (eName) comes
						// from table 1 (ePeriod), column 1 (eName) from table 2 (eScenario), and
						// column 2 (ePSType) from table 0 (ePeriodScenarios).
						q.SetSelectColumnTableMap("0=1;1=2;2=0");
						// Both name columns are called Name, so the aliases are what keep them
						// apart in the result.
						q.AddColumnAliases("0=PeriodName;1=ScenarioName");
						// A pair row's ModelId holds the period's ModelApptId and its PoolId holds
						// the scenario's ModelApptId. These two conditions resolve both names.
						q.WherePhrase.AddCompareCondition( eRetTables[0], ABCTYPESLib.EProperty.eModelId, 
							eRetTables[1], ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
						q.WherePhrase.AddCompareCondition( eRetTables[0], ABCTYPESLib.EProperty.ePoolId, 
							eRetTables[2], ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
						q.WherePhrase.AddCompareCondition(eRetTables[0], ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
						string sql=q.GenerateQuery();
						dsRetVal = qE.RunSQLReturnDS(sql, true, 
							new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
					}
				} 		
				ContextUtil.SetComplete();
			}
			catch(Exception err)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(err, modName,"::GetActivePeriodScenarioPairs()");
			}
			
			// Callers never receive null: failures and unmatched item types both come back as an
			// empty CABMDataSet.
			return (dsRetVal != null) ? dsRetVal : new CABMDataSet();
		}
		#endregion

		#region GetAttributeSQL
		//! for attributes, get me my actives
		/*!
		 * given the attributes
		 * = get a property sqlcollection (get my attribute formulas), 
		 * get a measure sqlcollection for measure sql collection
		 * 
		 * \param itemID int id of the attribute
		 * \param modelID int id of the model
		 * \return dsRetVal
		 */
		private _CABMDataSet GetAttributeSQL( int modelID, int itemID, ABCTYPESLib.EVerbType action)
		{
			// The private query helpers cast no transaction vote; GetActivePeriodScenarioPairs
			// votes once for the whole request.
			_CABMDataSet dsRetVal = null;
			QueryGen qGen = new QueryGen();
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eAttribute,
					ABCTYPESLib.ETables.ePeriodScenarios,
					ABCTYPESLib.ETables.ePeriod,
					ABCTYPESLib.ETables.eScenario
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.ePSType,
					ABCTYPESLib.EProperty.eModelApptId,
					ABCTYPESLib.EProperty.eModelApptId
				};

				qGen.FormSelectStmt(eRetTables, eRetColumns);
				qGen.Distinct = true;
				qGen.AddModelIDToTables("0", modelID);
				// Selects period name, scenario name and pair type, then the period and scenario
				// ModelApptId, aliased PeriodId and ScenarioId. Column 2 keeps its own name.
				qGen.SetSelectColumnTableMap("0=2;1=3;2=1;3=2;4=3");
				qGen.AddColumnAliases("0=PeriodName;1=ScenarioName;3=PeriodId;4=ScenarioId");
				// The attribute row carries the same ModelId/PoolId as the pair, and those two
				// values also select the period and the scenario.
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eModelId, 
					ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.ePoolId, ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
					 ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
					ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
				// Bound by the AttributeId parameter, which is itemID.
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eAttributeId, CompareOperator.Equal);

				string sql = qGen.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, 
					new DBParameter("ModelId", System.Data.DbType.Int32, modelID),
					new DBParameter("AttributeId", System.Data.DbType.Int32, itemID));
			}
			
			catch(Exception err)
			{
				Global.CtxRaiseError(err,modName,"::GetAttributeSQL()");
			}
			
			return dsRetVal;
		}
		#endregion
		
		#region GetAttrChildren
		//! retrieves all the child attributes for this attribute
		/*!
		 * simple recursive function
		 * 
		 * \param iModelID int id of the model to run agains
		 * \param iAttrID int id of the attribute to find the children of
		 * \param IDs int[] the ids found
		 * \return void
		 */
		private void GetAttrChildren(int modelID, int itemID, ref int[] IDs)
		{
			// Walks the attribute tree below itemID. Children of the four measure/output types are
			// appended to IDs. Any other child is descended into without its own id being added.
			// IDs must not be null, and the links must form a tree, because nothing here skips an
			// id that has already been seen.
			_CABMDataSet dsRetVal = null;
			System.Array tmpArray = IDs;
			cAttribute bt = null;

			try
			{
				bt = new cAttribute();
				dsRetVal = bt.GetChildren(modelID, itemID, (int) ABCTYPESLib.EFunctionVerb.eFindChildren);

				int iCurrent=0; ABCTYPESLib.EItemType eItemType;
				
				// iCurrent is the next free slot, which is always the current length.
				iCurrent = tmpArray.Length;
			
				if (dsRetVal.RecordCount > 0)
				{
					while( dsRetVal.Read() )
					{
						eItemType = (ABCTYPESLib.EItemType) (Convert.ToInt16(dsRetVal.GetCollect("Type"),
							NumberFormatInfo.InvariantInfo));
						switch( eItemType )
						{
							case ABCTYPESLib.EItemType.eDriverMeasure:
							case ABCTYPESLib.EItemType.eOutput:
							case ABCTYPESLib.EItemType.eOutputMeasure:
							case ABCTYPESLib.EItemType.eDriverRegression:
								// The array grows by one per hit. Example: {-1} plus an eOutput
								// child with id 7 gives {-1, 7}.
								tmpArray = Global.Resize(tmpArray, iCurrent+1);
								tmpArray.SetValue( Convert.ToInt32(dsRetVal.GetCollect("Id"), NumberFormatInfo.InvariantInfo), 
									iCurrent );
								iCurrent++;
								break;
							default:
								// The array is written back before recursing because the recursive
								// call reads and grows IDs by ref. Afterwards the new length
								// becomes the next free slot.
								IDs = (int[]) tmpArray;
								GetAttrChildren(modelID, Convert.ToInt32(dsRetVal.GetCollect("Id"), NumberFormatInfo.InvariantInfo), 
									ref IDs);
								tmpArray = IDs;
								iCurrent = tmpArray.Length;
								break;
						}
						dsRetVal.MoveNext();
					}
					// IDs is replaced only when rows came back; with no children it is left as
					// passed in.
					IDs = (int[]) tmpArray;
				}
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err,modName,"::GetAttrChildren()");
			}
			finally
			{
				// The cAttribute is disposed whether or not the lookup failed.
				if (bt != null)
				{
					bt.Dispose();
				}
			}
		}
		#endregion

		#region GetAttributeCtrSQL

		private _CABMDataSet GetAttributeCtrSQL(int modelId, int itemID, ABCTYPESLib.EVerbType action)
		{
			_CABMDataSet dsRetVal = null;
			QueryGen qGen = new QueryGen();
			try
			{
				// The -1 seed means the IN list is never empty. itemID itself is not added, so
				// only collected descendants take part in the match.
				int[] iAttr = new int[1] { -1 };
				GetAttrChildren(modelId, itemID, ref iAttr);
		
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eAttribute,
					ABCTYPESLib.ETables.ePeriodScenarios,
					ABCTYPESLib.ETables.ePeriod,
					ABCTYPESLib.ETables.eScenario
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[]
				{
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.ePSType
				};

			
				qGen.FormSelectStmt(eRetTables, eRetColumns);
				qGen.Distinct = true;
				qGen.AddModelIDToTables("0", modelId);
				qGen.SetSelectColumnTableMap("0=2;1=3;2=1");
				qGen.AddColumnAliases("0=PeriodName;1=ScenarioName");

				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eModelId, 
					ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.ePoolId, ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
					 ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
					ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
				// Because of the seed the length is at least 1, so this condition is always added.
				if (iAttr.Length > 0)
				{
					qGen.WherePhrase.AddINCondition(ABCTYPESLib.ETables.eAttribute, ABCTYPESLib.EProperty.eAttributeId, iAttr);
				}

				string sql = qGen.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("ModelId", System.Data.DbType.Int32, modelId));
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetAttributeCtrSQL()");
			}
			return dsRetVal;
		}
		#endregion
		
		#region GetDimensionAttributeSql
		//! gets all the period scenarios for formulas touching attributes of given dimension
		/*!
		 * given a dimension, return ps pairs for any formula touching its leaf attributes
		 * 
		 * \param modelID int the modelID to search against
		 * \param itemID int the dimension whose leaf attributes are to be used
		 * \param eAction ABCTYPESLib.EVerbType the action being performed on the leaf attributes
		 * \return dsRetVal
		 */
		private _CABMDataSet GetDimensionAttributeSql(int modelID, int itemID, ABCTYPESLib.EVerbType eAction)
		{
			_CABMDataSet dsRetVal = null;
			QueryGen qGen = new QueryGen();
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eDimAttribute,
					ABCTYPESLib.ETables.ePeriodScenarios,
					ABCTYPESLib.ETables.ePeriod,
					ABCTYPESLib.ETables.eScenario
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[]
				{
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.ePSType
				};

				qGen.FormSelectStmt(eRetTables, eRetColumns);
				qGen.Distinct = true;
				qGen.AddModelIDToTables("0", modelID);
				qGen.SetSelectColumnTableMap("0=2;1=3;2=1");
				qGen.AddColumnAliases("0=PeriodName;1=ScenarioName");

				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, 
					ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
					 ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
					ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
				// The column name is built from the dimension id, for example itemID 3 gives Dim3.
				// Rows are kept when Dim3 is greater than the parameter, which is bound to 0.
				// InvariantInfo keeps the digits independent of culture, and the parameter name
				// must equal the column name.
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, "Dim" + itemID.ToString(NumberFormatInfo.InvariantInfo), 
					CompareOperator.Greater);

				string sql = qGen.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("ModelId", System.Data.DbType.Int32, modelID),
					new DBParameter("Dim" + itemID.ToString(NumberFormatInfo.InvariantInfo), System.Data.DbType.Int32, 0));
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetDriverSql()");
			}
			return dsRetVal;
		}
		#endregion
		
		#region GetDimAttributeLeafSql
		//! get all the ps pairs for the given leaf attribute
		/*!
		 * given a leaf attr of a dimension, get ps pairs for any formula that touches a member on the dimension
		 * 
		 * \param modelID int the model ID to run the query agains
		 * \param itemID int the id of the leaf attribute
		 * \param action ABCTYPESLib.EVerbType the ation being performed on the leaf attribute
		 * \return dsRetVal
		 */
		private _CABMDataSet GetDimAttributeLeafSql(int modelID, int itemID, ABCTYPESLib.EVerbType action)
		{
			_CABMDataSet dsRetVal = null;
			try
			{
				// first, get the dimension that this leaf is on, so we can decide which dimArray we need to look in, e.g. Dim1..DimN
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eDimension
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eDimensionId
				};
				QueryGen qG = new QueryGen();

				// First query: look up which dimension the leaf belongs to, using the Id
				// parameter.
				qG.FormSelectStmt(eRetTables, eRetColumns, modelID);
				qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eNIL, ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );

				string sql= qG.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("Id", System.Data.DbType.Int32, itemID));

				if (dsRetVal.RecordCount > 0)
				{
					int iDim = 0;
					if (dsRetVal.Read())
					{
						iDim = Convert.ToInt32(dsRetVal.GetCollect("DimensionId"), NumberFormatInfo.InvariantInfo);
						// then formk it
						eRetTables = new ABCTYPESLib.ETables[] 
						{
							ABCTYPESLib.ETables.eDimAttribute,
							ABCTYPESLib.ETables.ePeriodScenarios,
							ABCTYPESLib.ETables.ePeriod,
							ABCTYPESLib.ETables.eScenario
						};

						eRetColumns = new ABCTYPESLib.EProperty[]
						{
							ABCTYPESLib.EProperty.eName,
							ABCTYPESLib.EProperty.eName,
							ABCTYPESLib.EProperty.ePSType
						};

						// and query
						qG.FormSelectStmt(eRetTables, eRetColumns);
						qG.Distinct = true;
						qG.AddModelIDToTables("0", modelID);
						qG.SetSelectColumnTableMap("0=2;1=3;2=1");
						qG.AddColumnAliases("0=PeriodName;1=ScenarioName");

						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, 
							ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal );
						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal);
						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
							ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
							ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
						// Example: leaf 42 on dimension 2 matches rows where Dim2 = 42.
						qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, "Dim" + iDim.ToString(NumberFormatInfo.InvariantInfo) , 
							CompareOperator.Equal);

						sql = qG.GenerateQuery();

						dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("ModelId", System.Data.DbType.Int32, modelID), 
							new DBParameter("Dim" + iDim.ToString(NumberFormatInfo.InvariantInfo), System.Data.DbType.Int32, itemID));
					}
				}
				else
				{
					// An unknown leaf releases the dataset and returns null, which
					// GetActivePeriodScenarioPairs turns into an empty set.
					dsRetVal.Terminate();
					dsRetVal = null;
				}
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetDimAttributeLeafSQL()");
			}
			return dsRetVal;
		}
		#endregion
		
		#region GetDimAttrChildren
		//! simple recursive function to get all the members uder a given member on the given dimension
		/*!
		 * recursive function to get all the members under a given member, on the given dimension
		 * 
		 * \param dimensionID int the dimension to get members from
		 * \param parent int the parent of the members to get
		 * \oaram IDs ref ArrayList the array list to put the ids into
		 * \return void
		 */
		private void GetDimAttrChildren(int modelID, int dimensionID, int itemID, ref ArrayList IDs)
		{
			// Depth first, with each child added before its own children. Errors at any depth go
			// through CtxRaiseError.
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eDimension
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eModelApptId
				};
				QueryGen qG = new QueryGen();

				qG.FormSelectStmt(eRetTables, eRetColumns, modelID);
				qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eNIL, ABCTYPESLib.EProperty.eParentId, CompareOperator.Equal );

				string sql= qG.GenerateQuery();
				_CABMDataSet dsRetval = qE.RunSQLReturnDS(sql, true, new DBParameter("ParentId", System.Data.DbType.Int32, itemID));
				while(dsRetval.Read())
				{
					IDs.Add(Convert.ToInt32(dsRetval.GetCollect("Id"), NumberFormatInfo.InvariantInfo));
					GetDimAttrChildren(modelID, dimensionID, Convert.ToInt32(dsRetval.GetCollect("Id"), NumberFormatInfo.InvariantInfo), ref IDs);
					dsRetval.MoveNext();
				}
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetDimAttrChildren()");
			}
		}
		#endregion
		
		#region GetDimAttributeMemberSql
		//! get all the ps pairs for the given member
		/*!
		 * given a member, get all the ps pairs for any formula touching it, any of it's members, 
		 * no need here to do the child attribute finding in the sql for leaf atribute array
		 * 
		 * \param modelID int the model ID to run the query agains
		 * \param itemID int the id of the member
		 * \param action ABCTYPESLib.EVerbType the ation being performed on the leaf attribute
		 * \return dsRetVal
		 */
		private _CABMDataSet GetDimAttributeMemberSql(int modelID, int itemID, ABCTYPESLib.EVerbType eAction)
		{
			_CABMDataSet dsRetVal = null;
			try
			{
				// eLeafSelect treats the member as a leaf. eNodeSelect covers the member and all
				// of its descendants. Any other action returns null.
				if (eAction == ABCTYPESLib.EVerbType.eLeafSelect)
				{
					// get the actives for the leaf attribute of this member
					dsRetVal = GetDimAttributeLeafSql(modelID, itemID, eAction);
				}
				else if (eAction == ABCTYPESLib.EVerbType.eNodeSelect)
				{
					
					// given the member, get the attribute ids for this and all it's children (members)
							
					// 1) get the children
					ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
					{
						ABCTYPESLib.ETables.eDimension
					};

					ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
					{
						ABCTYPESLib.EProperty.eDimensionId
					};
					QueryGen qG = new QueryGen();

					qG.FormSelectStmt(eRetTables, eRetColumns, modelID);
					qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eNIL, ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );

					string sql= qG.GenerateQuery();
					dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("Id", System.Data.DbType.Int32, itemID));

					if (dsRetVal.RecordCount > 0)
					{
						int iDim = 0;
						if (dsRetVal.Read())
						{
							iDim = Convert.ToInt32(dsRetVal.GetCollect("DimensionId"), NumberFormatInfo.InvariantInfo);

							ArrayList alIDs = new ArrayList();
							// The member is added first so that its own column value also matches.
							alIDs.Add(itemID);
							GetDimAttrChildren(modelID, iDim, itemID, ref alIDs);
							// ToArray(typeof(int)) needs every entry to be a boxed int, and only
							// ints are ever added. Example: member 10 with children 11 and 12,
							// where 11 has child 13, gives {10, 11, 13, 12}.
							int[] iIDs = (int[]) alIDs.ToArray(typeof(int));
							eRetTables = new ABCTYPESLib.ETables[] 
							{
								ABCTYPESLib.ETables.eDimAttribute,
								ABCTYPESLib.ETables.ePeriodScenarios,
								ABCTYPESLib.ETables.ePeriod,
								ABCTYPESLib.ETables.eScenario
							};

							eRetColumns = new ABCTYPESLib.EProperty[]
							{
								ABCTYPESLib.EProperty.eName,
								ABCTYPESLib.EProperty.eName,
								ABCTYPESLib.EProperty.ePSType
							};

							// and query
							qG.FormSelectStmt(eRetTables, eRetColumns);
							qG.Distinct = true;
							qG.AddModelIDToTables("0", modelID);
							qG.SetSelectColumnTableMap("0=2;1=3;2=1");
							qG.AddColumnAliases("0=PeriodName;1=ScenarioName");

							// Period and scenario are tied to the pair, and the dim attribute is
							// tied to period and scenario. By transitivity this is the same link
							// the other queries make directly.
							qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
							qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
								ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
							qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
								ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
							qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, 
								ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
							qG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, 
								ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
							qG.WherePhrase.AddINCondition(ABCTYPESLib.ETables.eDimAttribute, "Dim" + iDim.ToString(NumberFormatInfo.InvariantInfo) , 
								iIDs);

							sql = qG.GenerateQuery();

							dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
						}
					}
					else
					{
						dsRetVal.Terminate();
						dsRetVal = null;
					}
				}
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetDimAttributeMemberSql()");
			}
			return dsRetVal;
		}
		#endregion
		
		#region GetDriverSql
		//! get all the ps pairs for a given driver
		/*!
		 * given a Driver, return all ps pairs for any formula containing this driver
		 * 
		 * \param itemID int the driver id
		 * \modelID int the model to run the querie agains
		 * \action eVerbType the action driver
		 * \return dsRetVal
		 */
		private _CABMDataSet GetDriverSql(int modelID, int itemID, ABCTYPESLib.EVerbType action)
		{
			_CABMDataSet dsRetVal = null;
			QueryGen qGen = new QueryGen();
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eDimAttribute,
					ABCTYPESLib.ETables.ePeriodScenarios,
					ABCTYPESLib.ETables.ePeriod,
					ABCTYPESLib.ETables.eScenario
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[]
				{
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.ePSType
				};

				qGen.FormSelectStmt(eRetTables, eRetColumns);
				qGen.Distinct = true; // get me distinct period names, scenario names, don't list the type the same, we don't need it to differentiate

				qGen.AddModelIDToTables("0", modelID);
				qGen.SetSelectColumnTableMap("0=2;1=3;2=1");
				qGen.AddColumnAliases("0=PeriodName;1=ScenarioName");
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, 
					ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriodScenarios, ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.ePeriod, ABCTYPESLib.EProperty.eModelApptId, 
					 ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eModelId, CompareOperator.Equal);
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eScenario, ABCTYPESLib.EProperty.eModelApptId, 
					ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.ePoolId, CompareOperator.Equal );
				// Bound by the DriverId parameter, which is itemID.
				qGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eDimAttribute, ABCTYPESLib.EProperty.eDriverId, CompareOperator.Equal);

				string sql = qGen.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, 
					new DBParameter("ModelId", System.Data.DbType.Int32, modelID),
					new DBParameter("DriverId", System.Data.DbType.Int32, itemID));
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetDriverSql()");
			}
			return dsRetVal;
		}
		#endregion
		
		#region GetPeriodScenarioChildren
		//! hlper function to retrieve all the ids for the children under me
		/*!
		 * helper function that returns all the ids found for teh children underneth me for the table specified
		 * 
		 * \param itemID int id to search for parent ids
		 * \param IDs ref ArrayList the ids that are found
		 * \param eTable ABCTYPESLib.ETables the table to look in
		 * \return void
		 */
		 private void GetPeriodScenarioChildren(int itemID, ref ArrayList IDs, ABCTYPESLib.ETables eTable)
		{ 
			// Recursive, children before grandchildren, over the table passed in. The query has no
			// model filter, so a parent id alone decides what is found.
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.eUnknown
				};
				// The eUnknown placeholder is always overwritten before use.
				eRetTables[0] = eTable;

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eModelApptId
				};
				QueryGen qG = new QueryGen();

				qG.FormSelectStmt(eRetTables, eRetColumns);
				qG.WherePhrase.AddCompareCondition(eTable, ABCTYPESLib.EProperty.eParentId, CompareOperator.Equal );

				string sql= qG.GenerateQuery();
				_CABMDataSet dsRetval = qE.RunSQLReturnDS(sql, true, new DBParameter("ParentId", System.Data.DbType.Int32, itemID));
				while(dsRetval.Read())
				{
					IDs.Add(Convert.ToInt32(dsRetval.GetCollect("Id"), NumberFormatInfo.InvariantInfo));
					GetPeriodScenarioChildren(Convert.ToInt32(dsRetval.GetCollect("Id"), NumberFormatInfo.InvariantInfo), ref IDs, 
						eTable);
					dsRetval.MoveNext();
				}
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GEtPEriodScenarioChildren()");
			}
		}
		#endregion
		
		#region GetPeriodScenarioSql
		//! gets a ps ds on the given period or scenario model appt id
		/*!
		 * \param modelId int the modelID to look for these pairs in
		 * \param itemID int model appt id
		 * \param eItemType ABCTYPESLib.EItemType whether the item is a period or a scenario
		 * \param action what they are doing to the item
		 * \return dsRetVal
		 */
		private _CABMDataSet GetPeriodScenarioSql(int modelID, int itemID, ABCTYPESLib.EItemType eItemType, ABCTYPESLib.EVerbType action)
		{
			_CABMDataSet dsRetVal = null;
			QueryGen qGen = new QueryGen();
			try
			{
				ABCTYPESLib.ETables[] eRetTables = new ABCTYPESLib.ETables[] 
				{
					ABCTYPESLib.ETables.ePeriodScenarios,
					ABCTYPESLib.ETables.ePeriod,
					ABCTYPESLib.ETables.eScenario
				};

				ABCTYPESLib.EProperty[] eRetColumns = new ABCTYPESLib.EProperty[] 
				{
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.eName,
					ABCTYPESLib.EProperty.ePSType
				};

				qGen.FormSelectStmt(eRetTables, eRetColumns);
				qGen.SetSelectColumnTableMap("0=1;1=2;2=0");
				qGen.AddColumnAliases("0=PeriodName;1=ScenarioName");
				qGen.WherePhrase.AddCompareCondition(eRetTables[0], ABCTYPESLib.EProperty.eModelId, 
					eRetTables[1], ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(eRetTables[0], ABCTYPESLib.EProperty.ePoolId, 
					eRetTables[2], ABCTYPESLib.EProperty.eModelApptId, CompareOperator.Equal );
				qGen.WherePhrase.AddCompareCondition(eRetTables[0], ABCTYPESLib.EProperty.eCompleted, CompareOperator.Equal);

				ArrayList alIDs = new ArrayList();
				// The item itself is always included, so the IN list is never empty.
				alIDs.Add(itemID);

				// Only eNodeSelect adds the descendants. Any other action matches just the item.
				if (action == ABCTYPESLib.EVerbType.eNodeSelect)
				{
					if (eItemType == ABCTYPESLib.EItemType.ePeriodScenarioPeriod)
					{
						GetPeriodScenarioChildren(itemID, ref alIDs, eRetTables[1]);
					}
					else
					{
						GetPeriodScenarioChildren(itemID, ref  alIDs, eRetTables[2]);
					}
				}
				if (eItemType == ABCTYPESLib.EItemType.ePeriodScenarioPeriod) // handle setting my own node active
				{
					// eRetTables[1] is ePeriod and eRetTables[2] is eScenario, so the IN condition
					// goes on whichever side the item belongs to.
					qGen.WherePhrase.AddINCondition(eRetTables[1], ABCTYPESLib.EProperty.eModelApptId, (int[]) alIDs.ToArray(typeof(int)));
				}
				else
				{
					qGen.WherePhrase.AddINCondition(eRetTables[2], ABCTYPESLib.EProperty.eModelApptId, (int[]) alIDs.ToArray(typeof(int)));
				}

				string sql = qGen.GenerateQuery();
				dsRetVal = qE.RunSQLReturnDS(sql, true, new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
			}
			catch(Exception err)
			{
				Global.CtxRaiseError(err, modName, "::GetPEriodScenarioSql()");
			}
			return dsRetVal;
		}
		#endregion

		#region override
		protected override void Construct( string constructionString )
		{
		}
		
		protected override void Activate()
		{
		}
		
		protected override void Deactivate()
		{
		}

		/// <summary>
		/// Construct, Activate and Deactivate do nothing, so a pooled instance keeps its qgen
		/// between activations.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

	}
	#endregion
}
