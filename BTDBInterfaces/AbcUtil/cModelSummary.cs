/*
 * Answers summary questions about one model by building one query per call, running it on the
 * QueryExecutor instance and turning the result into a number. Most counting methods follow one
 * pattern. FormSelectStmt is called with the model id, then an aggregation and alias are added,
 * then optional equality filters, each paired with a DBParameter, and finally GenerateQuery and
 * RunSQLReturnDS run it. GetNumOfPeriods and GetNumOfScenarios use the row count of a DISTINCT
 * select instead, and GetTotalCost writes its SQL text by hand for each database type. Every
 * exposed method calls ContextUtil.SetComplete on success, or SetAbort before passing the
 * exception to Global.CtxRaiseError.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ABCTYPESLib;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using Trans=System.EnterpriseServices.TransactionOption;


namespace garretra.abcm.Datatier.BTDBInterfaces.AbcUtil 
{ 
	/// <summary>
	/// COM+ serviced component with just-in-time activation, so the SetComplete or SetAbort call at
	/// the end of each method marks the instance done for deactivation on return. Transaction
	/// Supported means the work joins the caller's transaction only when one exists.
	/// </summary>
	[Transaction(Trans.Supported),ClassInterface(ClassInterfaceType.None),Guid("A94D0D17-C62A-4fef-867A-66ED29EE8E9A"),JustInTimeActivation(true),
	DebuggerStepThroughAttribute(),	EventTrackingEnabled(true),	ComponentAccessControl(true),	Synchronization(), ProgId("garretra.abcm.Datatier.ModelSummary"),
	MustRunInClientContext(false), System.ComponentModel.DesignerCategory("code"), Description("Model Summary.")]
	public class cModelSummary: ServicedComponent, IModelSummary	
	{ 
		#region DATA
		private const string MODULE_NAME = "cModelSummary"; 
		/// <summary>
		/// One query builder shared by every exposed method, each of which starts its statement
		/// with FormSelectStmt on it. The Synchronization attribute keeps calls on one instance
		/// from building on it at the same time.
		/// </summary>
		private QueryGen  queryGen = null;
		private QueryExecutor qE = null;
		#endregion
		#region METHODS - Constructed
		public cModelSummary()
		{
			try
			{
				queryGen = new QueryGen();
				qE = QueryExecutor.Instance;
				
			}
			catch (Exception oE)
			{
				// The rethrown exception carries oE's message and oE's inner exception, not oE
				// itself.
				throw new Exception(oE.Message, oE.InnerException);
			}
		}
		#endregion
		#region METHODS - Exposed
		/// <summary>
		/// Returns the value in the first column of the first row of an aggregated select on
		/// QGMT_ALLOCATIONS for the model. A moduleID, periodID or scenarioID below zero drops that
		/// filter, so -1 means any value while 0 still filters on 0. The TYPE filter is always
		/// present: ACCT_DIRECT alone, or ACCT_DIRECT and ACCT_BALANCE_ADJ when includeBalAdj is
		/// true.
		/// </summary>
		public int GetNumOfAccounts(int modelID, int moduleID, int periodID, int scenarioID, bool includeBalAdj)
		{
			int retValue = 0;
			_CABMDataSet oRS = null;
			try
			{
				DBParameter p;
				ArrayList parmArray = new ArrayList();
				ETables[] tables = new ETables[]{ETables.QGMT_ALLOCATIONS};
				string[] sColumns = new string[]{"*"};

				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				// Each condition added to WherePhrase gets its DBParameter appended right after
				// it, so the array passed to RunSQLReturnDS lists parameters in the order their
				// conditions were added; keep the two in step when adding a filter.
				if (moduleID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.MODULE_ID, CompareOperator.EQUAL);
					p = new DBParameter("ModuleId", DbType.Int32, moduleID);
					parmArray.Add(p);
				}
				
				if (periodID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.PERIOD_ID, CompareOperator.EQUAL);
					p = new DBParameter("PeriodId", DbType.Int32, periodID);
					parmArray.Add(p);
				}

				if (scenarioID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.SCENARIO_ID, CompareOperator.EQUAL);
					p = new DBParameter("ScenarioId", DbType.Int32, scenarioID);
					parmArray.Add(p);
				}
				// The IN list is handed to AddINCondition as an int array, and nothing is added to
				// parmArray for it.
				ArrayList myList = new ArrayList();
				myList.Add((int)EAcctTypes.ACCT_DIRECT);
				if (includeBalAdj)
					myList.Add((int)EAcctTypes.ACCT_BALANCE_ADJ);
				queryGen.WherePhrase.AddINCondition(tables[0], EProperty.TYPE, (int[])myList.ToArray(typeof(int)));

				string sql = queryGen.GenerateQuery();
				oRS = qE.RunSQLReturnDS(sql,  true, (DBParameter[])parmArray.ToArray(typeof(DBParameter)));
				// The value is accepted only as int or decimal. A decimal is truncated to int, and
				// one outside int range throws OverflowException into the catch. Any other type,
				// DBNull included, or no row at all, leaves retValue at 0.
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				// If CtxRaiseError returns without throwing, the caller receives retValue as it
				// stood, 0 unless the read had already set it.
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfAccounts()");
			}
			finally
			{
				// oRS is still null when the query call itself failed; otherwise Terminate runs on
				// both the success and the error path.
				if (oRS != null)
				{
					oRS.Terminate();
				}
			}
			return retValue;
		}

		/// <summary>
		/// Same query shape as GetNumOfAccounts on QGMT_ALLOCATIONS, but TYPE is a single equality
		/// on BillingCenterType.ACTUAL passed as the Type parameter. A negative moduleID, periodID
		/// or scenarioID drops that filter.
		/// </summary>
		public int GetNumOfCenters(int modelID, int moduleID, int periodID, int scenarioID)
		{
			int retValue = 0;
			try
			{
				DBParameter p;
				ArrayList parmArray = new ArrayList();
				ETables[] tables = new ETables[]{ETables.QGMT_ALLOCATIONS};
				string[] sColumns = new string[]{"*"};
				
				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				if (moduleID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.MODULE_ID, CompareOperator.EQUAL);
					p = new DBParameter("ModuleId", DbType.Int32, moduleID);
					parmArray.Add(p);
				}
				
				if (periodID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.PERIOD_ID, CompareOperator.EQUAL);
					p = new DBParameter("PeriodId", DbType.Int32, periodID);
					parmArray.Add(p);
				}

				if (scenarioID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.SCENARIO_ID, CompareOperator.EQUAL);
					p = new DBParameter("ScenarioId", DbType.Int32, scenarioID);
					parmArray.Add(p);
				}
				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.TYPE, CompareOperator.EQUAL);
				p = new DBParameter("Type", DbType.Int32, (int) BillingCenterType.ACTUAL);
				parmArray.Add(p);

				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRS = qE.RunSQLReturnDS(sql,  true, (DBParameter[])parmArray.ToArray(typeof(DBParameter)));
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				oRS.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfCenters()");
			}
			return retValue;
		}

		/// <summary>
		/// Aggregated select on QGMT_EXPENSES. It has no module filter, and the TYPE filter is
		/// optional: a ceType below zero drops it, so rows of every type are included.
		/// </summary>
		public int GetNumOfCostElements(int modelID, int periodID, int scenarioID, int ceType)
		{
			int retValue = 0;
			try
			{
				DBParameter p;
				ArrayList parmArray = new ArrayList();
				ETables[] tables = new ETables[]{ETables.QGMT_EXPENSES};
				string[] sColumns = new string[]{"*"};

				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				if (periodID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.PERIOD_ID, CompareOperator.EQUAL);
					p = new DBParameter("PeriodId", DbType.Int32, periodID);
					parmArray.Add(p);
				}
				
				if (scenarioID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.SCENARIO_ID, CompareOperator.EQUAL);
					p = new DBParameter("ScenarioId", DbType.Int32, scenarioID);
					parmArray.Add(p);
				}

				if (ceType >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.TYPE, CompareOperator.EQUAL);
					p = new DBParameter("Type", DbType.Int32, ceType);
					parmArray.Add(p);
				}

				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRS = qE.RunSQLReturnDS(sql,  true, (DBParameter[])parmArray.ToArray(typeof(DBParameter)));
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				oRS.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfCostElements()");
			}
			return retValue;
		}

		/// <summary>
		/// Aggregated select on QGMT_RE_CYCLE with only optional period and scenario filters; a
		/// negative id drops its filter.
		/// </summary>
		public int GetNumOfCycles(int modelID, int periodID, int scenarioID)
		{
			int retValue = 0;
			try
			{
				DBParameter p;
				ArrayList parmArray = new ArrayList();
				ETables[] tables = new ETables[]{ETables.QGMT_RE_CYCLE};
				string[] sColumns = new string[]{"*"};
							
				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				if (periodID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.PERIOD_ID, CompareOperator.EQUAL);
					p = new DBParameter("PeriodId", DbType.Int32, periodID);
					parmArray.Add(p);
				}
				
				if (scenarioID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.SCENARIO_ID, CompareOperator.EQUAL);
					p = new DBParameter("ScenarioId", DbType.Int32, scenarioID);
					parmArray.Add(p);
				}

				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRS = qE.RunSQLReturnDS(sql,  true, (DBParameter[])parmArray.ToArray(typeof(DBParameter)));
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				oRS.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfCycles()");
			}
			return retValue;
		}

		/// <summary>
		/// No WHERE conditions are added, so only the model id given to FormSelectStmt narrows the
		/// query, and an empty parameter array is passed.
		/// </summary>
		public int GetNumOfDrivers(int modelID)
		{
			int retValue = 0;
			try
			{
				ETables[] tables = new ETables[]{ETables.QGMT_DRIVERS};
				string[] sColumns = new string[]{"*"};
				
				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRS = qE.RunSQLReturnDS(sql,  true, new DBParameter[0]);
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				oRS.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfDrivers()");
			}
			return retValue;
		}

		/// <summary>
		/// Like GetNumOfCenters but without a module filter, and with TYPE fixed to
		/// BillingCenterType.EXTERNAL.
		/// </summary>
		public int GetNumOfExternalUnits(int modelID, int periodID, int scenarioID)
		{
			int retValue = 0;
			try
			{
				DBParameter p;
				ArrayList parmArray = new ArrayList();
				ETables[] tables = new  ETables[]{ETables.QGMT_ALLOCATIONS};
				string[] sColumns = new string[]{"*"};

				queryGen.FormSelectStmt(tables, sColumns, modelID);
				queryGen.AddColumnAggregations("0=2");
				queryGen.AddColumnAliases("0=RecCnt");

				if (periodID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.PERIOD_ID, CompareOperator.EQUAL);
					p = new DBParameter("PeriodId", DbType.Int32, periodID);
					parmArray.Add(p);
				}
				
				if (scenarioID >= 0)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.SCENARIO_ID, CompareOperator.EQUAL);
					p = new DBParameter("ScenarioId", DbType.Int32, scenarioID);
					parmArray.Add(p);
				}

				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.TYPE, CompareOperator.EQUAL);
				p = new DBParameter("Type", DbType.Int32, (int) BillingCenterType.EXTERNAL);
				parmArray.Add(p);

				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRS = qE.RunSQLReturnDS(sql,  true, (DBParameter[])parmArray.ToArray(typeof(DBParameter)));
				if (oRS.Read())
				{
					object o = oRS.GetCollect(0);
					if (o.GetType() == typeof(int))
					{
						retValue = (int) o;
					}
					else if (o.GetType() == typeof(decimal))
					{
						retValue = (int) (decimal) o;
					}
				}
				oRS.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfExternalUnits()");
			}
			return retValue;
		}

		/// <summary>
		/// The result is the row count of a DISTINCT select of PERIOD_ID rather than a value read
		/// from a row. For example, periods 1, 1 and 2 stored for the model give 2. The model id
		/// goes both to FormSelectStmt and to the ModelId parameter of the explicit MODEL_ID
		/// condition.
		/// </summary>
		public int GetNumOfPeriods(int modelID)
		{
			int retValue = 0;
			try
			{
				ETables[] tables = new ETables[] { ETables.QGMT_PERIOD };
				EProperty[] properties = new EProperty[] { EProperty.PERIOD_ID };

				queryGen.FormSelectStmt(tables, properties, modelID);
				queryGen.Distinct = true;
				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.MODEL_ID, CompareOperator.EQUAL);
				string sql = queryGen.GenerateQuery();
				_CABMDataSet oRs = qE.RunSQLReturnDS(sql,  true, 
					new DBParameter("ModelId", DbType.Int32, modelID));
				retValue = oRs.RecordCount;
				oRs.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfPeriods()");
			}
			return retValue;
		}

		/// <summary>
		/// Same as GetNumOfPeriods but over distinct SCENARIO_ID values of the same QGMT_PERIOD
		/// table, with Terminate moved into a finally block.
		/// </summary>
		public int GetNumOfScenarios(int modelID)
		{
			int retValue = 0;
			_CABMDataSet oRS = null;
			try
			{
				ETables[] tables = new ETables[]{ETables.QGMT_PERIOD};
				EProperty[] properties = new EProperty[]{EProperty.SCENARIO_ID};

				queryGen.FormSelectStmt(tables, properties, modelID);
				queryGen.Distinct = true;
				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.MODEL_ID, CompareOperator.EQUAL);
				string sql = queryGen.GenerateQuery();
				oRS = qE.RunSQLReturnDS(sql,  true, new DBParameter("ModelId", DbType.Int32, modelID));
				retValue = oRS.RecordCount;
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetNumOfScenarios()");
			}
			finally
			{
				if (oRS != null)
				{
					oRS.Terminate();
				}
			}
			return retValue;
		}

		/// <summary>
		/// Sums the three primary cost columns over the matching rows of the model's
		/// M{modelID}_AccountCenter table, with the ids concatenated into the SQL text instead of
		/// passed as parameters. Returns -1 when no row comes back or the sum is NULL, which SQL
		/// gives when no row matches, so -1 is distinct from a real total of 0.
		/// </summary>
		public double GetTotalCost(int modelID, int moduleID, int periodID, int scenarioID)
		{
			double retValue = -1;
			_CABMDataSet oRS = null;
			try
			{
				string sql = "";
				string where = "";
				if (moduleID >= 0)
				{
					if (where.Length > 0) where += " AND ";
					where += "(ModuleId=" + moduleID + ")";
				}
				
				if (periodID >= 0)
				{
					if (where.Length > 0) where += " AND ";
					where += "(PeriodId=" + periodID + ")";
				}

				if (scenarioID >= 0)
				{
					if (where.Length > 0) where += " AND ";
					where += "(ScenarioId=" + scenarioID + ")";
				}

				// The Type=1 clause is always appended, so the WHERE keyword added below is never
				// left without a condition. Example: moduleID -1, periodID 3 and scenarioID 0 give
				// (PeriodId=3) AND (ScenarioId=0) AND (Type=1).
				if (where.Length > 0) where += " AND ";
				where += "(Type=" + 1 + ")";

				switch(qE.DBType)
				{
					case EDbType.MsSql:
					case EDbType.ACCESS:

						// Names are quoted with brackets here; the invariant culture keeps the
						// model number in the table name free of locale formatting.
						sql = "SELECT SUM([CostPrimaryEntered] + [CostPrimaryAssigned] + [CostPrimaryBOC]) [TotalCost] from [M" + modelID.ToString(CultureInfo.InvariantCulture) + "_AccountCenter] WHERE ";	
						break;

					case EDbType.ORACLE:
						
						// For Oracle the bracketed clause is rewritten into quoted upper-case
						// names. Upper-casing, turning ( into a double quote, dropping ) and
						// putting a double quote before = turn the example above into "PERIODID"=3
						// AND "SCENARIOID"=0 AND "TYPE"=1.
						sql = "SELECT SUM(\"COSTPRIMARYENTERED\" + \"COSTPRIMARYASSIGNED\" + \"COSTPRIMARYBOC\") TotalCost from M" + modelID.ToString(CultureInfo.InvariantCulture) + "_AccountCenter WHERE ";	
						where = where.ToUpper().Replace("(", "\"");
						where = where.Replace(")", "");
						where = where.Replace("=", "\"=");
						break;
				}
				sql += where;
				oRS = qE.RunSQLReturnDS(sql,  true, new DBParameter[0]);
				if (oRS.adoEOF == false)
				{
					if (oRS.IsDBNull(0) == false)
					{
						// The invariant culture makes the conversion of a string or decimal value
						// give the same result on any locale.
						retValue = Convert.ToDouble(oRS.GetCollect(0), CultureInfo.InvariantCulture);
					}
				}
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE,MODULE_NAME, "::GetTotalCost()");
			}
			finally
			{
				if (oRS != null)
				{
					oRS.Terminate();
				}
			}
			return retValue;
		}

		#endregion		
		#region METHODS - CONTRUCTED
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
		/// Tells COM+ that the instance may be reused from an object pool, in which case queryGen
		/// and qE carry over between activations.
		/// </summary>
		protected override bool CanBePooled() 
		{
			return true;
		}
		protected override void Dispose( Boolean disposing ) 
		{
			base.Dispose( disposing );
		}
		#endregion
	}
}
