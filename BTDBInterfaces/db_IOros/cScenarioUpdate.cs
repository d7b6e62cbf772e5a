/*
 * Writes scenario definitions: it creates a scenario and returns its new id, updates its fields,
 * and deletes it, each through a named stored procedure run by the QueryExecutor singleton. Every
 * method votes on the COM+ transaction, with SetComplete on success and SetAbort plus
 * Global.CtxRaiseError on failure. The two model-scenario methods take arguments but only vote
 * complete and touch no data.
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

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Every method calls SetComplete, and with just-in-time activation that lets COM+ deactivate
	/// the instance after each call. Synchronization serializes calls into it.
	/// </summary>
	[ComponentAccessControlAttribute(true)]	
	[ClassInterface(ClassInterfaceType.None)]
	[Transaction( TransactionOption.Supported )]
	[EventTrackingEnabled( true )]
	[JustInTimeActivation(true)]
	[Synchronization( SynchronizationOption.Required )]
	[DebuggerStepThrough]
	[Guid("D13A21D8-ABD5-4efc-8CE5-8CEEF1D3A31E")]
	[Description("Manage(Add/Update/Delete) Scenarios.")]
	[ProgId("garretra.abcm.Datatier.ScenarioUpdate")]
	[MustRunInClientContextAttribute(false)]
	[System.ComponentModel.DesignerCategory("code")]
	public class cScenarioUpdate : ServicedComponent, IScenarioUpdate
	{
		#region declaration
		/// <summary>Module name</summary>
		private const   string         MODULE_NAME                  = "db_IOros:cScenarioUpdate";
		/// <summary>instance of core QueryGenerator</summary>
		private         QueryGen       queryGen                     = null;
		/// <summary>instance of core QueryExecutor</summary>
		private         QueryExecutor  qE                           = null;
		#endregion declaration

		#region Construction/Activation
		/// <summary>
		/// Default constructor.
		/// </summary>
		public cScenarioUpdate()
		{
			// A construction failure is rethrown as a base Exception that keeps the original
			// message and the original's inner exception.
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

		#region Interface implementation
	
		/// <summary>
		/// No operation; only completes the transaction.
		/// </summary>
		/// <param name="modelID">Model Id</param>
		/// <param name="ID">Scenario Id</param>
		public void AddScenario(int modelID, int ID)
		{
			// Both arguments are ignored, and the vote only signals that this call is done.
			ContextUtil.SetComplete();
		}
	
		/// <summary>
		/// Add new Scenario
		/// </summary>
		public int AddScenarioDefinition(string scenarioName, string refNum, 
			int level, int parentScenarioID, string description)
		{
			int scenarioID = 0;
			try
			{
				// All three strings are sized by Length, so a null name, reference or description
				// throws before the procedure runs and goes through the catch. ScenarioId is
				// declared as an output parameter with no input value.
				scenarioID = this.qE.RunSPReturnInteger("MT_Scenario_Add", true,
					new DBParameter("ScenarioName", DbType.String, scenarioName.Length, scenarioName),
					new DBParameter("ScenarioRefnum", DbType.String, refNum.Length, refNum),
					new DBParameter("ScenarioLevel", DbType.Int32, level),
					new DBParameter("ParentScenarioId", DbType.Int32, parentScenarioID),
					new DBParameter("ScenarioDescription", DbType.String, description.Length, description),
					new DBParameter("ScenarioId", DbType.Int32, null, ParameterDirection.Output));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddScenarioDefinition()");
			}
			// Remains 0 when the call failed and CtxRaiseError returns, so this value alone
			// doesn't tell a failure apart from a zero result.
			return scenarioID;
		}

		/// <summary>
		/// No operation; only completes the transaction.
		/// </summary>
		/// <param name="modelID">Model Id</param>
		/// <param name="scenarioID">Scenario Id</param>
		public void DeleteModelScenario(int modelID,int scenarioID)
		{
			// Ignores both ids, and no row is removed.
			ContextUtil.SetComplete();
		}

		/// <summary>
		/// Delete an Scenario
		/// </summary>
		/// <param name="scenarioID">Scenario Id</param>
		public void DeleteScenario(int scenarioID)
		{
			try
			{
				qE.RunSP("MT_Scenario_Delete", true,
					new DBParameter("ScenarioId", DbType.Int32, scenarioID));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteScenario()");
			}
		}

		/// <summary>
		/// Update Scenario
		/// </summary>
		/// <param name="scenarioID">Scenario Id</param>
		/// <param name="scenarioName">Scenario Name</param>
		/// <param name="refNum">Reference Number</param>
		/// <param name="periodLevel">Scenario Level</param>
		/// <param name="description">Scenario Description</param>
		public void UpdateScenario(int scenarioID, String scenarioName, 
			String refNum, int periodLevel, string description)
		{
			try
			{
				// The level is sent as ScenarioLevel and the description as Description, unlike
				// the add call's ScenarioDescription, so each name must follow its own procedure.
				// Null strings throw here and go to the catch.
				qE.RunSP("MT_Scenario_Update", true,
					new DBParameter("ScenarioId", DbType.Int32, scenarioID),
					new DBParameter("ScenarioName", DbType.String, scenarioName.Length, scenarioName),
					new DBParameter("ScenarioRefnum", DbType.String, refNum.Length, refNum),
					new DBParameter("ScenarioLevel", DbType.Int32, periodLevel),
					new DBParameter("Description", DbType.String, description.Length, description));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateScenario()");
			}
		}
		#endregion Interface Implementation

		#region COM+ Registration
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
			// True lets COM+ reuse deactivated instances instead of destroying them.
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
