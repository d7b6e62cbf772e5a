using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using Helpers = garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DataAccess = garretra.abcm.Datatier.DAL;
using BT = garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_ioros
{
	/// <summary>
	/// PeriodLevel Database Access Layer
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), EventTrackingEnabled(true), MustRunInClientContext(false), ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), ClassInterface(ClassInterfaceType.None), Description("Add, delete, update period levels"), ProgId("garretra.abcm.Datatier.PeriodLevelUpdate"), Guid("7BAFF12D-D3E9-429c-8F0A-37FDB0E735CB")]
	public class cPeriodLevelUpdate : ServicedComponent, BT.IPeriodLevelUpdate, IDisposable
	{

		#region "Private member attributes"

		//the module name constant that will be passed in any errors
		private string modName = "DB_IOROS.PeriodLevelUpdate";
		//the query executor we'll use to run our queries.
		private DataAccess.QueryExecutor qE = null;

		#endregion

		#region "Constructors & Destructors"

		#region Public Constructor
		public cPeriodLevelUpdate() : base()
		{
			// Taken once per construction and reused by every method of this instance.
			qE = DataAccess.QueryExecutor.Instance;

		}

		#endregion

		#endregion

		#region "Public methods"

		public void AddLevel(int periodLevel, string name)
		{
			try
			{
				// The name's length sets the parameter size, so a null name throws here, before
				// the procedure runs, and goes to the catch below.
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("PeriodLevel", System.Data.DbType.Int32, periodLevel), new DataAccess.DBParameter("PeriodLevelName", System.Data.DbType.String, name.Length, name)};
		        qE.RunSP("MT_PeriodLevel_Add", true, P1);

				// Votes to commit; with TransactionOption.Supported this joins a transaction only
				// when the caller has one, and JIT activation deactivates the object on return.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				// Abort is voted before the error is raised, so any enclosing transaction rolls
				// back what the procedure did.
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "AddLevel");
			}
		}

		public void DeleteLevel(int periodLevel)
		{
			try
			{
		        DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("PeriodLevel", System.Data.DbType.Int32, periodLevel)};
				qE.RunSP("MT_PeriodLevel_Delete", true, P1);

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "DeleteLevel");
			}
		}

		public void UpdateLevel(int periodLevel, string name)
		{

			try
			{
				// Parameter names differ from AddLevel's (LevelId, LevelName); they must match
				// what MT_PeriodLevel_Update declares.
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("LevelId", System.Data.DbType.Int32, periodLevel), new DataAccess.DBParameter("LevelName", System.Data.DbType.String, name.Length, name)};
		        qE.RunSP("MT_PeriodLevel_Update", true, P1);

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "UpdateLevel");
			}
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
