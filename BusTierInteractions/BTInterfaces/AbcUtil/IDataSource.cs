/*
 * Lookups exposed to COM for connection strings (plain and OLE DB, admin and model), database
 * names and versions, server details, install and current paths, and a temp file name. Because the
 * interface is dual and vtable-bound clients depend on member order, add new members only at the
 * end.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil
{
	[Guid("C898F70C-FD39-4718-83FE-68D56DE84C8F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDataSource
	{
		string GetAdminConnStr();
		string GetOLEDBAdminConnStr();
		string GetOLEDBModelConnStr();
		int GetDefaultModelDatabase();
		_CABMDataSet GetDefaultModelDatabaseVersion();
		string GetDefaultModelDbName();
		_CABMDataSet GetModelDatabaseInfo(int modelId);
		int GetDbType();
		/// <summary>
		/// The database type arrives as a plain int, so COM callers pass a numeric code rather than
		/// a typed enum.
		/// </summary>
		string GetDbName(int eDbType);
		string GetModelConnStr();
		string GetDefaultModelConnStr();
		_CABMDataSet GetAdminDatabaseVersion();
		string GetAdminDatabaseName();
		string GetServerName();
		string GetServerInfo();
		string GetOracleHome();
		string GetCurrentPath();
		string GetABMInstallPath();
		string GetTempFileName();

	}
}
