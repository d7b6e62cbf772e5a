using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Data;
using ABCTYPESLib;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber;


namespace garretra.abcm.Datatier.BTDBInterfaces.bus_TakeANumber
{
	#region cUpdate Class
	/// <summary>
	/// COM+ serviced component that hands out the next number of a property group
	/// and advances the stored counter.
	/// </summary>

	[
	ProgId("garretra.abcm.Datatier.TakeANumberUpdate"),
	Guid("FBA29335-178E-4e49-ADA1-B88CA47BF8DD"),
	ClassInterface(ClassInterfaceType.None),
	JustInTimeActivation(true),
	SynchronizationAttribute(SynchronizationOption.Required),
	TransactionAttribute(TransactionOption.Required),
	EventTrackingEnabled(true),
	MustRunInClientContext(false),
	Description("Get a number for next ID Manager")
	]
	public class cTakeANumberUpdate : ServicedComponent, ITakeANumberUpdate
	{
		
		public cTakeANumberUpdate()
		{
		}

		/// <summary>
		/// Updates a specific next number by an increment and returns the specified value
		/// </summary>
		/// <param name="lModelId">model id</param>
		/// <param name="lngInc">increment</param>
		/// <param name="strPropGroup">next number to update</param>
		/// <returns>number</returns>
		public int Update(int lModelId, int lngInc, string strPropGroup)
		{
			int lTempIDs = 0;
			try
			{
				ETables[] oTables = {ETables.tABCProperties};

				string[] oColumns = {"NextNumber"};

				QueryGen oQGen = new QueryGen();
				QueryExecutor oQExec = QueryExecutor.Instance;

				// Create Select SQL statement For Model DB
				oQGen.FormSelectStmt(oTables, oColumns, lModelId);

				// Where PropertyGroupName = :PropertyGroupName
				oQGen.WherePhrase.AddCompareCondition(ETables.tABCProperties,
					"PropertyGroupName",CompareOperator.EQUAL);

				string strSql = oQGen.GenerateQuery();
				_CABMDataSet DS = oQExec.RunSQLReturnDS(strSql, true, 
					new DBParameter("PropertyGroupName", DbType.String, 
					strPropGroup.Length, strPropGroup));
				
				// With no matching row the result stays 0 and the update below changes no row.
				if (DS.RecordCount > 0)
				{
					// Return next number
					Object vTempIDs = DS.GetCollect("NextNumber");
					// The column may come back as int or decimal depending on the provider; any
					// other type leaves the result at 0.
					if(vTempIDs.GetType() == typeof(int))
						lTempIDs = (int)vTempIDs;
					else if (vTempIDs.GetType() == typeof(decimal))
						lTempIDs = (int)(((decimal)vTempIDs));
				}

				// Create an update statement
				oQGen.FormUpdateStmt(ETables.tABCProperties, oColumns, lModelId);
				// Where PropertyGroupName = :PropertyGroupName
				oQGen.WherePhrase.AddCompareCondition(ETables.tNone,"PropertyGroupName",CompareOperator.EQUAL);

				strSql = oQGen.GenerateQuery();
				
				// Stores the read value plus the increment but returns the value that was read, so
				// the caller receives the first number of its block. Example: stored 100,
				// increment 5, returns 100 and stores 105.
				oQExec.RunSQL(strSql, true, new DBParameter("NextNumber", DbType.Int32, lTempIDs + lngInc),
					new DBParameter("PropertyGroupName", DbType.String, strPropGroup.Length, 
					strPropGroup));

				oQGen.Dispose();
				oQGen = null;

				// Select and update share one required transaction, so committing here makes the
				// read-and-advance a single unit; abort below rolls both back.
				ContextUtil.SetComplete ();
			}
			catch(Exception e)
			{
				ContextUtil.SetAbort();
				Helpers.Global.CtxRaiseError(e, "cTakeANumberUpdate", "::Update()");
			}
			return lTempIDs;
		}

		/// <summary>
		/// Required method for Enterprise Services
		/// </summary>
		protected override void Construct(string constructionString)
		{
		}

		protected override void Activate()
		{
		}

		protected override void Deactivate()
		{
		}

		protected override bool CanBePooled()
		{
			// Pooling is allowed because the component keeps no fields between calls.
			return true;
		}

		protected override void Dispose(bool disposing)
		{	
			// Be sure to call the base class's Dispose method.
			base.Dispose (disposing);
		}
	}
	#endregion
	
}
