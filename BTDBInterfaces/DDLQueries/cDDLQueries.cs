/*
 * Exposes model database DDL work as a COM+ serviced component behind the IDDLQueries interface.
 * Every database call goes through the shared QueryExecutor instance picked up in the constructor.
 * Most methods hand one step to that executor or a stored procedure. They then vote on the ambient
 * COM+ transaction: SetComplete on success, SetAbort on failure, and only when a transaction is
 * present. AnalyzeTablesAfterImport differs in two ways. It works only on Oracle, building PL/SQL
 * statistics blocks for five model tables, and it never votes on the transaction.
 */
using System;
using System.Runtime.InteropServices;
using System.EnterpriseServices;

using garretra.abcm.Datatier.BTInterfaces.DDLInterfaces;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using System.Data;
using garretra.abcm.Datatier.DAL;
using System.Globalization;


namespace garretra.abcm.Datatier.BTDBInterfaces.DDLQueries
{
	/// <summary>
	/// Supported means the component joins the caller's COM+ transaction when there is one and runs
	/// without one otherwise. With just-in-time activation, the SetComplete and SetAbort calls
	/// below also end the object's activation once the method returns.
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[EventTrackingEnabled(true)]
	[JustInTimeActivation(true)]
	[ComponentAccessControl(true)]
	[MustRunInClientContext(false)]
	[Synchronization(SynchronizationOption.Required)]
	[ProgIdAttribute("garretra.abcm.Datatier.DDLQueries")]
	[GuidAttribute("03626F89-BD7E-440e-9C64-BC60D47320DB")]
	[ClassInterface(ClassInterfaceType.None)]
	[Description("Runs the DB specific DDL scripts for creating model specific DB objects.")]
	public class cDDLQueries  : ServicedComponent, IDDLQueries
	{

		/// <summary>
		/// Passed to Global.CtxRaiseError together with a method tag so that raised errors name
		/// their source.
		/// </summary>
		const String MODULE_NAME = "cDDLQueries"; // Should be same as class name

		/// <summary>
		/// Shared by every method; it decides which database type is in use and how each SQL
		/// statement or stored procedure is run.
		/// </summary>
		private QueryExecutor queryExecutor = null;

		public cDDLQueries()
		{
			// The executor comes from the singleton Instance property, so every component instance
			// uses the same executor.
			queryExecutor = QueryExecutor.Instance;
		}

		#region IDDLQueries Members

