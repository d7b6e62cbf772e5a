using ABCTYPESLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	// The expected SQL is built from SchemaMap so that it holds whatever the physical names are; each statement
	// also runs once on the tables of a model made for it.
	public class QueryGenTests
	{
		/// <summary>
		/// Creates the model's tables before running. Each ? is bound to an Int32 named p0, p1, ...
		/// that holds its index, so parameterCount must equal the number of placeholders.
		/// </summary>
		private static void Run(string sql, int modelId, int parameterCount)
		{
			QueryExecutor.Instance.CreateModelInModelDatabase(modelId);
			DBParameter[] parameters = new DBParameter[parameterCount];
			for (int i = 0; i < parameterCount; i++)
				parameters[i] = new DBParameter("p" + i, System.Data.DbType.Int32, i);
			QueryExecutor.Instance.RunSQL(sql, true, parameters);
		}

		/// <summary>
		/// The prefix comes from the model id, e.g. "M0_" for model 0. It is empty when the
		/// statement gets no model id.
		/// </summary>
		private static string T(ETables table, string prefix)
		{
			return "[" + prefix + SchemaMap.TableName(table) + "]";
		}

		private static string C(EProperty column)
		{
			return "[" + SchemaMap.ColumnName(column) + "]";
		}

		[Fact]
		public void UpdatePlaceholdersFollowSetColumnsThenConditionsThenSubClauses()
		{
			QueryGen q = new QueryGen();
			// The empty column name adds no SET entry, and model 9507 gives the prefix M9507_.
			q.FormUpdateStmt(ETables.eAttributeAssociation, new string[] { "NumericValue", "", "Comment" }, 9507);
			q.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
			WhereClause either = new WhereClause();
			either.Relationship = WhereClauseRelationship.or;
			either.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ItemId, CompareOperator.equal);
			either.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ItemId, CompareOperator.equal);
			q.WherePhrase.SubClauses.Add(either);
			// a table that is not in the statement: never qualified in an UPDATE
			q.WherePhrase.AddCompareCondition(ETables.eAttribute, EProperty.AttributeAssociationProp_ScenarioId, "O'Neil", false, CompareOperator.EQUAL);
			q.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_AttributeId, CompareOperator.Equal);

			// The OR group comes after every plain condition even though it was added between
			// them. The quoted literal takes no placeholder.
			Assert.Equal("UPDATE " + T(ETables.eAttributeAssociation, "M9507_") + " SET [NumericValue] = ?, [Comment] = ? WHERE "
				+ C(EProperty.AttributeAssociationProp_PeriodId) + " = ? AND " + C(EProperty.AttributeAssociationProp_ScenarioId) + " = 'O''Neil' AND "
				+ C(EProperty.AttributeAssociationProp_AttributeId) + " = ? AND (" + C(EProperty.AttributeAssociationProp_ItemId) + " = ? OR "
				+ C(EProperty.AttributeAssociationProp_ItemId) + " = ?)", q.GenerateQuery());
			// Six placeholders: two SET columns, two plain conditions and two in the OR group.
			Run(q.GenerateQuery(), 9507, 6);

			// values written inline: a backslash stays a character
			q.FormUpdateStmt(ETables.eAttributeAssociation, new string[] { "Comment" }, new object[] { @"C:\costs\" }, 9507);
			// The expected text is verbatim, so each backslash is doubled in the output.
			Assert.Equal("UPDATE " + T(ETables.eAttributeAssociation, "M9507_") + @" SET [Comment] = 'C:\\costs\\'", q.GenerateQuery());
			// Every value is inline, so no parameters are passed.
			QueryExecutor.Instance.RunSQL(q.GenerateQuery(), true);
		}

		[Fact]
		public void FromSubQueryComesBeforeTheOuterConditionsAndEachStatementStartsClean()
		{
			QueryGen q = new QueryGen();
			q.FormSelectStmt(new ETables[] { ETables.DRIVERS }, new EProperty[] { EProperty.ACCOUNTID }, 0);
			q.Distinct = true;
			q.WherePhrase.AddCompareCondition(ETables.DRIVERS, EProperty.PERIODID, CompareOperator.cmpEqualTo);
			string inner = q.GenerateQuery();
			Assert.Equal("SELECT DISTINCT " + T(ETables.DRIVERS, "M0_") + "." + C(EProperty.ACCOUNTID) + " FROM " + T(ETables.DRIVERS, "M0_")
				+ " WHERE " + T(ETables.DRIVERS, "M0_") + "." + C(EProperty.PERIODID) + " = ?", inner);

			q.FormSelectStmt(new ETables[] { ETables.DRIVERPVT }, new string[] { "Id" }, 0);
			q.AddFromClauseSubQuery(inner, "NONE");
			q.WherePhrase.AddCompareCondition(ETables.DRIVERPVT, EProperty.SOURCEID, ETables.NONE, EProperty.ACCOUNTID, CompareOperator.cmpEqualTo);
			q.WherePhrase.AddCompareCondition(ETables.DRIVERPVT, EProperty.PERIODID, CompareOperator.cmpEqualTo);
			q.Top = 1;
			string pvt = T(ETables.DRIVERPVT, "M0_");
			// Comparing with a column of the [NONE] alias adds no placeholder.
			Assert.Equal("SELECT " + pvt + ".[Id] FROM " + pvt + ", (" + inner + ") [NONE] WHERE " + pvt + "." + C(EProperty.SOURCEID)
				+ " = [NONE]." + C(EProperty.ACCOUNTID) + " AND " + pvt + "." + C(EProperty.PERIODID) + " = ? LIMIT 1", q.GenerateQuery());
			// Two placeholders: the inner PERIODID condition comes first, then the outer one.
			Run(q.GenerateQuery(), 0, 2);

			// With no model id there is no prefix. Distinct, Top and the earlier conditions are
			// all gone.
			q.FormSelectStmt(new ETables[] { ETables.ePeriod }, new string[] { "*" });
			Assert.Equal("SELECT * FROM " + T(ETables.ePeriod, ""), q.GenerateQuery());
		}
	}
}
