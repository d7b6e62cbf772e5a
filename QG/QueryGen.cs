using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.QG
{
	/// <summary>
	/// Builds one SQL statement at a time for MariaDB in MSSQL mode (Form...Stmt resets the previous one).
	/// Parameters are positional (?) and appear in the text in this order: SET / INSERT columns,
	/// then the sub-queries of the FROM clause and of the joins, then the WHERE conditions in the
	/// order added, sub-clauses last, then HAVING.
	/// Model tables are named M&lt;modelId&gt;_&lt;Table&gt; when the model id is 0 or more.
	/// </summary>
	public class QueryGen
	{
		private enum Statement { None, Select, Insert, Update, Delete }

		/// <summary>
		/// Codes index this array. Code 0 writes the column in bare parentheses, and a code above 5
		/// throws.
		/// </summary>
		private static readonly string[] s_aggregations = { null, "SUM", "COUNT", "AVG", "MIN", "MAX" };
		/// <summary>
		/// Only a plain identifier is quoted and qualified. Anything else, such as "*", Count(*) or
		/// a literal, is written unchanged.
		/// </summary>
		private static readonly Regex s_name = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

		private readonly WhereClause m_where = new WhereClause();
		private readonly WhereClause m_having = new WhereClause();
		private Statement m_statement;
		private ETables[] m_tables;
		private string[] m_tablePrefixes;
		private string m_prefix;
		private string[] m_columns;
		private object[] m_values;
		private Dictionary<int, string> m_columnTables, m_aliases, m_aggregations;
		private Dictionary<int, object> m_nullDefaults;
		private List<KeyValuePair<string, string>> m_fromSubQueries;
		private List<Func<string>> m_joins, m_groupBy, m_orderBy;
		private List<ETables> m_joinedTables;

		public QueryGen()
		{
			Form(Statement.None, new ETables[0], new string[0], -1);
		}

		/// <summary>Conditions of the WHERE clause.</summary>
		public WhereClause WherePhrase
		{
			get { return m_where; }
		}

		/// <summary>Conditions of the HAVING clause.</summary>
		public WhereClause HavingPhrase
		{
			get { return m_having; }
		}

		/// <summary>SELECT DISTINCT.</summary>
		public bool Distinct { get; set; }

		/// <summary>The number of rows to return (LIMIT); 0 returns all.</summary>
		public int Top { get; set; }

		#region Statements

		public void FormSelectStmt(ETables[] tables, EProperty[] columns, int modelId)
		{
			// Every column is resolved against the first table. An empty tables array throws here.
			FormSelectStmt(tables, Names(tables[0], columns), modelId);
		}

		public void FormSelectStmt(ETables[] tables, string[] columns, int modelId)
		{
			Form(Statement.Select, tables, columns, modelId);
		}

		public void FormSelectStmt(ETables[] tables, EProperty[] columns)
		{
			FormSelectStmt(tables, columns, -1);
		}

		public void FormSelectStmt(ETables[] tables, string[] columns)
		{
			FormSelectStmt(tables, columns, -1);
		}

		public void FormInsertStmt(ETables table, EProperty[] columns, int modelId)
		{
			FormInsertStmt(table, Names(table, columns), modelId);
		}

		public void FormInsertStmt(ETables table, string[] columns, int modelId)
		{
			Form(Statement.Insert, new ETables[] { table }, columns, modelId);
		}

		public void FormInsertStmt(ETables table, string[] columns)
		{
			FormInsertStmt(table, columns, -1);
		}

		public void FormUpdateStmt(ETables table, EProperty[] columns, int modelId)
		{
			FormUpdateStmt(table, Names(table, columns), modelId);
		}

		public void FormUpdateStmt(ETables table, string[] columns, int modelId)
		{
			Form(Statement.Update, new ETables[] { table }, columns, modelId);
		}

		public void FormUpdateStmt(ETables table, EProperty[] columns)
		{
			FormUpdateStmt(table, columns, -1);
		}

		public void FormUpdateStmt(ETables table, string[] columns)
		{
			FormUpdateStmt(table, columns, -1);
		}

		/// <summary>UPDATE with the values written inline instead of parameters.</summary>
		public void FormUpdateStmt(ETables table, string[] columns, object[] values, int modelId)
		{
			FormUpdateStmt(table, columns, modelId);
			// This must follow FormUpdateStmt, because Form resets m_values to null. Values are
			// indexed like columns, so the array needs an entry for every column, even a skipped
			// empty one.
			m_values = values;
		}

		public void FormDeleteStmt(ETables table, int modelId)
		{
			Form(Statement.Delete, new ETables[] { table }, new string[0], modelId);
		}

		public void FormDeleteStmt(ETables table)
		{
			FormDeleteStmt(table, -1);
		}

		/// <summary>Returns the SQL of the statement formed last ("" if none).</summary>
		public string GenerateQuery()
		{
			switch (m_statement)
			{
				case Statement.Select: return SelectSql();
				case Statement.Insert: return InsertSql();
				case Statement.Update: return UpdateSql();
				case Statement.Delete: return "DELETE FROM " + TableRef(m_tables[0]) + Phrase(" WHERE ", m_where);
				default: return "";
			}
		}

		/// <summary>
		/// The flag asked for numbered parameters; the parameters are positional (?) either way,
		/// so the text is that of GenerateQuery().
		/// </summary>
		public string GenerateQuery(bool numberedParameters)
		{
			return GenerateQuery();
		}

		/// <summary>Clears the statement; the object stays usable.</summary>
		public void Dispose()
		{
			Form(Statement.None, new ETables[0], new string[0], -1);
		}

		#endregion

		#region Select options

		/// <summary>"columnIndex=tableIndex;...": the table of each select column (table 0 if not mapped).</summary>
		public void SetSelectColumnTableMap(string map)
		{
			AddTo(m_columnTables, map);
		}

		/// <summary>"columnIndex=alias;..."</summary>
		public void AddColumnAliases(string map)
		{
			AddTo(m_aliases, map);
		}

		/// <summary>"columnIndex=code;...": 1 SUM, 2 COUNT, 3 AVG, 4 MIN, 5 MAX.</summary>
		public void AddColumnAggregations(string map)
		{
			AddTo(m_aggregations, map);
		}

		/// <summary>COALESCE(column, default) for the select columns at the given indexes.</summary>
		public void AddIsNullConditionToColumns(int[] columnIndexes, object[] defaults)
		{
			for (int i = 0; i < columnIndexes.Length; i++)
				m_nullDefaults[columnIndexes[i]] = defaults[i];
		}

		/// <summary>Gives the tables at the listed indexes ("0;2") the prefix of the model.</summary>
		public void AddModelIDToTables(string tableIndexes, int modelId)
		{
			foreach (string index in tableIndexes.Split(';', ','))
				if (index.Trim().Length > 0)
					m_tablePrefixes[int.Parse(index, CultureInfo.InvariantCulture)] = Prefix(modelId);
		}

		/// <summary>
		/// Adds (subQuery) alias to the FROM clause. Columns of the ETables member whose table
		/// name is the alias are qualified with the alias.
		/// </summary>
		public void AddFromClauseSubQuery(string subQuery, string alias)
		{
			m_fromSubQueries.Add(new KeyValuePair<string, string>(subQuery, alias));
		}

		public void CreateJoin(JoinType joinType, ETables leftTable, ETables rightTable, EProperty leftColumn, EProperty rightColumn)
		{
			CreateJoin(joinType, leftTable, rightTable, new EProperty[] { leftColumn }, new EProperty[] { rightColumn });
		}

		/// <summary>Joins the sub-query under the name of rightTable.</summary>
		public void CreateJoin(JoinType joinType, ETables leftTable, ETables rightTable, EProperty leftColumn, EProperty rightColumn, string subQuery)
		{
			Join(joinType, leftTable, rightTable, new string[] { SchemaMap.ColumnName(leftTable, leftColumn) }, new string[] { SchemaMap.ColumnName(rightTable, rightColumn) }, subQuery);
		}

		public void CreateJoin(JoinType joinType, ETables leftTable, ETables rightTable, string leftColumn, string rightColumn)
		{
			Join(joinType, leftTable, rightTable, new string[] { leftColumn }, new string[] { rightColumn }, null);
		}

		public void CreateJoin(JoinType joinType, ETables leftTable, ETables rightTable, string leftColumn, EProperty rightColumn)
		{
			Join(joinType, leftTable, rightTable, new string[] { leftColumn }, new string[] { SchemaMap.ColumnName(rightTable, rightColumn) }, null);
		}

		/// <summary>Joins on several column pairs.</summary>
		public void CreateJoin(JoinType joinType, ETables leftTable, ETables rightTable, EProperty[] leftColumns, EProperty[] rightColumns)
		{
			Join(joinType, leftTable, rightTable, Names(leftTable, leftColumns), Names(rightTable, rightColumns), null);
		}

		public void CreateGroupBy(ETables table, EProperty column)
		{
			string name = SchemaMap.ColumnName(table, column);
			// The column text is built when the query is generated, so it sees the sub-queries,
			// joins and table order of that moment.
			m_groupBy.Add(() => Column(table, name));
		}

		/// <summary>Groups by tables[i].columns[i]; columns past the last table are of table 0 (cPeriodScenario passes one table).</summary>
		public void CreateGroupBy(ETables[] tables, EProperty[] columns)
		{
			for (int i = 0; i < columns.Length; i++)
				CreateGroupBy(tables[i < tables.Length ? i : 0], columns[i]);
		}

		public void CreateOrderBy(OrderByDirection direction, EProperty column, ETables table)
		{
			CreateOrderBy(direction, SchemaMap.ColumnName(table, column), table);
		}

		public void CreateOrderBy(OrderByDirection direction, string column, ETables table)
		{
			// Any direction other than DESCENDING sorts ascending.
			string order = direction == OrderByDirection.DESCENDING ? " DESC" : " ASC";
			m_orderBy.Add(() => Column(table, column) + order);
		}

		#endregion

		#region SQL text

		/// <summary>
		/// A column of a table: a plain name is quoted and, in a SELECT, qualified with its table
		/// (none for "no table"; a formed table whose name an earlier formed table has, by its alias
		/// &lt;Table&gt;&lt;index&gt;); anything else ("*", Count(*), a literal) is written as it is.
		/// UPDATE and DELETE never qualify: their callers name tables that are not in the statement.
		/// </summary>
		internal string Column(ETables table, string column)
		{
			if (!s_name.IsMatch(column))
				return column;
			string name = SchemaMap.TableName(table);
			if (name == null || m_statement != Statement.Select)
				return "[" + column + "]";
			// A FROM sub-query named like the table is checked before the self-join alias and the
			// table reference, so it takes precedence over both.
			foreach (KeyValuePair<string, string> subQuery in m_fromSubQueries)
				if (string.Equals(subQuery.Value, name, StringComparison.OrdinalIgnoreCase))
					return "[" + subQuery.Value + "].[" + column + "]";
			string alias = SelfJoinAlias(table);
			if (alias != null)
				return "[" + alias + "].[" + column + "]";
			return TableRef(table) + ".[" + column + "]";
		}

		/// <summary>A value written into the SQL text.</summary>
		internal static string Literal(object value)
		{
			if (value == null || value is DBNull)
				return "NULL";
			if (value is string || value is char)
				return "'" + value.ToString().Replace("\\", "\\\\").Replace("'", "''") + "'";
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
			if (value is Enum)
				return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
			// The invariant culture keeps 2.5 as "2.5" whatever the machine's culture.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>"index=value;index=value"</summary>
		internal static IEnumerable<KeyValuePair<int, string>> ParseMap(string map)
		{
			foreach (string pair in map.Split(';'))
			{
				int equals = pair.IndexOf('=');
				// Pieces without "=" or with nothing before it, such as the empty piece after a
				// trailing ";", are skipped. The value is trimmed, and int.Parse accepts spaces
				// around the index.
				if (equals > 0)
					yield return new KeyValuePair<int, string>(int.Parse(pair.Substring(0, equals), CultureInfo.InvariantCulture), pair.Substring(equals + 1).Trim());
			}
		}

		private string SelectSql()
		{
			// The tables of the statement: those formed, then those joined that were not formed,
			// in join order; SetSelectColumnTableMap indexes this list.
			List<ETables> tables = new List<ETables>(m_tables), from = new List<ETables>(m_tables);
			foreach (ETables table in m_joinedTables)
			{
				if (IndexOf(tables, table) < 0)
					tables.Add(table);
				int index = IndexOf(from, table);
				if (index >= 0)
					from.RemoveAt(index);
			}

			List<string> columns = new List<string>();
			for (int i = 0; i < m_columns.Length; i++)
			{
				string index, code, alias;
				object nullDefault;
				// An unmapped column belongs to table 0. A mapped index past the end of tables
				// throws.
				int table = m_columnTables.TryGetValue(i, out index) ? int.Parse(index, CultureInfo.InvariantCulture) : 0;
				string column = Column(tables[table], m_columns[i]);
				if (m_aggregations.TryGetValue(i, out code))
					column = s_aggregations[int.Parse(code, CultureInfo.InvariantCulture)] + "(" + column + ")";
				if (m_nullDefaults.TryGetValue(i, out nullDefault))
					column = "COALESCE(" + column + ", " + Literal(nullDefault) + ")";
				if (m_aliases.TryGetValue(i, out alias))
					column += " AS [" + alias + "]";
				columns.Add(column);
			}

			// Joined tables come with their joins; with joins the other tables are CROSS JOINed
			// so that the ON clauses can see every table before them. A second reference to a formed
			// table (self-join) takes its alias.
			List<string> fromText = from.ConvertAll(t => SelfJoinAlias(t) == null ? TableRef(t) : TableRef(t) + " [" + SelfJoinAlias(t) + "]");
			foreach (KeyValuePair<string, string> subQuery in m_fromSubQueries)
				fromText.Add("(" + subQuery.Key + ") [" + subQuery.Value + "]");
			string sql = "SELECT " + (Distinct ? "DISTINCT " : "") + string.Join(", ", columns)
				+ " FROM " + string.Join(m_joins.Count > 0 ? " CROSS JOIN " : ", ", fromText);
			foreach (Func<string> join in m_joins)
				sql += join();
			sql += Phrase(" WHERE ", m_where);
			if (m_groupBy.Count > 0)
				sql += " GROUP BY " + string.Join(", ", m_groupBy.ConvertAll(f => f()));
			sql += Phrase(" HAVING ", m_having);
			if (m_orderBy.Count > 0)
				sql += " ORDER BY " + string.Join(", ", m_orderBy.ConvertAll(f => f()));
			if (Top > 0)
				sql += " LIMIT " + Top.ToString(CultureInfo.InvariantCulture);
			return sql;
		}

		private string InsertSql()
		{
			List<string> columns = new List<string>(), values = new List<string>();
			foreach (string column in m_columns)
				if (!string.IsNullOrEmpty(column))
				{
					columns.Add(Column(ETables.eNone, column));
					values.Add("?");
				}
			return "INSERT INTO " + TableRef(m_tables[0]) + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
		}

		private string UpdateSql()
		{
			List<string> set = new List<string>();
			for (int i = 0; i < m_columns.Length; i++)
				if (!string.IsNullOrEmpty(m_columns[i]))
					set.Add(Column(ETables.eNone, m_columns[i]) + " = " + (m_values == null ? "?" : Literal(m_values[i])));
			return "UPDATE " + TableRef(m_tables[0]) + " SET " + string.Join(", ", set) + Phrase(" WHERE ", m_where);
		}

		private string Phrase(string keyword, WhereClause clause)
		{
			string text = clause.Render(this);
			// An empty clause writes neither its keyword nor any text.
			return text.Length > 0 ? keyword + text : "";
		}

		/// <summary>[M&lt;id&gt;_Table]: the prefix of the formed table of that name, else the statement's own.</summary>
		private string TableRef(ETables table)
		{
			int index = IndexOf(m_tables, table);
			// A table that is not formed, such as one only joined, takes the statement's prefix.
			// One that is formed takes the prefix of its index.
			return "[" + (index < 0 ? m_prefix : m_tablePrefixes[index]) + SchemaMap.TableName(table) + "]";
		}

		/// <summary>&lt;Table&gt;&lt;index&gt; for a formed table whose name an earlier formed table has (a self-join), else null.</summary>
		private string SelfJoinAlias(ETables table)
		{
			int index = Array.IndexOf(m_tables, table);
			// Array.IndexOf finds the exact member, and IndexOf finds the first of the same
			// physical name. Example: formed {eA, eB}, both naming Item, gives eB the alias Item1
			// and eA none. The same member formed twice gets no alias.
			return index > IndexOf(m_tables, table) ? SchemaMap.TableName(table) + index.ToString(CultureInfo.InvariantCulture) : null;
		}

		/// <summary>Index of the table of the same physical name (several ETables name one table).</summary>
		private static int IndexOf(IList<ETables> tables, ETables table)
		{
			string name = SchemaMap.TableName(table);
			for (int i = 0; i < tables.Count; i++)
				if (string.Equals(SchemaMap.TableName(tables[i]), name, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		#endregion

		private void Form(Statement statement, ETables[] tables, string[] columns, int modelId)
		{
			m_statement = statement;
			// The tables are cloned, so a later change to the caller's array does not alter the
			// statement.
			m_tables = (ETables[])tables.Clone();
			m_columns = columns;
			m_values = null;
			m_prefix = Prefix(modelId);
			m_tablePrefixes = new string[tables.Length];
			for (int i = 0; i < tables.Length; i++)
				m_tablePrefixes[i] = m_prefix;
			m_columnTables = new Dictionary<int, string>();
			m_aliases = new Dictionary<int, string>();
			m_aggregations = new Dictionary<int, string>();
			m_nullDefaults = new Dictionary<int, object>();
			m_fromSubQueries = new List<KeyValuePair<string, string>>();
			m_joins = new List<Func<string>>();
			m_joinedTables = new List<ETables>();
			m_groupBy = new List<Func<string>>();
			m_orderBy = new List<Func<string>>();
			// The two clause objects are cleared rather than replaced, so references taken from
			// WherePhrase and HavingPhrase stay valid for the next statement.
			m_where.Clear();
			m_having.Clear();
			Distinct = false;
			Top = 0;
		}

		private void Join(JoinType joinType, ETables leftTable, ETables rightTable, string[] leftColumns, string[] rightColumns, string subQuery)
		{
			// Any join type other than left or right gives an INNER JOIN.
			string keyword = joinType == JoinType.left ? " LEFT JOIN " : joinType == JoinType.right ? " RIGHT JOIN " : " INNER JOIN ";
			// The right table is recorded at once so that SelectSql can take it out of the FROM
			// list. The ON text is built when the query is generated.
			m_joinedTables.Add(rightTable);
			m_joins.Add(() =>
			{
				List<string> on = new List<string>();
				for (int i = 0; i < leftColumns.Length; i++)
					on.Add(Column(leftTable, leftColumns[i]) + " = " + Column(rightTable, rightColumns[i]));
				// With a sub-query, the table reference becomes the alias of that sub-query.
				return keyword + (subQuery == null ? "" : "(" + subQuery + ") ") + TableRef(rightTable) + " ON " + string.Join(" AND ", on);
			});
		}

		private static void AddTo(Dictionary<int, string> target, string map)
		{
			foreach (KeyValuePair<int, string> pair in ParseMap(map))
				target[pair.Key] = pair.Value;
		}

		private static string Prefix(int modelId)
		{
			// Example: 600 gives "M600_", and -1 gives "", which is the unprefixed table.
			return modelId >= 0 ? "M" + modelId.ToString(CultureInfo.InvariantCulture) + "_" : "";
		}

		private static string[] Names(ETables table, EProperty[] columns)
		{
			return Array.ConvertAll(columns, c => SchemaMap.ColumnName(table, c));
		}
	}
}
