/*
 * Reads scenario levels: the full list ordered by level, and a check of whether any scenario still
 * refers to a given level. Both methods build a SELECT through the shared queryGen and run it via
 * the QueryExecutor singleton. They then vote SetComplete or SetAbort on the COM+ transaction and
 * report failures through Global.CtxRaiseError.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;


namespace garretra.abcm.Datatier.BTInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for ScenarioLevel
	/// </summary>
	[ComponentAccessControlAttribute(true)]			
	[Transaction( TransactionOption.Supported )]
	[EventTrackingEnabled( true )]
	[JustInTimeActivation(true)]
	[Synchronization( SynchronizationOption.Required )]
	[DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[ProgId("garretra.abcm.Datatier.ScenarioLevel")]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("68D37DDC-DFDA-4d4d-8259-F517F8177EF6")]
	[Description("Get/Select Scenario Levels.")]
	[MustRunInClientContext(false)]
	public class cScenarioLevel : ServicedComponent, IScenarioLevel
	{
		#region declaration
		/// <summary>Module name</summary>
		private const   string         MODULE_NAME                  = "db_IOros:cScenarioLevel";
		/// <summary>instance of core QueryGenerator</summary>
		private         QueryGen       queryGen                     = null;
		/// <summary>instance of core QueryExecutor</summary>
		private         QueryExecutor  qE                           = null;
		#endregion declaration

		#region Construction/Activation
		/// <summary>
		/// Default constructor.
		/// </summary>
		public cScenarioLevel()
		{
			// A construction failure is rethrown as a base Exception with the original message and
			// the original's inner exception.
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
		#endregion Construction/Activation

		#region Interface Implementation
		/// <summary>
		/// Get all Scenario Levels.
		/// </summary>
		public _CABMDataSet GetLevels()
		{
			_CABMDataSet ds = null;
			try
			{
				// Selects every column of the level table, sorted ascending by the level property,
				// so the lowest level comes first.
				this.queryGen.FormSelectStmt(
					new ETables[]{ETables.eScenarioLevel}, new String[] {"*"}, -1);
				this.queryGen.CreateOrderBy(OrderByDirection.Asc, 
					EProperty.eLevel, ETables.eScenarioLevel);
				string query = this.queryGen.GenerateQuery();
				ds = this.qE.RunSQLReturnDS(query, true);
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetLevels()");
			}
			return ds;
		}
		
		/// <summary>
		/// Check if the Scenario level is in use
		/// </summary>
		/// <param name="level">Scenario Level</param>
		public bool IsInUse(int level)
		{
			bool inUse = false;
			try
			{
				this.queryGen.FormSelectStmt(
					new ETables[]{ETables.eScenario}, 
					new String[] {"Id"}, -1);
				// Top 1 makes this an existence test: one matching scenario is enough, so the
				// database need not return all of them.
				this.queryGen.Top = 1;
				this.queryGen.WherePhrase.AddCompareCondition(
					ETables.eScenario, EProperty.eLevel, CompareOperator.Equal);
				string query = this.queryGen.GenerateQuery();
				// Binds the level number to the level comparison. If level is 3 and any scenario
				// sits on level 3, RecordCount is 1 and inUse becomes true.
				_CABMDataSet ds = this.qE.RunSQLReturnDS(query, true, 
					new DBParameter("LevelId", DbType.Int32, level));
				if (ds.RecordCount > 0)
					inUse = true;
				// The dataset is terminated here because only its row count was needed and it is
				// not returned.
				ds.Terminate();
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetLevels()");
			}
			// Stays false when no scenario matches, or when the query failed and CtxRaiseError
			// returns.
			return inUse;
		}
		#endregion Interface Implementation

		#region COMPlus code
		#region Construction/Activation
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
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion Construction/Activation
		#endregion COMPlus code
	
	}
}
