/*
 * Covers model administration end to end. cModels adds, resets and deletes models and their admin
 * records. cDataSource reports connection details that the test compares with environment
 * variables and registry values. cLogInfo writes and reads admin and model logs, cModelSummary
 * counts a seeded model's contents, and cTakeANumber hands out item ids. Results are checked
 * through the components' own readers and through raw SQL on information_schema and the M<id>_
 * tables. The data-source test expects BTDB_ADMIN_DB, BTDB_MODEL_DB and BTDB_HOST to be set and
 * writes and removes keys under HKEY_LOCAL_MACHINE, so it needs rights to do so.
 */
using System;
using System.IO;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.AbcUtil;
using garretra.abcm.Datatier.BTDBInterfaces.bus_TakeANumber;
using garretra.abcm.Datatier.BTDBInterfaces.db_Models;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using Microsoft.Win32;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Models, data source, logs, model summary and id numbers, through the components.</summary>
	public class ModelsTests
	{
		/// <summary>
		/// Shared executor instance from the static Instance property.
		/// </summary>
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// The (int) unboxing succeeds only when the executor returns a boxed int, so this serves
		/// COUNT queries and integer columns; the flag goes straight to RunSQLReturnObject.
		/// </summary>
		private int Count(string sql, bool modelDb)
		{
			return (int) qE.RunSQLReturnObject(sql, modelDb);
		}

		/// <summary>The model's M&lt;id&gt;_ tables, views and procedures.</summary>
		private int ModelObjects(int modelId)
		{
			// The backslash makes the underscore literal in LIKE: for model 4 the pattern 'm4\_%'
			// matches m4_drivers but not m40_drivers.
			string like = "'m" + modelId + "\\_%'";
			return Count("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE " + like, true) +
				Count("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME LIKE " + like, true);
		}

		/// <summary>
		/// Scans from the first row and leaves the cursor where the scan stopped; Id must unbox as
		/// int.
		/// </summary>
		private static bool HasModel(_CABMDataSet ds, int modelId)
		{
			for (ds.MoveFirst(); !ds.adoEOF; ds.MoveNext())
				if ((int) ds.GetCollect("Id") == modelId)
					return true;
			return false;
		}

		[Fact]
		public void AddResetAndDeleteAModel()
		{
			cModels models = new cModels();
			int id = models.AddModel("Models test", "made by the test", 1);
			Assert.True(id > 0);
			Assert.True(HasModel(models.GetModelsByType(1), id));
			// Ordered by id, the seeded drivers start with Evenly Assigned and Percentages.
			_CABMDataSet drivers = qE.RunSQLReturnDS("SELECT Name, ImplementationType FROM M" + id + "_Drivers ORDER BY Id", true);
			Assert.Equal(4, drivers.RecordCount);
			Assert.Equal("Evenly Assigned", drivers.GetCollect("Name"));
			drivers.MoveNext();
			Assert.Equal("Percentages", drivers.GetCollect("Name"));
			// The object count is kept to show that a reset leaves the model's tables and routines
			// in place.
			int objects = ModelObjects(id);
			Assert.True(objects > 0);

			qE.RunSQL("INSERT INTO M" + id + "_AccountCenter (Id, PeriodId, ScenarioId) VALUES (7, 1, 1)", true);
			// The reset empties the item table yet keeps the four drivers and the same number of
			// objects.
			models.ResetModel(id);
			Assert.Equal(0, Count("SELECT COUNT(*) FROM M" + id + "_AccountCenter", true));
			Assert.Equal(4, new cModelSummary().GetNumOfDrivers(id));
			Assert.Equal(objects, ModelObjects(id));

			// Deleting drops every M<id>_ object and the model's entry in the list by type.
			models.DeleteModel(id);
			Assert.Equal(0, ModelObjects(id));
			Assert.False(HasModel(models.GetModelsByType(1), id));

			// AddModelInAdmin registers a model of type 2 without creating any M<id>_ objects;
			// DeleteModelInAdmin removes that registration.
			int processModel = models.AddModelInAdmin(2, "Process model", "", 1);
			Assert.True(HasModel(models.GetModelsByType(2), processModel));
			Assert.Equal(0, ModelObjects(processModel));
			models.DeleteModelInAdmin(processModel);
			Assert.False(HasModel(models.GetModelsByType(2), processModel));
		}

		[Fact]
		public void ReadsAndUpdatesModelInfo()
		{
			cModels models = new cModels();
			int id = models.AddModelInAdmin(1, "Info", "old", 1);
			// the model's workspace object, which the workspace makes for it
			qE.RunSQL("INSERT INTO WksModels (DefaultModelId, Type, Name, Description) VALUES (?, 1, 'Info', 'old')", true,
				new DBParameter("DefaultModelId", System.Data.DbType.Int32, id));

			models.UpdateModelInfo(id, "Renamed", "new", "<ModelOptions/>");
			// The row read back carries the DefaultModelId inserted above and the name,
			// description and options from UpdateModelInfo, not the 'Info' and 'old' inserted.
			_CABMDataSet info = models.GetModelInfo(id);
			Assert.Equal(1, info.RecordCount);
			Assert.Equal(id, (int) info.GetCollect("DefaultModelId"));
			Assert.Equal("Renamed", info.GetCollect("Name"));
			Assert.Equal("new", info.GetCollect("Description"));
			Assert.Equal("<ModelOptions/>", info.GetCollect("Options"));

			// GetModels returns a 2-D array whose second dimension runs over models: index 0 holds
			// the id and index 2 the name.
			object[,] rows = (object[,]) models.GetModels();
			bool listed = false;
			for (int r = 0; r < rows.GetLength(1); r++)
				listed |= (int) rows[0, r] == id && (string) rows[2, r] == "Renamed";
			Assert.True(listed);

			// The second call overwrites the first, and the int 4 converts to a double; the value
			// read must be a boxed double to equal 4.0.
			models.UpdateDefaultQuantity(id, 2.5);
			models.UpdateDefaultQuantity(id, 4);
			Assert.Equal(4.0, qE.RunSQLReturnObject("SELECT DefaultoutputQty FROM ModelIndicator WHERE ModelId = " + id, true));
		}

		[Fact]
		public void DataSourceDescribesTheDatabasesAndTheMachine()
		{
			string adminDb = Environment.GetEnvironmentVariable("BTDB_ADMIN_DB");
			string modelDb = Environment.GetEnvironmentVariable("BTDB_MODEL_DB");
			cDataSource ds = new cDataSource();
			// The model connection string must contain the model database name, and the default
			// model connection string is the same string.
			Assert.Contains(modelDb, ds.GetModelConnStr());
			Assert.Equal(ds.GetModelConnStr(), ds.GetDefaultModelConnStr());
			Assert.Contains(adminDb, ds.GetOLEDBAdminConnStr());
			Assert.Contains(modelDb, ds.GetOLEDBModelConnStr());
			Assert.Equal(adminDb, ds.GetAdminDatabaseName());
			Assert.Equal(1, ds.GetDefaultModelDatabase());
			Assert.Equal(modelDb, ds.GetDefaultModelDbName());
			Assert.Equal("6.3.1.0", ds.GetDefaultModelDatabaseVersion().GetCollect("Version"));
			Assert.Equal("6.3.1.0", ds.GetAdminDatabaseVersion().GetCollect("Version"));
			int id = new cModels().AddModelInAdmin(1, "Where", "", 1);
			Assert.Equal(modelDb, ds.GetModelDatabaseInfo(id).GetCollect("Name"));
			Assert.Equal("SQLServer", ds.GetDbName(ds.GetDbType()));
			Assert.Equal(Environment.GetEnvironmentVariable("BTDB_HOST"), ds.GetServerName());
			Assert.Contains("MariaDB", ds.GetServerInfo());

			// Both keys are created before the reads and removed after them.
			using (RegistryKey abm = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARRETRA Institute Inc.\Activity-Based Management\Server"))
				abm.SetValue("InstallPath", @"C:\ABM");
			using (RegistryKey oracle = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Oracle"))
				oracle.SetValue("ORACLE_HOME", @"C:\oracle");
			// InstallPath is stored without a trailing backslash and comes back with one;
			// ORACLE_HOME comes back as stored.
			Assert.Equal(@"C:\ABM\", ds.GetABMInstallPath());
			Assert.Equal(@"C:\oracle", ds.GetOracleHome());
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GARRETRA Institute Inc.");
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Oracle");
			Assert.EndsWith("\\", ds.GetCurrentPath());
			// GetTempFileName must return the path of a file that already exists.
			Assert.True(File.Exists(ds.GetTempFileName()));
		}

		[Fact]
		public void WritesReadsAndDeletesLogs()
		{
			cLogInfo log = new cLogInfo();
			// A fresh GUID as the operation id keeps rows from earlier runs from matching the text
			// lookups.
			string op = Guid.NewGuid().ToString();
			log.WriteAdminLog("admin-logger", 1, op, 2, "<Log><Step>import</Step></Log>");
			Assert.Contains("<LOG_ENTRY UserName=\"admin-logger\" EntryType=\"1\"", log.GetLogInfoFromAdminDB("admin-logger"));
			Assert.Equal("<Log><Step>import</Step></Log>", log.GetAdminLogText(op));

			// The model log is written for model id 100, which the test does not create; the entry
			// carries both the entry type 3 and the operation type 4.
			log.WriteModelLog(100, "model-logger", 3, op, 4, "<Log><Step>calc</Step></Log>");
			string entries = log.GetLogInfoFromModelDB(100, "model-logger");
			Assert.Contains("<LOG_ENTRY UserName=\"model-logger\" ModelId=\"100\" EntryType=\"3\"", entries);
			Assert.Contains("OperationId=\"" + op + "\" OperationType=\"4\"", entries);
			Assert.Equal("<Log><Step>calc</Step></Log>", log.GetModelLogText(100, op));
			Assert.True(log.DeleteModelLogByOperationId(op));
			// With model 100's entries deleted, the reader returns a fixed message instead of XML.
			Assert.Equal("No Records Found for this condition!", log.GetLogInfoFromModelDB(100, ""));
		}

		[Fact]
		public void SummarizesAModel()
		{
			int id = new cModels().AddModel("Summary", "", 1);
			cDDLQueries ddl = new cDDLQueries();
			// Both analyze calls must return true on the new, still empty model.
			Assert.True(ddl.AnalyzeTablesAfterImport(id) && ddl.AnalyzeTablesAfterCalc(id));
			cPeriodUpdate periods = new cPeriodUpdate();
			int p1 = periods.AddPeriodDefinition("SumP1", "SumP1", 0, 1, DateTime.Today, DateTime.Today, "");
			int p2 = periods.AddPeriodDefinition("SumP2", "SumP2", 0, 1, DateTime.Today, DateTime.Today, "");
			int s1 = new cScenarioUpdate().AddScenarioDefinition("SumS1", "SumS1", 1, 0, "");
			int s2 = new cScenarioUpdate().AddScenarioDefinition("SumS2", "SumS2", 1, 0, "");
			cPeriodScenarioUpdate pairs = new cPeriodScenarioUpdate();
			pairs.AddPeriodScenario(id, p1, s1, 0, 0, 0, "");
			pairs.AddPeriodScenario(id, p2, s1, 0, 0, 0, "");
			pairs.AddPeriodScenario(id, p2, s2, 0, 0, 0, "");
			// items of module 0 on member 10 of dimension 1: accounts 20, 21 (and 20 in p2), balance adjustment 22,
			// centers 23, 25, external unit 24
			new cDimensionUpdate().AddDimension(id, 1, "Region", "R", 0, "");
			new cDimMemberUpdate().AddDimMember(id, 10, 1, 0, "Europe", "EU", 1);
			// Each item gets name and reference "I" plus its id, scenario s1, module 0 and member
			// 10 of dimension 1; only the type and period vary.
			Action<int, int, int> add = (item, type, period) => new cAccountCenterUpdate().AddAccount(id, item, "I" + item, "I" + item,
				period, s1, 0, new[] { 1 }, new[] { 10 }, type);
			// Item 20 is added again in p2, so it exists in two periods.
			add(20, 1, p1); add(21, 1, p1); add(22, 2, p1); add(23, 3, p1); add(24, 4, p1); add(25, 3, p1); add(20, 1, p2);
			cCostElementUpdate costs = new cCostElementUpdate();
			costs.AddEnteredCostElement(id, 30, p1, s1, "Rent", "RENT", 0, 20, 100.0);
			costs.AddEnteredCostElement(id, 31, p1, s1, "Power", "PWR", 0, 21, 50.0);
			costs.AddEnteredCostElement(id, 32, p2, s1, "Rent", "RENT", 0, 20, 7.0);
			// the calculation records the cycles it finds
			qE.RunSQL("INSERT INTO M" + id + "_ReCycle (PeriodId, ScenarioId) VALUES (" + p1 + ", " + s1 + ")", true);

			cModelSummary summary = new cModelSummary();
			Assert.Equal(2, summary.GetNumOfAccounts(id, 0, p1, s1, false));
			// Passing true also counts the balance adjustment 22 (type 2), giving 3.
			Assert.Equal(3, summary.GetNumOfAccounts(id, 0, p1, s1, true));
			Assert.Equal(2, summary.GetNumOfCenters(id, 0, p1, s1));
			Assert.Equal(1, summary.GetNumOfExternalUnits(id, p1, s1));
			// with no filter the type still counts
			Assert.Equal(3, summary.GetNumOfAccounts(id, -1, -1, -1, false));
			Assert.Equal(2, summary.GetNumOfCenters(id, -1, -1, -1));
			Assert.Equal(1, summary.GetNumOfExternalUnits(id, -1, -1));
			Assert.Equal(2, summary.GetNumOfCostElements(id, p1, s1, (int) EItemType.epDirect));
			Assert.Equal(1, summary.GetNumOfCycles(id, p1, s1));
			Assert.Equal(4, summary.GetNumOfDrivers(id));
			// Periods and scenarios are counted over the model's pairs: p1 and p2, s1 and s2.
			Assert.Equal(2, summary.GetNumOfPeriods(id));
			Assert.Equal(2, summary.GetNumOfScenarios(id));
			// the total cost sums the accounts' primary costs
			Assert.Equal(150.0, summary.GetTotalCost(id, 0, p1, s1));
			Assert.Equal(157.0, summary.GetTotalCost(id, -1, -1, -1));
			Assert.Equal(-1.0, summary.GetTotalCost(id, 0, p1, s2));

			// The report table shows the same primary cost: account 20 in p1 has its 100.
			new cModels().GenerateReportTables(id);
			Assert.Equal(100.0, qE.RunSQLReturnObject("SELECT TotalCost FROM M" + id + "_RptCost WHERE Id = 20 AND PeriodId = " + p1, true));
		}

		// the numbers follow the model's default drivers 1-4: an item can take the first
		[Fact]
		public void TakesSuccessiveNumbersBatchByBatch()
		{
			int id = new cModels().AddModel("Numbers", "", 1);
			cTakeANumber numbers = new cTakeANumber();
			int first = numbers.GetANumber(id, "ItemId");
			new cDriverUpdate().AddDriver(id, first, 0, "Hours", "", 0, 0);
			// Worked: the first call stores first + 999 as NextNumber, so one write covers 1000
			// numbers; the 1000 calls below return first + 1 to first + 1000, and the stored value
			// ends one batch further on at first + 1999.
			Assert.Equal(first + 999, Count("SELECT NextNumber FROM M" + id + "_Properties WHERE PropertyGroupName = 'ItemId'", true));
			for (int n = 1; n <= 1000; n++)
				Assert.Equal(first + n, numbers.GetANumber(id, ""));
			Assert.Equal(first + 1999, Count("SELECT NextNumber FROM M" + id + "_Properties WHERE PropertyGroupName = 'ItemId'", true));
		}
	}
}
