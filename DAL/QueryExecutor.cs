using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MySqlConnector;
using garretra.abcm.Datatier.DAL.AD_DAL;
using garretra.abcm.Datatier.DAL.Common;
using garretra.abcm.Datatier.DAL.Util;

namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// Runs the data tier's statements and stored procedures on MariaDB (standing in for SQL Server, so DBType
	/// answers SQL Server). The bool argument of the Run* methods picks the database: true the model database, false
	/// the admin database. Parameters bind by position: the n-th DBParameter fills the n-th '?' of the statement, or
	/// the n-th argument of the procedure. Each call opens a pooled connection and closes it.
	/// </summary>
	public sealed class QueryExecutor
	{
		private const string OutVariable = "@dal_out";
		private static readonly QueryExecutor instance = new QueryExecutor();
		private readonly DalSettings settings = new DalSettings();

		private QueryExecutor()
		{
		}

		public static QueryExecutor Instance
		{
			get { return instance; }
		}

		public EDbType DBType
		{
			get { return EDbType.MsSql; }
		}

		public string AdminConnectionString
		{
			get { return settings.ConnectionString(settings.AdminDb); }
		}

		public string ModelConnectionString
		{
			get { return settings.ConnectionString(settings.ModelDb); }
		}

		public string OLEDBAdminConnectionString
		{
			get { return settings.OleDbConnectionString(settings.AdminDb); }
		}

		public string OLEDBModelConnectionString
		{
			get { return settings.OleDbConnectionString(settings.ModelDb); }
		}

		public string GetDBServerName()
		{
			return settings.Host;
		}

		public void RunSQL(string sql, bool modelDb, params DBParameter[] parameters)
		{
			using (MySqlConnection connection = Open(modelDb))
			using (MySqlCommand command = Command(connection, sql, parameters))
				command.ExecuteNonQuery();
		}

		public _CABMDataSet RunSQLReturnDS(string sql, bool modelDb, params DBParameter[] parameters)
		{
			DataSet dataSet = new DataSet();
			Fill(sql, modelDb, parameters, dataSet);
			return new CABMDataSet(dataSet);
		}

		public _CABMDataReader RunSQLReturnRS(string sql, bool modelDb, params DBParameter[] parameters)
		{
			DataSet dataSet = new DataSet();
			Fill(sql, modelDb, parameters, dataSet);
			return new CABMDataReader(dataSet.Tables[0]);
		}

		/// <summary>The first column of the first row, or null when there is no row.</summary>
		public object RunSQLReturnObject(string sql, bool modelDb, params DBParameter[] parameters)
		{
			DataSet dataSet = new DataSet();
			Fill(sql, modelDb, parameters, dataSet);
			DataTable table = dataSet.Tables[0];
			return table.Rows.Count > 0 && table.Columns.Count > 0 ? table.Rows[0][0] : null;
		}

		public void RunSP(string spName, bool modelDb, params DBParameter[] parameters)
		{
			RunSQL(CallStatement(spName, parameters), modelDb, parameters);
		}

		/// <summary>The procedure's (first) result set.</summary>
		public _CABMDataSet RunSPReturnDS(string spName, bool modelDb, params DBParameter[] parameters)
		{
			return RunSQLReturnDS(CallStatement(spName, parameters), modelDb, parameters);
		}

		/// <summary>
		/// The value of the procedure's output parameter (0 if it is NULL): the procedure is called with a user
		/// variable in the output parameter's place, which is read back after the call.
		/// </summary>
		public int RunSPReturnInteger(string spName, bool modelDb, params DBParameter[] parameters)
		{
			object result = null;
			using (MySqlConnection connection = Open(modelDb))
			using (MySqlCommand command = Command(connection, CallStatement(spName, parameters) + "; SELECT " + OutVariable, parameters))
			using (MySqlDataReader reader = command.ExecuteReader())
				do
					if (reader.FieldCount > 0 && reader.Read())
						result = reader.GetValue(0);
				while (reader.NextResult());
			return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads a query of the model database for writing back: the rows are in Tables[0], and the adapter remembers
		/// what CommitDSChangesToDB needs to write them back.
		/// </summary>
		public DataSet RunSQLReturnDS_RW(string sql, ref DIDataAdapter da, params DBParameter[] parameters)
		{
			DataSet dataSet = new DataSet();
			da = new DIDataAdapter();
			da.Schema = Fill(sql, true, parameters, dataSet);
			return dataSet;
		}

		/// <summary>
		/// Writes the added, modified and deleted rows of Tables[0] back to the table its query reads from
		/// (see DataSetWriter), in one transaction, and accepts the changes.
		/// </summary>
		public void CommitDSChangesToDB(DIDataAdapter adapter, DataSet dataSet)
		{
			using (MySqlConnection connection = Open(true))
				DataSetWriter.Commit(connection, adapter, dataSet.Tables[0]);
		}

		/// <summary>
		/// Creates the model's objects (M&lt;id&gt;_ tables and procedures) in the model database from the template that
		/// ships in this assembly: the files db/template/*.sql, run in file-name order. In them the token {id} stands for
		/// the model id (tables are written M{id}_Drivers) and a line holding only GO ends a statement. Each statement
		/// goes from the client on its own, so a CREATE PROCEDURE needs no DELIMITER (it could not go through PREPARE).
		/// Statements take no parameters, so they hold no '?' outside strings and comments.
		/// </summary>
		public void CreateModelInModelDatabase(int modelId)
		{
			RunTemplate(modelId, false);
		}

		/// <summary>
		/// (Re)creates the model's report tables: the template files whose name ends in _report.sql, which drop and
		/// create them. CreateModelInModelDatabase runs them too, with the rest of the template.
		/// </summary>
		public void GenerateReportTables(int modelId)
		{
			RunTemplate(modelId, true);
		}

		private void RunTemplate(int modelId, bool reportsOnly)
		{
			const string folder = "db/template/";
			Assembly assembly = typeof(QueryExecutor).Assembly;
			List<string> files = new List<string>();
			foreach (string name in assembly.GetManifestResourceNames())
				if (name.StartsWith(folder, StringComparison.Ordinal) && (!reportsOnly || name.EndsWith("_report.sql", StringComparison.OrdinalIgnoreCase)))
					files.Add(name);
			files.Sort(StringComparer.Ordinal);

			using (MySqlConnection connection = Open(true))
				foreach (string file in files)
				{
					string text;
					using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(file)))
						text = reader.ReadToEnd().Replace("{id}", modelId.ToString(CultureInfo.InvariantCulture));
					foreach (string statement in Regex.Split(text, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
						if (statement.Trim().Length > 0)
							using (MySqlCommand command = new MySqlCommand(statement, connection))
								command.ExecuteNonQuery();
				}
		}

		/// <summary>
		/// The CALL of a procedure with a '?' per input parameter and the user variable for the output parameter.
		/// </summary>
		private static string CallStatement(string spName, DBParameter[] parameters)
		{
			string[] arguments = new string[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				arguments[i] = parameters[i].IsOutput ? OutVariable : "?";
			return "CALL " + spName + "(" + string.Join(", ", arguments) + ")";
		}

		private MySqlConnection Open(bool modelDb)
		{
			MySqlConnection connection = new MySqlConnection(modelDb ? ModelConnectionString : AdminConnectionString);
			connection.Open();
			return connection;
		}

		private static MySqlCommand Command(MySqlConnection connection, string sql, DBParameter[] parameters)
		{
			MySqlCommand command = new MySqlCommand(sql, connection);
			DalValues.Bind(command, parameters);
			return command;
		}

		/// <summary>Reads the statement's first result set into a new table of the DataSet; returns its schema.</summary>
		private DataTable Fill(string sql, bool modelDb, DBParameter[] parameters, DataSet dataSet)
		{
			DataTable table = dataSet.Tables.Add();
			using (MySqlConnection connection = Open(modelDb))
			using (MySqlCommand command = Command(connection, sql, parameters))
			using (MySqlDataReader reader = command.ExecuteReader())
				return DalValues.Fill(reader, table);
		}
	}
}
