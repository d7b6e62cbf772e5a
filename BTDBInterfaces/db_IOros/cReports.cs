/*
 * Manages report template rows in the MTREPORT table and offers two generic helpers: one runs a
 * SQL command string as given, and one reads a field out of the model connection string. Template
 * insert, update, delete and listing are built on the shared QueryGen builder, and the generated
 * SQL runs with named DBParameters through the QueryExecutor singleton. Each method votes
 * SetComplete on success, or SetAbort plus Global.CtxRaiseError on failure. When an error leaves
 * the result unset, the method returns its starting value: 0, null or an empty string.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for cReports.
	/// </summary>
	[Transaction(TransactionOption.Supported),
	Description("Manage Reports."),JustInTimeActivation(true),
	ClassInterface(ClassInterfaceType.None),
	MustRunInClientContext(false), EventTrackingEnabled(true),
	Synchronization(SynchronizationOption.Required),
	ComponentAccessControl(true),
	System.ComponentModel.DesignerCategory("code"), DebuggerStepThrough,
	ProgId("garretra.abcm.Datatier.Reports"),Guid("E5D1474A-9789-4f63-A193-26DB374AEC0A")]
	public class cReports: ServicedComponent, BusTierInteractions.BTInterfaces.db_IOros.IReports
	{
		private const string MODULE_NAME = "db_IOros:cReports";
		
		/// <summary>
		/// Shared by every template method; each one starts its statement with a Form call before
		/// adding conditions or ordering.
		/// </summary>
		private QueryGen queryGen = null;
		private QueryExecutor qE = null;
        
		public cReports()
		{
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

		public int AddReportTemplate (string templateName, string description, string reportFileName,
			string reportFileClient, int bIsSystem, string owner)
		{
			int repID = 0;
			try
			{
				ETables[] tables = {ETables.MTREPORT};
				string[] columnNames = {"Name","Description", "ReportFileName","ReportFileNameClient", "IsSystem", "Owner"};
				
				// The INSERT names the six columns in the same order as the parameters passed
				// below.
				queryGen.FormInsertStmt(tables[0], columnNames);
				string queryStr = queryGen.GenerateQuery();

				qE.RunSQL(queryStr, true, new DBParameter("Name", DbType.String, templateName.Length, (object) templateName),
					new DBParameter("Description", DbType.String, description.Length, (object) description),
					new DBParameter("ReportFileName", DbType.String, reportFileName.Length, (object) reportFileName),
					new DBParameter("ReportFileClient", DbType.String, reportFileClient.Length, (object) reportFileClient),
					new DBParameter("IsSystem", DbType.Int32, (object) bIsSystem),
					new DBParameter("Owner", DbType.String, owner.Length, (object) owner));
				
				// Retrieve ReportID for Insert Operation
				EProperty[] eProps = {EProperty.REPORT_ID};
				// The new ID is found by selecting REPORT_ID where ReportFileName equals the name
				// just inserted, so the ID returned comes from the first matching row that is
				// read.
				queryGen.FormSelectStmt(tables, eProps);

				queryGen.WherePhrase.AddCompareCondition(tables[0], "ReportFileName", CompareOperator.EQUAL);
				queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");
				queryStr = queryGen.GenerateQuery();
				_CABMDataSet ds = qE.RunSQLReturnDS(queryStr, true, new DBParameter("ReportFileName", DbType.String, reportFileName.Length, (object) reportFileName));
				// Reads only when at least one row came back; GetCollect(0) is the selected
				// REPORT_ID column, cast to int, and with no rows repID stays 0.
				if((ds.RecordCount>0) && ds.Read())
				{
					repID = (int)ds.GetCollect(0);
				}

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddReportTemplate()");
			}
			return repID;
		}

		public object DeleteReportTemplate(int reportID)
		{
			try
			{
				// The DELETE is keyed on the Id column, and its parameter value is reportID.
				queryGen.FormDeleteStmt(ETables.MTREPORT);
				queryGen.WherePhrase.AddCompareCondition(ETables.MTREPORT, "Id", CompareOperator.EQUAL);
				string queryStr = queryGen.GenerateQuery();

				qE.RunSQL(queryStr, true, new DBParameter("Id", DbType.Int32, (object) reportID));

			ContextUtil.SetComplete();
            }
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteReportTemplate()");
			}
			// This is the only return, so the method yields null even after a successful delete.
			return null;
		}

		public _CABMDataSet ExecuteCommand (string cmd)
		{
			_CABMDataSet ds = null;
			
			try
			{
				// Passes cmd to the executor unchanged and returns its dataset; ds stays null if
				// the call fails and control returns here.
				ds = qE.RunSQLReturnDS(cmd, true);
				
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::ExecuteCommand()");
			}
			return ds;
		}

		public string GetDatabaseInfo (string param)
		{
			string DBInfo = "";
			try
			{
				string connStr = qE.OLEDBModelConnectionString;

				// Parse the string into different portion
				char [] delimiters;
				string [] arrConnInfo;
				char [] delimiter={'='};



				delimiters = new Char[] {';'};
				// Splits the connection string on ';' into name=value segments.
				arrConnInfo = connStr.Split(delimiters);

				// Identify Server name
				for (int idx=arrConnInfo.GetLowerBound(0); idx<arrConnInfo.GetUpperBound(0); idx++)
				{
					// The loop reads arrConnInfo[idx+1] for idx from the lower bound to one below
					// the upper bound, so segments 1 through the last are examined and segment 0
					// never is. param is compared case-insensitively and picks a case-sensitive
					// substring the segment must contain: server needs "data", Database "Initial",
					// Username "User", Password "Password". Every match overwrites DBInfo, so the
					// last matching segment wins.
					if ((string.Compare(param, "server", true) == 0) && (arrConnInfo[idx+1].IndexOf("data", 0)>=0) ||
						(string.Compare(param, "Database", true) == 0) && (arrConnInfo[idx+1].IndexOf("Initial", 0)>=0) ||
						(string.Compare(param, "Username", true) == 0) && (arrConnInfo[idx+1].IndexOf("User", 0)>=0) ||
						(string.Compare(param, "Password", true) == 0) && (arrConnInfo[idx+1].IndexOf("Password", 0)>=0))
					{
						// Takes the text after the first '='; for "Initial Catalog=Sales" that is
						// "Sales". A value that holds another '=' is cut there, and a segment with
						// no '=' throws on index 1 and aborts.
						string[] arrNameValue = arrConnInfo[idx+1].Split(delimiter);
						DBInfo = arrNameValue[1];
					}
				}

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetDatabaseInfo()");
			}
			return DBInfo;
		}

		public _CABMDataSet GetReportTemplates ()
		{
			_CABMDataSet ds = null;
			try
			{
				ETables[] tables = {ETables.MTREPORT};
				string[] columnNames = {"Id", "Name", "Description", "ReportFileName","ReportFileNameClient", "IsSystem", "Owner"};
				queryGen.FormSelectStmt(tables, columnNames);

				// Rows come back in ascending order of REPORT_NAME.
				queryGen.CreateOrderBy(OrderByDirection.ORDER_BY_ASC, EProperty.REPORT_NAME, tables[0]);
				string queryStr = queryGen.GenerateQuery();
				ds = qE.RunSQLReturnDS(queryStr, true);
			
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::GetReportTemplates()");
			}
			return ds;
		}

		public object UpdateReportTemplate (int reportTemplateID, string templateName, string description, int bIsUploaded,
			string reportFileName, string reportFileClient, int bIsSystem, string owner)
		{
			try
			{
				ETables[] tables = {ETables.MTREPORT};
				string queryStr = "";
				// A positive bIsUploaded rewrites the two file name columns as well; otherwise
				// only the name, description, system flag and owner change, and the stored file
				// names are left as they were.
				if (bIsUploaded > 0)
				{
					string[] columnNames = {"Name","Description", "ReportFileName","ReportFileNameClient", "IsSystem", "Owner"};
					queryGen.FormUpdateStmt(tables[0], columnNames);
					queryGen.WherePhrase.AddCompareCondition(ETables.MTREPORT, "Id", CompareOperator.EQUAL);
					queryStr = queryGen.GenerateQuery();

					// Id is passed last, after all the SET values, to match the WHERE condition
					// added after the column list.
					qE.RunSQL(queryStr, true, new DBParameter("Name", DbType.String, templateName.Length, (object) templateName),
						new DBParameter("Description", DbType.String, description.Length, (object) description),
						new DBParameter("ReportFileName", DbType.String, reportFileName.Length, (object) reportFileName),
						new DBParameter("ReportFileClient", DbType.String, reportFileClient.Length, (object) reportFileClient),
						new DBParameter("IsSystem", DbType.Int32, (object) bIsSystem),
						new DBParameter("Owner", DbType.String, owner.Length, (object) owner),
						new DBParameter("Id", DbType.Int32, (object) reportTemplateID));
				}
				else
				{
					string[] columnNames = {"Name","Description", "IsSystem", "Owner"};
					queryGen.FormUpdateStmt(tables[0], columnNames);
					queryGen.WherePhrase.AddCompareCondition(ETables.MTREPORT, "Id", CompareOperator.EQUAL);
					queryStr = queryGen.GenerateQuery();
				
					qE.RunSQL(queryStr, true, new DBParameter("Name", DbType.String, templateName.Length, (object) templateName),
						new DBParameter("Description", DbType.String, description.Length, (object) description),
						new DBParameter("IsSystem", DbType.Int32, (object) bIsSystem),
						new DBParameter("Owner", DbType.String, owner.Length, (object) owner),
						new DBParameter("Id", DbType.Int32, (object) reportTemplateID));
				}

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddReportTemplate()");
			}

			return null;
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

		protected override bool CanBePooled()
		{
			// The object can be Pooled
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion Implementation Methods
	}
}
