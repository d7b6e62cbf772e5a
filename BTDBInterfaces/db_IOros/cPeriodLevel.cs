using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using Helpers = garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DataAccess = garretra.abcm.Datatier.DAL;
using QueryGenerator = garretra.abcm.Datatier.QG;
using BT = garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_ioros
{
	/// <summary>
	/// PeriodLevel Database Access Layer
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), EventTrackingEnabled(true), MustRunInClientContext(false), ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), ClassInterface(ClassInterfaceType.None), Description("Period Level"), ProgId("garretra.abcm.Datatier.PeriodLevel"), Guid("BEA38E3C-2E70-4f34-90D0-D32BE0307600")]
	public class cPeriodLevel : ServicedComponent, BT.IPeriodLevel
	{

		#region "Private member attributes"

		//the module name constant that will be passed in any errors
		private string modName = "DB_IOROS.PeriodLevel";
		//the query executor we'll use to run our queries.
		private QueryGenerator.QueryGen qgen = null;
		private DataAccess.QueryExecutor qE = null;


		#endregion

		#region "Constructors & Destructors"

		#region Public Constructor
		/// <summary>
		/// qgen belongs to this object and is reused by every call on it, while qE comes from
		/// QueryExecutor.Instance instead of being constructed here.
		/// </summary>
		public cPeriodLevel() : base()
		{
			qgen = new QueryGenerator.QueryGen();
			qE = DataAccess.QueryExecutor.Instance;

		}

		#endregion

		#endregion

		/// <summary>
		/// Returns every period level row, ordered by level id ascending. On error the transaction
		/// is aborted and CtxRaiseError is called; if that returns, the caller gets null.
		/// </summary>
		public DataAccess._CABMDataSet GetLevels()
		{
			DataAccess._CABMDataSet retDS = null;
			try
			{
				ETables[] _T = {ETables.eTablePeriodLevel};
				string[] P = {"*"};
				qgen.FormSelectStmt(_T, P);
				qgen.CreateOrderBy(QueryGenerator.OrderByDirection.Ascending, EProperty.eLevelId, ETables.eTablePeriodLevel);

				string sql = qgen.GenerateQuery();
				retDS = qE.RunSQLReturnDS(sql, true);

				// Votes to commit. SetComplete and SetAbort are paired this way in every public
				// method.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				// The abort vote is cast before the error is raised, so the surrounding
				// transaction cannot commit.
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "eTblPeriodLevel");
			}

			return retDS;
		}

		/// <summary>
		/// True when at least one period row refers to the given level.
		/// </summary>
		public bool IsInUse(int level)
		{
			DataAccess._CABMDataReader reader = null;
			bool inUse = false;
			
			try
			{
				ETables[] _T = {ETables.eTblPeriod};
				EProperty[] P = {EProperty.eIndexID};
				qgen.FormSelectStmt(_T, P);
				// One matching row is enough to answer, so the query is limited to the first row.
				qgen.Top = 1;
				qgen.WherePhrase.AddCompareCondition(ETables.eTblPeriod, EProperty.eLevelId, QueryGenerator.CompareOperator.Equal);

				string sql = qgen.GenerateQuery();

				// The name must match the placeholder that the eLevelId condition produces.
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("LevelId", System.Data.DbType.Int32, level)};

				reader = qE.RunSQLReturnRS(sql, true, P1);
				// inUse stays false when no period row uses the level.
				if(reader.HasRows && reader.Read())
				{
					inUse = true;
				}

				if(reader != null)
					reader.Close();
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				if(reader != null)
					reader.Close();
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "IsInUse");	
			}
			return inUse;
		}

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
			// Activate and Deactivate are empty, so a pooled instance keeps its qgen from one use
			// to the next.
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
