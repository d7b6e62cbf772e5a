using System;
using System.Collections.Generic;
using System.Xml;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.DAL;
using ABCTYPESLib;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Drivers and driver centers (cDriver, cDriverUpdate) and their effects on accounts and assignments; models 500..509.</summary>
	public class DriversTests
	{
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		private void NewModel(int id)
		{
			new cDDLQueries().CreateModelInModelDatabase(id);
		}

		private object Value(string sql)
		{
			return qE.RunSQLReturnObject(sql, true);
		}

		// each row's columns joined by ':' (NULL empty), rows in the query's order
		private List<string> Rows(string sql)
		{
			List<string> rows = new List<string>();
			for (_CABMDataSet ds = qE.RunSQLReturnDS(sql, true); !ds.adoEOF; ds.MoveNext())
			{
				string[] fields = new string[ds.fieldCount];
				for (int i = 0; i < fields.Length; i++)
					fields[i] = Convert.ToString(ds.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
				rows.Add(string.Join(":", fields));
			}
			return rows;
		}

		[Fact]
		public void AddsDriversWithTheirDefaultsFieldValuesAndAllColumns()
		{
			NewModel(500);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver(500, 1, 0, "Hours", "worked hours", 0, 0);
			upd.AddDriver2(500, 2, 0, "Moves", new cFieldValue[] {
				new cFieldValue { Id = (int) EProperty.DRIVERSIMPLEMENTATIONTYPE, Value = 2 },
				new cFieldValue { Id = (int) EProperty.DRIVERSQUANTITYTYPE, Value = 1 },
				new cFieldValue { Id = (int) EProperty.DFRMLAFORMULA, Value = "a+b" },
				new cFieldValue { Id = (int) EProperty.DRIVERSUSEVARIABLEQUANTITIES, Value = 1 },
				new cFieldValue { Id = (int) EProperty.DRIVERSDESCRIPTION, Value = null } });
			upd.AddDriver3(500, 3, 0, "Orders", "d", 4, 2, "f", 0, 1, 1, 2, 5, 1, 0, 1);

			Assert.Equal(new[] {
				"1:Hours:0:worked hours:1:3::0:0:0:0::0:0:0",
				"2:Moves:0::2:1:a+b:1:1:0:0:1:0:0:0",
				"3:Orders:0:d:4:2:f:0:1:1:2:5:1:0:1" },
				Rows("SELECT Id, Name, ParentId, Description, ImplementationType, QuantityType, Formula, UseFixedQuantities, " +
					"UseVariableQuantities, UseWeightedQuantities, IdleFlowMethod, SequenceNo, FixedDQOverride, VariableDQOverride, " +
					"UserEnteredCostAllocation FROM M500_Drivers ORDER BY Id"));
		}

		[Fact]
		public void ReadsTheDriverTreeTheDriverListAndTheMetadata()
		{
			NewModel(501);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriverCenter(501, 10, 5, 0, "Labor");
			upd.AddDriver3(501, 11, 10, "Hours", "worked", 1, 1, "", 1, 0, 0, 0, 1, 0, 0, 0);
			upd.AddDriver(501, 1, 0, "Evenly Assigned", "", 2, 3);
			upd.AddDriver(501, 2, 0, "Percentages", "", 3, 3);

			cDriver rd = new cDriver();
			_CABMDataSet root = rd.GetRoot(501);
			Assert.Equal(new[] { "Evenly Assigned", "Labor", "Percentages" }, Names(root, "Name"));
			Assert.Equal(3, (int) root.GetCollect("DriverQuantityType"));
			_CABMDataSet children = rd.GetChildren(501, 10, 0);
			Assert.Equal(new[] { "Hours" }, Names(children, "Name"));
			Assert.Equal("worked", children.GetCollect("Description"));

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(rd.GetDrivers(501));
			XmlElement hours = (XmlElement) doc.SelectSingleNode("/Drivers/DriverDef[@DriverName='Hours']");
			Assert.Equal("11:10:7:1:1", hours.GetAttribute("ItemId") + ":" + hours.GetAttribute("ParentId") + ":" +
				hours.GetAttribute("TypeId") + ":" + hours.GetAttribute("DriverType") + ":" + hours.GetAttribute("UniqueDriverQuantities"));
			XmlElement labor = (XmlElement) doc.SelectSingleNode("/Drivers/DriverDef[@DriverName='Labor']");
			Assert.Equal("5:0", labor.GetAttribute("TypeId") + ":" + labor.GetAttribute("DriverType"));
			Assert.Equal(5, doc.DocumentElement.ChildNodes.Count);

			Assert.Equal(new[] { "Hours", "Labor" }, Names(rd.GetDriverImplTypeMetaData(501, 0), "Name"));
			Assert.Equal(4, rd.GetDriverQuantityTypeMetaData(501, 0).RecordCount);
		}

		private static string[] Names(_CABMDataSet ds, string column)
		{
			List<string> names = new List<string>();
			for (ds.MoveFirst(); !ds.adoEOF; ds.MoveNext())
				names.Add((string) ds.GetCollect(column));
			ds.MoveFirst();
			return names.ToArray();
		}

		// accounts 10 (module 0) and 11 (module 1) use driver 100, account 12 (module 0) driver 200; each sends
		// one assignment (20, 21, 22) to account 30 in period/scenario 1/1
		private void AccountsAndAssignments(int model)
		{
			string m = "M" + model + "_";
			qE.RunSQL("INSERT INTO " + m + "AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId) VALUES " +
				"(10, 1, 1, 0, 100), (11, 1, 1, 1, 100), (12, 1, 1, 0, 200), (30, 1, 1, 2, NULL)", true);
			qE.RunSQL("INSERT INTO " + m + "CostElement (Id, PeriodId, ScenarioId, SourceId, DestinationId, FixedQuantity, " +
				"VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated) VALUES " +
				"(20, 1, 1, 10, 30, 5, 3, 2, 9, 9), (21, 1, 1, 11, 30, 4, NULL, NULL, 4, 4), (22, 1, 1, 12, 30, 7, NULL, NULL, 7, 7)", true);
		}

		[Fact]
		public void UpdateDriverResetsTheQuantitiesOfTheAssignmentsOfItsAccounts()
		{
			NewModel(502);
			qE.RunSQL("REPLACE INTO PropertyColumnMap (Id, ColumnName, DataType) VALUES (23, 'ImplementationType', 1)", true);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(502, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 1, 0, 0, 1, 0, 0, 0);
			upd.AddDriver3(502, 200, 0, "Moves", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 2, 0, 0, 0);
			AccountsAndAssignments(502);

			// to a constant driver: a unique driver's flows get quantity 1
			string xml = "<Props><Prop PropId=\"23\" Value=\"" + (int) EDriverType.ConstantDriver + "\"/></Props>";
			upd.UpdateDriver(502, 100, 0, 0, ref xml);

			Assert.Equal((int) EDriverType.ConstantDriver, (int) Value("SELECT ImplementationType FROM M502_Drivers WHERE Id = 100"));
			Assert.Equal(new[] { "20:1:3::1:1", "21:1:::1:1", "22:7:::7:7" },
				Rows("SELECT Id, FixedQuantity, VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated FROM M502_CostElement ORDER BY Id"));
			Assert.Equal(new[] { "10:100", "11:100", "12:200", "30:" }, Rows("SELECT Id, DriverId FROM M502_AccountCenter ORDER BY Id"));
		}

		[Fact]
		public void UpdateToABillOfCostsDriverWithUserEnteredAllocationRetypesAndClearsTheFlows()
		{
			NewModel(506);
			qE.RunSQL("REPLACE INTO PropertyColumnMap (Id, ColumnName, DataType) VALUES (23, 'ImplementationType', 1), " +
				"(32, 'UserEnteredCostAllocation', 1)", true);
			qE.RunSQL("INSERT INTO PeriodScenario (ModelId, PeriodId, ScenarioId) VALUES (506, 1, 1)", true);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(506, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.eDQTVariable, "", 1, 0, 0, 0, 1, 0, 0, 0);
			// account 10 uses the driver; 12 sends it cost (22) and sends to 30 (23); 10 sends to 30 (20)
			qE.RunSQL("INSERT INTO M506_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId, AllocatedCost, AllocatedCostIn) VALUES " +
				"(10, 1, 1, 0, 100, 50, 60), (12, 1, 1, 0, 200, 35, 70), (30, 1, 1, 2, NULL, NULL, NULL)", true);
			qE.RunSQL("INSERT INTO M506_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, AllocatedCost) VALUES " +
				"(20, 1, 1, 5, 10, 30, 45), (22, 1, 1, 5, 12, 10, 40), (23, 1, 1, 5, 12, 30, 30)", true);

			string xml = "<Props><Prop PropId=\"23\" Value=\"" + (int) EDriverType.CALC_DRIVER + "\"/><Prop PropId=\"32\" Value=\"1\"/></Props>";
			upd.UpdateDriver(506, 100, 0, 0, ref xml);

			Assert.Equal("4:1", Rows("SELECT ImplementationType, UserEnteredCostAllocation FROM M506_Drivers")[0]);
			// the driver's own flows become bill-of-costs flows; the flows it receives lose their allocated cost
			Assert.Equal(new[] { "20:11:45", "22:5:0", "23:5:30" }, Rows("SELECT Id, Type, AllocatedCost FROM M506_CostElement ORDER BY Id"));
			Assert.Equal(new[] { "10:0:60", "12:35:0", "30::" }, Rows("SELECT Id, AllocatedCost, AllocatedCostIn FROM M506_AccountCenter ORDER BY Id"));
		}

		[Fact]
		public void DeleteDriverGivesItsAccountsTheDefaultDriverOfTheirModule()
		{
			// an id above the others, so that the Model row it inserts leaves the next AddModel id free
			NewModel(5030);
			qE.RunSQL("INSERT INTO Model (Id, Name, Options) VALUES (5030, 'drivers', ?)", false, new DBParameter("Options", System.Data.DbType.String,
				"<ModelOptions><Modules><Module Id=\"0\" DefDriverId=\"200\"/><Module Id=\"1\" DefDriverId=\"0\"/></Modules></ModelOptions>"));
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(5030, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 1, 0, 0, 1, 0, 0, 0);
			upd.AddDriver3(5030, 200, 0, "Moves", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Shared, "", 1, 0, 0, 0, 2, 0, 0, 0);
			AccountsAndAssignments(5030);

			upd.DeleteDriver(5030, 100);

			Assert.Equal(new[] { "200" }, Rows("SELECT Id FROM M5030_Drivers"));
			// module 0 takes its default driver, module 1 has none
			Assert.Equal(new[] { "10:200", "11:", "12:200", "30:" }, Rows("SELECT Id, DriverId FROM M5030_AccountCenter ORDER BY Id"));
			// a shared driver's flows take the quantities its other flows to the same account have
			Assert.Equal(new[] { "20:7:::7:7", "22:7:::7:7" },
				Rows("SELECT Id, FixedQuantity, VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated FROM M5030_CostElement " +
					"WHERE Id IN (20, 22) ORDER BY Id"));
		}

		[Fact]
		public void AddsUpdatesAndDeletesDriverCenters()
		{
			NewModel(504);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriverCenter(504, 10, 5, 0, "Labor");
			upd.AddDriverCenter(504, 11, 5, 0, "Machines");
			upd.UpdateDriverCenter(504, 10, 6, 11, "People");
			Assert.Equal(new[] { "10:People:6:11", "11:Machines:5:0" }, Rows("SELECT Id, Name, Type, ParentId FROM M504_Drivers ORDER BY Id"));
			upd.DeleteDriverCenter(504, 10);
			Assert.Equal(new[] { "11" }, Rows("SELECT Id FROM M504_Drivers"));
		}

		[Fact]
		public void FindsDriversByNameAndTellsWhetherAccountsUseThem()
		{
			NewModel(505);
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver(505, 100, 0, "Hours", "", 2, 1);
			upd.AddDriver(505, 101, 0, "Moves", "", 0, 0);
			qE.RunSQL("INSERT INTO M505_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId) VALUES (1, 1, 1, 0, 100)", true);

			int implType = -5, qtyType = -5;
			Assert.Equal(100, upd.FindExistingIdByName(505, (int) EItemType.Driver, "HOURS", ref implType, ref qtyType));
			Assert.Equal("2:1", implType + ":" + qtyType);
			Assert.Equal(0, upd.FindExistingIdByName(505, (int) EItemType.Driver, "Labor", ref implType, ref qtyType));
			Assert.Equal("0:-1", implType + ":" + qtyType);

			Assert.True(upd.IsDriverUsed(505, 100));
			Assert.False(upd.IsDriverUsed(505, 101));
		}
	}
}
