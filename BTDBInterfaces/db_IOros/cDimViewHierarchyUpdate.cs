/*
 * Inserts one row into the dimension view hierarchy table inside a COM+ transaction.
 * AddHierarchyEntry has QueryGen build a six-column insert for the model and binds six named
 * parameters to the arguments. It runs the statement on the shared QueryExecutor, then votes to
 * commit, or on any exception votes to abort and passes the error to Global.CtxRaiseError.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;
using garretra.abcm.Datatier.DAL.AD_DAL;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DBParameter = garretra.abcm.Datatier.DAL.DBParameter;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for hierarchyupdate.
	/// </summary>
	/// 
	[Transaction(TransactionOption.Required),
	Guid("3B68A1FB-B90F-44ce-8024-23566EF5FAC7"),
	ProgIdAttribute("garretra.abcm.Datatier.DimViewHierarchyUpdate"),
	ClassInterface(ClassInterfaceType.AutoDispatch),
	MustRunInClientContext(false),
	EventTrackingEnabled(true),
	JustInTimeActivation(true),
	ComponentAccessControl(true),
	Description("Dimension View Hierarchy Update"),
	Synchronization(SynchronizationOption.Required)]
	public class cDimViewHierarchyUpdate: ServicedComponent,  System.IDisposable,IDimViewHierarchyUpdate
	{
		/// <summary>
		/// Passed with the method name to Global.CtxRaiseError to label reported errors.
		/// </summary>
		private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.DimViewHierarchyUpdate";
		#region "data members"
		private QueryExecutor qE = null;
		#endregion

		#region "methods"
		/// <summary>
		/// Constructor
		/// </summary>
		public cDimViewHierarchyUpdate()
		{
			// The executor is fetched once here from QueryExecutor.Instance and reused by every
			// call.
			qE = QueryExecutor.Instance;
		}
		

		/// <summary>
		/// Insert an entry in Hierarchy table, finds dimension member ids part of setup and 
		/// uses them for insertion
		/// </summary>
		public void AddHierarchyEntry (int ModelId	,
									int DimViewId	,
									int ItemId		,
									int ParentId	,
									int TerminalDimMemberId	,
									string Refnum			,
									string Name				) 
		{
			try 
			{
				//Build the Query
				QueryGen queryGen = new QueryGen();
				// The dbParams entries below follow this column order one for one, so a column
				// change needs the matching parameter change.
				EProperty [] props = new EProperty [6] {EProperty.DIMVIEW_ID, EProperty.ITEM_ID, EProperty.PARENT_ID, 
														  EProperty.TERMINALDIMMEMBER_ID, EProperty.REFNUM, EProperty.NAME};
				// ModelId only shapes the statement here and is never bound as a parameter.
				queryGen.FormInsertStmt (ETables.DIMVIEWHIERARCHY, props, ModelId);
				string query = queryGen.GenerateQuery ();
				
				//Build up the parameter list
				DBParameter [] dbParams = new DBParameter [6];
				dbParams[0] = new DBParameter ("DimViewId", DbType.Int32, DimViewId);
				dbParams[1] = new DBParameter ("ItemId", DbType.Int32, ItemId);
				dbParams[2] = new DBParameter ("ParentId", DbType.Int32, ParentId);
				dbParams[3] = new DBParameter ("TerminalDimMemberId", DbType.Int32, TerminalDimMemberId);
				// Lengths are read from the values themselves, so a null Refnum or Name throws
				// inside the try and the transaction is aborted.
				dbParams[4] = new DBParameter ("Refnum", DbType.String, Refnum.Length, Refnum);
				dbParams[5] = new DBParameter ("Name", DbType.String, Name.Length, Name);

				// Execute SQL
				qE.RunSQL (query, true, dbParams);

				//Cleanup
				queryGen.Dispose ();
				queryGen = null;
				// With just-in-time activation, this commit vote also deactivates the object when
				// the call returns.
				ContextUtil.SetComplete();
			}
			catch (Exception e) 
			{
				// Votes to abort before the error is reported, so this insert is rolled back with
				// the rest of its transaction.
				ContextUtil.SetAbort ();
				Global.CtxRaiseError (e, modName, "AddHierarchyEntry");
			}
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
