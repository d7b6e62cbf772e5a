/*
 * Runs the account, cost element and property definition components against real per-model MariaDB
 * tables, then reads the results back with plain SQL. Model builds each test's fixture through
 * per-model stored procedures and raw inserts. Get rewrites the M_ prefix so that checks reach
 * that model's tables, and each test then drives one component. The expected numbers trace how
 * adding an account creates its family and "All" rows, and how entered and allocated costs roll up
 * through the view hierarchy and back out on delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_Models;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>
	/// Accounts/centers, cost elements and the property column map through cAccountCenterUpdate, cCostElementUpdate and
	/// cPropertyDefinition, on models 600..609. Each model has dimension 1 (Europe > France, Spain) in dimension view 50
	/// of module 1, and dimension 2 in no view; the test of two dimension orders makes its model with cModels.AddModel.
	/// </summary>
	public class AccountsTests
	{
		/// <summary>
		/// P and S are the period and scenario that every row here is written for; France and Spain
		/// are children of Europe in dimension 1.
		/// </summary>
		private const int Module = 1, P = 1, S = 1, Europe = 10, France = 11, Spain = 12;
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// Only dimension 1 gets members and a place in view 50, as its first level; returning the
		/// id lets a test write int m = Model(600).
		/// </summary>
		private int Model(int id)
		{
			new cDDLQueries().CreateModelInModelDatabase(id);
			// Procedures are named per model, so id 600 calls M600_Dimension_Add.
			for (int dim = 1; dim <= 2; dim++)
				qE.RunSP("M" + id + "_Dimension_Add", true, new DBParameter("Id", DbType.Int32, dim), new DBParameter("Name", DbType.String, 1, "D"),
					new DBParameter("RefNum", DbType.String, 1, "D"), new DBParameter("Icon", DbType.Int32, 0), new DBParameter("Description", DbType.String, 0, ""));
			Member(id, Europe, 0, "Europe");
			Member(id, France, Europe, "France");
			Member(id, Spain, Europe, "Spain");
			// Without the DimensionView row that follows, view 50 would hold no dimension.
			Get(id, "INSERT INTO M_DimView (Id, Name, ModuleId) VALUES (50, 'Geography', 1)");
			Get(id, "INSERT INTO M_DimensionView (DimViewId, DimensionId, SequenceNo) VALUES (50, 1, 1)");
			return id;
		}

		/// <summary>
		/// The reference is the name's first two characters, and the level is 1 at the root and 2
		/// below it: Europe gets "Eu" and 1, France gets "Fr" and 2. A one-character name makes
		/// Substring throw.
		/// </summary>
		private void Member(int model, int id, int parentId, string name)
		{
			qE.RunSP("M" + model + "_DimMember_Add", true, new DBParameter("memberId", DbType.Int32, id), new DBParameter("dimId", DbType.Int32, 1),
				new DBParameter("refnum", DbType.String, 2, name.Substring(0, 2)), new DBParameter("parentId", DbType.Int32, parentId),
				new DBParameter("name", DbType.String, name.Length, name), new DBParameter("level", DbType.Int32, parentId == 0 ? 1 : 2));
		}

		/// <summary>A driver account in France or Spain, period 1, scenario 1.</summary>
		private static void AddAccount(int model, int id, string name, int member)
		{
			// The reference is "r" plus the id, such as "r100", and only dimension 1 is given a
			// member.
			new cAccountCenterUpdate().AddAccount(model, id, name, "r" + id, P, S, Module, new int[] { 1 }, new int[] { member }, (int) EItemType.DRIVER);
		}

		/// <summary>The first value of a statement on the model's tables (written M_...).</summary>
		private object Get(int model, string sql)
		{
			// Every M_ in the text is rewritten, so on model 600 M_AccountCenter becomes
			// M600_AccountCenter; SQL passed here must use M_ only as that prefix.
			return qE.RunSQLReturnObject(sql.Replace("M_", "M" + model + "_"), true);
		}

		private int Family(int model)
		{
			// The family is the Europe row that AddAccount creates, stored as Type 5; the cast
			// throws if no account has been added yet.
			return (int) Get(model, "SELECT Id FROM M_AccountCenter WHERE Type = 5");
		}

		/// <summary>
		/// Pairs up id and value arguments: Fields(a, "Lyon", b, "LY") gives two cFieldValue
		/// objects, and the integer division drops an unpaired last argument.
		/// </summary>
		private static object[] Fields(params object[] idValues)
		{
			object[] fields = new object[idValues.Length / 2];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = new cFieldValue { Id = (int) idValues[2 * i], Value = idValues[2 * i + 1] };
			return fields;
		}

		private void Driver(int model, int id, EDriverQuantityType quantityType)
		{
			Get(model, "INSERT INTO M_Drivers (Id, Name, Type, ImplementationType, QuantityType, UseFixedQuantities, UseVariableQuantities, " +
				"UseWeightedQuantities, UserEnteredCostAllocation, IdleFlowMethod) VALUES (" + id + ", 'Hours', 1, 1, " + (int) quantityType + ", 1, 0, 0, 0, 0)");
		}

		[Fact]
		public void AddAccountAddsItsMissingParentsInEveryDimensionView()
		{
			int m = Model(600);
			AddAccount(m, 100, "Paris", France);
			AddAccount(m, 101, "Madrid", Spain);

			// The driver account is stored as Type 7, and its Dim2 stays NULL because only
			// dimension 1 was passed.
			Assert.Equal(11, Get(m, "SELECT Dim1 FROM M_AccountCenter WHERE Id = 100 AND Type = 7 AND Name = 'Paris' AND Dim2 IS NULL"));
			int family = Family(m);
			Assert.Equal("Europe", Get(m, "SELECT Name FROM M_AccountCenter WHERE Dim1 = 10"));
			// the parent of Europe has every member 0: it is the SUBFAMILY "All"
			object all = Get(m, "SELECT Id FROM M_AccountCenter WHERE Type = 6 AND Dim1 = 0 AND Name = 'All'");
			// Four rows: Paris, Madrid, the one Europe family they share, and "All"; France and
			// Spain get no rows of their own.
			Assert.Equal(4, Get(m, "SELECT COUNT(*) FROM M_AccountCenter"));
			// In view 50 the chain runs Madrid, family, "All", then 0 at the root.
			Assert.Equal(family, Get(m, "SELECT ParentId FROM M_DimViewHierarchy WHERE DimViewId = 50 AND ItemId = 101 AND Name = 'Spain'"));
			Assert.Equal(all, Get(m, "SELECT ParentId FROM M_DimViewHierarchy WHERE DimViewId = 50 AND ItemId = " + family));
			Assert.Equal(0, Get(m, "SELECT ParentId FROM M_DimViewHierarchy WHERE DimViewId = 50 AND ItemId = " + all));
		}

		// Region (1): Europe > France and Channel (2): Retail, in two views of the module, one in each order
		[Fact]
		public void AddAccountReachesAllInViewsOfEitherDimensionOrder()
		{
			// Built with AddModel because this test sets up its own dimensions and two views whose
			// levels run in opposite orders.
			int m = new cModels().AddModel("Two orders", "", 1);
			cDimensionUpdate dimensions = new cDimensionUpdate();
			dimensions.AddDimension(m, 1, "Region", "R", 0, "");
			dimensions.AddDimension(m, 2, "Channel", "C", 0, "");
			cDimMemberUpdate members = new cDimMemberUpdate();
			members.AddDimMember(m, Europe, 1, 0, "Europe", "EU", 1);
			members.AddDimMember(m, France, 1, Europe, "France", "FR", 2);
			members.AddDimMember(m, 20, 2, 0, "Retail", "RT", 1);
			cDimViewOrderUpdate order = new cDimViewOrderUpdate();
			new cDimViewUpdate().AddDimView(m, 51, "Region, Channel", Module, true);
			order.AddDimViewOrder(m, 51, 1, 1);
			order.AddDimViewOrder(m, 51, 2, 2);
			new cDimViewUpdate().AddDimView(m, 52, "Channel, Region", Module, false);
			order.AddDimViewOrder(m, 52, 2, 1);
			order.AddDimViewOrder(m, 52, 1, 2);

			new cAccountCenterUpdate().AddAccount(m, 100, "Paris shop", "PS", P, S, Module, new int[] { 1, 2 }, new int[] { France, 20 },
				(int) EItemType.DRIVER);

			// With Region first, the account sits under France and then Europe; with Channel
			// first, under Europe and then Retail. Both chains end at "All".
			Assert.Equal(new[] { "France", "Europe", "All" }, Ancestors(m, 51, 100));
			Assert.Equal(new[] { "Europe", "Retail", "All" }, Ancestors(m, 52, 100));
		}

		// the names of an item's ancestors in a view, from its parent up
		private List<string> Ancestors(int model, int view, int item)
		{
			List<string> names = new List<string>();
			cDimViewHierarchy hierarchy = new cDimViewHierarchy();
			// Climbs until a parent id of 0 or less, which the root has, so the list holds
			// ancestors only, nearest first.
			for (int parent = hierarchy.GetParentId(model, view, item); parent > 0; parent = hierarchy.GetParentId(model, view, parent))
				names.Add((string) Get(model, "SELECT Name FROM M_AccountCenter WHERE Id = " + parent));
			return names;
		}

		[Fact]
		public void AccountLookupsAndQueries()
		{
			int m = Model(601);
			AddAccount(m, 100, "Paris", France);
			cAccountCenterUpdate upd = new cAccountCenterUpdate();
			int family = Family(m);

			Assert.Equal(100, upd.GetIdByDim(m, new int[] { 1 }, new int[] { France }, Module, (int) EItemType.DRIVER));
			// a member -1 and a dimension not named both ask for NULL
			Assert.Equal(100, upd.GetIdByDim(m, new int[] { 1, 2 }, new int[] { France, -1 }, Module, (int) EItemType.DRIVER));
			// A miss gives -1: dimension 2 asks for Europe while Paris has NULL there.
			Assert.Equal(-1, upd.GetIdByDim(m, new int[] { 1, 2 }, new int[] { France, Europe }, Module, (int) EItemType.DRIVER));
			Assert.Equal(family, upd.GetIdByDimPeriodScenario(m, new int[] { 1 }, new int[] { Europe }, Module, P, S, (int) EItemType.FAMILYTYPE));
			// The family exists only for period 1, so period 2 misses.
			Assert.Equal(-1, upd.GetIdByDimPeriodScenario(m, new int[] { 1 }, new int[] { Europe }, Module, 2, S, (int) EItemType.FAMILYTYPE));
			Assert.Equal(100, upd.GetIdByReferencePeriodScenario(m, "R100", P, S, Module, (int) EItemType.DRIVER));

			bool inPeriod;
			string name, reference;
			// Asked for period 2, the account is still found by its members, but inPeriod comes
			// back false.
			Assert.Equal(100, upd.FindExistingIdByDimRef(m, new int[] { 1 }, new int[] { France }, 2, S, Module, (int) EItemType.DRIVER,
				out inPeriod, out name, out reference));
			Assert.False(inPeriod);
			Assert.Equal("Paris", name);
			Assert.Equal("r100", reference);
			// False means the reference is taken: " R100 " clashes with "r100" despite its spaces
			// and case, while "r101" is free.
			Assert.False(upd.IsReferenceValidInNameSpace(m, " R100 ", Module));
			Assert.True(upd.IsReferenceValidInNameSpace(m, "r101", Module));

			_CABMDataSet ds = upd.RunQuery(m, "AccountCenter", "", "Id, Name", "Type = 7", "Id", true);
			Assert.Equal(1, ds.RecordCount);
			Assert.Equal("Paris", ds.GetCollect("Name"));
			// The family's Refnum is "Eu", the code that Member derived from "Europe".
			ds = upd.RunAccountSearchQuery(m, P, S, "Refnum", "M601_AccountCenter", "Id = " + family, false, false, false, false);
			Assert.Equal("Eu", ds.GetCollect(0));
			// The name joins its parts with " x " and writes a null part as None_ followed by the
			// passed 7. Under the limit 20, the next asserts cut both the 8- and 10-character
			// names to 7 characters, keep "Ab" whole and shorten "Alpha Bravo Charlie" to "Alpha
			// Bravo".
			Assert.Equal("Alphabet x None_7", upd.FormatNameFromSignature(new object[] { "Alphabet", null }, 7, 20));
			Assert.Equal("Alphabe x Braviss", upd.FormatNameFromSignature(new object[] { "Alphabet", "Bravissimo" }, 0, 20));
			Assert.Equal("Ab x Alpha Bravo", upd.FormatNameFromSignature(new object[] { "Ab", "Alpha Bravo Charlie" }, 0, 20));
		}

		[Fact]
		public void UpdateAccountWritesColumnsNameReferenceAndDriver()
		{
			int m = Model(602);
			AddAccount(m, 100, "Paris", France);
			AddAccount(m, 101, "Madrid", Spain);
			Driver(m, 7, EDriverQuantityType.Unique);
			Driver(m, 8, EDriverQuantityType.Unique);
			// Both accounts start on driver 8, so the last count shows that only account 100 moved
			// to driver 7.
			Get(m, "UPDATE M_AccountCenter SET DriverId = 8");

			// 3e9 is above Int32's 2147483647, so the check shows the allocated cost is kept
			// whole.
			new cAccountCenterUpdate().UpdateAccount(m, Module, 100, 0, P, S, Fields((int) EProperty.ItemName, "Lyon",
				(int) EProperty.ItemRefnum, "LY", (int) EProperty.USEROUTPUTQUANTITY, 2.5, (int) EProperty.ItemDriverId, 7,
				(int) EProperty.PROP_MI_ALLOCATEDCOST, 3e9));

			Assert.Equal(1, Get(m, "SELECT COUNT(*) FROM M_AccountCenter WHERE Id = 100 AND Name = 'Lyon' AND Refnum = 'LY' " +
				"AND UserOutputQuantity = 2.5 AND DriverId = 7 AND AllocatedCost = 3e9"));
			Assert.Equal(1, Get(m, "SELECT COUNT(*) FROM M_AccountCenter WHERE DriverId = 7"));
		}

		[Fact]
		public void DeleteAccountTakesItsCostOutOfItsAncestorsAndGoesWithItsChildren()
		{
			int m = Model(603);
			AddAccount(m, 100, "Paris", France);
			AddAccount(m, 101, "Madrid", Spain);
			int family = Family(m);
			new cCostElementUpdate().AddEnteredCostElement(m, 500, P, S, "Rent", "RENT", 0, 100, 40.0);
			Assert.Equal(40.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Id = " + family));

			cAccountCenterUpdate upd = new cAccountCenterUpdate();
			upd.DeleteAccount(m, Module, 100, (int) EItemType.DRIVER, P, S);
			// Deleting Paris drops its hierarchy rows and takes its 40 back out of both the family
			// and "All", the Type 6 row.
			Assert.Equal(0, Get(m, "SELECT COUNT(*) FROM M_DimViewHierarchy WHERE ItemId = 100"));
			Assert.Equal(0.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Id = " + family));
			Assert.Equal(0.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Type = 6"));

			// "All" goes through its family to the last child, which takes the emptied family and "All" with it
			upd.DeleteAccount(m, Module, (int) Get(m, "SELECT Id FROM M_AccountCenter WHERE Type = 6"), (int) EItemType.SUBFAMILYTYPE, P, S);
			Assert.Equal(0, Get(m, "SELECT COUNT(*) FROM M_AccountCenter"));
			Assert.Equal(0, Get(m, "SELECT COUNT(*) FROM M_DimViewHierarchy"));
		}

		[Fact]
		public void EnteredCostElementRollsItsCostIntoItsAccountAndAncestors()
		{
			int m = Model(604);
			AddAccount(m, 100, "Paris", France);
			int family = Family(m);
			cCostElementUpdate upd = new cCostElementUpdate();
			upd.AddEnteredCostElement(m, 500, P, S, "Rent", "RENT", 0, 100, 40.0);
			Assert.Equal(40.0, Get(m, "SELECT FixedCost FROM M_CostElement WHERE Id = 500 AND DestinationId = 100 AND Type = 20 AND Name = 'Rent'"));
			Assert.Equal(40.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Id = 100"));

			upd.UpdateCostElement(m, 500, P, S, Fields((int) EProperty.epCostElementTotCost, 60.0, (int) EProperty.epItemName, "Lease"));
			Assert.Equal(60.0, Get(m, "SELECT FixedCost FROM M_CostElement WHERE Id = 500 AND Name = 'Lease'"));
			// The update replaces the 40 rather than adding to it: the family shows 60, not 100.
			Assert.Equal(60.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Id = " + family));

			upd.DeleteCostElement(m, 500, P, S);
			// No cost element row is left, so Get returns null.
			Assert.Null(Get(m, "SELECT Id FROM M_CostElement"));
			Assert.Equal(0.0, Get(m, "SELECT CostPrimaryEntered FROM M_AccountCenter WHERE Id = 100"));
		}

		[Fact]
		public void AssignmentsCarryQuantitiesAndAllocatedCost()
		{
			int m = Model(605);
			AddAccount(m, 100, "Paris", France);
			AddAccount(m, 101, "Madrid", Spain);
			// Paris's driver, a value driver, has fixed quantities only and no weights: an assignment from Paris takes them, a bill keeps its own
			Driver(m, 8, EDriverQuantityType.edqValueDriver);
			Get(m, "UPDATE M_AccountCenter SET DriverId = 8 WHERE Id = 100");
			cCostElementUpdate upd = new cCostElementUpdate();
			upd.AddAssignment(m, 501, P, S, 100, 101, (int) EItemType.epAcctToAcctAssign, 1.0, 2.0, null, null);
			upd.AddAssignment(m, 502, P, S, 100, 101, (int) EItemType.epInternalBillAssign, 5.0, 2.0, 3.0, null);
			upd.AddAssignment(m, 503, P, S, 900, 101, (int) EItemType.epExternalBillAssign, null, 2.0, 3.0, 4.0);
			// Each element gives Type, fixed, variable and weight, with NULL shown as empty. 501
			// (type 22) keeps only its fixed 1; 502 (23) keeps 5, 2 and 3; 503 (24) keeps 2 and 3.
			// The 4.0 passed for 503 lands in none of these columns.
			Assert.Equal("22,1,,,23,5,2,3,24,,2,3", Get(m, "SELECT GROUP_CONCAT(CONCAT_WS(',', Type, COALESCE(FixedQuantity, ''), " +
				"COALESCE(VariableQuantity, ''), COALESCE(FixedWeight, '')) ORDER BY Id) FROM M_CostElement WHERE DestinationId = 101"));

			upd.UpdateCostElement(m, 501, P, S, Fields((int) EProperty.PROP_MI_ALLOCATEDCOST, 30.0));
			Assert.Equal(30.0, Get(m, "SELECT AllocatedCostIn FROM M_AccountCenter WHERE Id = 101"));
			// The 30 allocated on 501 shows as cost in on Madrid and on its family.
			Assert.Equal(30.0, Get(m, "SELECT AllocatedCostIn FROM M_AccountCenter WHERE Id = " + Family(m)));

			// the assignments from the accounts whose driver is the value driver
			upd.UpdateSharedAssignment(m, P, S, 8, 101, Fields((int) EProperty.epItemFixedQty, 2.5, (int) EProperty.epItemName, "x"));
			// 501 and 502, both from Paris, take 2.5; 503, from account 900, keeps its empty fixed
			// quantity.
			Assert.Equal("2.5,2.5,", Get(m, "SELECT GROUP_CONCAT(COALESCE(FixedQuantity, '') ORDER BY Id) FROM M_CostElement"));

			upd.DeleteCostElement(m, 501, P, S);
			Assert.Equal(0.0, Get(m, "SELECT AllocatedCostIn FROM M_AccountCenter WHERE Id = 101"));
		}

		[Fact]
		public void CostElementLookups()
		{
			// Only the tables are built: accounts 100 and 101 have no rows here.
			int m = 606;
			new cDDLQueries().CreateModelInModelDatabase(m);
			cCostElementUpdate upd = new cCostElementUpdate();
			upd.AddEnteredCostElement(m, 500, P, S, "Rent", "RENT", 0, 100, 0.0);
			upd.AddAssignment(m, 501, P, S, 100, 101, (int) EItemType.epAcctToAcctAssign, 1.0, null, null, null);

			Assert.Equal(501, upd.GetIdBySrcDestAcct(m, 100, 101));
			// The lookup is directional: no assignment runs from 101 to 100.
			Assert.Equal(-1, upd.GetIdBySrcDestAcct(m, 101, 100));
			// The reference was stored as "RENT", so the match ignores case.
			Assert.Equal(500, upd.GetIdByReference(m, "rent", (int) EItemType.epDirect));
			bool inPeriod = false;
			int parentId = 0;
			string name = null;
			Assert.Equal(500, upd.FindExistingIdByRef(m, "Rent", P, S, ref inPeriod, ref parentId, ref name));
			Assert.True(inPeriod);
			Assert.Equal(100, parentId);
			Assert.Equal("Rent", name);
			// With id 999, the name "RENT" clashes with Rent regardless of case; with 500, the
			// element's own id, the name is allowed.
			Assert.False(upd.IsNameValidInNameSpace(m, "RENT", (int) EItemType.epDirect, 999, 100));
			Assert.True(upd.IsNameValidInNameSpace(m, "Rent", (int) EItemType.epDirect, 500, 100));
			Assert.False(upd.IsReferenceValidInNameSpace(m, "rent", (int) EItemType.epDirect, 999, 0));
			Assert.True(upd.IsReferenceValidInNameSpace(m, "RENT", (int) EItemType.epDirect, 500, 0));
			// only entered cost elements have a name space
			Assert.ThrowsAny<Exception>(() => upd.IsNameValidInNameSpace(m, "Rent", (int) EItemType.epAcctToAcctAssign, 999, 100));
		}

		[Fact]
		public void PropertyColumnMapGivesColumnAndType()
		{
			cPropertyDefinition def = new cPropertyDefinition();
			int dataType = 0;
			// Model 600 is only an id here; the unknown property 9999 gives an empty column name
			// and resets dataType to 0.
			Assert.Equal("UserOutputQuantity", def.GetPropertyColumnNameAndType(600, (int) EProperty.USEROUTPUTQUANTITY, ref dataType));
			Assert.Equal((int) EPropertyDataType.epNumeric, dataType);
			Assert.Equal("Refnum", def.GetPropertyColumnNameAndType(600, (int) EProperty.ItemRefnum, ref dataType));
			Assert.Equal((int) EPropertyDataType.epString, dataType);
			Assert.Equal("", def.GetPropertyColumnNameAndType(600, 9999, ref dataType));
			Assert.Equal(0, dataType);
			Assert.True(def.GetPropertyDefinitions(600).RecordCount >= 11);
		}
	}
}
