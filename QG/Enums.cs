namespace garretra.abcm.Datatier.QG
{
	/// <summary>
	/// Comparison of a WHERE / HAVING condition. The files spell each operator in several ways;
	/// the spellings are aliases of one value. Value 0 is equality.
	/// </summary>
	public enum CompareOperator
	{
		/// <summary>column = value</summary>
		Equal = 0,
		coEqual = Equal,
		EQUAL = Equal,
		EqualTo = Equal,
		cmpEqualTo = Equal,
		EQUAL_TO = Equal,
		co_EQ = Equal,
		COMPARE_EQUALTO = Equal,
		equal = Equal,
		eEQ = Equal,
		OpEqual = Equal,
		Equals = Equal,
		eEQUALS = Equal,
		EQ = Equal,
		eEqual = Equal,
		IS_EQUAL = Equal,
		Is = Equal,

		/// <summary>column &lt;&gt; value</summary>
		NotEqual = 1,
		coNotEqual = NotEqual,
		OpNotEqual = NotEqual,
		eNotEqual = NotEqual,
		notEqual = NotEqual,
		IS_NOT_EQUAL = NotEqual,
		IsNot = NotEqual,

		/// <summary>column &gt; value</summary>
		GreaterThan = 2,
		Greater = GreaterThan,

		/// <summary>column &lt;= value</summary>
		coLessThanEqual = 3,

		/// <summary>column LIKE value</summary>
		coLike = 4,

		/// <summary>column IS NULL; the value, if any, is ignored</summary>
		IsNull = 5,
		COMPARE_ISNULL = IsNull,
		co_IS_NULL = IsNull,
		cmpNone = IsNull,

		/// <summary>column IS NOT NULL; the value, if any, is ignored</summary>
		IsNotNull = 6,
		COMPARE_ISNOTNULL = IsNotNull,

		/// <summary>(column = value OR column IS NULL); column IS NULL when the value is null</summary>
		EqualOrNull = 7
	}

	/// <summary>
	/// Direction of an ORDER BY column.
	/// </summary>
	public enum OrderByDirection
	{
		Ascending = 0,
		OrderAsc = Ascending,
		ascending = Ascending,
		odAscending = Ascending,
		orderbyASC = Ascending,
		Asc = Ascending,
		ASCENDING = Ascending,
		ORDER_BY_ASC = Ascending,
		DESCENDING = 1
	}

	/// <summary>
	/// Kind of a JOIN made by QueryGen.CreateJoin.
	/// </summary>
	public enum JoinType
	{
		INNER = 0,
		InnerJoin = INNER,
		jtInner = INNER,
		left = 1,
		right = 2
	}

	/// <summary>
	/// The operator joining the conditions and sub-clauses of one WhereClause.
	/// </summary>
	public enum WhereClauseRelationship
	{
		AND = 0,
		AndEqual = AND,
		NoRelationShip = AND,
		OR = 1,
		Or = OR,
		eOR = OR,
		or = OR
	}
}
