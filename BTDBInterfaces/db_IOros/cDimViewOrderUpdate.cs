/*
 * Inserts one row linking a dimension to a dimension view at a sequence position, inside a COM+
 * transaction. AddDimViewOrder has QueryGen build a three-column insert for the model and binds
 * the view id, dimension id and sequence number. It runs the statement on the shared QueryExecutor
 * and votes to commit on success, or votes to abort on any exception and passes the error to
 * Global.CtxRaiseError.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL.AD_DAL;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.DAL.Util;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DBParameter = garretra.abcm.Datatier.DAL.DBParameter;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for DimViewOrderUpdate.
	/// </summary>
	/// 
	[Transaction(TransactionOption.Required),
	Guid("BA31017C-C673-4ca3-A270-67C1178CED13"),
	ProgIdAttribute("garretra.abcm.Datatier.DimViewOrderUpdate"),
	ClassInterface(ClassInterfaceType.AutoDispatch),
	MustRunInClientContext(false),
	EventTrackingEnabled(true),
	JustInTimeActivation(true),
	ComponentAccessControl(true),
	Description("Dimension View Order Update"),
	Synchronization(SynchronizationOption.Required)]
	public class cDimViewOrderUpdate: ServicedComponent,  System.IDisposable,IDimViewOrderUpdate
	{
		/// <summary>
		/// Passed with the method name to Global.CtxRaiseError to label reported errors.
		/// </summary>
		private const string modName = " garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.DimViewOrderUpdate";
		#region "data members"
		private QueryExecutor qE = null;
		#endregion

		#region "methods"
		/// <summary>
		/// Constructor
		/// </summary>
		public cDimViewOrderUpdate()
		{
			qE = QueryExecutor.Instance;
		}
		

		/// <summary>
		/// Inserts an entry into the DimensionViewOrder table
		/// </summary>
		public void AddDimViewOrder (int lModelId, int lDimViewId, int lDimId, int lSequenceNo) 
		{
			try 
			{
				QueryGen queryGen = new QueryGen();

				//Build the Insert Query
				EProperty [] props = new EProperty [] {EProperty.DIMVIEW_ID, EProperty.DIMENSION_ID, EProperty.SEQUENCENO};
				// lModelId is used only to build the statement, and the three parameters below
				// follow the props order: view id, dimension id, sequence number.
				queryGen.FormInsertStmt (ETables.DIMENSIONVIEW, props, lModelId);
				string query = queryGen.GenerateQuery ();
				
				//Build up the parameter list
				DBParameter [] dbParams = new DBParameter [3];
				dbParams[0] = new DBParameter ("DimViewId", DbType.Int32, lDimViewId);
				dbParams[1] = new DBParameter ("DimensionId", DbType.Int32, lDimId);
				dbParams[2] = new DBParameter ("SequenceNo", DbType.Int32, lSequenceNo);

			
				// Execute SQL
				qE.RunSQL (query, true, dbParams);
				// This commit vote is reached only if RunSQL returned without throwing.
				ContextUtil.SetComplete();
			}
			catch (Exception e) 
			{
				// This abort vote rolls back the whole transaction that the insert joined.
				ContextUtil.SetAbort ();
				Global.CtxRaiseError (e, modName, "AddDimViewOrder");			}
		}
		#endregion

		#region ".NET Component Designer generated code"
	
		protected override void Construct(string constructionString)
		{
		}

		
		/// <summary>
		/// JIT activation calls this on each activation, and the object keeps no per-call state
		/// beyond qE, so there is nothing to reset.
		/// </summary>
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
