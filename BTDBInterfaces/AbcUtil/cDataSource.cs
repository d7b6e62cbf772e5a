/*
 * Exposes database and host details to COM+ callers as a transactional serviced component.
 * Connection strings, database type and server name come straight from the shared QueryExecutor
 * instance. Default model id and name come from a generated SELECT on MODEL_PROPERTY, and version
 * data from stored procedures. Methods that run SQL vote SetComplete on success, or SetAbort and
 * Global.CtxRaiseError on failure. Methods that only read executor properties report errors but
 * cast no vote. Registry and file-system helpers return install, Oracle home, startup and
 * temp-file paths.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;
using ABCRESHUBLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.AbcUtil
{
	/// <summary>
	/// With a required transaction and just-in-time activation, each SetComplete or SetAbort vote
	/// settles the caller's transaction outcome for that call.
	/// </summary>
	[Transaction(TransactionOption.Required)]
	[EventTrackingEnabled(true)]
	[MustRunInClientContext(false)]
	[JustInTimeActivation(true)]
	[Synchronization(SynchronizationOption.Required)]
	[ComponentAccessControl(true)]
	[Description("Data Source.")]
	[Guid("76B0F01E-5F3F-45e8-94E3-08DD096E0B36")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("garretra.abcm.Datatier.DataSource")]
	public class cDataSource : ServicedComponent, IDataSource 
	{
		/// <summary>
		/// Module Name
		/// </summary>
		private const string MODULE_NAME = "cDataSource";
		/// <summary>
		/// Property group keys
		/// </summary>
		private const string PROPERTY_GROUP_STR = "ModelDSN";
		private const string ADMIN_CONNECT_KEY = "Admin";

		#region Members....
		/// <summary>
		/// Object that stores the query
		/// </summary>
		private QueryGen oQGen = null;
		
		/// <summary>
		/// Set from QueryExecutor.Instance, so every cDataSource shares one executor and its
		/// connection settings; only the QueryGen is per object.
		/// </summary>
		private QueryExecutor qryExec = null;
		#endregion
		
		
		/// <summary>
		/// The QueryGen built here is kept for the object's lifetime and reused by each query
		/// method, which builds a fresh select before generating SQL.
		/// </summary>
		public cDataSource()
		{
			oQGen = new QueryGen();
			qryExec = QueryExecutor.Instance;
		}

		#region Get Connection String

		/// <summary>
		/// Returns the admin connection string.
		/// </summary>
		/// <returns>Admin connection string</returns>
		public String GetAdminConnStr()
		{
			return qryExec.AdminConnectionString;
		}

		/// <summary>
		/// Returns the model connection string.
		/// </summary>
		/// <returns>Model connection string</returns>
		public String GetModelConnStr()
		{
			return qryExec.ModelConnectionString;
		}

		/// <summary>
		/// Returns the default model connection string.
		/// </summary>
		/// <returns>Default model connection string</returns>
		public String GetDefaultModelConnStr()
		{
			// No separate default connection exists; this simply returns the model connection
			// string.
			return GetModelConnStr();
		}
		
		/// <summary>
		/// Returns the OLEDB adminconnection string.
		/// </summary>
		/// <returns>Admin connection string</returns>
		public String GetOLEDBAdminConnStr()
		{
			return qryExec.OLEDBAdminConnectionString;
		}

		/// <summary>
		/// Returns the model connection string.
		/// </summary>
		/// <returns>Model connection string</returns>
		public String GetOLEDBModelConnStr()
		{
			return qryExec.OLEDBModelConnectionString;
		}
		#endregion
		
		#region Default Model Database

		/// <summary>
		/// Returns the id of the default model database.
		/// </summary>
		public int GetDefaultModelDatabase()
		{
			// Stays 0 only if an error occurs and Global.CtxRaiseError returns instead of
			// throwing; a query that finds no default row yields -1.
			int iModelId = 0;

			try 
			{
				// Get default DB name
				oQGen.FormSelectStmt(new ETables[]{(ETables) eModelProperty.MODEL_PROPERTY}, new EProperty[]{(EProperty) eModelProperty.INTVALUE});
				// The ISDEFAULT comparison gets its value from the IsDefault parameter bound to 1
				// below, so only the row flagged as default matches.
				oQGen.WherePhrase.AddCompareCondition(ETables.MODEL_PROPERTY, EProperty.ISDEFAULT, CompareOperator.EQ);

				string strSqlStmt = oQGen.GenerateQuery();

				_CABMDataSet pCABMDataSet;
				pCABMDataSet = qryExec.RunSQLReturnDS(strSqlStmt, false, new DBParameter("IsDefault", System.Data.DbType.Int32, 1));

				// Only the first row's first column is read, so with several default rows the
				// first one returned wins.
				if(pCABMDataSet.RecordCount>0)
					iModelId = (int)pCABMDataSet.GetCollect(0);
				else
					iModelId = -1;
				// Cleanup the dataset
				pCABMDataSet.Terminate();
				// The dataset is terminated before the vote, so nothing from it escapes this
				// method.
				ContextUtil.SetComplete();
			}
			catch(Exception ex )
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetDefaultModelDataBase()");
			}

			return iModelId;
		}

		#endregion

		#region Get Default Model Database Version

		/// <summary>
		/// Gets the version of the model database.
		/// </summary>
		public _CABMDataSet GetDefaultModelDatabaseVersion()
		{
			_CABMDataSet pCABMDataSet = null;
			try
			{
				// The admin version query calls the same procedure; only this boolean argument to
				// RunSPReturnDS differs. The dataset is returned unterminated, so the caller must
				// clean it up.
				pCABMDataSet = qryExec.RunSPReturnDS("SM_CurrentVersion_Get", true);
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetDefaultModelDatabaseVersion()");
			}
			return pCABMDataSet;
		}
		
		#endregion

		#region Get Default Model Database Name

		/// <summary>
		/// Gets the name of the default model database.
		/// </summary>
		public String GetDefaultModelDbName()
		{
			String strName = "";

			try
			{
				// Get default DB name
				oQGen.FormSelectStmt(new ETables[]{(ETables) eModelProperty.MODEL_PROPERTY}, new EProperty[]{(EProperty) eModelProperty.NAME});
				oQGen.WherePhrase.AddCompareCondition(ETables.MODEL_PROPERTY, EProperty.ISDEFAULT, CompareOperator.EQ);

				string strSqlStmt = oQGen.GenerateQuery();

				_CABMDataSet pCABMDataSet;
				// Same default-row query as GetDefaultModelDatabase but reads the Name column;
				// "DBERROR" marks the case where no default row exists.
				pCABMDataSet = qryExec.RunSQLReturnDS(strSqlStmt, false, new DBParameter("IsDefault", System.Data.DbType.Int32, 1));

				if(pCABMDataSet.RecordCount>0)
					strName = (string) pCABMDataSet.GetCollect("Name");
				else
					strName = "DBERROR";

				// Cleanup the dataset
				pCABMDataSet.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetDefaultModelDbName()");
			}

			return strName;
		}

		#endregion

		#region Get Model Database Information

		/// <summary>
		/// Gets the model db information.
		/// </summary>
		public _CABMDataSet GetModelDatabaseInfo(int modelId)
		{
			_CABMDataSet pCABMDataSet = null;
			try
			{
				// modelId is passed as an Int32 parameter to the procedure; the resulting dataset
				// is returned to the caller, who owns its cleanup.
				pCABMDataSet = qryExec.RunSPReturnDS("AD_Model_DatabaseInfo_Get", false, new DBParameter("modelId", System.Data.DbType.Int32, modelId));
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetModelDatabaseInfo()");
			}
			return pCABMDataSet;
		}
		
		#endregion
		
		#region Get DB Type

		/// <summary>
		/// Gets the database type.
		/// </summary>
		public int GetDbType()
		{
			int eDbType = 0;
			
			try 
			{
				// Converts the executor's EDbType to int so COM callers get a plain number, which
				// GetDbName can map back to a label.
				eDbType = (int) qryExec.DBType;
			}
			catch (Exception ex)
			{
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetDbType()");
			}

			return eDbType;
		}

		/// <summary>
		/// Gets the name of the database type.
		/// </summary>
		public String GetDbName(int eDbType)
		{
			String strDbType = "";
			
			try 
			{
				// Only Oracle and MsSql have labels; any other value returns an empty string.
				if(eDbType == (int)EDbType.Oracle)
					strDbType = "Oracle";
				else if(eDbType == (int)EDbType.MsSql)
					strDbType = "SQLServer";
			}
			catch (Exception ex)
			{
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetDbName()");
			}

			return strDbType;
		}

		#endregion

		#region Get Admin Database Version

		/// <summary>
		/// Gets the version of the admin database.
		/// </summary>
		public _CABMDataSet GetAdminDatabaseVersion()
		{
			_CABMDataSet pCABMDataSet = null;
			try
			{
				// Passes false where the model version passes true; otherwise identical, and the
				// caller owns the returned dataset.
				pCABMDataSet = qryExec.RunSPReturnDS("SM_CurrentVersion_Get", false);
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetAdminDatabaseVersion()");
			}
			return pCABMDataSet;
		}

		#endregion

		#region Get Admin Database Name

		/// <summary>
		/// Returns the name of the admin database.
		/// </summary>
		public String GetAdminDatabaseName()
		{
			// On Oracle the default model database name is returned instead of parsing the admin
			// connection string.
			if (qryExec.DBType == EDbType.Oracle)
				return GetDefaultModelDbName();
			String strDbName = "";
			
			try 
			{
				// Split the Admin connection String based on the ';' separator
				String adminConnStr = GetAdminConnStr();
				// For example "Server=s1;Database=Admin;Uid=u" splits into three segments, and the
				// second yields "Admin".
				String[] strVals = adminConnStr.Split(new Char[]{';'});
				for(int i = 0;i<strVals.Length;i++)
				{
					// The match is case-insensitive and on a substring, so the first segment
					// containing "database" anywhere in it is used.
					if(strVals[i].ToLower().IndexOf("database")>=0)
					{
						// Takes the text after the first '='; a matching segment with no '='
						// throws here and lands in the catch.
						strDbName = strVals[i].Split(new Char[]{'='})[1];
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetAdminDatabaseName()");
			}
			
			return strDbName;
		}
		
		#endregion

		#region Get Server Name

		/// <summary>
		/// Returns the name of the server.
		/// </summary>
		public String GetServerName()
		{
			String strServerName = "";
			
			try 
			{
				// Delegates to the executor; no transaction vote is cast because no statement is
				// run here.
				strServerName = qryExec.GetDBServerName();			
			}
			catch (Exception ex)
			{
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetServerName()");
			}
			
			return strServerName;
		}

		#endregion

		#region GetServerInfo

		/// <summary>
		/// Returns the version information of the database server.
		/// </summary>
		public String GetServerInfo()
		{
			// Returned unchanged when the query yields no rows, so callers can tell that case from
			// a real version string.
			String strServerInfo = "DBERROR";
			try 
			{
				String strSQLStmt = "SELECT @@version";

				// SQL Server reports its version through @@version; Oracle has no such variable,
				// so the first row of V$VERSION is read instead.
				if (qryExec.DBType == EDbType.Oracle)
					strSQLStmt = "SELECT * FROM V$VERSION where rownum = 1";

				_CABMDataSet dsModelVersion = qryExec.RunSQLReturnDS(strSQLStmt, false);

				if(dsModelVersion.RecordCount > 0)
					strServerInfo = (String) dsModelVersion.GetCollect(0);

				dsModelVersion.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, cDataSource.MODULE_NAME, "::GetAdminDatabaseVersion()");
			}
			
			return strServerInfo;
		
		}

		#endregion

		#region Cached Connection Strings Fnns

		/// <summary>
		/// Gets the connection string from the cache.
		/// </summary>
		private string GetCachedConnectionString(string strKey)
		{
			bool fExists = false;

			// SharedProperty structures
			PropertyLockMode uPropertyLockMode = PropertyLockMode.Method;
			PropertyReleaseMode uPropertyReleaseMode =  PropertyReleaseMode.Process;
			SharedPropertyGroupManager oSharedPropertyGroupManager = new SharedPropertyGroupManager();
			
			SharedPropertyGroup oSharedPropertyGroup = oSharedPropertyGroupManager.CreatePropertyGroup(PROPERTY_GROUP_STR, ref uPropertyLockMode, ref uPropertyReleaseMode, out fExists);


			SharedProperty oSharedProperty = oSharedPropertyGroup.CreateProperty(strKey, out fExists);

			if(!fExists)
			{
				// Initialize the group property
				oSharedProperty.Value = "";
			}

			return (string) oSharedProperty.Value;

		}

		/// <summary>
		/// Sets the value of connection string in the cache.
		/// </summary>
		private void SetCachedConnectionString(string strKey, string strConn)
		{
			// SharedProperty structures
			PropertyLockMode uPropertyLockMode = PropertyLockMode.Method;
			PropertyReleaseMode uPropertyReleaseMode = PropertyReleaseMode.Process;
			SharedPropertyGroupManager oSharedPropertyGroupManager = new SharedPropertyGroupManager();

			bool fExists = false;
			SharedPropertyGroup oSharedPropertyGroup = oSharedPropertyGroupManager.CreatePropertyGroup(PROPERTY_GROUP_STR, ref uPropertyLockMode, ref uPropertyReleaseMode, out fExists);

			SharedProperty oSharedProperty = oSharedPropertyGroup.CreateProperty(strKey, out fExists);

			oSharedProperty.Value = strConn;
		}
		#endregion

		#region Get current path

		public string GetOracleHome()
		{
			// Reads ORACLE_HOME under HKLM\SOFTWARE\Oracle; unlike GetABMInstallPath, no trailing
			// backslash is added.
			RegistryKey localmachine = Registry.LocalMachine;
			RegistryKey software = localmachine.OpenSubKey("SOFTWARE");
			RegistryKey oracle = software.OpenSubKey("Oracle");
			string strInstallPath = (string)oracle.GetValue("ORACLE_HOME");
			oracle.Close();
			software.Close();

			return strInstallPath;
		}

		
		/// <summary>
		/// Gets the path 
		/// </summary>
		public string GetCurrentPath()
		{
			// Ensures a trailing separator so callers can append file names directly, e.g.
			// "C:\App" becomes "C:\App\".
			string szPath = Application.StartupPath;
			if (!szPath.EndsWith("\\"))
				szPath += "\\";
			return szPath;
		}

		public string GetABMInstallPath()
		{
			// Walks the vendor, product and Server subkeys under HKLM\SOFTWARE to read
			// InstallPath, closing each opened key before returning.
			RegistryKey localmachine = Registry.LocalMachine;
			RegistryKey software = localmachine.OpenSubKey("SOFTWARE");
			RegistryKey sasinc = software.OpenSubKey("GARRETRA Institute Inc.");
			RegistryKey abmgmt = sasinc.OpenSubKey("Activity-Based Management");
			RegistryKey abmserver = abmgmt.OpenSubKey("Server");
			string strInstallPath = (string)abmserver.GetValue("InstallPath");
			abmserver.Close();
			abmgmt.Close();
			sasinc.Close();
			software.Close();
			// Normalised like GetCurrentPath so the result always ends in a backslash.
			if (!strInstallPath.EndsWith("\\"))
				strInstallPath += "\\";

			return strInstallPath;
		}
		#endregion

		#region Get Temp File Name

		public string GetTempFileName()
		{
			// Path.GetTempFileName creates an empty file on disk and returns its full path, so the
			// caller is responsible for deleting it.
			return Path.GetTempFileName();
		}

		#endregion

		
		#region Serviced Component Stuff

		protected override void Construct (string constructionString)
		{
		}

		protected override void Activate()
		{
		}

		protected override void Deactivate()
		{
		}

		/// <summary>
		/// Returning true lets COM+ place deactivated instances back in a pool rather than destroy
		/// them, so per-object state such as oQGen can outlive one call.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			// No resources of its own are held, so disposal is left entirely to ServicedComponent.
			base.Dispose( disposing );
		}
		#endregion	

	}

}