		/// <summary>
		/// Returns true whenever control reaches the end, including after the catch block has
		/// handed the error to CtxRaiseError.
		/// </summary>
		public bool AnalyzeTablesAfterImport(int modelID)
		{
			_CABMDataReader ABMDataReader = null;
			try
			{
				// On any other database type the method does no work and returns true.
				if (queryExecutor.DBType == EDbType.Oracle)
				{
					string s = "";
					string modelDBName = "";
					// Only the first row's NAME is used, as the Oracle schema owner. If the table
					// has no rows, modelDBName stays empty and no statistics are gathered.
					ABMDataReader = queryExecutor.RunSQLReturnRS("SELECT NAME FROM MODELDATABASE", false);
					if (ABMDataReader.Read())
					{
						modelDBName = (string)ABMDataReader.GetCollectByIndex(0);
					}
					// The reader is released before the statistics blocks run, so it is not held
					// open during the slower calls.
					ABMDataReader.Terminate();
					if (modelDBName.Length > 0)
					{
						// Doubling single quotes keeps the name valid inside the quoted ownname
						// literal; for example, a name ab'c becomes ab''c.
						modelDBName = modelDBName.Replace("'", "''");
						// Slots 1, 4, 6, 8, 10 and 12 take a line feed (char 10) and slots 2, 5,
						// 7, 9 and 11 a tab (char 9), only to lay out the block. For modelID 7 the
						// table name becomes M7_COSTELEMENT, and the other four blocks use the
						// same pattern with another table suffix.
						s = string.Format(CultureInfo.InvariantCulture, 
							"BEGIN {10}{11}" +
							"SYS.DBMS_STATS.gather_table_stats (ownname            => '{0}', {1}{2}" +
							"tabname            => 'M{3}_COSTELEMENT', {4}{5}" +
							"DEGREE             => 4, {6}{7}" +
							"CASCADE            => TRUE, {8}{9}" +
							"no_invalidate      => FALSE);{12}END;", modelDBName, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), modelID, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture));
						// Each block is passed as the SQLQUERY parameter, sized to its own length.
						// The blocks run in order, and an exception from one skips all the blocks
						// after it.
						queryExecutor.RunSP("SASABM_DDL_EXECUTE", true,
							new DBParameter("SQLQUERY", DbType.String, s.Length, s));
						s = string.Format(CultureInfo.InvariantCulture, 
							"BEGIN {10}{11}" +
							"SYS.DBMS_STATS.gather_table_stats (ownname            => '{0}', {1}{2}" +
							  "tabname            => 'M{3}_ATTRIBUTEASSOCIATION', {4}{5}" +
							  "DEGREE             => 4, {6}{7}" +
							  "CASCADE            => TRUE, {8}{9}" +
							  "no_invalidate      => FALSE);{12}END;", modelDBName, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), modelID, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture));
						queryExecutor.RunSP("SASABM_DDL_EXECUTE", true,
							new DBParameter("SQLQUERY", DbType.String, s.Length, s));
						s = string.Format(CultureInfo.InvariantCulture, 
							"BEGIN {10}{11}" +
							"SYS.DBMS_STATS.gather_table_stats (ownname            => '{0}', {1}{2}" +
							  "tabname            => 'M{3}_ACCOUNTCENTER', {4}{5}" +
							  "DEGREE             => 4, {6}{7}" +
							  "CASCADE            => TRUE, {8}{9}" +
							  "no_invalidate      => FALSE);{12}END;", modelDBName, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), modelID, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture));
						queryExecutor.RunSP("SASABM_DDL_EXECUTE", true,
							new DBParameter("SQLQUERY", DbType.String, s.Length, s));
						s = string.Format(CultureInfo.InvariantCulture, 
							"BEGIN {10}{11}" +
							"SYS.DBMS_STATS.gather_table_stats (ownname            => '{0}', {1}{2}" +
							  "tabname            => 'M{3}_DIMMEMBER', {4}{5}" +
							  "DEGREE             => 4, {6}{7}" +
							  "CASCADE            => TRUE, {8}{9}" +
							  "no_invalidate      => FALSE);{12}END;", modelDBName, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), modelID, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture));
						queryExecutor.RunSP("SASABM_DDL_EXECUTE", true,
							new DBParameter("SQLQUERY", DbType.String, s.Length, s));
						s = string.Format(CultureInfo.InvariantCulture, 
							"BEGIN {10}{11}" +
							"SYS.DBMS_STATS.gather_table_stats (ownname            => '{0}', {1}{2}" +
							  "tabname            => 'M{3}_DIMVIEWHIERARCHY', {4}{5}" +
							  "DEGREE             => 4, {6}{7}" +
							  "CASCADE            => TRUE, {8}{9}" +
							  "no_invalidate      => FALSE);{12}END;", modelDBName, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), modelID, Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture), Convert.ToChar(9, CultureInfo.InvariantCulture), Convert.ToChar(10, CultureInfo.InvariantCulture));
						queryExecutor.RunSP("SASABM_DDL_EXECUTE", true,
							new DBParameter("SQLQUERY", DbType.String, s.Length, s));
					}
				}
			}
			catch (Exception ex)
			{
				// The reader is still null if the failure happened before or during the
				// MODELDATABASE query.
				if(ABMDataReader!=null)
					ABMDataReader.Terminate();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AnalyzeTablesAfterImport()");
			}
			return true;
		}

		/// <summary>
		/// Does no work for any database type and always reports success.
		/// </summary>
		public bool AnalyzeTablesAfterCalc(int modelID)
		{
			return true;
		}

		public bool CreateModelInModelDatabase(int modelID)
		{
			try
			{
				// The executor does the creation itself; this wrapper only adds the transaction
				// vote and error raising.
				queryExecutor.CreateModelInModelDatabase(modelID);
				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetComplete();
				//end}

			}
			catch(Exception ex)
			{
				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetAbort();
				//end}
				Global.CtxRaiseError(ex, MODULE_NAME,"::CreateModelInModelDatabase()");
			}
			return true;
		}

		public bool DropDDLs(int modelID)
		{
			try
			{
				// The model id goes in as an Int32 parameter named modelId; the procedure does the
				// deletion that this method reports as success.
				queryExecutor.RunSP("MT_Model_Delete", true,
					new DBParameter("modelId",DbType.Int32, modelID));

				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetComplete();
				//end}
			}
			catch(Exception ex)
			{
				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetAbort();
				//end}
				Global.CtxRaiseError(ex, MODULE_NAME,"::DropDDLs()");
			}
			// Reached on success and after CtxRaiseError has handled a failure.
			return true;
		}

		#endregion

		#region IDDLQueries Members

		/// <summary>
		/// Unlike the other methods it returns nothing, so callers learn of failure only through
		/// what CtxRaiseError raises.
		/// </summary>
		public void GenerateReportTables(int modelID)
		{
			try
			{
				queryExecutor.GenerateReportTables(modelID);
				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetComplete();
				//end}

			}
			catch(Exception ex)
			{
				//Transaction Dont remove{
				if (ContextUtil.IsInTransaction)
					ContextUtil.SetAbort();
				//end}
				Global.CtxRaiseError(ex, MODULE_NAME,"::GenerateReportTables()");
			}
		}

		#endregion
	}
}
