using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace garretra.abcm.Datatier.DAL.AD_DAL
{
	/// <summary>
	/// Writes the added, modified and deleted rows of a table read by RunSQLReturnDS_RW back to the table the query
	/// reads from: the base table of its first plain column. A field is written to that table's column it was read
	/// from; a wrapped field (ISNULL, COALESCE) to the column its alias names, if the table has one; other fields
	/// (aggregates, joined tables) are not written. Rows are found by the table's primary key when the query reads all
	/// of it, otherwise by the original values of all plain fields that are not floating point.
	/// </summary>
	internal static class DataSetWriter
	{
		internal static void Commit(MySqlConnection connection, DIDataAdapter adapter, DataTable table)
		{
			// The target is the base table of the first field that has both a base table and a
			// base column. If no field has them, target stays null.
			DataTable schema = adapter.Schema;
			string target = null;
			foreach (DataRow field in schema.Rows)
				if (!string.IsNullOrEmpty(field["BaseTableName"] as string) && !string.IsNullOrEmpty(field["BaseColumnName"] as string))
				{
					target = (string) field["BaseTableName"];
					break;
				}

			// the columns of the target table: name -> part of the primary key
			Dictionary<string, bool> tableColumns = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			// The column list is looked up in the connection's current database only.
			using (MySqlCommand command = new MySqlCommand("SELECT COLUMN_NAME, COLUMN_KEY FROM information_schema.COLUMNS " +
				"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = ?", connection))
			{
				command.Parameters.Add(new MySqlParameter { Value = target });
				using (MySqlDataReader reader = command.ExecuteReader())
					while (reader.Read())
						tableColumns[reader.GetString(0)] = reader.GetString(1) == "PRI";
			}

			// map the fields: index -> target column, and whether the field holds the column's own value
			int count = table.Columns.Count;
			string[] columns = new string[count];
			bool[] plain = new bool[count];
			for (int i = 0; i < count; i++)
			{
				string baseTable = schema.Rows[i]["BaseTableName"] as string;
				string baseColumn = schema.Rows[i]["BaseColumnName"] as string;
				// A plain field was read straight from a column of the target table, so its value
				// can be written back and compared as it is.
				if (string.Equals(baseTable, target, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(baseColumn) && tableColumns.ContainsKey(baseColumn))
				{
					columns[i] = baseColumn;
					plain[i] = true;
				}
				else if (string.IsNullOrEmpty(baseTable) && tableColumns.ContainsKey(table.Columns[i].ColumnName))
					columns[i] = table.Columns[i].ColumnName;
				// Only earlier fields are searched, so the first field that reads a column keeps
				// it and later ones are dropped.
				if (Array.FindIndex(columns, 0, i, c => string.Equals(c, columns[i], StringComparison.OrdinalIgnoreCase)) >= 0)
					columns[i] = null; // a column read twice is written once
			}

			// the key: the primary key if the query reads all of it plainly, else every plain field but floating point ones
			List<int> key = new List<int>();
			foreach (KeyValuePair<string, bool> column in tableColumns)
				if (column.Value)
					key.Add(Array.FindIndex(columns, c => string.Equals(c, column.Key, StringComparison.OrdinalIgnoreCase)));
			if (key.Count == 0 || key.Exists(i => i < 0 || !plain[i]))
			{
				key.Clear();
				for (int i = 0; i < count; i++)
					if (plain[i] && columns[i] != null && table.Columns[i].DataType != typeof(double) && table.Columns[i].DataType != typeof(float))
						key.Add(i);
			}

			using (MySqlTransaction transaction = connection.BeginTransaction())
			{
				foreach (DataRow row in table.Rows)
				{
					using (MySqlCommand command = new MySqlCommand(null, connection, transaction))
					{
						List<string> names = new List<string>();
						if (row.RowState == DataRowState.Added)
						{
							// An added row writes every mapped field, unchanged or null ones
							// included.
							for (int i = 0; i < count; i++)
								if (columns[i] != null)
								{
									names.Add(columns[i]);
									command.Parameters.Add(new MySqlParameter { Value = row[i] });
								}
							command.CommandText = "INSERT INTO `" + target + "` (`" + string.Join("`, `", names) + "`) VALUES (" +
								string.Join(", ", names.ConvertAll(n => "?")) + ")";
						}
						else if (row.RowState == DataRowState.Modified)
						{
							for (int i = 0; i < count; i++)
								if (columns[i] != null && !Equals(row[i, DataRowVersion.Original], row[i]))
								{
									names.Add(columns[i]);
									command.Parameters.Add(new MySqlParameter { Value = row[i] });
								}
							// When no mapped field changed, no statement is sent.
							if (names.Count == 0)
								continue;
							// Where is called after the SET parameters are added. Its key
							// parameters therefore follow them, in the same order as the ? marks
							// in the text.
							command.CommandText = "UPDATE `" + target + "` SET `" + string.Join("` = ?, `", names) + "` = ?" + Where(command, row, key, columns);
						}
						else if (row.RowState == DataRowState.Deleted)
							command.CommandText = "DELETE FROM `" + target + "`" + Where(command, row, key, columns);
						else
							continue;
						command.ExecuteNonQuery();
					}
				}
				// If any statement throws, the transaction is disposed without a commit and
				// nothing is written.
				transaction.Commit();
			}
			// Changes are accepted only after the commit, so a failed write leaves the rows still
			// marked as changed.
			table.AcceptChanges();
		}

		private static string Where(MySqlCommand command, DataRow row, List<int> key, string[] columns)
		{
			List<string> conditions = new List<string>();
			foreach (int i in key)
			{
				// The <=> operator matches NULL to NULL, so a row whose original key value is null
				// is still found.
				conditions.Add("`" + columns[i] + "` <=> ?");
				command.Parameters.Add(new MySqlParameter { Value = row[i, DataRowVersion.Original] });
			}
			return " WHERE " + string.Join(" AND ", conditions);
		}
	}
}
