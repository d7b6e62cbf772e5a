/*
 * Inserts one dimension view row, with its id, name, module and default flag, inside a COM+
 * transaction. AddDimView has QueryGen build a four-column insert for the model and binds the
 * values as typed parameters. It runs the statement on the shared QueryExecutor and votes to
 * commit, or votes to abort and passes the exception to Global.CtxRaiseError if any step throws.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BTDBInterfaces;
using garretra.abcm.Datatier.DAL.AD_DAL;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using DBParameter = garretra.abcm.Datatier.DAL.DBParameter;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for DimViewUpdate.
	/// </summary>
	/// 
	[Transaction(TransactionOption.Required),
	Guid("476C0C7F-1089-43c5-ABD2-A7A4C97120CA"),
	ProgIdAttribute("garretra.abcm.Datatier.DimViewUpdate"),
	ClassInterface(ClassInterfaceType.AutoDispatch),
	MustRunInClientContext(false),
	EventTrackingEnabled(true),
	JustInTimeActivation(true),
	ComponentAccessControl(true),
	Description("Dimension View Update"),
	Synchronization(SynchronizationOption.Required)]
	public class cDimViewUpdate: ServicedComponent,  System.IDisposable,IDimViewUpdate
	{
		private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.DimViewUpdate";
		#region "data members"
		private QueryExecutor qE = null;
		#endregion

		#region "methods"
		/// <summary>
		/// Constructor
		/// </summary>
		public cDimViewUpdate()
		{
			// qE is the only state the component holds.
			qE = QueryExecutor.Instance;


		}

		/// <summary>
		/// Adds a new entry to the dimension view table.
		/// </summary>
		public void AddDimView (int ModelId	,
								int ItemId	,
								string Name,
								int module,
								bool IsDefault				) 
		{
			try 
			{
				//Build the Query
				QueryGen queryGen = new QueryGen();
				// ItemId is written to the ID column, so the caller supplies the view id, and the
				// parameter array below follows this column order.
				EProperty [] props = new EProperty [] {EProperty.ID, EProperty.NAME, EProperty.MODULE_ID, EProperty.ISDEFAULT};
				queryGen.FormInsertStmt (ETables.DIMVIEW, props, ModelId);
				// In the parameter list that follows, module is cast to short for an Int16 column,
				// so under the default unchecked context 40000 wraps to -25536. A null Name throws
				// on Name.Length, which aborts the transaction.
				string query = queryGen.GenerateQuery ();
				
				//Build up the parameter list
				DBParameter [] dbParams = new DBParameter [] {new DBParameter ("Id", DbType.Int32, ItemId), 
																															new DBParameter ("Name",DbType.String,Name.Length,Name),
																															new DBParameter ("ModuleId",DbType.Int16,(short)module),
																															new DBParameter ("IsDefault",DbType.Boolean,IsDefault)
																														  };

				// Execute SQL
				qE.RunSQL (query, true, dbParams);
				ContextUtil.SetComplete();
			}
			catch (Exception e) 
			{
				// The abort vote comes before the error is reported, so the insert is not
				// committed.
				ContextUtil.SetAbort ();
				Global.CtxRaiseError (e, modName, "AddDimView");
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
		/// <summary>
		/// Lets COM+ pool instances wherever pooling is enabled for the component.
		/// </summary>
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
