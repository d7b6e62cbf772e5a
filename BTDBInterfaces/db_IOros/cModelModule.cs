using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using Helpers = garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DataAccess = garretra.abcm.Datatier.DAL;
using QueryGenerator = garretra.abcm.Datatier.QG;
using BT = garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// ModelModule Database Access Layer
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), EventTrackingEnabled(true), MustRunInClientContext(false), ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), ClassInterface(ClassInterfaceType.None), ProgId("garretra.abcm.Datatier.ModelModule"), Description("Module for Model"), Guid("B901DA3A-8F13-4d26-8A58-E443AE8E1815")]
	public class cModelModule : ServicedComponent, BT.IModelModule, IDisposable
	{

		#region "Private members"

		//the module name constant that will be passed in any errors
		private string modName = "DB_IOROS.ModelModule";
		//the query executor we'll use to run our queries.
		private DataAccess.QueryExecutor qE = null;


		#endregion

		#region "Constructors & Destructors"

		#region Public Constructor
		/// <summary>
		/// The query executor comes from the shared Instance rather than being created for each
		/// component, so every cModelModule uses the same executor.
		/// </summary>
		public cModelModule() : base()
		{

			qE = DataAccess.QueryExecutor.Instance;

		}

		#endregion

		#endregion

		#region "Public methods"


		/// <summary>
		/// Returns index id, model name and period name from the model table, filtered through
		/// modelId and sorted ascending by index id.
		/// </summary>
		public DataAccess._CABMDataSet GetModules(int modelId)
		{

			DataAccess._CABMDataSet retDS = null;

			try
			{
				// The generator is local, so no clauses from an earlier call can carry into this
				// query.
				QueryGenerator.QueryGen gen = new QueryGenerator.QueryGen();

				ETables[] _T = {ETables.eTblModel};
				EProperty[] P = {EProperty.eIndexID, EProperty.eModelName, EProperty.ePeriodName};

				gen.FormSelectStmt(_T, P, modelId);
				gen.CreateOrderBy(QueryGenerator.OrderByDirection.Ascending, EProperty.eIndexID , ETables.eTblModel);

				string sql = gen.GenerateQuery();
				retDS = qE.RunSQLReturnDS(sql, true);

				// Votes to commit and marks the work done, so just-in-time activation can
				// deactivate the object after the call.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "GetModules");
			}

			// Stays null when the query throws and CtxRaiseError returns instead of rethrowing.
			return retDS;
		}

		#endregion

		#region "Object pooling method implementation"

		#region Construct
		protected override void Construct(string constructionString)
		{
		}

		#endregion

		#region Activate
		/// <summary>
		/// This method is called after the object is activated. Add code here that you want to run when the object is activated.
		/// </summary>
		protected override void Activate()
		{
		}

		#endregion

		#region Deactivate
		/// <summary>
		/// This method is called before the object is deactivated. Add code here that you want to run when the object is deactivated.
		/// </summary>
		protected override void Deactivate()
		{
		}

		#endregion

		#region CanBePooled
		/// <summary>
		/// This method is called to determine if the object should be pooled and re-used.
		/// Return true in order to have the thing pooled, and false to signal it should be destroyed.
		/// </summary>
		protected override bool CanBePooled()
		{
			// Returning true lets the object go back to a pool after deactivation instead of being
			// destroyed.
			return true;
		}

		#endregion

		#region Clean up the object when it releases
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion


		#endregion

	}
}
