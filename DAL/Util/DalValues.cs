using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MySqlConnector;

namespace garretra.abcm.Datatier.DAL.Util
{
	/// <summary>
	/// Moves values between the components and MariaDB: binds DBParameters to the placeholders and reads result
	/// sets into DataTables with the types the components cast to.
	/// </summary>
	internal static class DalValues
	{
		/// <summary>
		/// Binds the input parameters as positional (unnamed) parameters, in the order given: the n-th one fills the
		/// n-th '?' of the statement. Null goes as NULL (MySqlConnector sends boxed enums as their number).
		/// </summary>
		internal static void Bind(MySqlCommand command, DBParameter[] parameters)
		{
			foreach (DBParameter parameter in parameters)
			{
				if (parameter.IsOutput)
					continue;
				object value = parameter.value ?? DBNull.Value;
				command.Parameters.Add(new MySqlParameter { Value = value });
			}
		}

		/// <summary>
		/// Reads the first result set that has columns (from the reader's current one on) into a table. Integer columns
		/// that MariaDB widens (BIGINT from COUNT, DECIMAL without scale from SUM, TINYINT, unsigned) come back as int
		/// when all their values fit, since the components cast them with (int), as they could on SQL Server.
		/// Returns the reader's schema table (base table and column of each field), or null if no set has columns.
		/// </summary>
		internal static DataTable Fill(MySqlDataReader reader, DataTable table)
		{
			while (reader.FieldCount == 0)
				if (!reader.NextResult())
					return null;
			DataTable schema = reader.GetSchemaTable();
			int fields = reader.FieldCount;
			List<object[]> rows = new List<object[]>();
			while (reader.Read())
			{
				object[] row = new object[fields];
				reader.GetValues(row);
				rows.Add(row);
			}
			for (int i = 0; i < fields; i++)
			{
				Type type = reader.GetFieldType(i);
				if (IsWideInteger(type, schema.Rows[i]["NumericScale"]) && rows.TrueForAll(r => FitsInt(r[i])))
				{
					type = typeof(int);
					foreach (object[] row in rows)
						if (row[i] != DBNull.Value)
							row[i] = Convert.ToInt32(row[i], CultureInfo.InvariantCulture);
				}
				string name = reader.GetName(i);
				for (int n = 1; table.Columns.Contains(name); n++)
					name = reader.GetName(i) + n.ToString(CultureInfo.InvariantCulture);
				table.Columns.Add(name, type);
			}
			table.BeginLoadData();
			foreach (object[] row in rows)
				table.LoadDataRow(row, true);
			table.EndLoadData();
			return schema;
		}

		private static bool IsWideInteger(Type type, object scale)
		{
			if (type == typeof(decimal))
				return scale != DBNull.Value && Convert.ToInt32(scale, CultureInfo.InvariantCulture) == 0;
			return type == typeof(long) || type == typeof(ulong) || type == typeof(uint) ||
				type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort);
		}

		private static bool FitsInt(object value)
		{
			if (value == DBNull.Value)
				return true;
			decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			return number >= int.MinValue && number <= int.MaxValue;
		}
	}
}
