/*
 * Tests QueryExecutor directly on scratch tables and procedures that each test drops and
 * recreates: plain SQL on the model or admin database chosen by the bool, positional parameters,
 * walking sets and readers, stored procedures with an output parameter, writing an edited DataSet
 * back, and creating a model from the template. The assertions also pin how values come back, such
 * as SMALLINT as short and COUNT as int, and that column names match in any case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>QueryExecutor on the MariaDB that db/start.sh starts (test.sh), on tables the tests make.</summary>
	public class DalTests
	{
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// true runs on the model database and false on the admin one, which DATABASE() confirms
		/// against the environment.
		/// </summary>
		[Theory]
		[InlineData(true, "BTDB_MODEL_DB")]
		[InlineData(false, "BTDB_ADMIN_DB")]
		public void RunsSqlOnEachDatabaseAndWalksTheSetAsCallersDo(bool modelDb, string database)
		{
			Assert.Equal(Environment.GetEnvironmentVariable(database), qE.RunSQLReturnObject("SELECT DATABASE()", modelDb));
			qE.RunSQL("DROP TABLE IF EXISTS DalWalk", modelDb);
			qE.RunSQL("CREATE TABLE DalWalk (Id INT PRIMARY KEY, Name VARCHAR(20), Amount DOUBLE, Kind SMALLINT)", modelDb);
			// Only parameter order matters, not names: the third parameter is named Id yet fills
			// Amount. Row 2 gets a NULL name, and Kind gets the enum value Tuesday as an int.
			for (int id = 1; id <= 3; id++)
				qE.RunSQL("INSERT INTO DalWalk (Id, Name, Amount, Kind) VALUES (?, ?, ?, ?)", modelDb,
					new DBParameter("Id", DbType.Int32, id),
					new DBParameter("Name", DbType.String, 2, id == 2 ? (object) DBNull.Value : "n" + id),
					new DBParameter("Id", DbType.Double, id * 1.5),
					new DBParameter("Kind", DbType.Int32, DayOfWeek.Tuesday));

			// COUNT gives BIGINT and SUM of INT gives DECIMAL on MariaDB; callers cast them with (int)
			_CABMDataSet ds = qE.RunSQLReturnDS("SELECT Id, Name, COUNT(*) AS N, SUM(Id) AS S FROM DalWalk WHERE Id > ? " +
				"GROUP BY Id, Name ORDER BY Id", modelDb, new DBParameter("Id", DbType.Int32, 1));
			Assert.Equal(2, ds.RecordCount);
			// The set comes back on its first row and can be read by ordinal before any Read.
			Assert.Equal(2, (int) ds.GetCollect(0));
			List<int> ids = new List<int>();
			// Read reports a current row without moving, and MoveNext advances; had Read moved,
			// ids would start at 3.
			while (ds.Read())
			{
				// Names match in any case: ID, n and name find Id, N and Name.
				ids.Add((int) ds.GetCollect("ID"));
				Assert.Equal(1, (int) ds.GetCollect("n"));
				Assert.Equal(ids[ids.Count - 1], (int) ds.GetCollect("S"));
				ds.MoveNext();
			}
			Assert.Equal(new[] { 2, 3 }, ids);
			Assert.True(ds.adoEOF);
			ds.MoveFirst();
			Assert.Equal(DBNull.Value, ds.GetCollect("name"));
			Assert.True(ds.IsDBNull(1));
			// GetRows is indexed column first: [0, 1] is the Id of the second row, 3.
			Assert.Equal(3, ((object[,]) ds.GetRows())[0, 1]);

			// The reader starts before its first row; Read moves onto it, and a second Read finds
			// no more rows.
			_CABMDataReader rd = qE.RunSQLReturnRS("SELECT Kind, Amount FROM DalWalk WHERE Id = ?", modelDb,
				new DBParameter("Id", DbType.Int32, 3));
			Assert.True(rd.Read());
			Assert.Equal((short) DayOfWeek.Tuesday, rd.GetCollectByName("KIND"));
			Assert.Equal(4.5, rd.GetValue(1));
			Assert.False(rd.Read());

			// An empty result is at EOF at once, and Read is false.
			_CABMDataSet none = qE.RunSQLReturnDS("SELECT Id FROM DalWalk WHERE Id < 0", modelDb);
			Assert.False(none.Read());
			Assert.True(none.adoEOF);
		}

		[Fact]
		public void StoredProceduresBindByPositionAndReturnTheOutputParameter()
		{
			qE.RunSQL("DROP TABLE IF EXISTS DalSpItem", false);
			qE.RunSQL("CREATE TABLE DalSpItem (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(20), Kind INT)", false);
			qE.RunSQL("DROP PROCEDURE IF EXISTS DalSp_Add", false);
			qE.RunSQL("CREATE PROCEDURE DalSp_Add(IN pName VARCHAR(20), IN pKind INT, OUT pId INT) " +
				"BEGIN INSERT INTO DalSpItem (Name, Kind) VALUES (pName, pKind); SET pId = LAST_INSERT_ID(); END", false);
			qE.RunSQL("DROP PROCEDURE IF EXISTS DalSp_Rename", false);
			qE.RunSQL("CREATE PROCEDURE DalSp_Rename(IN pId INT, IN pName VARCHAR(20)) " +
				"BEGIN UPDATE DalSpItem SET Name = pName WHERE Id = pId; END", false);
			qE.RunSQL("DROP PROCEDURE IF EXISTS DalSp_Get", false);
			qE.RunSQL("CREATE PROCEDURE DalSp_Get(IN pKind INT) BEGIN SELECT Id, Name FROM DalSpItem WHERE Kind = pKind ORDER BY Id; END", false);

			// The names differ from the procedure's, so binding is by position. The output
			// parameter, given last, is what RunSPReturnInteger returns, here LAST_INSERT_ID.
			int first = qE.RunSPReturnInteger("DalSp_Add", false, new DBParameter("ModelName", DbType.String, 1, "a"),
				new DBParameter("ModelType", DbType.Int32, 7), new DBParameter("ModelId", DbType.Int32, null, ParameterDirection.Output));
			int second = qE.RunSPReturnInteger("DalSp_Add", false, new DBParameter("ModelName", DbType.String, 1, "b"),
				new DBParameter("ModelType", DbType.Int32, 7), new DBParameter("ModelId", DbType.Int32, null, ParameterDirection.Output));
			Assert.True(first > 0);
			// The new table's AUTO_INCREMENT gives consecutive ids.
			Assert.Equal(first + 1, second);
			qE.RunSP("DalSp_Rename", false, new DBParameter("Id", DbType.Int32, second), new DBParameter("Id", DbType.String, 1, "c"));

			// Both rows of kind 7 come back in Id order; MoveNext steps to the second one, the
			// renamed row.
			_CABMDataSet ds = qE.RunSPReturnDS("DalSp_Get", false, new DBParameter("Type", DbType.Int32, 7));
			Assert.Equal(2, ds.RecordCount);
			ds.MoveNext();
			Assert.Equal(second, (int) ds.GetCollect("Id"));
			Assert.Equal("c", ds.GetCollect("Name"));
		}

		[Fact]
		public void CommitWritesModifiedAddedAndDeletedRowsToTheQueriedTable()
		{
			qE.RunSQL("DROP TABLE IF EXISTS DalRwCost, DalRwPeriod, DalRwItem", true);
			qE.RunSQL("CREATE TABLE DalRwPeriod (Id INT PRIMARY KEY, Label VARCHAR(20))", true);
			qE.RunSQL("CREATE TABLE DalRwCost (Id INT PRIMARY KEY, PeriodId INT, FixedCost DOUBLE NULL, Name VARCHAR(20))", true);
			qE.RunSQL("INSERT INTO DalRwPeriod VALUES (1, 'p1'), (2, 'p2')", true);
			qE.RunSQL("INSERT INTO DalRwCost VALUES (1, 1, NULL, 'a'), (2, 1, 3, 'b'), (3, 1, NULL, 'c'), (4, 2, NULL, 'd')", true);

			// a wrapped and aliased column, a renamed one, and a joined table whose Id must not be written
			DIDataAdapter da = null;
			// The adapter comes back through ref and must be the one passed to the commit together
			// with this set.
			DataSet rs = qE.RunSQLReturnDS_RW("SELECT c.Id, c.PeriodId, COALESCE(c.FixedCost, 0) AS FixedCost, c.Name AS ItemName, " +
				"p.Id, p.Label FROM DalRwCost c INNER JOIN DalRwPeriod p ON p.Id = c.PeriodId WHERE c.PeriodId = ? ORDER BY c.Id",
				ref da, new DBParameter("PeriodId", DbType.Int32, 1));
			DataTable t = rs.Tables[0];
			Assert.Equal(3, t.Rows.Count);
			// FixedCost was NULL and read as 0 through COALESCE, so it becomes 5.
			t.Rows[0]["FixedCost"] = (double) t.Rows[0]["FixedCost"] + 5;
			// Column 4 is the joined p.Id, reached by ordinal because two selected columns are
			// called Id; the period table still has two rows afterwards.
			t.Rows[0][4] = 2;
			t.Rows[1].Delete();
			t.Rows[2]["ItemName"] = "z";
			DataRow added = t.NewRow();
			added["Id"] = 9;
			added["PeriodId"] = 1;
			added["FixedCost"] = 2.5;
			added["ItemName"] = "new";
			t.Rows.Add(added);
			qE.CommitDSChangesToDB(da, rs);

			_CABMDataSet ds = qE.RunSQLReturnDS("SELECT Id, FixedCost, Name FROM DalRwCost ORDER BY Id", true);
			List<string> rows = new List<string>();
			for (; !ds.adoEOF; ds.MoveNext())
				rows.Add(ds.GetCollect(0) + ":" + ds.GetCollect(1) + ":" + ds.GetCollect(2));
			// Row 2 is gone; row 3 takes the new name but keeps NULL in FixedCost; row 4, of
			// period 2, is untouched; and row 9 is added.
			Assert.Equal(new[] { "1:5:a", "3::z", "4::d", "9:2.5:new" }, rows);
			Assert.Equal(2, (int) qE.RunSQLReturnObject("SELECT COUNT(*) FROM DalRwPeriod", true));

			// a table without a primary key: rows are found by their original values
			qE.RunSQL("CREATE TABLE DalRwItem (DimViewId INT, ItemId INT, ParentId INT)", true);
			qE.RunSQL("INSERT INTO DalRwItem VALUES (1, 10, 0), (1, 11, 10), (1, 12, 11), (2, 11, 0)", true);
			// ref da now receives the adapter for this new query.
			rs = qE.RunSQLReturnDS_RW("SELECT DimViewId, ItemId, ParentId FROM DalRwItem WHERE DimViewId = ?", ref da,
				new DBParameter("DimViewId", DbType.Int32, 1));
			DataView view = new DataView(rs.Tables[0]);
			view.RowFilter = "ItemId = 11";
			// Deletes (1, 11, 10); after that, the ParentId filter finds (1, 12, 11), whose parent
			// becomes 10.
			view[0].Row.Delete();
			view.RowFilter = "ParentId = 11";
			view[0].Row["ParentId"] = 10;
			qE.CommitDSChangesToDB(da, rs);
			ds = qE.RunSQLReturnDS("SELECT DimViewId, ItemId, ParentId FROM DalRwItem ORDER BY DimViewId, ItemId", true);
			rows.Clear();
			for (; !ds.adoEOF; ds.MoveNext())
				rows.Add(ds.GetCollect(0) + ":" + ds.GetCollect(1) + ":" + ds.GetCollect(2));
			// (2, 11, 0) stays, so the delete matched all original values and not ItemId alone.
			Assert.Equal(new[] { "1:10:0", "1:12:10", "2:11:0" }, rows);

			// a column read twice is not a second key field
			rs = qE.RunSQLReturnDS_RW("SELECT DimViewId, ItemId, ParentId, ItemId AS ChildId FROM DalRwItem WHERE DimViewId = ?", ref da,
				new DBParameter("DimViewId", DbType.Int32, 2));
			// Deletes the only DimViewId 2 row, so three rows become two.
			rs.Tables[0].Rows[0].Delete();
			qE.CommitDSChangesToDB(da, rs);
			Assert.Equal(2, (int) qE.RunSQLReturnObject("SELECT COUNT(*) FROM DalRwItem", true));
		}

		[Fact]
		public void CreateModelInModelDatabaseRunsTheTemplateForTheModel()
		{
			// db/start.sh recreates the model database, so model 9402 does not exist yet
			qE.CreateModelInModelDatabase(9402);
			// The C# \\_ reaches SQL as \_, so the underscore after the id is taken literally and
			// not as a LIKE wildcard.
			Assert.True((int) qE.RunSQLReturnObject("SELECT COUNT(*) FROM information_schema.TABLES " +
				"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE 'm9402\\_%'", true) > 0);
			// No table name keeps the {id} placeholder, so every occurrence was replaced.
			Assert.Equal(0, (int) qE.RunSQLReturnObject("SELECT COUNT(*) FROM information_schema.TABLES " +
				"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE '%{id}%'", true));
			// The template's procedures get the model prefix too.
			Assert.Equal(1, (int) qE.RunSQLReturnObject("SELECT COUNT(*) FROM information_schema.ROUTINES " +
				"WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = 'M9402_PeriodScenario_Add'", true));
		}
	}
}
