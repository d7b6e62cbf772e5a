/*
 * Reads the item hierarchy of dimension views: one item's parent, the item/parent pairs of a view
 * or of every view in a module, and the chain of ancestors above an item. Each method starts with
 * FormSelectStmt on the per-instance QueryGen, adds its WHERE conditions, and runs the result
 * through the shared QueryExecutor. GetAncestorIds loads the parent links of the matching views
 * into a DataSet once, then walks them upward in memory. Success votes SetComplete; failure votes
 * SetAbort and passes the error to Global.CtxRaiseError.
 */
using System;
using System.Collections;
using System.EnterpriseServices;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using System.Data;
using System.Globalization;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for cDimViewHierarchy.
	/// </summary>
	[Guid("1B30B2E7-28E0-4519-B801-C98FCDD2610E")]
    [ProgId("garretra.abcm.Datatier.DimViewHierarchy")]
    [ComponentAccessControl(true)]
    [EventTrackingEnabled(true), Synchronization(SynchronizationOption.Required), Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), MustRunInClientContext(false), ClassInterface(ClassInterfaceType.None)]
    [Description("Dimension View Hierarchy")]
	public class cDimViewHierarchy : ServicedComponent, IDisposable, garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros.IDimViewHierarchy
	{

		#region Member Declaration
        /// <summary>
        /// Tag passed with the method name to Global.CtxRaiseError.
        /// </summary>
        private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.DimViewHierarchy";
		private garretra.abcm.Datatier.QG.QueryGen m_queryGen = null;
        private QueryExecutor qE = null;
		#endregion

		#region Constructor

		public cDimViewHierarchy()
		{
			try
			{
                m_queryGen = new QueryGen();
                qE = QueryExecutor.Instance;
			}
			catch(System.Exception x)
			{
				// Rethrown with the same message and inner exception, so the component cannot be
				// built without both helpers.
				throw new System.Exception(x.Message, x.InnerException);
			}
		}

		#endregion
		#region IDimViewHierarchy

		/// <summary>
		/// Returns the parent of lItemId within view lDimViewId, or -1 when that view has no row
		/// for the item.
		/// </summary>
		public int GetParentId(
			int lModelId,
			int lDimViewId,
			int lItemId)
		{
			_CABMDataSet recSet = null;
			int lParentId = -1;
			try
			{
                ETables[] tables = { ETables.etDimViewHierarchy };
                EProperty[] props = { EProperty.epParentId };
                
                m_queryGen.FormSelectStmt(tables, props, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epDimViewId, CompareOperator.Equal);
				m_queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epItemId, CompareOperator.Equal);
				string query = m_queryGen.GenerateQuery();

                recSet = qE.RunSQLReturnDS(query, true, new DBParameter("DimViewId", System.Data.DbType.Int32, lDimViewId),
                                           new DBParameter("ItemId", System.Data.DbType.Int32, lItemId));

				if(recSet.RecordCount > 0)
				{
					if (recSet.Read())
						lParentId = int.Parse(System.Convert.ToString(recSet.GetCollect(0),CultureInfo.InvariantCulture),NumberFormatInfo.InvariantInfo);
				}
				recSet.Terminate();

				ContextUtil.SetComplete();
			}
			catch(System.Exception x)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(x, modName, "GetParentId");
            }

			return lParentId;
		}

		/// <summary>
		/// Returns ItemId/ParentId rows. A view ID of 0 gives the rows of every view in nModuleId;
		/// any other view ID gives that view's rows only. The dataset is left open for the caller.
		/// </summary>
		public _CABMDataSet GetAllDimViewItemIds(
			int nModelId,
			int nDimViewId,
			int nModuleId,
			int nPeriodId,
			int nScenarioId)
		{
			_CABMDataSet Recset = null;
			string strQuery = null;
		
			try
			{
				string strViewTableName = Global.GetModelSpecificName(nModelId, "DimViewHierarchy");
                string strDimViewTableName = Global.GetModelSpecificName(nModelId, "DimView"); 

				if(nDimViewId == 0 )
				{	
					// Scenario 1 : When Dim View Id is 0 i.e. say product the user select All as "Saved View" return all the products
					EProperty[] aProps = 
					{
                        EProperty.epItemId,
						EProperty.epParentId
					};

					ETables[] aTables = 
					{
                        ETables.etDimViewHierarchy,
                        ETables.etDimView
					};
                    
					m_queryGen.FormSelectStmt(aTables,aProps, nModelId);
					// The map string pairs a select-column index with a table index, as in
					// GetAncestorIds; here column 0 is tied to table 0, the hierarchy table.
					m_queryGen.SetSelectColumnTableMap("0=0");
					// Lets join the view table (etDimViewHierarchy) with DimView
					m_queryGen.WherePhrase.AddCompareCondition(aTables[0], EProperty.epDimViewId, aTables[1], EProperty.epId, CompareOperator.Equal);
					// The module filter applies to the joined DimView row, so hierarchy rows of
					// every view in that module come back.
					m_queryGen.WherePhrase.AddCompareCondition(aTables[1], EProperty.epModuleId, CompareOperator.Equal);
					strQuery = m_queryGen.GenerateQuery();
                    
                    Recset = qE.RunSQLReturnDS(strQuery, true, new DBParameter("ModuleId", System.Data.DbType.Int32, nModuleId));
				}
				else
				{
					EProperty[] aProps = 
					{
                        EProperty.epItemId,
						EProperty.epParentId
					};

					ETables[] aTables = 
					{
						ETables.etDimViewHierarchy
					};
                    
					m_queryGen.FormSelectStmt(aTables,aProps, nModelId);
										
					// A non-zero view ID limits the rows to that one view.
					m_queryGen.WherePhrase.AddCompareCondition(aTables[0], EProperty.epDimViewId, CompareOperator.Equal);
					strQuery = m_queryGen.GenerateQuery();
                    Recset = qE.RunSQLReturnDS(strQuery, true, new DBParameter("DimViewId", System.Data.DbType.Int32, nDimViewId));
				}

				ContextUtil.SetComplete();
			}
			catch (System.Exception x)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(x, modName, "GetAllDimViewItemIds");
            }
			return Recset;
		}

		public object GetAncestorIds(
			int nModelId, 
			int nAcctId, 
			int nPeriodId, 
			int nScenarioId)
		{
			DataSet dsHierarchy = null;
			ArrayList alParentIds = null;
            string strQuery = null;
			
			try
			{
				// The inner query picks the views to search: those in DimViewHierarchyRef whose
				// module matches the DataType row with Id nAcctId. It aliases the view Id as
				// DimViewId for the outer join.
				ETables[] aInnerTables = 
					{
                        ETables.etDimView,
                        ETables.etDimViewHierarchyRef,
						ETables.etDataType
					};
            
				EProperty[] aInnerProps = 
					{
                        EProperty.epId
					};

				m_queryGen.FormSelectStmt(aInnerTables,aInnerProps, nModelId);
				m_queryGen.SetSelectColumnTableMap("0=0");
				m_queryGen.AddColumnAliases("0=DimViewId");
				m_queryGen.WherePhrase.AddCompareCondition(aInnerTables[0], EProperty.epId, aInnerTables[1], EProperty.epDimViewId, CompareOperator.Equal);
				m_queryGen.WherePhrase.AddCompareCondition(aInnerTables[2], EProperty.epModuleId, aInnerTables[0], EProperty.epModuleId, CompareOperator.Equal);
				m_queryGen.WherePhrase.AddCompareCondition(aInnerTables[2], EProperty.epId, nAcctId, false, CompareOperator.Equal);

				// Period and scenario narrow the DataType match only when greater than 0.
				if (nPeriodId > 0)
					m_queryGen.WherePhrase.AddCompareCondition(aInnerTables[2], EProperty.epPeriodId, nPeriodId, false, CompareOperator.Equal);

				if (nScenarioId > 0)
					m_queryGen.WherePhrase.AddCompareCondition(aInnerTables[2], EProperty.epScenarioId, nScenarioId, false, CompareOperator.Equal);
				
				string strSubQuery = m_queryGen.GenerateQuery();
			
				ETables[] aOuterTables = 
					{
                        ETables.etDimViewHierarchy
					};
            
				EProperty[] aOuterProps = 
					{
						EProperty.epItemId,
                        EProperty.epParentId,
                        EProperty.epIsLeaf
					};

				m_queryGen.FormSelectStmt(aOuterTables,aOuterProps, nModelId);
				m_queryGen.SetSelectColumnTableMap("0=0;1=0;2=0");
				// The subquery becomes a FROM source named DIM, so outer rows are kept only for
				// the views it returns.
				m_queryGen.AddFromClauseSubQuery(strSubQuery, "DIM");
				m_queryGen.WherePhrase.AddCompareCondition(aOuterTables[0], EProperty.epDimViewId, ETables.scAliasTables, EProperty.epDimViewId, CompareOperator.Equal);
				// With ParentId bound to 0, only rows that have a parent are loaded, so root items
				// never appear in the DataSet.
				m_queryGen.WherePhrase.AddCompareCondition(aOuterTables[0], EProperty.epParentId, CompareOperator.GreaterThan);
				strQuery = m_queryGen.GenerateQuery();

				DIDataAdapter adapter = null;
				DBParameter parameter = new DBParameter("ParentId", System.Data.DbType.Int16, 0);
				// The read-write variant returns a DataSet and fills the adapter reference, which
				// is not used further here.
				dsHierarchy = qE.RunSQLReturnDS_RW(strQuery, ref adapter, parameter);

				// The walk starts at the account item itself, which is never added to the result.
				int lCurItemId = nAcctId;
				
				if (dsHierarchy != null && dsHierarchy.Tables[0].Rows.Count > 0)
				{
					alParentIds = new ArrayList();
					//Filter the rows based on the item Ids
					System.Data.DataView dvRows = new DataView(dsHierarchy.Tables[0]);
					dvRows.RowFilter = "ItemId=" + lCurItemId;

					// Each pass takes the first row for the current item and moves to its parent.
					// Example: rows (7→4) and (4→2) with nAcctId 7 give [4, 2]. Item 2 has no row
					// because its parent 0 was filtered out, so the loop ends there. When an item
					// appears in several views, only the first row's parent is followed.
					while (dvRows.Count > 0 && lCurItemId > 0)
					{
						lCurItemId = int.Parse(System.Convert.ToString(dvRows[0].Row["ParentId"],CultureInfo.InvariantCulture),NumberFormatInfo.InvariantInfo);

						if (lCurItemId > 0)
						{
							alParentIds.Add(lCurItemId);
							dvRows.RowFilter = "ItemId=" + lCurItemId;
						}
					}

				}
                ContextUtil.SetComplete();
            }
			catch (System.Exception x)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(x, modName, "GetAncestorRows");                
            }

			// Returns null when no rows were loaded, and an empty list when rows exist but none is
			// for nAcctId. Otherwise the list holds ancestors from nearest to farthest.
			return alParentIds;
		}

		#endregion
	
		#region IServicedComponent Methods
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
		/// Lets COM+ pool the instance after just-in-time deactivation.
		/// </summary>
		protected override bool CanBePooled()
		{
		   return true;
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion
	}
}
