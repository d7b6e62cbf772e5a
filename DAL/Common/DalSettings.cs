using System;

namespace garretra.abcm.Datatier.DAL.Common
{
	/// <summary>
	/// The connection setting of the data tier, read from the environment (db/settings.env sets it):
	/// BTDB_HOST, BTDB_PORT, BTDB_USER, BTDB_PASSWORD, BTDB_ADMIN_DB, BTDB_MODEL_DB.
	/// </summary>
	internal class DalSettings
	{
		/// <summary>
		/// Each value is read from the environment once, when the instance is created.
		/// </summary>
		internal readonly string Host = Setting("BTDB_HOST");
		internal readonly string Port = Setting("BTDB_PORT");
		internal readonly string User = Setting("BTDB_USER");
		internal readonly string Password = Setting("BTDB_PASSWORD");
		internal readonly string AdminDb = Setting("BTDB_ADMIN_DB");
		internal readonly string ModelDb = Setting("BTDB_MODEL_DB");

		private static string Setting(string name)
		{
			// A variable that is not set gives "", so the connection string carries an empty value
			// for it.
			return Environment.GetEnvironmentVariable(name) ?? "";
		}

		/// <summary>
		/// The MySqlConnector connection string of a database. Database comes first: cDataSource reads it
		/// from the first part that names a database. GUID-like CHAR(36) and TINYINT(1) stay strings and numbers;
		/// user variables carry the output parameters of stored procedures.
		/// </summary>
		internal string ConnectionString(string database)
		{
			return "Database=" + database + ";Server=" + Host + ";Port=" + Port + ";User ID=" + User +
				";Password=" + Password + ";GuidFormat=None;TreatTinyAsBoolean=false;AllowUserVariables=true";
		}

		/// <summary>The same database described with OLE DB keys.</summary>
		internal string OleDbConnectionString(string database)
		{
			// In this form the port is joined to the host with a comma in the data source.
			return "Provider=MSDASQL;data source=" + Host + "," + Port + ";Initial Catalog=" + database +
				";User ID=" + User + ";Password=" + Password;
		}
	}
}
