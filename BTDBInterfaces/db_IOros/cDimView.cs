/*
 * Reads a model's dimension views: the Id of a module's default view, the view Ids (optionally for
 * one module only), and the full list of views with name, smart-view flag, module and default
 * flag. Each method builds a SELECT with the per-instance QueryGen and runs it through the shared
 * QueryExecutor. It then votes SetComplete on success or SetAbort on error.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using ABCTYPESLib;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for cDimView.
	/// </summary>
	[Guid("3ED4FB56-D1D3-4020-A0FB-76987B0A5DEA")]
	[ProgId("garretra.abcm.Datatier.DimView")]
    [ComponentAccessControl(true)]
	[EventTrackingEnabled(true), Synchronization(SynchronizationOption.Required), Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), MustRunInClientContext(false), ClassInterface(ClassInterfaceType.None)]
    [Description("Dimension views")]
	[System.ComponentModel.DesignerCategory("code")]
	[DebuggerStepThrough()]
	public class cDimView : ServicedComponent, IDimView
	{
#region Member Vars
		/// <summary>
		/// Tag sent with the method name to Global.CtxRaiseError.
		/// </summary>
		private const string MODULE_NAME = "db_IOros:DimView";
		private QueryGen queryGen = null;
		private QueryExecutor qE = null;
#endregion

		public cDimView()
		{
			try
			{
				queryGen = new QueryGen();
				qE = QueryExecutor.Instance;
			}
			catch(Exception x)
			{
				// Rethrown with the original message and inner exception, so construction fails if
				// either helper cannot be obtained.
				throw new Exception(x.Message, x.InnerException);
			}
		}

		/// <summary>
		/// Returns the Id of the module's default view as a boxed value, or null when no row
		/// matches.
		/// </summary>
		public object GetDefaultDimViewId(int modelID, int moduleID)
		{
			object retValue = null;
			try
			{
				ETables[] tables = { ETables.etDimView };
				EProperty[] props = { EProperty.epId };
				queryGen.FormSelectStmt(tables, props, modelID);
				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epModuleId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epIsDefaultView, CompareOperator.Equal);
				string query = queryGen.GenerateQuery();

				// IsDefault is bound to 1, so only views flagged as default match; if several
				// match, the first row read wins.
				_CABMDataSet recSet = qE.RunSQLReturnDS(query, true, new DBParameter("ModuleId", System.Data.DbType.Int32, moduleID), new DBParameter("IsDefault", System.Data.DbType.Int32, 1));
				if (recSet.RecordCount > 0)
					if (recSet.Read())
						retValue = recSet.GetCollect(0);

				// Having read its single value, this method terminates the dataset itself, unlike
				// the list methods below.
				recSet.Terminate();
				ContextUtil.SetComplete();
			}
			catch(Exception x)
			{
				ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::GetDefaultDimViewId()");
            }
			return retValue;
		}

		/// <summary>
		/// A negative moduleID returns the view Ids of every module in the model; 0 or more filters
		/// to that module. The dataset is not terminated here, so the caller holds it.
		/// </summary>
		public _CABMDataSet GetDimViewIds(int modelID, short moduleID)
		{
			_CABMDataSet recSet = null;
			try
			{
				ETables[] tables = { ETables.etDimView };
				EProperty[] props = { EProperty.epId };
				queryGen.FormSelectStmt(tables, props, modelID);
				if (moduleID > -1)
				{
					queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epModuleId, CompareOperator.Equal);
					string query = queryGen.GenerateQuery();

					recSet = qE.RunSQLReturnDS(query, true, new DBParameter("ModuleId", System.Data.DbType.Int32, moduleID));
				}
				else
				{
					string query = queryGen.GenerateQuery();
					// Passed no parameters, because no WHERE condition was added in this branch.
					recSet = qE.RunSQLReturnDS(query, true);
				}
				ContextUtil.SetComplete();
			}
			catch(Exception x)
			{
				ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::GetDimViewIds()");
            }
			return recSet;
		}

		/// <summary>
		/// Returns every view of the model with no module filter; the open dataset goes to the
		/// caller.
		/// </summary>
		public _CABMDataSet GetDimViews(int modelID)
		{
			_CABMDataSet recSet = null;
			try
			{
				ETables[] tables = { ETables.etDimView };
				EProperty[] props = { EProperty.epId, EProperty.epViewName, EProperty.epIsSmartView, EProperty.epModuleId, EProperty.epIsDefaultView};
                
				queryGen.FormSelectStmt(tables, props, modelID);
				string query = queryGen.GenerateQuery();
				recSet = qE.RunSQLReturnDS(query, true);
				ContextUtil.SetComplete();
			}
			catch(Exception x)
			{
				ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::GetDimViews()");
            }

			return recSet;
		}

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
		/// Lets COM+ pool the instance when just-in-time activation deactivates it after a vote.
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
