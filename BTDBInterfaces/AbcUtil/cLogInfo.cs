/*
 * Reads and writes log entries in two tables: an admin logger table and a per-model template
 * table. Reads build a select statement through the queryGen field and run it through the
 * QueryExecutor singleton. They then return one stored log text after passing it through
 * XmlDocument, or they turn the rows into a QUERY_RESULT document with one LOG_ENTRY element per
 * row through BuildXMLFromRS. Writes send parameter lists to an insert statement or a stored
 * procedure and then call SetComplete, or SetAbort on failure. The constructor must build the
 * column-to-tag map before BuildXMLFromRS can name any attributes.
 */
namespace garretra.abcm.Datatier.BTDBInterfaces.AbcUtil
{
using ABCTYPESLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;


	/// <summary>
	/// A COM+ serviced component with just-in-time activation that joins a caller's transaction
	/// when one exists (TransactionOption.Supported) and runs under required synchronization.
	/// </summary>
	[ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), EventTrackingEnabled(true), MustRunInClientContext(false), DebuggerStepThrough, Transaction(TransactionOption.Supported), ProgId("garretra.abcm.Datatier.LogInfo"), JustInTimeActivation(true), Description("Maintains the Log Information."), System.ComponentModel.DesignerCategory("code"), ClassInterface(ClassInterfaceType.None), Guid("1C88DD7D-E9CD-462c-9551-DAC6CFE5432B")]
	public class cLogInfo : ServicedComponent, garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil.ILogInfo
	{
		/// <summary>
		/// Builds the query generator, takes the shared executor and fills the tag map once per
		/// object, before any public method runs.
		/// </summary>
		public cLogInfo()
		{
			try
			{
				queryGen = new garretra.abcm.Datatier.QG.QueryGen();
				queryExecutor = QueryExecutor.Instance;
				XmlTagsForColumns();
			}
			catch(Exception exp)
			{
				// The new exception carries the caught one's message and inner exception, not the
				// caught exception itself.
				throw new Exception(exp.Message, exp.InnerException);
			}
		}

		private void XmlTagsForColumns() 
		{
			// Keys are stored upper-cased and values keep this mixed case, so a column returned as
			// "ENTRYTIME" or "entrytime" becomes the attribute "EntryTime".
			string[] dbColumns = new string[] {"UserName", "ModelId", "EntryType", "EntryTime", "OperationId", "OperationType"};
			mapDbCol2XMLTags = new Hashtable(dbColumns.Length);
			for(int i = 0; i < dbColumns.Length; i++)
				mapDbCol2XMLTags.Add(dbColumns[i].ToUpper(), dbColumns[i]);
		}

		
		/// <summary>
		/// Case-insensitive lookup; a name not in the map, such as "LogText", is returned unchanged
		/// and used as the attribute name.
		/// </summary>
		private string GetXMLTag(string columnName) 
		{
			if(mapDbCol2XMLTags.ContainsKey(columnName.ToUpper()))
				return (string)mapDbCol2XMLTags[columnName.ToUpper()];
			return columnName;
		}


		/// <summary>
		/// Turns every remaining row of DS into a LOG_ENTRY element under one QUERY_RESULT root,
		/// one attribute per field. If an exception reaches CtxRaiseError and that call returns,
		/// the method returns whatever xmlText holds, which is the empty string here.
		/// </summary>
		public string BuildXMLFromRS(_CABMDataSet DS)
		{
			string xmlText = "";
			try
			{
				XmlDocument xmlDoc = new XmlDocument();

				XmlElement xmlElement = null;

				xmlDoc.PreserveWhitespace = false;
			
				xmlElement = xmlDoc.CreateElement("QUERY_RESULT");
				xmlDoc.AppendChild(xmlElement);

				XmlElement rowElement = null;
				XmlAttribute attrib = null;
				
				while (DS.Read())
				{
					rowElement = xmlDoc.CreateElement("LOG_ENTRY");
					xmlDoc.DocumentElement.AppendChild(rowElement);
					
					for(int i = 0; i < DS.fieldCount; i++)
					{
						//Get Field's XML tag Name
						string fieldName = GetXMLTag(DS.GetName(i));
						// Get Field Value
						object fieldValue = DS.GetValue(i);

						// The field name must be a valid XML name or CreateAttribute throws, which
						// lands in the catch below.
						attrib = xmlDoc.CreateAttribute(fieldName);
						// A null field becomes an empty attribute, and other values use the
						// invariant culture, so numbers and dates do not depend on the server's
						// regional settings.
						if(fieldValue != null)
							attrib.Value = Convert.ToString(fieldValue, System.Globalization.CultureInfo.InvariantCulture);
						else
							attrib.Value = "";

						rowElement.SetAttributeNode(attrib);
					}
					DS.MoveNext();
				}

				// InnerXml serializes the root element without an XML declaration.
				xmlText = xmlDoc.InnerXml;
			}
			catch(Exception ex)
			{
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::BuildXMLFromRS()");	
			}
			return xmlText;
		}

		/// <summary>
		/// Deletes the model log rows for one operation through a stored procedure. It returns true
		/// even after the catch runs, if CtxRaiseError returns. A null operationID fails at .Length
		/// inside the try and so also aborts the transaction.
		/// </summary>
		public bool DeleteModelLogByOperationId(string operationID)
		{
			try
			{
				queryExecutor.RunSP("MT_ModelLog_Item_Delete", true, new DBParameter("OperationId", DbType.String, operationID.Length, operationID));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
                ContextUtil.SetAbort();
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteModelLogByOperationId()");	
			}
			return true;
		}

		/// <summary>
		/// Get LogXML for admin operation
		/// </summary>
		public string GetAdminLogText(string operationID)
		{
			// Returns "" when no row matches. Otherwise it returns the first row's log text,
			// loaded into an XmlDocument and written back out, so the stored text must be
			// well-formed XML or LoadXml throws.
			string logXml = "";
			_CABMDataSet DS = null;
			
			try
			{
				//get the data
				// Form Select
				ETables[] sqlTables = {ETables.TABLE_AutoBOMTemplateLogger};
				EProperty[] sqlColumns = {EProperty.PROP_TP_LogText};
				// Every query in this class starts with FormSelectStmt or FormInsertStmt on the
				// same queryGen field before conditions are added.
				queryGen.FormSelectStmt(sqlTables, sqlColumns);
			
				// Create Where phrase
				queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "OperationId", CompareOperator.Equals);

				// Add Case Function to avoid computation of where condition
				queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

				// Generate Query
				string selectQuery = queryGen.GenerateQuery();

				// Queries on the admin logger table pass false as the second argument, while those
				// on the template table pass true.
				DS = queryExecutor.RunSQLReturnDS(selectQuery, false, new DBParameter("OperationId", DbType.String, operationID.Length, operationID));
			
				if(DS.RecordCount > 0)
				{
					XmlDocument xmlDoc = new XmlDocument();
					if(DS.Read())
					{
						// Only column 0 of the first row is read, and the value must be a string
						// for this cast to succeed.
						string ssXML = (string)DS.GetCollect(0);
						xmlDoc.LoadXml(ssXML);
						logXml = xmlDoc.InnerXml;
					}
				}

				
			}
			catch(Exception ex)
			{
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetAdminLogText()");
			}
			finally
			{
				// The finally block ends the dataset whether the read succeeded or failed.
				if (DS != null)
				{
					DS.Terminate();
				}
			}

			return logXml;
		}


		// This is for admin or detail in admin DB
		public string GetLogInfoFromAdminDB(string userName)
		{
			// When nothing matches, the caller gets this plain-text message rather than XML.
			string strXML = "No Records Found for this condition!";
			try
			{
				// Get Data
				// Form Select
				ETables[] sqlTables = {ETables.TABLE_AutoBOMTemplateLogger};
				string[] columnAliases = {"UserName", "EntryType", "EntryTime"};

				_CABMDataSet DS = null;
								
				// An empty userName lists every admin entry in EntryTime order, and a non-empty
				// one filters on UserName. A null userName throws here and goes to the catch.
				if(userName.Length == 0)
				{
					queryGen.FormSelectStmt(sqlTables, columnAliases);
					// Create OrderBy
					queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

					// Generate Query
					string selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, false);
				}
				else
				{
					queryGen.FormSelectStmt(sqlTables, columnAliases);
			
					// Create Where phrase
					queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "UserName", CompareOperator.Equals);

					// Add Case Function to avoid computation of where condition
					queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

					// Create OrderBy
					queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

					// Generate Query
					string selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, false, new DBParameter("UserName", DbType.String, userName.Length, userName));
				}
				
				// Can be null because of Exception
				if(DS != null)
				{
					if(DS.RecordCount > 0)
						strXML = BuildXMLFromRS(DS);

					// Terminate runs after BuildXMLFromRS, which has already read the rows it
					// needs.
					DS.Terminate();
				}
			}
			catch(Exception ex)
			{
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetLogInfoFromAdminDB()");
			}
			return strXML;
		}

		/// <summary>
		/// Get Model Log Information
		/// </summary>
		/// <param name="modelID">Filters</param>
		public string GetLogInfoFromModelDB(int modelID, string userName)
		{
			// Returns the same plain-text message when no rows match, and otherwise a QUERY_RESULT
			// document with all six mapped columns.
			string strXML = "No Records Found for this condition!";
			
			try
			{
				// Get Data
				// Form Select
				ETables[] sqlTables = {ETables.TABLE_AutoBOMTemplate};
				string[] columnAliases = {"UserName", "ModelId", "EntryType", "EntryTime", "OperationId", "OperationType"};

				_CABMDataSet DS = null;
								
				// Four cases: modelID above zero with an empty userName filters on ModelId alone;
				// with a userName it filters on both. A modelID of zero or below drops the model
				// filter, so modelID 0 with userName "" returns every row in EntryTime order.
				if(modelID > 0)
				{
					if(userName.Length == 0)
					{
						queryGen.FormSelectStmt(sqlTables, columnAliases);
			
						// Create Where phrase
						queryGen.WherePhrase.AddCompareCondition(sqlTables[0], EProperty.PROP_TP_ModelID, CompareOperator.Equals);

						// Create OrderBy
						queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

						// Generate Query
						string selectQuery = queryGen.GenerateQuery();

						// Integer parameters are built without a length, while string parameters
						// pass their Length.
						DS = queryExecutor.RunSQLReturnDS(selectQuery, true, new DBParameter("ModelId", DbType.Int32, modelID));
					}
					else
					{
						queryGen.FormSelectStmt(sqlTables, columnAliases);
			
						// Create Where phrase
						queryGen.WherePhrase.AddCompareCondition(sqlTables[0], EProperty.PROP_TP_ModelID, CompareOperator.Equals);

						queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "UserName", CompareOperator.Equals);

						// Add Case Function to avoid computation of where condition
						queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");

						// Create OrderBy
						queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

						// Generate Query
						string selectQuery = queryGen.GenerateQuery();

						DS = queryExecutor.RunSQLReturnDS(selectQuery, true, new DBParameter("ModelId", DbType.Int32, modelID), new DBParameter("UserName", DbType.String, userName.Length, userName));
					}
				}// MODEl ID
				else if (userName.Length == 0)
				{
					queryGen.FormSelectStmt(sqlTables, columnAliases);

					// Create OrderBy
					queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

					// Generate Query
					string selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, true);
				}
				else
				{
					queryGen.FormSelectStmt(sqlTables, columnAliases);

					// Create Where phrase
					queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "UserName", CompareOperator.Equals);

					// Add Case Function to avoid computation of where condition
					queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

					// Create OrderBy
					queryGen.CreateOrderBy(OrderByDirection.Ascending, "EntryTime", sqlTables[0]);

					// Generate Query
					string selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, true, new DBParameter("UserName", DbType.String, userName.Length, userName));
				}
				

				// Can be null because of Exception
				if(DS != null)
				{
					if(DS.RecordCount > 0)
						strXML = BuildXMLFromRS(DS);

					DS.Terminate();
				}
			}
			catch(Exception ex)
			{
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetLogInfoFromModelDB()");
			}
			return strXML;
		}


		/// <summary>
		/// Gets the Log description for a Modle Operation. Note: For Model DB
		/// </summary>
		public string GetModelLogText(int modelID, string operationID)
		{
			// Returns "" when no row matches, and otherwise the first row's log text passed
			// through XmlDocument, as in GetAdminLogText.
			string logXML = "";
			_CABMDataSet DS = null;
			try
			{
				// Get Data
				// Form Select
				ETables[] sqlTables = {ETables.TABLE_AutoBOMTemplate};
				EProperty[] sqlColumns = {EProperty.PROP_TP_LogText};
				string selectQuery = "";

				// A positive modelID adds a ModelId condition after the OperationId condition and
				// its case function. Otherwise only OperationId filters the rows.
				if(modelID > 0)
				{
					queryGen.FormSelectStmt(sqlTables, sqlColumns);
			
					// Create Where phrase
					queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "OperationId", CompareOperator.Equals);

					// Add Case Function to avoid computation of where condition
					queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");
					queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "ModelId", CompareOperator.Equals);

					// Generate Query
					selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, true, new DBParameter("OperationId", DbType.String, operationID.Length, operationID), new DBParameter("ModelId", DbType.Int32, modelID));
				}
				else
				{
					queryGen.FormSelectStmt(sqlTables, sqlColumns);
			
					// Create Where phrase
					queryGen.WherePhrase.AddCompareCondition(sqlTables[0], "OperationId", CompareOperator.Equals);

					// Add Case Function to avoid computation of where condition
					queryGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

					// Generate Query
					selectQuery = queryGen.GenerateQuery();

					DS = queryExecutor.RunSQLReturnDS(selectQuery, true, new DBParameter("OperationId", DbType.String, operationID.Length, operationID));
				}
				if(DS.RecordCount > 0)
				{
					XmlDocument xmlDoc = new XmlDocument();
					if(DS.Read())
					{
						string ssXML = (string)DS.GetCollect(0);
						xmlDoc.LoadXml(ssXML);
						logXML = xmlDoc.InnerXml;
					}
				}

				
			}
			catch(Exception ex)
			{
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelLog()");
			}
			finally
			{
				if (DS != null)
				{
					DS.Terminate();
				}
			}
			return logXML;
		}

		/// <summary>
		/// Returns null for every ID; the argument is not read.
		/// </summary>
		public string Test(int ID)
		{
			return null;
		}

		// Writes to Admin Log-Info Table
		public void WriteAdminLog(string userName, int entryType, string operationID, int operationType, string logText)
		{
			// Inserts one admin log row with these five columns; this code supplies no EntryTime
			// or ModelId value. Any null string argument throws at .Length, and the catch aborts
			// the transaction.
			try
			{
				// Insert into the admin database
				string[] requestParams = {"UserName", "EntryType", "LogText", "OperationId", "OperationType"};

				// The requestParams entries match the DBParameter names passed below, one for each
				// column.
				queryGen.FormInsertStmt(ETables.TABLE_AutoBOMTemplateLogger, requestParams);

				// Generate Query
				string insertQuery = queryGen.GenerateQuery();

				// Run insert query only
				queryExecutor.RunSQL(insertQuery, false, new DBParameter("UserName", DbType.String, userName.Length, userName),
					new DBParameter("EntryType", DbType.Int32, entryType), 
					new DBParameter("LogText", DbType.String, logText.Length, logText),
					new DBParameter("OperationId", DbType.String, operationID.Length, operationID),
					new DBParameter("OperationType", DbType.Int32, operationType));
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::WriteAdminLog()");
			}
		}

		/// <summary>
		/// Write into Model Database's LogInfo Table.
		/// </summary>
		public void WriteModelLog(int modelID, string userName, int entryType, string operationID, int operationType, string logText)
		{
			// Adds one model log row through a stored procedure with six parameters. On success it
			// votes to commit, and on any exception, including a null string argument, it votes to
			// abort before reporting the error.
			try
			{
				// Run insert query
				queryExecutor.RunSP("MT_MODELLOG_ITEM_ADD", true, new DBParameter("UserName", DbType.String, userName.Length, userName),
					new DBParameter("EntryType", DbType.Int32, entryType), 
					new DBParameter("ModelId", DbType.Int32, modelID),
					new DBParameter("OperationId", DbType.String, operationID.Length, operationID),
					new DBParameter("OperationType", DbType.Int32, operationType),
					new DBParameter("LogText", DbType.String, logText.Length, logText));

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
                ContextUtil.SetAbort();
				garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global.CtxRaiseError(ex, MODULE_NAME, "::WriteModelLog()");
			}
		}

		/// <summary>
		/// The activation hooks do nothing, so queryGen, queryExecutor and the tag map keep the
		/// values set in the constructor across activations.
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

		/// <summary>
		/// Returning true lets the runtime keep the deactivated object for reuse when object
		/// pooling is configured for it.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		/// <summary>
		/// Disposal adds nothing beyond the base ServicedComponent cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

	
		/// <summary>
		/// MODULE_NAME is passed to CtxRaiseError with the method name to label each reported
		/// error.
		/// </summary>
		private const string MODULE_NAME = "cLogInfo";
		private QueryGen queryGen = null;
		private QueryExecutor queryExecutor = null;
		/// <summary>
		/// Maps upper-cased column names to XML attribute names; it is filled once by
		/// XmlTagsForColumns.
		/// </summary>
		Hashtable mapDbCol2XMLTags = null;
	}
}
