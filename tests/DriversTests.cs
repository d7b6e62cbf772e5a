/*
 * Tests the driver writer and reader against fresh models. Each test calls NewModel, adds its
 * drivers, seeds accounts (M_AccountCenter) and assignments (M_CostElement) by raw SQL, runs the
 * writer call under test, then compares whole rows. Sql and Rows turn the M_ prefix into the
 * model's own. Rows also flattens each row to a colon-joined string, so an expected table is a
 * string array with NULLs as empty fields. Queries filter on Id > 4 or name their rows so that the
 * model's default drivers stay out of the comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_Models;
using garretra.abcm.Datatier.DAL;
using ABCTYPESLib;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>
	/// Drivers and driver centers (cDriver, cDriverUpdate) and their effects on accounts and assignments, each test on
	/// a model that cModels.AddModel makes with its default drivers 1-4; the tests' own drivers take higher ids.
	/// </summary>
	public class DriversTests
	{
		/// <summary>
		/// Shared executor instance from the static Instance property; the tests use it only
		/// through Sql and Rows.
		/// </summary>
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		private static int NewModel()
		{
			// Each call creates a separate model and returns its id, so tests never see each
			// other's rows.
			return new cModels().AddModel("Drivers", "", 1);
		}

		private void Sql(int model, string sql)
		{
			// Every occurrence of "M_" is rewritten, not just table names, so statements passed
			// here use that sequence for tables only.
			qE.RunSQL(sql.Replace("M_", "M" + model + "_"), true);
		}

		// each row's columns joined by ':' (NULL empty), rows in the query's order; the model's tables are written M_...
		private List<string> Rows(int model, string sql)
		{
			List<string> rows = new List<string>();
			// The loop starts from the dataset's current row, which for a fresh query is the
			// first, and stops at adoEOF.
			for (_CABMDataSet ds = qE.RunSQLReturnDS(sql.Replace("M_", "M" + model + "_"), true); !ds.adoEOF; ds.MoveNext())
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
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			// Zero implementation and quantity types are stored as 1 and 3, and SequenceNo stays
			// NULL, as the first expected row shows.
			upd.AddDriver(m, 11, 0, "Hours", "worked hours", 0, 0);
			// Fields the array leaves out take the values in the second expected row, such as
			// UseFixedQuantities 1 and SequenceNo 1, and the null description reads back empty.
			upd.AddDriver2(m, 12, 0, "Moves", new cFieldValue[] {
				new cFieldValue { Id = (int) EProperty.DRIVERSIMPLEMENTATIONTYPE, Value = 2 },
				new cFieldValue { Id = (int) EProperty.DRIVERSQUANTITYTYPE, Value = 1 },
				new cFieldValue { Id = (int) EProperty.DFRMLAFORMULA, Value = "a+b" },
				new cFieldValue { Id = (int) EProperty.DRIVERSUSEVARIABLEQUANTITIES, Value = 1 },
				new cFieldValue { Id = (int) EProperty.DRIVERSDESCRIPTION, Value = null } });
			// The twelve arguments after the name land one for one in the selected columns from
			// Description to UserEnteredCostAllocation, which the third expected row repeats.
			upd.AddDriver3(m, 13, 0, "Orders", "d", 4, 2, "f", 0, 1, 1, 2, 5, 1, 0, 1);

			Assert.Equal(new[] {
				"11:Hours:0:worked hours:1:3::0:0:0:0::0:0:0",
				"12:Moves:0::2:1:a+b:1:1:0:0:1:0:0:0",
				"13:Orders:0:d:4:2:f:0:1:1:2:5:1:0:1" },
				Rows(m, "SELECT Id, Name, ParentId, Description, ImplementationType, QuantityType, Formula, UseFixedQuantities, " +
					"UseVariableQuantities, UseWeightedQuantities, IdleFlowMethod, SequenceNo, FixedDQOverride, VariableDQOverride, " +
					"UserEnteredCostAllocation FROM M_Drivers WHERE Id > 4 ORDER BY Id"));
		}

		[Fact]
		public void ReadsTheDriverTreeTheDriverListAndTheMetadata()
		{
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			// Arguments are id, type, parent and name: 10 is a root center of type 5, and driver
			// 11 is added under it.
			upd.AddDriverCenter(m, 10, 5, 0, "Labor");
			upd.AddDriver3(m, 11, 10, "Hours", "worked", 1, 1, "", 1, 0, 0, 0, 1, 0, 0, 0);

			// the default drivers are at the root beside the center
			cDriver rd = new cDriver();
			_CABMDataSet root = rd.GetRoot(m);
			Assert.Equal(new[] { "Bill of Costs", "Evenly Assigned", "Labor", "Percentages", "Sales Volume" }, Names(root, "Name"));
			// Names rewinds, so this reads the first row, Bill of Costs.
			Assert.Equal((int) EQuantityType.eTransacional, (int) root.GetCollect("DriverQuantityType"));
			_CABMDataSet children = rd.GetChildren(m, 10, 0);
			Assert.Equal(new[] { "Hours" }, Names(children, "Name"));
			Assert.Equal("worked", children.GetCollect("Description"));

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(rd.GetDrivers(m));
			XmlElement hours = (XmlElement) doc.SelectSingleNode("/Drivers/DriverDef[@DriverName='Hours']");
			// ItemId and ParentId are the driver's id and its center, and DriverType is the
			// implementation type 1 passed for Hours; a center's DriverType is 0 and its TypeId
			// its type 5.
			Assert.Equal("11:10:7:1:1", hours.GetAttribute("ItemId") + ":" + hours.GetAttribute("ParentId") + ":" +
				hours.GetAttribute("TypeId") + ":" + hours.GetAttribute("DriverType") + ":" + hours.GetAttribute("UniqueDriverQuantities"));
			XmlElement labor = (XmlElement) doc.SelectSingleNode("/Drivers/DriverDef[@DriverName='Labor']");
			Assert.Equal("5:0", labor.GetAttribute("TypeId") + ":" + labor.GetAttribute("DriverType"));
			// the "DRIVERS" node, then every driver: the four default drivers, Labor and Hours
			Assert.Equal(7, doc.DocumentElement.ChildNodes.Count);

			// The metadata list leaves out the default drivers Evenly Assigned and Percentages but
			// includes the center Labor.
			Assert.Equal(new[] { "Bill of Costs", "Hours", "Labor", "Sales Volume" }, Names(rd.GetDriverImplTypeMetaData(m, 0), "Name"));
			Assert.Equal(6, rd.GetDriverQuantityTypeMetaData(m, 0).RecordCount);
		}

		/// <summary>
		/// Reads one column from the first row to the end and rewinds afterwards; the string cast
		/// means the column must hold strings, and a NULL value would fail it.
		/// </summary>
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
			Sql(model, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId) VALUES " +
				"(10, 1, 1, 0, 100), (11, 1, 1, 1, 100), (12, 1, 1, 0, 200), (30, 1, 1, 2, NULL)");
			// Flow 20 carries every quantity (fixed 5, variable 3, weight 2, basic and calculated
			// 9), 21 and 22 only fixed, basic and calculated values; account 30 has no driver and
			// only receives.
			Sql(model, "INSERT INTO M_CostElement (Id, PeriodId, ScenarioId, SourceId, DestinationId, FixedQuantity, " +
				"VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated) VALUES " +
				"(20, 1, 1, 10, 30, 5, 3, 2, 9, 9), (21, 1, 1, 11, 30, 4, NULL, NULL, 4, 4), (22, 1, 1, 12, 30, 7, NULL, NULL, 7, 7)");
		}

		[Fact]
		public void UpdateDriverResetsTheQuantitiesOfTheAssignmentsOfItsAccounts()
		{
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			// Driver 100 uses fixed and variable quantities, 200 fixed only; both are
			// unique-quantity activity drivers.
			upd.AddDriver3(m, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 1, 0, 0, 1, 0, 0, 0);
			upd.AddDriver3(m, 200, 0, "Moves", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 2, 0, 0, 0);
			AccountsAndAssignments(m);

			// to a constant driver, described anew: a unique driver's flows get quantity 1
			string xml = "<Props><Prop PropId=\"" + (int) EProperty.DRIVERSIMPLEMENTATIONTYPE + "\" Value=\"" + (int) EDriverType.ConstantDriver +
				"\"/><Prop PropId=\"" + (int) EProperty.DRIVERSDESCRIPTION + "\" Value=\"per unit\"/></Props>";
			upd.UpdateDriver(m, 100, 0, 0, ref xml);

			Assert.Equal(new[] { (int) EDriverType.ConstantDriver + ":per unit" }, Rows(m, "SELECT ImplementationType, Description FROM M_Drivers WHERE Id = 100"));
			// Flows 20 and 21 leave accounts 10 and 11 on driver 100: fixed, basic and calculated
			// quantities become 1 and FixedWeight is cleared, while 20's variable quantity 3
			// stays; 22, from driver 200's account 12, keeps its 7s.
			Assert.Equal(new[] { "20:1:3::1:1", "21:1:::1:1", "22:7:::7:7" },
				Rows(m, "SELECT Id, FixedQuantity, VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated FROM M_CostElement ORDER BY Id"));
			// The driver change leaves every account on its driver.
			Assert.Equal(new[] { "10:100", "11:100", "12:200", "30:" }, Rows(m, "SELECT Id, DriverId FROM M_AccountCenter ORDER BY Id"));
		}

		[Fact]
		public void UpdateToABillOfCostsDriverWithUserEnteredAllocationRetypesAndClearsTheFlows()
		{
			int m = NewModel();
			new cPeriodScenarioUpdate().AddPeriodScenario(m, 1, 1, 0, 0, 0, "");
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(m, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.eDQTVariable, "", 1, 0, 0, 0, 1, 0, 0, 0);
			// account 10 uses the driver; 12 sends it cost (22) and sends to 30 (23); 10 sends to 30 (20, 21)
			Sql(m, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId, AllocatedCost, AllocatedCostIn) VALUES " +
				"(10, 1, 1, 0, 100, 50, 60), (12, 1, 1, 0, 200, 35, 70), (30, 1, 1, 2, NULL, NULL, NULL)");
			Sql(m, "INSERT INTO M_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, AllocatedCost) VALUES " +
				"(20, 1, 1, 5, 10, 30, 45), (21, 1, 1, 5, 10, 30, 5), (22, 1, 1, 5, 12, 10, 40), (23, 1, 1, 5, 12, 30, 30)");

			string xml = "<Props><Prop PropId=\"" + (int) EProperty.DRIVERSIMPLEMENTATIONTYPE + "\" Value=\"" + (int) EDriverType.CALC_DRIVER +
				"\"/><Prop PropId=\"" + (int) EProperty.DRIVERSUSERENTEREDCOSTALLOCATION + "\" Value=\"1\"/></Props>";
			upd.UpdateDriver(m, 100, 0, 0, ref xml);

			// The stored implementation type reads 4, with the user-entered flag 1.
			Assert.Equal(new[] { "4:1" }, Rows(m, "SELECT ImplementationType, UserEnteredCostAllocation FROM M_Drivers WHERE Id = 100"));
			// the driver's own flows become bill-of-costs flows; the flows it receives lose their allocated cost
			Assert.Equal(new[] { "20:11:45", "21:11:5", "22:5:0", "23:5:30" }, Rows(m, "SELECT Id, Type, AllocatedCost FROM M_CostElement ORDER BY Id"));
			// Account 10's AllocatedCost drops from 50 to 0 but AllocatedCostIn 60 stays; sender
			// 12 keeps AllocatedCost 35 while its AllocatedCostIn 70 goes to 0; account 30 keeps
			// its NULLs.
			Assert.Equal(new[] { "10:0:60", "12:35:0", "30::" }, Rows(m, "SELECT Id, AllocatedCost, AllocatedCostIn FROM M_AccountCenter ORDER BY Id"));
		}

		[Fact]
		public void UpdateSwitchingTheUserEnteredAllocationOffTakesTheCostsOutOfTheAccountsAndTheirAncestors()
		{
			int m = NewModel();
			new cPeriodScenarioUpdate().AddPeriodScenario(m, 1, 1, 0, 0, 0, "");
			cDriverUpdate upd = new cDriverUpdate();
			// The driver starts as a bill-of-costs driver with user-entered allocation on (last
			// argument 1).
			upd.AddDriver3(m, 100, 0, "Hours", "", (int) EDriverType.CALC_DRIVER, (int) EDriverQuantityType.eDQTVariable, "", 1, 0, 0, 0, 1, 0, 0, 1);
			// account 10 uses the driver, 10 and 12 are below 40 and 41 in view 60; 12 sends 10 cost (22), 13 a flow with none (24)
			new cDimViewUpdate().AddDimView(m, 60, "Centers", 0, true);
			// View 60 (module 0) gets the chain 41 > 40 > 10, with 12 also under 40; the terminal
			// member is 0 for all four entries.
			new cDimViewHierarchyUpdate().AddHierarchyEntry(m, 60, 41, 0, 0, "41", "Top");
			new cDimViewHierarchyUpdate().AddHierarchyEntry(m, 60, 40, 41, 0, "40", "Middle");
			new cDimViewHierarchyUpdate().AddHierarchyEntry(m, 60, 10, 40, 0, "10", "Bottom");
			new cDimViewHierarchyUpdate().AddHierarchyEntry(m, 60, 12, 40, 0, "12", "Sender");
			Sql(m, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId, AllocatedCost, AllocatedCostIn) VALUES " +
				"(10, 1, 1, 0, 100, 50, 60), (12, 1, 1, 0, 200, 35, 70), (13, 1, 1, 0, 200, 5, 80), (40, 1, 1, 0, NULL, NULL, NULL), (41, 1, 1, 0, NULL, 50, 40)");
			Sql(m, "INSERT INTO M_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, AllocatedCost) VALUES " +
				"(20, 1, 1, 11, 10, 41, 45), (22, 1, 1, 5, 12, 10, 40), (24, 1, 1, 5, 13, 10, NULL)");

			string xml = "<Props><Prop PropId=\"" + (int) EProperty.DRIVERSIMPLEMENTATIONTYPE + "\" Value=\"" + (int) EDriverType.ActivityDriver +
				"\"/><Prop PropId=\"" + (int) EProperty.DRIVERSUSERENTEREDCOSTALLOCATION + "\" Value=\"0\"/></Props>";
			upd.UpdateDriver(m, 100, 0, 0, ref xml);

			// the flows the driver's account receives lose their cost; the senders' incoming costs lose what they sent
			// (13 nothing), the account its own cost; the ancestor holding that same cost (in, out) is cleared
			Assert.Equal(new[] { "20:5:45", "22:5:", "24:5:" }, Rows(m, "SELECT Id, Type, AllocatedCost FROM M_CostElement ORDER BY Id"));
			// Worked numbers: 12's AllocatedCostIn goes from 70 to 70 - 40 = 30; 10's
			// AllocatedCost 50 becomes 0; 41 held 50 and 40, the same as 10's cost and flow 22,
			// and both turn NULL; 40 had nothing.
			Assert.Equal(new[] { "10:0:60", "12:35:30", "13:5:80", "40::", "41::" },
				Rows(m, "SELECT Id, AllocatedCost, AllocatedCostIn FROM M_AccountCenter ORDER BY Id"));
		}

		[Fact]
		public void ChangingAnAccountsDriverKeepsItsTotalQuantitiesWhenTheNewTypeNeedsNoneAnew()
		{
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(m, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 1, 0, 0, 0);
			upd.AddDriver3(m, 200, 0, "Bill", "", (int) EDriverType.CALC_DRIVER, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 2, 0, 0, 0);
			upd.AddDriver3(m, 300, 0, "Even", "", (int) EDriverType.NAIVE_DRIVER, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 3, 0, 0, 0);
			upd.AddDriver3(m, 301, 0, "Even too", "", (int) EDriverType.NAIVE_DRIVER, (int) EDriverQuantityType.Unique, "", 1, 0, 0, 0, 4, 0, 0, 0);
			Sql(m, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId, TotalDriverQuantityBasic, TotalDriverQuantityCalculated, " +
				"UserTotalDriverQuantity) VALUES (10, 1, 1, 0, 100, 8, 8, 8), (11, 1, 1, 0, 300, 6, 6, 6), (30, 1, 1, 2, NULL, NULL, NULL, NULL)");
			Sql(m, "INSERT INTO M_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, FixedQuantity, QuantityBasic, QuantityCalculated) " +
				"VALUES (20, 1, 1, 5, 10, 30, 5, 5, 5), (21, 1, 1, 5, 11, 30, 4, 4, 4)");

			// account 10 goes from an activity driver to a bill-of-costs driver, 11 from one naive driver to another
			cAccountCenterUpdate acc = new cAccountCenterUpdate();
			// The field array carries only the new driver id; the other arguments are the same for
			// both accounts.
			acc.UpdateAccount2(m, 0, 10, 0, 1, 1, new cFieldValue[] { new cFieldValue { Id = (int) EProperty.ItemDriverId, Value = 200 } }, true);
			acc.UpdateAccount2(m, 0, 11, 0, 1, 1, new cFieldValue[] { new cFieldValue { Id = (int) EProperty.ItemDriverId, Value = 301 } }, true);

			// Both accounts keep their totals, 8 for 10 and 6 for 11.
			Assert.Equal(new[] { "10:200:8:8:8", "11:301:6:6:6", "30::::" },
				Rows(m, "SELECT Id, DriverId, TotalDriverQuantityBasic, TotalDriverQuantityCalculated, UserTotalDriverQuantity FROM M_AccountCenter ORDER BY Id"));
			// Flow 20 from account 10 becomes type 11 with its quantities of 5 kept; 21, whose
			// account moves between naive drivers, stays type 5 with its 4s.
			Assert.Equal(new[] { "20:11:5:5:5", "21:5:4:4:4" },
				Rows(m, "SELECT Id, Type, FixedQuantity, QuantityBasic, QuantityCalculated FROM M_CostElement ORDER BY Id"));
		}

		[Fact]
		public void AnAssignmentFromATotalDistanceDriverTakesTheQuantitiesOfItsPeriodAndScenario()
		{
			int m = NewModel();
			// Driver 100 has quantity type eToDistance with fixed and variable quantities on.
			new cDriverUpdate().AddDriver3(m, 100, 0, "Distance", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.eToDistance, "", 1, 1, 0, 0, 1, 0, 0, 0);
			// accounts 10 and 11 use the driver in period 2, scenario 3; 11's quantities to 30 are known there, to 31 none are
			Sql(m, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId) VALUES (10, 2, 3, 0, 100), (11, 2, 3, 0, 100), " +
				"(30, 2, 3, 2, NULL), (31, 2, 3, 2, NULL)");
			Sql(m, "INSERT INTO M_TDQPeriod (TDQId, PeriodId, ScenarioId, UnitId, FixedQuantity, VariableQuantity, QuantityBasic, QuantityCalculated) " +
				"VALUES (11, 2, 3, 30, 6, 2, 8, 8)");

			cCostElementUpdate upd = new cCostElementUpdate();
			// Assignment 501 to unit 30 reads back the M_TDQPeriod row's 6, 2, 8 and 8 for period
			// 2 / scenario 3.
			upd.AddAssignment(m, 501, 2, 3, 10, 30, (int) EItemType.epAcctToAcctAssign, 1.0, null, null, null);
			// an unweighted quantity counts whole
			upd.AddAssignment(m, 502, 2, 3, 10, 31, (int) EItemType.epAcctToAcctAssign, 1.0, null, null, null);

			// 502 to 31, with no such row, gets 1 for its fixed, basic and calculated quantities
			// and NULL for variable.
			Assert.Equal(new[] { "501:6:2:8:8", "502:1::1:1" }, Rows(m, "SELECT Id, FixedQuantity, VariableQuantity, QuantityBasic, QuantityCalculated FROM M_CostElement ORDER BY Id"));
		}

		[Fact]
		public void DeleteDriverGivesItsAccountsTheDefaultDriverOfTheirModule()
		{
			int m = NewModel();
			// A DefDriverId of 0 leaves module 1 without a default, so account 11 ends with a NULL
			// driver rather than 0.
			new cModels().UpdateModelInfo(m, "Drivers", "",
				"<ModelOptions><Modules><Module Id=\"0\" DefDriverId=\"200\"/><Module Id=\"1\" DefDriverId=\"0\"/></Modules></ModelOptions>");
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver3(m, 100, 0, "Hours", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Unique, "", 1, 1, 0, 0, 1, 0, 0, 0);
			upd.AddDriver3(m, 200, 0, "Moves", "", (int) EDriverType.ActivityDriver, (int) EDriverQuantityType.Shared, "", 1, 0, 0, 0, 2, 0, 0, 0);
			AccountsAndAssignments(m);

			upd.DeleteDriver(m, 100);

			Assert.Equal(new[] { "200" }, Rows(m, "SELECT Id FROM M_Drivers WHERE Id > 4"));
			// module 0 takes its default driver, module 1 has none
			Assert.Equal(new[] { "10:200", "11:", "12:200", "30:" }, Rows(m, "SELECT Id, DriverId FROM M_AccountCenter ORDER BY Id"));
			// a shared driver's flows take the quantities its other flows to the same account have; the flow of module 1's
			// account keeps its quantities
			Assert.Equal(new[] { "20:7:::7:7", "21:4:::4:4", "22:7:::7:7" },
				Rows(m, "SELECT Id, FixedQuantity, VariableQuantity, FixedWeight, QuantityBasic, QuantityCalculated FROM M_CostElement ORDER BY Id"));
		}

		[Fact]
		public void AddsUpdatesAndDeletesDriverCenters()
		{
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriverCenter(m, 10, 5, 0, "Labor");
			upd.AddDriverCenter(m, 11, 5, 0, "Machines");
			// The center moves under Machines (11) with type 6 and the new name.
			upd.UpdateDriverCenter(m, 10, 6, 11, "People");
			Assert.Equal(new[] { "10:People:6:11", "11:Machines:5:0" }, Rows(m, "SELECT Id, Name, Type, ParentId FROM M_Drivers WHERE Id > 4 ORDER BY Id"));
			// Deleting the child center 10 leaves its parent 11 in place.
			upd.DeleteDriverCenter(m, 10);
			Assert.Equal(new[] { "11" }, Rows(m, "SELECT Id FROM M_Drivers WHERE Id > 4"));
		}

		[Fact]
		public void FindsDriversByNameAndTellsWhetherAccountsUseThem()
		{
			int m = NewModel();
			cDriverUpdate upd = new cDriverUpdate();
			upd.AddDriver(m, 100, 0, "Hours", "", 2, 1);
			upd.AddDriver(m, 101, 0, "Moves", "", 0, 0);
			Sql(m, "INSERT INTO M_AccountCenter (Id, PeriodId, ScenarioId, ModuleId, DriverId) VALUES (1, 1, 1, 0, 100)");

			// Both refs start at -5 so the asserts prove the method writes them whether or not the
			// name is found.
			int implType = -5, qtyType = -5;
			// Upper-case HOURS finds Hours, so the name match ignores case, and the refs get its
			// implementation type 2 and quantity type 1.
			Assert.Equal(100, upd.FindExistingIdByName(m, (int) EItemType.Driver, "HOURS", ref implType, ref qtyType));
			Assert.Equal("2:1", implType + ":" + qtyType);
			// An unknown name returns 0 and sets the refs to 0 and -1.
			Assert.Equal(0, upd.FindExistingIdByName(m, (int) EItemType.Driver, "Labor", ref implType, ref qtyType));
			Assert.Equal("0:-1", implType + ":" + qtyType);

			// Account 1 uses driver 100; no account uses 101.
			Assert.True(upd.IsDriverUsed(m, 100));
			Assert.False(upd.IsDriverUsed(m, 101));
		}
	}
}
