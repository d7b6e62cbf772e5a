using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.QG
{
	/// <summary>
	/// Conditions of a WHERE or HAVING phrase. The conditions, in the order added, are joined
	/// by Relationship (AND unless OR); the sub-clauses follow them, each in parentheses.
	/// A condition without a value takes one positional parameter (?), so the callers pass
	/// their parameters in the order the conditions were added, sub-clauses last.
	/// </summary>
	public class WhereClause
	{
		private readonly List<Func<QueryGen, int, string>> m_conditions = new List<Func<QueryGen, int, string>>();
		private readonly Dictionary<int, string> m_caseFunctions = new Dictionary<int, string>();
		private readonly WhereClauseCollection m_subClauses = new WhereClauseCollection();

		/// <summary>The operator joining the conditions and sub-clauses of this clause.</summary>
		public WhereClauseRelationship Relationship { get; set; }

		/// <summary>Nested clauses, each put in parentheses after the conditions.</summary>
		public WhereClauseCollection SubClauses
		{
			get { return m_subClauses; }
		}

		/// <summary>column op ? (a parameter)</summary>
		public void AddCompareCondition(ETables table, EProperty column, CompareOperator op)
		{
			AddCompareCondition(table, SchemaMap.ColumnName(table, column), op);
		}

		/// <summary>column = ? (a parameter)</summary>
		public void AddCompareCondition(ETables table, EProperty column)
		{
			AddCompareCondition(table, SchemaMap.ColumnName(table, column), CompareOperator.Equal);
		}

		/// <summary>column op ? (a parameter); the column is a name or an expression such as Count(*)</summary>
		public void AddCompareCondition(ETables table, string column, CompareOperator op)
		{
			Add(table, column, op, q => "?");
		}

		/// <summary>column1 op column2 (no parameter)</summary>
		public void AddCompareCondition(ETables table1, EProperty column1, ETables table2, EProperty column2, CompareOperator op)
		{
			string name2 = SchemaMap.ColumnName(table2, column2);
			Add(table1, SchemaMap.ColumnName(table1, column1), op, q => q.Column(table2, name2));
		}

		/// <summary>
		/// column op value: the value is written inline when isSubQuery is false, or is a SQL
		/// sub-query when true (= becomes IN, &lt;&gt; NOT IN); the sub-query's own parameters stay in place.
		/// </summary>
		public void AddCompareCondition(ETables table, EProperty column, object value, bool isSubQuery, CompareOperator op)
		{
			AddCompareCondition(table, SchemaMap.ColumnName(table, column), value, isSubQuery, op);
		}

		/// <summary>As above, with a column name.</summary>
		public void AddCompareCondition(ETables table, string column, object value, bool isSubQuery, CompareOperator op)
		{
			if (isSubQuery)
			{
				string sql = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				string sqlOp = op == CompareOperator.Equal ? " IN " : op == CompareOperator.NotEqual ? " NOT IN " : Operator(op);
				m_conditions.Add((q, fn) => q.Column(table, column) + sqlOp + "(" + sql + ")");
			}
			else if (value == null || value is DBNull)
				Add(table, column, op, null);
			else
				Add(table, column, op, q => QueryGen.Literal(value));
		}

		/// <summary>column IN (v1, v2, ...), the values inline</summary>
		public void AddINCondition(ETables table, EProperty column, Array values)
		{
			AddINCondition(table, SchemaMap.ColumnName(table, column), values);
		}

		/// <summary>column IN (v1, v2, ...), the values inline</summary>
		public void AddINCondition(ETables table, string column, Array values)
		{
			List<string> list = new List<string>();
			foreach (object value in values)
				list.Add(QueryGen.Literal(value));
			string text = " IN (" + string.Join(", ", list) + ")";
			m_conditions.Add((q, fn) => q.Column(table, column) + text);
		}

		/// <summary>column NOT IN (sub-query)</summary>
		public void AddNotINCondition(ETables table, EProperty column, string subQuery)
		{
			string name = SchemaMap.ColumnName(table, column);
			m_conditions.Add((q, fn) => q.Column(table, name) + " NOT IN (" + subQuery + ")");
		}

		/// <summary>EXISTS (sub-query)</summary>
		public void AddExistsCondition(string subQuery)
		{
			m_conditions.Add((q, fn) => "EXISTS (" + subQuery + ")");
		}

		/// <summary>NOT EXISTS (sub-query)</summary>
		public void AddNOTExistsCondition(string subQuery)
		{
			m_conditions.Add((q, fn) => "NOT EXISTS (" + subQuery + ")");
		}

		/// <summary>
		/// "conditionIndex=code;...": the index counts the conditions of this clause from 0.
		/// Code 1 compares both sides in upper case, the same on every database.
		/// </summary>
		public void AddCaseFunctionToWhereColumns(string map)
		{
			foreach (KeyValuePair<int, string> pair in QueryGen.ParseMap(map))
				m_caseFunctions[pair.Key] = pair.Value;
		}

		internal void Clear()
		{
			m_conditions.Clear();
			m_caseFunctions.Clear();
			m_subClauses.Clear();
			Relationship = WhereClauseRelationship.AND;
		}

		internal string Render(QueryGen q)
		{
			List<string> parts = new List<string>();
			for (int i = 0; i < m_conditions.Count; i++)
			{
				string code;
				m_caseFunctions.TryGetValue(i, out code);
				parts.Add(m_conditions[i](q, code == "1" ? 1 : 0));
			}
			foreach (WhereClause clause in m_subClauses)
			{
				string text = clause.Render(q);
				if (text.Length > 0)
					parts.Add("(" + text + ")");
			}
			return string.Join(Relationship == WhereClauseRelationship.OR ? " OR " : " AND ", parts);
		}

		// rhs null means the value NULL
		private void Add(ETables table, string column, CompareOperator op, Func<QueryGen, string> rhs)
		{
			m_conditions.Add((q, fn) =>
			{
				string col = q.Column(table, column);
				if (op == CompareOperator.IsNull || (rhs == null && op != CompareOperator.NotEqual))
					return col + " IS NULL";
				if (op == CompareOperator.IsNotNull || rhs == null)
					return col + " IS NOT NULL";
				string left = fn == 1 ? "UPPER(" + col + ")" : col;
				string right = fn == 1 ? "UPPER(" + rhs(q) + ")" : rhs(q);
				if (op == CompareOperator.EqualOrNull)
					return "(" + left + " = " + right + " OR " + col + " IS NULL)";
				return left + Operator(op) + right;
			});
		}

		private static string Operator(CompareOperator op)
		{
			switch (op)
			{
				case CompareOperator.NotEqual: return " <> ";
				case CompareOperator.GreaterThan: return " > ";
				case CompareOperator.coLessThanEqual: return " <= ";
				case CompareOperator.coLike: return " LIKE ";
				default: return " = ";
			}
		}
	}

	/// <summary>
	/// The sub-clauses of a WhereClause.
	/// </summary>
	public class WhereClauseCollection : Collection<WhereClause>
	{
	}
}
