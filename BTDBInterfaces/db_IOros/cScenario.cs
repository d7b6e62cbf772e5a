/*
 * Reads scenario rows for COM+ callers: lookups by name, by reference and by id, plus a full list
 * ordered by level. Each query method builds a SELECT on the scenario table through the shared
 * queryGen, turns it into SQL text, and runs it through the QueryExecutor singleton with a named
 * parameter. Every method then votes on the COM+ transaction: SetComplete on success, or SetAbort
 * followed by Global.CtxRaiseError on failure. The two id lookups reuse the row lookups and read
 * the first selected column, Id.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using System.Globalization;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// The object joins a caller's transaction when there is one and is activated just in time.
	/// Required synchronization serializes calls into it, so two calls never use the single
	/// queryGen field at the same moment.
	/// </summary>
	[ComponentAccessControl(true)]	
	[ClassInterface(ClassInterfaceType.None)]
	[Transaction( TransactionOption.Supported )]
	[EventTrackingEnabled( true )]
	[JustInTimeActivation(true)]
	[Synchronization( SynchronizationOption.Required )]
	[DebuggerStepThrough]
	[Guid("D8ABF3E2-1B53-4413-A59A-AEBB1C562B0E")]
	[Description("Scenario")]
	[ProgId("garretra.abcm.Datatier.Scenario")]
	[MustRunInClientContextAttribute(false)]
	[System.ComponentModel.DesignerCategory("code")]
	public class cScenario : ServicedComponent, IScenario
	{
		#region declaration
		/// <summary>Module name</summary>
		private const   string         MODULE_NAME                  = "db_IOros:cScenario";
		/// <summary>instance of core QueryGenerator</summary>
		private         QueryGen       queryGen                     = null;
		/// <summary>instance of core QueryExecutor</summary>
		private         QueryExecutor  qE                           = null;
		#endregion declaration

		#region Construction/Activation
		/// <summary>
		/// Default constructor.
		/// </summary>
		public cScenario()
		{
			// A failure creating the query generator or fetching the executor is rethrown as a
			// base Exception carrying the original message and the original's inner exception.
			try 
			{
				// load query gens
				this.queryGen = new QueryGen();
				this.qE = QueryExecutor.Instance;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
		}
		
		protected override void Construct  (string constructionString)
		{
		}

		protected override void Activate()
		{
		}

		protected override  void Deactivate()
		{
		}

		protected override bool CanBePooled()
		{
			// Returning true tells COM+ that a deactivated instance may be kept for reuse instead
			// of being destroyed.
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion Construction/Activation

		#region Interface Implementation
		/// <summary>
		/// Not supported; always returns null.
		/// </summary>
		/// <param name="modeID">Model Id</param>
		/// <returns></returns>
		public _CABMDataSet GetModelScenarios(int modeID)
		{
			// The model id is ignored, and the vote only marks the call as finished.
			ContextUtil.SetComplete();
			return null;
		}

		/// <summary>
		/// Get Scenario by Name
		/// </summary>
		/// <param name="name">Scenario Name</param>
		public _CABMDataSet GetScenarioByName(int unUsed, string name)
		{
			_CABMDataSet ds = null;
			try
			{
				// The order of this select list fixes column positions: Id is index 0, which
				// GetScenarioIdByName reads back.
				this.queryGen.FormSelectStmt(new ETables[]{ETables.eScenario}, 
					new String[] {"Id", "Name", "Refnum", "ParentId", "Description"}, 
					-1);
				this.queryGen.WherePhrase.AddCompareCondition(ETables.eScenario, "Name", CompareOperator.Equal);
				this.queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");
				string query = this.queryGen.GenerateQuery();
				// The parameter is named after the compared column and sized to the string's
				// length. A null name throws before the query runs, and the catch below handles
				// it.
				ds = this.qE.RunSQLReturnDS(query, true, 
					new DBParameter("Name", DbType.String, name.Length, name));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetScenarioByName()");
			}
			// Stays null if the query failed and CtxRaiseError returns.
			return ds;
		}

		/// <summary>
		/// Get Scenario by Reference
		/// </summary>
		/// <param name="reference">Reference Name</param>
		public _CABMDataSet GetScenarioByReference(string reference)
		{
			_CABMDataSet ds = null;
			try
			{
				this.queryGen.FormSelectStmt(new ETables[]{ETables.eScenario}, 
					new String[] {"Id", "Name", "Refnum", "ParentId", "Description"}, 
					-1);
				this.queryGen.WherePhrase.AddCompareCondition(ETables.eScenario, "RefNum", CompareOperator.Equal);
				this.queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");
				string query = this.queryGen.GenerateQuery();
				// Same shape as GetScenarioByName, but the comparison is on the RefNum column.
				ds = this.qE.RunSQLReturnDS(query, true, 
					new DBParameter("RefNum", DbType.String, reference.Length, reference));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetScenarioByReference()");
			}
			return ds;
		}

		/// <summary>
		/// Get Scenario Id by Name
		/// </summary>
		/// <param name="name">Scenario Name</param>
		public int GetScenarioIdByName(int unUsed, string name)
		{
			_CABMDataSet ds = GetScenarioByName(unUsed, name);
			// Returns 0 when nothing matches. Otherwise the first row's column 0 (Id) is turned
			// into text and parsed with invariant culture, so an Id of 42 becomes "42" and then 42
			// whatever the server's locale.
			if (ds.RecordCount == 0) 
				return 0;
			else
			{
				if (ds.Read())
					return Int32.Parse(Convert.ToString((ds.GetCollect(0)), 
						System.Globalization.CultureInfo.InvariantCulture), 
						NumberFormatInfo.InvariantInfo);
				else
					return 0;
			}
				
		}

		/// <summary>
		/// Get Scenario Id by Reference
		/// </summary>
		/// <param name="reference">Reference Name</param>
		public int GetScenarioIdByReference(string reference)
		{
			// Mirrors GetScenarioIdByName using the reference lookup, and 0 again means not found.
			_CABMDataSet ds = GetScenarioByReference(reference);
			if (ds.RecordCount == 0) 
				return 0;
			else
			{
				if (ds.Read())
					return Int32.Parse(Convert.ToString((ds.GetCollect(0)), 
						System.Globalization.CultureInfo.InvariantCulture), 
						NumberFormatInfo.InvariantInfo);
				else
					return 0;
			}
				
		}

		/// <summary>
		/// Get Scenario Name
		/// </summary>
		/// <param name="scenarioID">Scenario Id</param>
		public string GetScenarioName(int scenarioID)
		{
			string name = "";
			try
			{
				this.queryGen.FormSelectStmt(new ETables[]{ETables.eScenario}, 
					new String[] {"Id", "Name", "Refnum", "ParentId", "Description"}, 
					-1);
				this.queryGen.WherePhrase.AddCompareCondition(ETables.eScenario, "Id", CompareOperator.Equal);
				string query = this.queryGen.GenerateQuery();
				_CABMDataSet ds = this.qE.RunSQLReturnDS(query, true, 
					new DBParameter("Id", DbType.Int32, scenarioID));

				// Column 1 is Name in this select list. name stays the empty string when no
				// scenario has this id.
				if (ds.RecordCount > 0)
					if(ds.Read())
						name = (string)ds.GetCollect(1);
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetScenarioName()");
			}
			return name;
		}

		/// <summary>
		/// Get all Scenarios
		/// </summary>
		public _CABMDataSet GetScenarios()
		{
			_CABMDataSet ds = null;
			try
			{
				this.queryGen.FormSelectStmt(new ETables[]{ETables.eScenario}, 
					new String[] {"Id", "Name", "Refnum", "ParentId", "LevelId", "Description"}, 
					-1);
				// Sorts ascending by the level property, so scenarios come back from the lowest
				// level up. This select also includes LevelId.
				this.queryGen.CreateOrderBy(OrderByDirection.Asc,
					EProperty.eLevel, ETables.eScenario); 
				string query = this.queryGen.GenerateQuery();
				ds = this.qE.RunSQLReturnDS(query, true);
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetScenarioByReference()");
			}
			return ds;
		}
		#endregion Interface Implementation
	}
}
