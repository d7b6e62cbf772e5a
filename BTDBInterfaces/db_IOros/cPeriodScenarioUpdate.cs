/*
 * Adds, deletes and updates rows that link a period and a scenario within a model, as a COM+
 * serviced component whose methods each vote on the surrounding transaction. Add and delete call
 * stored procedures whose names come from Global.FormSPName with the model ID. Update builds a
 * parameterized UPDATE against MTPERIODSCENARIO from column and value pairs decoded out of an XML
 * string. Each method runs its database call through the shared QueryExecutor instance and calls
 * ContextUtil.SetComplete on success; on an exception it calls SetAbort and hands the error to
 * Global.CtxRaiseError, tagged with MODULE_NAME and the method name.
 */
using System;
using System.Collections;
using System.EnterpriseServices;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for cPeriodScenarioUpdate.
	/// </summary>
	[Transaction(TransactionOption.Supported),
	Description("Add, update, delete period scenarios"),JustInTimeActivation(true),
	ClassInterface(ClassInterfaceType.None),
	MustRunInClientContext(false), EventTrackingEnabled(true),
	Synchronization(SynchronizationOption.Required),
	ComponentAccessControl(true),
	ProgId("garretra.abcm.Datatier.PeriodScenarioUpdate"),Guid("6DDADB41-D77C-4c44-926E-53731C4F70EE")]
	public class cPeriodScenarioUpdate: ServicedComponent, BusTierInteractions.BTInterfaces.db_IOros.IPeriodScenarioUpdate
	{
		/// <summary>
		/// Module tag passed to Global.CtxRaiseError with each method name, so reported errors
		/// carry their source.
		/// </summary>
		private const string MODULE_NAME = "db_IOros:Attribute";
		
		/// <summary>
		/// Statement builder kept for the object's lifetime; only UpdatePeriodScenario uses it,
		/// forming a new UPDATE on it for each call.
		/// </summary>
		private QueryGen queryGen = null;
		/// <summary>
		/// Executor taken from QueryExecutor.Instance in the constructor; every database call in
		/// this class goes through it.
		/// </summary>
		private QueryExecutor qE = null;
        
		public cPeriodScenarioUpdate()
		{
			// A failure while creating the builder or fetching the executor is rethrown as a new
			// Exception carrying the caught message and the caught exception's inner exception,
			// not the caught exception itself.
			try
			{
				queryGen = new QueryGen();
				qE =QueryExecutor.Instance;
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Add Period Scenario
		/// </summary>
		/// <param name="modelID"></param>
		/// <param name="periodID"></param>
		/// <param name="scenarioID"></param>
		/// <param name="dataState"></param>
		/// <param name="viewerAccess"></param>
		/// <param name="calcStatus"></param>
		/// <param name="notes"></param>
		public void AddPeriodScenario (int modelID, int periodID, int scenarioID, int dataState, int viewerAccess,
			int calcStatus, string notes)
		{
			try
			{
				// The procedure name is built from modelID plus the base name, so the model ID
				// decides which procedure runs.
				string SPName = Global.FormSPName(modelID, "PeriodScenario_Add");
				// LockStatus is always sent as 0. The Note size is notes.Length, so a null notes
				// throws here and is handled by the catch, which aborts.
				qE.RunSP(SPName, true,
					new DBParameter("ModelId", DbType.Int32,modelID),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
					new DBParameter("DataStatus", DbType.Int32, dataState),
					new DBParameter("ViewerAccess", DbType.Int32, viewerAccess),
					new DBParameter("CalcStatus", DbType.Int32, calcStatus),
					new DBParameter("LockStatus", DbType.Int32, 0),
					new DBParameter("Note", DbType.String , notes.Length, notes));
				// Votes to commit; with JustInTimeActivation this also marks the object done, so
				// it deactivates when the call returns.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				// The abort vote is cast before the error is reported, so the transaction cannot
				// commit whatever CtxRaiseError does next.
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddPeriodScenario()");
			}
		}

		/// <summary>
		/// Delete period scenario
		/// </summary>
		/// <param name="modelID"></param>
		/// <param name="periodID"></param>
		/// <param name="scenarioID"></param>
		public void DeletePeriodScenario (int modelID, int periodID, int scenarioID )
		{
			try
			{
				string SPName = Global.FormSPName(modelID, "PeriodScenario_Delete");
				qE.RunSP(SPName, true,
					new DBParameter("modelId", DbType.Int32, modelID),
					new DBParameter("periodId", DbType.Int32, periodID),
					new DBParameter("scenarioId", DbType.Int32, scenarioID));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeletePeriodScenario()");
			}
		}

        /// <summary>
        /// Update Period Scenario
        /// </summary>
        /// <param name="modelID"></param>
        /// <param name="periodID"></param>
        /// <param name="scenarioID"></param>
        /// <param name="unUsed1"></param>
        /// <param name="unUsed2"></param>
        /// <param name="unUsed3"></param>
        /// <param name="xmlProps"></param>
        public void UpdatePeriodScenario(int modelID, int periodID, int scenarioID, int unUsed1, int unUsed2, 
            int unUsed3, string xmlProps)
        {
            try
            {
                ArrayList filters;
                ArrayList parms;
                ArrayList columns;
                ArrayList values;
                BusTierHelpers helper = new BusTierHelpers();
                // Decodes xmlProps into parallel lists, where columns[i] is a column name and
                // values[i] is its boxed value.
                helper.GetSQLAndPropValuesFromXML(xmlProps, modelID, out filters, out parms, out columns, out values);

                // With no columns or no values nothing is written and neither SetComplete nor
                // SetAbort is called.
                if ((columns.Count > 0) && (values.Count > 0))
                {
                    ArrayList paramList = new ArrayList(); ;
                    DBParameter param;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // The DbType is chosen from the exact runtime type: a boxed 5 becomes
                        // Int32, "abc" becomes String with size 3, and any type not listed, such
                        // as decimal, falls through to DbType.Object. A null value throws on
                        // GetType and aborts the call.
                        object value = values[i];
                        if (value.GetType() == typeof(int))
                            param = new DBParameter((string)columns[i], System.Data.DbType.Int32, (int)value);
                        else if (value.GetType() == typeof(System.Int16))
                            param = new DBParameter((string)columns[i], System.Data.DbType.Int16, (System.Int16)value);
                        else if (value.GetType() == typeof(System.String))
                            param = new DBParameter((string)columns[i], System.Data.DbType.String, ((System.String)value).Length, (System.String)value);
                        else if (value.GetType() == typeof(System.Double))
                            param = new DBParameter((string)columns[i], System.Data.DbType.Double, (System.Double)value);
                        else if (value.GetType() == typeof(System.DateTime))
                            param = new DBParameter((string)columns[i], System.Data.DbType.DateTime, (System.DateTime)value);
                        else
                            param = new DBParameter((string)columns[i], System.Data.DbType.Object, value);
                        paramList.Add(param);
                    }
                    // The SET clause lists the columns in list order, matching the parameters
                    // added by the loop above.
                    queryGen.FormUpdateStmt(ETables.MTPERIODSCENARIO, (string[])columns.ToArray(typeof(string)));
                    // The three WHERE conditions on the entity instance, period definition and
                    // scenario definition IDs are added in the same order as the ModelId, PeriodId
                    // and ScenarioId parameters appended after all the SET parameters.
                    queryGen.WherePhrase.AddCompareCondition(ETables.MTPERIODSCENARIO, EProperty.ENTITYINSTANCE_ID, CompareOperator.EQUAL);
                    queryGen.WherePhrase.AddCompareCondition(ETables.MTPERIODSCENARIO, EProperty.PERIODDEFINITION_ID, CompareOperator.EQUAL);
                    queryGen.WherePhrase.AddCompareCondition(ETables.MTPERIODSCENARIO, EProperty.SCENARIODEFINITION_ID, CompareOperator.EQUAL);
                    param = new DBParameter("ModelId", System.Data.DbType.Int32, modelID);
                    paramList.Add(param);
                    param = new DBParameter("PeriodId", System.Data.DbType.Int32, periodID);
                    paramList.Add(param);
                    param = new DBParameter("ScenarioId", System.Data.DbType.Int32, scenarioID);
                    paramList.Add(param);

                    string queryStr = queryGen.GenerateQuery();

                    // Runs the generated UPDATE with the SET values first and the three key values
                    // last.
                    qE.RunSQL(queryStr, true, (DBParameter[])paramList.ToArray(typeof(DBParameter)));
                    ContextUtil.SetComplete();
                }
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::UpdatePeriodScenario()");
            }
        }




		#region Implementation Methods
		protected override void Construct(string constructionString)
		{
			// if required , this function is called after object has been created.
		}

		protected override void Activate()
		{
			// The object is getting activated
		}

		protected override void Deactivate()
		{
			// The object is getting Deactivated
		}

		/// <summary>
		/// Returning true reports that a finished instance may be kept in a pool instead of being
		/// destroyed.
		/// </summary>
		protected override bool CanBePooled()
		{
			// The object can be Pooled
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}
		#endregion Implementation Methods
	}
}
