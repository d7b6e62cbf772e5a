using System;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.DAL.AD_DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DBParameter = garretra.abcm.Datatier.DAL.DBParameter;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Class description: cDimViewOrder
	///		Retireve the dimension order from a dimension view of industry model
	///</summary>
	/// 
	[
		ProgId("garretra.abcm.Datatier.DimViewOrder"), 
		Guid("53A15553-4801-4b59-B2BC-05FD99503378"), 
		Transaction(TransactionOption.Required),
		JustInTimeActivation,
		MustRunInClientContext(false),
		EventTrackingEnabled(true),
		ComponentAccessControl,
		Description("Dimension View Order"),
		Synchronization(SynchronizationOption.Required)
	]

	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategory("code")]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class cDimViewOrder : ServicedComponent, IDimViewOrder
	{
		#region "constants"
		private const string MODULE_NAME = "db_IOros:cDimViewOrder";
		#endregion

		#region "data members"
		/// <summary>
		/// One generator is kept for the life of the object and shared by both query methods. Each
		/// call starts by calling FormSelectStmt on it.
		/// </summary>
		private QueryGen queryGen = null;
		private QueryExecutor qE = null;
		#endregion

		#region "methods"
		/// <summary>
		/// default constructor
		/// </summary>
		public cDimViewOrder()
		{
			try
			{
				queryGen = new QueryGen ();
				qE = QueryExecutor.Instance;
			}
			catch ( Exception e )
			{
				// A failure while creating the generator or getting the executor reaches the
				// caller as a plain Exception. It carries the same message and inner exception.
				throw new Exception ( e.Message, e.InnerException );
			}
		}

		/// <summary>
		/// Returns the dimension order from the DimensionView table for the given model ID.
		/// Should the order be ascending, dimension id,sequence no order or
		/// descending dimension id, sequence no order is controlled by ascendingOrder
		/// parameter.
		/// </summary>
		/// <param name="modelID">Dimension order is returned for this model id</param>
		/// <param name="dimViewId">DimensionViewId whose dimension order is required</param>
		/// <param name="ascendingOrder">order should be ascending or descending</param>
		/// <returns>Dataset containing dimension ids and sequence number corr. to the
		/// dimension order.</returns>
		public _CABMDataSet GetDimViewOrder(int modelID, int dimViewId, bool ascendingOrder)
		{
			// Stays null, and is returned as null, when the try block fails and the error call
			// returns.
			_CABMDataSet dbDataSet = null;

			try
			{
				// Form the Select statement to get the dimension info
				ETables [] tables =  new ETables [1] {ETables.DIMENSIONVIEW};
				EProperty [] prop = new EProperty [1]{EProperty.DIMENSION_ID};
				queryGen.FormSelectStmt (tables, prop, modelID);
				
				//WHERE conditions
				queryGen.WherePhrase.AddCompareCondition (tables[0], EProperty.DIMVIEW_ID, CompareOperator.Equals);

				//Add the ORDER BY conditions
				if (ascendingOrder) 
				{
					// Rows are sorted by SEQUENCENO alone, and ascendingOrder only picks the
					// direction. The result holds just the DIMENSION_ID column.
					queryGen.CreateOrderBy (OrderByDirection.ASCENDING, EProperty.SEQUENCENO, tables[0]);
				}
				else 
				{
					queryGen.CreateOrderBy (OrderByDirection.DESCENDING, EProperty.SEQUENCENO, tables[0]);
				}
				//Generate final query
				string query = queryGen.GenerateQuery ();
				
				//Parameters
				DBParameter [] dbParams = new DBParameter [1];
				dbParams [0] = new DBParameter ("DimViewId", DbType.Int32, dimViewId);

				// execute the query
				dbDataSet = qE.RunSQLReturnDS (query, true /*This is a SELECT query*/, dbParams);
				ContextUtil.SetComplete ();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort ();
				Global.CtxRaiseError(e,MODULE_NAME,"::GetDimViewOrder()");
			}
			// The dataset is returned even after SetComplete, so the caller gets it after this
			// object may already be deactivated.
			return dbDataSet;
		}

		/// <summary>
		/// Returns a list of all distinct dimensions present in a DimensionView.
		/// They are NOT returned in any order 
		/// </summary>
		/// <param name="modelID">Dimension order is returned for this model id</param>
		/// <returns>Dataset containing dimensions</returns>
		public _CABMDataSet GetStructuralDimensions(int modelID)
		{
			_CABMDataSet dbDataSet = null;
			
			try 
			{
				// Form the Select statement to get the dimension info
				ETables [] tables =  new ETables [1] {ETables.DIMENSIONVIEW};
				EProperty [] prop = new EProperty [1]{EProperty.DIMENSION_ID};
				queryGen.FormSelectStmt (tables, prop, modelID);
				// Distinct collapses a dimension used by several views into one row. No ORDER BY
				// is added, so row order is whatever the database returns.
				queryGen.Distinct = true;

				//Generate final query
				string query = queryGen.GenerateQuery ();
				// The query has no WHERE condition, so an empty parameter array is passed. modelID
				// reaches only the generator.
				DBParameter [] dbParams = new DBParameter [0];

				// execute the query
				dbDataSet = qE.RunSQLReturnDS (query, true /*This is a SELECT query*/, dbParams);
				
				ContextUtil.SetComplete ();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort ();
				Global.CtxRaiseError(e,MODULE_NAME,"::GetStructuralDimensions()");
			}
			return dbDataSet;
		}
		#endregion

		#region ".NET Component Designer generated code"
	
		protected override void Construct(string constructionString)
		{
		}

		protected override void Activate ()
		{
		}
		protected override void Deactivate ()
		{
		}
		protected override bool CanBePooled ()
		{
			return true;
		}
	
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
		}

		#endregion

	}
}
