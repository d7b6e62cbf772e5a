/*
 * Reads rows from the period table through the shared query executor, building each SELECT with
 * one QueryGen created in the constructor and reused by every query method. Each query method sets
 * the table and column lists, adds where and order-by clauses, generates the SQL and runs it, then
 * votes SetComplete on success or SetAbort and reports through CtxRaiseError on failure. The two
 * Id lookups run the by-name and by-reference queries and read the first column of the first row.
 * GetPeriodName reads through a data reader rather than a dataset and closes it on both paths.
 */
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
	/// Period Database Access Layer
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), EventTrackingEnabled(true), MustRunInClientContext(false), ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), ClassInterface(ClassInterfaceType.None), Description("Period display"), ProgId("garretra.abcm.Datatier.Period"), Guid("E3BEBC3C-E08F-4ea7-9C58-CD24BE64BEDE")]
	public class cPeriod : ServicedComponent, BT.IPeriod
	{

		#region "Private members"

		//the module name constant that will be passed in any errors
		private string modName = "DB_IOROS.Period";
		//the query executor we'll use to run our queries.
		private DataAccess.QueryExecutor qE = null;
		/// <summary>
		/// One generator per instance, shared by all query methods of this object rather than
		/// created per call.
		/// </summary>
		private QueryGenerator.QueryGen qgen = null;

		#endregion

		#region "Constructors & Destructors"

		#region Public Constructor
		public cPeriod() : base()
		{
			// Both helpers are set here, so every public method depends on the constructor having
			// run.
			qgen = new QueryGenerator.QueryGen();
			qE = DataAccess.QueryExecutor.Instance;

		}

		#endregion

		#endregion

		#region "Public methods"

		public DataAccess._CABMDataSet GetModelPeriods(int modelId)
		{
			return null;
		}

		/// <summary>
		/// Returns every period, with eight columns, sorted by level id, then period id, then begin
		/// date.
		/// </summary>
		public DataAccess._CABMDataSet GetPeriods()
		{
			DataAccess._CABMDataSet retDS = null;
			try
			{
				ETables[] _T = {ETables.eTblPeriod};
				EProperty[] P = {EProperty.eIndexID, EProperty.ePeriodName, EProperty.ePeriodReference, EProperty.ePeriodId, EProperty.eLevelId, EProperty.eBeginDate, EProperty.eEndDate, EProperty.ePeriodTimeGroup};

				qgen.FormSelectStmt(_T, P);
				// The three order-by calls are applied in this order, so rows group by level first
				// and begin date only breaks ties within the same level and period id.
				qgen.CreateOrderBy(QueryGenerator.OrderByDirection.Ascending, EProperty.eLevelId , ETables.eTblPeriod);
				qgen.CreateOrderBy(QueryGenerator.OrderByDirection.Ascending, EProperty.ePeriodId, ETables.eTblPeriod);
				qgen.CreateOrderBy(QueryGenerator.OrderByDirection.Ascending, EProperty.eBeginDate , ETables.eTblPeriod);

				string sql = qgen.GenerateQuery();
				retDS = qE.RunSQLReturnDS(sql, true);
				// Votes to commit the COM+ transaction once the dataset has been filled; the catch
				// votes to abort instead.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				// Reports the failure under this module name and method name; retDS is still null
				// here, so that is what returns if no exception propagates.
				Helpers.Global.CtxRaiseError(ex, modName, "GetPeriods");
			}
			return retDS;
		}

		public DataAccess._CABMDataSet GetPeriodByName(string name)
		{
			DataAccess._CABMDataSet retDS = null;
			try
			{
				ETables[] _T = {ETables.eTblPeriod};
				EProperty[] P = {EProperty.eIndexID, EProperty.ePeriodName, EProperty.ePeriodReference, EProperty.ePeriodId, EProperty.ePeriodTimeGroup, EProperty.eBeginDate, EProperty.eEndDate};

				qgen.FormSelectStmt(_T, P);
				// Filters on period name equal to a value that is supplied below as a parameter
				// rather than written into the SQL text.
				qgen.WherePhrase.AddCompareCondition(ETables.eTblPeriod, EProperty.ePeriodName, QueryGenerator.CompareOperator.Equal);
				qgen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

				string sql = qgen.GenerateQuery();

				// The parameter size is taken from the string's length, so "Q1" gives a size of 2.
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("Name", System.Data.DbType.String, name.Length, name)};

				retDS = qE.RunSQLReturnDS(sql, true, P1);

				ContextUtil.SetComplete();	
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "GetPeriodByName");
			}
			return retDS;
		}

		/// <summary>
		/// Returns the index id of the first period whose name matches, or 0 when no row comes
		/// back.
		/// </summary>
		public int GetPeriodIdByName(string name)
		{
			DataAccess._CABMDataSet reader = null;
			int id = 0;
			reader = GetPeriodByName(name);
			if( reader.HasRows && reader.Read() )
			{
				// The first column is eIndexID, the first entry in the column list; it is turned
				// into a string and parsed with invariant culture, so a value of 42 becomes "42"
				// and then 42.
				id = int.Parse( Convert.ToString(reader.GetCollect(0), System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			// Terminate is called whether or not a row was read.
			reader.Terminate();
			return id;
		}

		public DataAccess._CABMDataSet GetPeriodByReference(string reference)
		{
			DataAccess._CABMDataSet retDS = null;
			try
			{
				ETables[] _T = {ETables.eTblPeriod};
				EProperty[] P = {EProperty.eIndexID, EProperty.ePeriodName, EProperty.ePeriodReference, EProperty.ePeriodId, EProperty.ePeriodTimeGroup, EProperty.eBeginDate, EProperty.eEndDate};

				qgen.FormSelectStmt(_T, P);
				qgen.WherePhrase.AddCompareCondition(ETables.eTblPeriod, EProperty.ePeriodReference, QueryGenerator.CompareOperator.Equal);
				qgen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

				string sql = qgen.GenerateQuery();
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("Refnum", System.Data.DbType.String, reference.Length, reference)};
				retDS = qE.RunSQLReturnDS(sql, true, P1);

				ContextUtil.SetComplete();			
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "GetPeriodByReference");
			}
			return retDS;
		}

		public int GetPeriodIdByReference(string reference)
		{
			DataAccess._CABMDataSet reader = null;
			int id = 0;
			reader = GetPeriodByReference(reference);
			if( reader.HasRows && reader.Read() )
			{
				// Converts the first column directly instead of going through a string as the
				// by-name lookup does.
				id = Convert.ToInt32(reader.GetCollect(0), System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			reader.Terminate();
			return id;
		}

		/// <summary>
		/// Get period name
		/// </summary>
		/// <param name="periodId">Period id of period</param>
		public string GetPeriodName(int periodId)
		{
			DataAccess._CABMDataReader rd = null;
			// Starts empty, so an unknown id yields "" rather than null.
			string periodName = "";

			try
			{
				ETables[] _T = {ETables.eTblPeriod};
				EProperty[] P = {EProperty.ePeriodName};

				qgen.FormSelectStmt(_T, P);
				// Matches on eIndexID, the same column the Id lookups return, so their results can
				// be passed straight in here.
				qgen.WherePhrase.AddCompareCondition(ETables.eTblPeriod, EProperty.eIndexID, QueryGenerator.CompareOperator.Equal);
				
				string sql = qgen.GenerateQuery();

				// An Int32 parameter needs no size, unlike the string parameters above.
				DataAccess.DBParameter[] P1 = {new DataAccess.DBParameter("Id", System.Data.DbType.Int32, periodId)};
				rd = qE.RunSQLReturnRS(sql, true, P1);

				if( rd.HasRows && rd.Read() )
				{
					// The cast expects the single selected column, the period name, to be a
					// string.
					periodName = (string)rd.GetCollectByIndex(0);
				}

				if(rd != null)
					rd.Close();

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				// The reader is closed here as well so a failure after it opens does not leave it
				// open.
				if(rd != null)
					rd.Close();
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(ex, modName, "GetPeriodName");
			}

			return periodName;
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
			// Returning true tells COM+ this instance may be kept and reused rather than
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
