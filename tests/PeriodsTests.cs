/*
 * Integration tests that drive the data tier against a live database through
 * QueryExecutor.Instance. Update classes write the periods, scenarios, levels, pairs and modules,
 * and reader classes read them back; raw SQL checks the columns the readers don't expose. The pair
 * tests first build a model's tables with CreateModelInModelDatabase and seed rows with raw SQL.
 * All tests share the one database, so each uses its own names, level ids and model numbers.
 * Column and Pairs rewind a result set and walk it to its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.BTDBInterfaces.db_Models;
using garretra.abcm.Datatier.BTDBInterfaces.db_ioros;
using garretra.abcm.Datatier.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Periods, scenarios, their levels, the model's period-scenario pairs and model modules (models 300..309).</summary>
	public class PeriodsTests
	{
		/// <summary>
		/// Shared singleton, used here for single-value queries on columns the reader classes don't
		/// return.
		/// </summary>
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// Collects one column in row order; an empty result gives an empty list. Because MoveFirst
		/// rewinds first, the same dataset can be read twice, as the level tests do.
		/// </summary>
		private static List<object> Column(_CABMDataSet ds, string name)
		{
			List<object> values = new List<object>();
			for (ds.MoveFirst(); ds.Read(); ds.MoveNext())
				values.Add(ds.GetCollect(name));
			return values;
		}

		[Fact]
		public void PeriodsAreAddedFoundIgnoringCaseUpdatedAndDeleted()
		{
			cPeriodUpdate update = new cPeriodUpdate();
			// The year is a top-level period with parent 0 and level 1, and January is its child
			// at level 2.
			int year = update.AddPeriodDefinition("PerYear", "PY", 0, 1, new DateTime(2030, 1, 1), new DateTime(2030, 12, 31), "y");
			int jan = update.AddPeriodDefinition("PerJan", "PJ", year, 2, new DateTime(2030, 1, 1), new DateTime(2030, 1, 31), "");
			Assert.True(year > 0);
			// Ids are handed out consecutively, so any insert between these two calls would break
			// this check.
			Assert.Equal(year + 1, jan);

			cPeriod period = new cPeriod();
			// Lookups by name and by reference ignore case, and an unknown name gives 0 rather
			// than an error.
			Assert.Equal(jan, period.GetPeriodIdByName("perjan"));
			Assert.Equal(jan, period.GetPeriodIdByReference("pj"));
			Assert.Equal(0, period.GetPeriodIdByName("PerNone"));
			Assert.Equal("PerYear", period.GetPeriodName(year));
			Assert.Equal("PJ", period.GetPeriodByName("PERJAN").GetCollect("Refnum"));
			Assert.Equal(new DateTime(2030, 1, 31), period.GetPeriodByReference("Pj").GetCollect("EndDate"));
			List<object> ids = Column(period.GetPeriods(), "Id");
			// The parent year is listed before its child.
			Assert.True(ids.IndexOf(year) < ids.IndexOf(jan));

			// The begin date is passed as an OLE Automation double but reads back as the DateTime
			// 2030-01-02. The call takes no parent argument, and the ParentId check below shows
			// the parent stays the year while the level becomes 3.
			update.UpdatePeriod(jan, "PerJanuary", "PJ1", 3, new DateTime(2030, 1, 2).ToOADate(), new DateTime(2030, 2, 1), "d");
			_CABMDataSet ds = period.GetPeriodByReference("PJ1");
			Assert.Equal("PerJanuary", ds.GetCollect("Name"));
			Assert.Equal(new DateTime(2030, 1, 2), ds.GetCollect("BeginDate"));
			Assert.Equal(3, qE.RunSQLReturnObject("SELECT LevelId FROM Period WHERE Id = ?", true, new DBParameter("Id", DbType.Int32, jan)));
			Assert.Equal(year, qE.RunSQLReturnObject("SELECT ParentId FROM Period WHERE Id = ?", true, new DBParameter("Id", DbType.Int32, jan)));

			// After deletion, the reference lookup gives 0 and the name lookup gives an empty
			// string.
			update.DeletePeriod(jan);
			Assert.Equal(0, period.GetPeriodIdByReference("PJ1"));
			Assert.Equal("", period.GetPeriodName(jan));
		}

		[Fact]
		public void PeriodLevelsAreMaintainedAndInUseWhileAPeriodHasThem()
		{
			cPeriodLevelUpdate update = new cPeriodLevelUpdate();
			// The levels are added out of order (31 before 30), yet GetLevels returns 30 first.
			update.AddLevel(31, "Quarter");
			update.AddLevel(30, "Year");
			update.UpdateLevel(31, "Quarters");
			cPeriodLevel level = new cPeriodLevel();
			_CABMDataSet ds = level.GetLevels();
			List<object> ids = Column(ds, "LevelId");
			Assert.True(ids.IndexOf(30) < ids.IndexOf(31));
			Assert.Equal("Quarters", Column(ds, "Name")[ids.IndexOf(31)]);

			Assert.False(level.IsInUse(31));
			// The level counts as in use only while a period refers to it, so the period is
			// deleted before the level.
			int id = new cPeriodUpdate().AddPeriodDefinition("PerQ1", "PQ1", 0, 31, DateTime.Today, DateTime.Today, "");
			Assert.True(level.IsInUse(31));
			new cPeriodUpdate().DeletePeriod(id);
			update.DeleteLevel(31);
			Assert.False(level.IsInUse(31));
			Assert.DoesNotContain(31, Column(level.GetLevels(), "LevelId"));
		}

		[Fact]
		public void ScenariosAreAddedFoundIgnoringCaseUpdatedAndDeleted()
		{
			cScenarioUpdate update = new cScenarioUpdate();
			// The arguments are name, reference, level and parent. Actual has level 2 and no
			// parent; plan has level 1 with actual as its parent.
			int actual = update.AddScenarioDefinition("ScnActual", "SA", 2, 0, "a");
			int plan = update.AddScenarioDefinition("ScnPlan", "SP", 1, actual, "");
			Assert.True(actual > 0);
			Assert.Equal(actual + 1, plan);

			cScenario scenario = new cScenario();
			Assert.Equal(plan, scenario.GetScenarioIdByName(0, "scnplan"));
			Assert.Equal(actual, scenario.GetScenarioIdByReference("sa"));
			Assert.Equal(0, scenario.GetScenarioIdByName(0, "ScnNone"));
			Assert.Equal("ScnActual", scenario.GetScenarioName(actual));
			Assert.Equal(actual, scenario.GetScenarioByName(0, "SCNPLAN").GetCollect("ParentId"));
			List<object> ids = Column(scenario.GetScenarios(), "Id");
			// Plan comes ahead of actual although its id is higher, so this list is not in id
			// order.
			Assert.True(ids.IndexOf(plan) < ids.IndexOf(actual));

			// There is no parent argument; only the name, reference, level and description change.
			update.UpdateScenario(plan, "ScnBudget", "SB", 3, "b");
			_CABMDataSet ds = scenario.GetScenarioByReference("sb");
			Assert.Equal("ScnBudget", ds.GetCollect("Name"));
			Assert.Equal("b", ds.GetCollect("Description"));
			Assert.Equal(3, qE.RunSQLReturnObject("SELECT LevelId FROM Scenario WHERE Id = ?", true, new DBParameter("Id", DbType.Int32, plan)));

			update.DeleteScenario(plan);
			Assert.Equal(0, scenario.GetScenarioIdByReference("SB"));
			Assert.Equal("", scenario.GetScenarioName(plan));
		}

		[Fact]
		public void ScenarioLevelsAreMaintainedAndInUseWhileAScenarioHasThem()
		{
			cScenarioLevelUpdate update = new cScenarioLevelUpdate();
			update.AddLevel(36, "Forecast");
			update.AddLevel(35, "Base");
			update.UpdateLevel(36, "Forecasts");
			cScenarioLevel level = new cScenarioLevel();
			_CABMDataSet ds = level.GetLevels();
			List<object> ids = Column(ds, "LevelId");
			Assert.True(ids.IndexOf(35) < ids.IndexOf(36));
			Assert.Equal("Forecasts", Column(ds, "Name")[ids.IndexOf(36)]);

			Assert.False(level.IsInUse(36));
			int id = new cScenarioUpdate().AddScenarioDefinition("ScnF1", "SF1", 36, 0, "");
			Assert.True(level.IsInUse(36));
			new cScenarioUpdate().DeleteScenario(id);
			update.DeleteLevel(36);
			Assert.False(level.IsInUse(36));
			Assert.DoesNotContain(36, Column(level.GetLevels(), "LevelId"));
		}

		/// <summary>
		/// Seeds tables that these tests fill without an update class.
		/// </summary>
		private static void Sql(string sql)
		{
			QueryExecutor.Instance.RunSQL(sql, true);
		}

		/// <summary>
		/// Builds "Period/Scenario" names and sorts them ordinally, so the asserts don't depend on
		/// the order the rows arrive in.
		/// </summary>
		private static List<string> Pairs(_CABMDataSet ds)
		{
			List<string> pairs = new List<string>();
			for (ds.MoveFirst(); ds.Read(); ds.MoveNext())
				pairs.Add(ds.GetCollect("PeriodName") + "/" + ds.GetCollect("ScenarioName"));
			pairs.Sort(StringComparer.Ordinal);
			return pairs;
		}

		[Fact]
		public void PeriodScenarioPairsAreAddedUpdatedFromXmlReadAndDeleted()
		{
			// The model's tables must exist before any pair can be stored.
			new cDDLQueries().CreateModelInModelDatabase(300);
			int p = new cPeriodUpdate().AddPeriodDefinition("PsP", "PsP", 0, 1, DateTime.Today, DateTime.Today, "");
			int s1 = new cScenarioUpdate().AddScenarioDefinition("PsS1", "PsS1", 1, 0, "");
			int s2 = new cScenarioUpdate().AddScenarioDefinition("PsS2", "PsS2", 1, 0, "");
			cPeriodScenarioUpdate update = new cPeriodScenarioUpdate();
			// The expected "7/3/2/n1" further down shows where the values land: the fifth argument
			// goes to ViewerAccess (2) and the sixth to CalcStatus (3).
			update.AddPeriodScenario(300, p, s1, 1, 2, 3, "n1");
			update.AddPeriodScenario(300, p, s2, 4, 0, 0, "");
			cPeriodScenario reader = new cPeriodScenario();
			_CABMDataSet ds = reader.GetModelPeriodScenarios(300);
			Assert.Equal(new object[] { s1, s2 }, Column(ds, "ScenarioId").ToArray());
			Assert.Equal(new object[] { 1, 4 }, Column(ds, "DataStatus").ToArray());
			Assert.Equal(new object[] { p, p }, Column(ds, "PeriodId").ToArray());

			// the data status has a column in the shipped property map, 3003 has none
			string xml = "<Props><Prop PropId='" + (int) EProperty.ePSType + "' Value='7'/><Prop PropId='3003' Value='x'/></Props>";
			// The zero numeric arguments overwrite nothing when XML is given. Only the data status
			// moves from 1 to 7, and the unknown property 3003 causes no error.
			update.UpdatePeriodScenario(300, p, s1, 0, 0, 0, xml);
			string row = "SELECT CONCAT(DataStatus, '/', CalcStatus, '/', ViewerAccess, '/', Note) FROM PeriodScenario WHERE ModelId = 300 AND ScenarioId = ?";
			Assert.Equal("7/3/2/n1", qE.RunSQLReturnObject(row, true, new DBParameter("Id", DbType.Int32, s1)));
			// An empty value makes the whole concatenated row read back as DBNull, while s2's row
			// keeps "4/0/0/".
			update.UpdatePeriodScenario(300, p, s1, 0, 0, 0, "<Props><Prop PropId='" + (int) EProperty.ePSType + "' Value=''/></Props>");
			Assert.Equal(DBNull.Value, qE.RunSQLReturnObject(row, true, new DBParameter("Id", DbType.Int32, s1)));
			Assert.Equal("4/0/0/", qE.RunSQLReturnObject(row, true, new DBParameter("Id", DbType.Int32, s2)));

			// Removing one pair leaves the other pair of the same period.
			update.DeletePeriodScenario(300, p, s1);
			Assert.Equal(new object[] { s2 }, Column(reader.GetModelPeriodScenarios(300), "ScenarioId").ToArray());
		}

		[Fact]
		public void ActivePairsAreFoundForEachItemType()
		{
			const int model = 301;
			new cDDLQueries().CreateModelInModelDatabase(model);
			cPeriodUpdate periods = new cPeriodUpdate();
			int p = periods.AddPeriodDefinition("ApP", "ApP", 0, 1, DateTime.Today, DateTime.Today, "");
			int pc = periods.AddPeriodDefinition("ApPc", "ApPc", p, 2, DateTime.Today, DateTime.Today, "");
			int s1 = new cScenarioUpdate().AddScenarioDefinition("ApS1", "ApS1", 1, 0, "");
			int s2 = new cScenarioUpdate().AddScenarioDefinition("ApS2", "ApS2", 1, 0, "");
			cPeriodScenarioUpdate update = new cPeriodScenarioUpdate();
			update.AddPeriodScenario(model, p, s1, 1, 0, 0, "");
			update.AddPeriodScenario(model, pc, s1, 2, 0, 0, "");
			update.AddPeriodScenario(model, pc, s2, 3, 0, 0, "");
			// another model's pair stays out of this model's pairs
			update.AddPeriodScenario(new cModels().AddModel("Other pairs", "", 1), p, s2, 0, 0, 0, "");
			// Each string closes a VALUES tuple. For example, "(53, " + ps1 gives "(53, p, s1)"
			// with the real ids.
			string ps1 = p + ", " + s1 + ")", pcs1 = pc + ", " + s1 + ")", pcs2 = pc + ", " + s2 + ")";
			// attributes 50 > (51 measure, 52 > 53 output), 60 elsewhere; members of dimension 7: 70 > 71 > 72
			Sql("INSERT INTO M301_Attribute (Id, Type, ParentId) VALUES (50, 30, 0), (51, 31, 50), (52, 30, 50), (53, 32, 52), (60, 31, 0)");
			// Attribute 51 maps to pc/s2, 53 to p/s1, and 60, which is outside attribute 50, to
			// pc/s1.
			Sql("INSERT INTO M301_NumericAttribute (Id, PeriodId, ScenarioId) VALUES (51, " + pcs2 + ", (53, " + ps1 + ", (60, " + pcs1);
			Sql("INSERT INTO M301_DimMember (Id, DimensionId, ParentId) VALUES (70, 7, 0), (71, 7, 70), (72, 7, 71)");
			// Adds the dimension-7 column to the member-attribute table so that rows can name a
			// member of that dimension.
			Sql("ALTER TABLE M301_DimMemberAttributes ADD Dim7 int NULL");
			// Driver 90 sits on member 72 with p/s1 and has a second row with no member and pc/s1.
			// Driver 91 sits on member 70 with pc/s2.
			Sql("INSERT INTO M301_DimMemberAttributes (Id, DriverId, Dim7, PeriodId, ScenarioId) VALUES (1, 90, 72, " + ps1 +
				", (2, 91, 70, " + pcs2 + ", (3, 90, NULL, " + pcs1);

			cPeriodScenario reader = new cPeriodScenario();
			Func<EItemType, int, EVerbType, List<string>> active = (type, id, verb) =>
				Pairs(reader.GetActivePeriodScenarioPairs(model, id, (int) type, (int) verb));
			string[] all = { "ApP/ApS1", "ApPc/ApS1", "ApPc/ApS2" };
			// Both rows of driver 90 count, including the one with a NULL member.
			Assert.Equal(new[] { all[0], all[1] }, active(EItemType.eDriver, 90, 0));
			Assert.Equal(new[] { all[2] }, active(EItemType.eDriverMeasure, 51, 0));
			// Node select on 50 reaches 51 directly (pc/s2) and 53 through 52 (p/s1). Attribute 60
			// is not under 50, so its pc/s1 is left out.
			Assert.Equal(new[] { all[0], all[2] }, active(EItemType.eActivity, 50, EVerbType.eNodeSelect));
			Assert.Equal(new[] { all[0] }, active(EItemType.eDimAttributeLeaf, 72, 0));
			Assert.Equal(new[] { all[0] }, active(EItemType.eDimAttributeMember, 72, EVerbType.eLeafSelect));
			// Node select on 70 covers 70 itself (pc/s2) and its descendant 72 (p/s1).
			Assert.Equal(new[] { all[0], all[2] }, active(EItemType.eDimAttributeMember, 70, EVerbType.eNodeSelect));
			// Only rows with a member of dimension 7 count, so the NULL row's pc/s1 drops out.
			Assert.Equal(new[] { all[0], all[2] }, active(EItemType.eDimension, 7, 0));
			// Without a verb only period p itself matches; node select adds its child pc, giving
			// all three pairs.
			Assert.Equal(new[] { all[0] }, active(EItemType.ePeriodScenarioPeriod, p, 0));
			Assert.Equal(all, active(EItemType.ePeriodScenarioPeriod, p, EVerbType.eNodeSelect));
			Assert.Equal(new[] { all[2] }, active(EItemType.ePeriodScenarioScenario, s2, EVerbType.eNodeSelect));
			Assert.Equal(all, active(EItemType.ePeriodScenario, 0, EVerbType.eNodeSelect));
			// With item id 0, node select gives every pair of the model and no verb gives none.
			Assert.Empty(active(EItemType.ePeriodScenario, 0, 0));
		}

		[Fact]
		public void ModulesOfTheModelAreListedInIdOrder()
		{
			// AddModel returns the id that prefixes the model's tables, as in M{id}_ModelModule.
			int m = new cModels().AddModel("Modules", "", 1), other = new cModels().AddModel("Other modules", "", 1);
			// The rows are inserted in descending id order, and the other model's 3030 must not
			// appear in this model's list.
			Sql("INSERT INTO M" + m + "_ModelModule (Id, Name, ModelName) VALUES (3032, 'MmB', 'MmModel'), (3031, 'MmA', 'MmModel')");
			Sql("INSERT INTO M" + other + "_ModelModule (Id, Name, ModelName) VALUES (3030, 'MmC', 'MmOther')");
			_CABMDataSet ds = new cModelModule().GetModules(m);
			Assert.Equal(new object[] { 3031, 3032 }, Column(ds, "Id").ToArray());
			Assert.Equal(new object[] { "MmA", "MmB" }, Column(ds, "Name").ToArray());
			Assert.Equal("MmModel", Column(ds, "ModelName")[0]);
		}
	}
}
