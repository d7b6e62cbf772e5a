/*
 * Adds, renames and deletes scenario levels, calling one stored procedure per operation through
 * the QueryExecutor singleton. Each method passes its arguments as named, typed parameters. It
 * then votes SetComplete on success, or SetAbort and hands the exception to Global.CtxRaiseError,
 * so the outcome joins any transaction the caller already has open.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Manage (Add/Update/Delete) Scenario Levels
	/// </summary>
	[ComponentAccessControlAttribute(true)]	
	[ClassInterface(ClassInterfaceType.None)]
	[Transaction( TransactionOption.Supported )]
	[EventTrackingEnabled( true )]
	[JustInTimeActivation(true)]
	[Synchronization( SynchronizationOption.Required )]
	[DebuggerStepThrough]
	[Guid("23CDCCCC-EBEB-4684-87EF-34848FD8142F")]
	[Description("Manage (Add/Update/Delete) Scenario Levels.")]
	[ProgId("garretra.abcm.Datatier.ScenarioLevelUpdate")]
	[MustRunInClientContext(false)]
	[System.ComponentModel.DesignerCategory("code")]
	public class cScenarioLevelUpdate 
		: ServicedComponent, IScenarioLevelUpdate
	{
		#region declaration
		/// <summary>Module name</summary>
		private const   string         MODULE_NAME                  = "db_IOros:cScenarioLevelUpdate";
	
		/// <summary>instance of core QueryGenerator</summary>
		private         QueryGen       qgen   = new QueryGen();
		/// <summary>instance of core QueryExecutor</summary>
		private         QueryExecutor  qE     = QueryExecutor.Instance;
		#endregion declaration
		#region Construction/Activation
		/// <summary>
		/// Default constructor.
		/// </summary>
		public cScenarioLevelUpdate()
		{
			qgen		      = new QueryGen();
			qE			      = QueryExecutor.Instance;
		}
		#endregion Construction/Activation

		#region Interface implementation
		/// <summary>
		/// Add new Scenario Level
		/// </summary>
		/// <param name="scenarioLevel">Scenario Level</param>
		/// <param name="name">Scenario Level Name</param>
		public void AddLevel(int scenarioLevel, String name)
		{
			try
			{
				// Parameter names must match those MT_ScenarioLevel_Add declares. The string is
				// sized to its own length, and a null name throws here, inside the try, so the
				// catch reports it.
				qE.RunSP("MT_ScenarioLevel_Add", true,
					new DBParameter("ScenarioLevel", DbType.Int32, scenarioLevel),
					new DBParameter("ScenarioLevelName", DbType.String, name.Length, name));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddLevel()");
			}
		}

		/// <summary>
		/// Delete Scenario Level
		/// </summary>
		/// <param name="level">Scenario Level</param>
		public void DeleteLevel(int level)
		{
			try
			{
				// cScenarioLevel.IsInUse can tell a caller whether any scenario still uses this
				// level before it is deleted.
				qE.RunSP("MT_ScenarioLevel_Delete", true,
					new DBParameter("ScenarioLevel", DbType.Int32, level));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteLevel()");
			}
		}

		/// <summary>
		/// Update Scenario Level
		/// </summary>
		/// <param name="scenarioLevel">Scenario Level </param>
		/// <param name="name">Scenario Level name</param>
		public void UpdateLevel(int scenarioLevel, string name)
		{
			try
			{
				// This procedure takes LevelId and LevelName rather than the ScenarioLevel names
				// used by the add, so each call must keep its own procedure's parameter names.
				qE.RunSP("MT_ScenarioLevel_Update", true,
					new DBParameter("LevelId", DbType.Int32, scenarioLevel),
					new DBParameter("LevelName", DbType.String, name.Length, name));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateLevel()");
			}
		}
		#endregion Interface Implementation
		
		#region COM+ Registration
		#region Construction/Activation

		/// <summary>
		/// The COM+ lifecycle hooks do no work of their own. Only CanBePooled and Dispose change
		/// behaviour.
		/// </summary>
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
			// Returning true lets COM+ keep deactivated instances for reuse.
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion Construction/Activation
		#endregion COM+ Registration
	}
}
