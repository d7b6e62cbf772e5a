/*
 * Exercises the dimension components of the data tier against a live database. Each test first
 * builds a model's tables with cDDLQueries, either directly or through AddRegions. It then adds
 * dimensions, levels, members, views and view items through the cXxxUpdate writers and checks the
 * result through the matching readers or through raw SQL on the M<id>_ tables. Rows that no writer
 * here adds, such as items in M<id>_AccountCenter and period/scenario pairs, are inserted by SQL
 * through the shared QueryExecutor, after the model exists and before the reader that depends on
 * them. Members and view items are added parent first throughout.
 */
using System.Data;
using System.Xml;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>
	/// Dimensions, their levels and members, dimension views with their item trees and dimension order,
	/// each test on a model of its own (ids 400..409) that the model template makes.
	/// </summary>
	public class DimensionsTests
	{
		/// <summary>
		/// One executor from the static Instance property, used for the SQL that seeds rows no
		/// component here adds and for reads the components offer no method for.
		/// </summary>
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// Creates the M&lt;modelId&gt;_ tables; the raw inserts below name those tables, so it
		/// must run before them.
		/// </summary>
		private static void NewModel(int modelId)
		{
			new cDDLQueries().CreateModelInModelDatabase(modelId);
		}

		/// <summary>
		/// Returns the query's single value as a boxed object; callers compare it as a string or
		/// convert it.
		/// </summary>
		private object Scalar(string sql)
		{
			return qE.RunSQLReturnObject(sql, true);
		}

		// Europe(10) > France(11) > Paris(12), Europe > Spain(13), Asia(20): dimension 3 "Region"
		private static void AddRegions(int modelId)
		{
			NewModel(modelId);
			// Dimension id 3 is why the items inserted later carry their member in the Dim3
			// column.
			new cDimensionUpdate().AddDimension(modelId, 3, "Region", "R", 2, "Sales regions");
			cDimMemberUpdate members = new cDimMemberUpdate();
			// Parent 0 marks a top member and the last argument is the level, one deeper per
			// generation: Europe 1, France 2, Paris 3.
			members.AddDimMember(modelId, 10, 3, 0, "Europe", "EU", 1);
			members.AddDimMember(modelId, 11, 3, 10, "France", "FR", 2);
			members.AddDimMember(modelId, 12, 3, 11, "Paris", "PA", 3);
			members.AddDimMember(modelId, 13, 3, 10, "Spain", "ES", 2);
			members.AddDimMember(modelId, 20, 3, 0, "Asia", "AS", 1);
		}

		[Fact]
		public void DimensionsAreAddedReadUpdatedAndDeletedWithTheirCoordinateColumn()
		{
			NewModel(400);
			cDimensionUpdate update = new cDimensionUpdate();
			update.AddDimension(400, 3, "Region", "R", 2, "Sales regions");
			update.AddDimension(400, 4, "Product", "P", 1, "");
			cDimension dimension = new cDimension();
			Assert.True(dimension.Exists(400, "Region"));
			Assert.False(dimension.Exists(400, "Customer"));
			// GetDimensionIdByName returns the id of a known name and, as the delete below shows,
			// 0 for an unknown one.
			Assert.Equal(4, dimension.GetDimensionIdByName(400, "Product"));
			_CABMDataSet all = dimension.GetDimensions(400);
			Assert.Equal(2, all.RecordCount);
			// Product (id 4) is the first row although Region has the lower id, so the rows are
			// not in id order.
			Assert.Equal("Product", all.GetCollect("Name"));

			// the dimension is used once an item has a member of it in its Dim3 column
			Assert.False(dimension.IsInUse(400, 3));
			// Member 7 was never added, yet the dimension now counts as used: IsInUse needs only a
			// value in the item's Dim3 column.
			qE.RunSQL("INSERT INTO M400_AccountCenter (Id, PeriodId, ScenarioId, Dim3) VALUES (1, 1, 1, 7)", true);
			Assert.True(dimension.IsInUse(400, 3));

			// Each Prop names an EProperty value as its PropId; these two land in the Description
			// and Icon columns, and the string "5" reads back as the integer 5.
			update.UpdateDimension(400, 3, "<Props><Prop PropId=\"" + (int) EProperty.DRIVERSDESCRIPTION + "\" Value=\"Areas\"/><Prop PropId=\"" +
				(int) EProperty.ABC_PROP_DIMENSION_TYPE_ICON + "\" Value=\"5\"/></Props>");
			// a property with no column changes nothing
			update.UpdateDimension(400, 3, "<Props><Prop PropId=\"9999\" Value=\"x\"/></Props>");
			_CABMDataSet region = dimension.GetDimensionByName(400, "Region");
			Assert.Equal("Areas", region.GetCollect("Description"));
			Assert.Equal(5, region.GetCollect("Icon"));

			update.DeleteDimension(400, 4);
			Assert.Equal(0, dimension.GetDimensionIdByName(400, "Product"));
			// Dim3 is left on the items and the dimension attribute values, Dim4 is gone from both
			Assert.Equal("Dim3,Dim3", Scalar("SELECT GROUP_CONCAT(COLUMN_NAME) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() " +
				"AND TABLE_NAME IN ('m400_accountcenter', 'm400_dimmemberattributes') AND COLUMN_NAME LIKE 'Dim_'"));
		}

		[Fact]
		public void LevelsAreAddedRenamedReadCheckedForUseAndDeleted()
		{
			NewModel(401);
			new cDimensionUpdate().AddDimension(401, 3, "Region", "R", 2, "");
			cDimLevelUpdate update = new cDimLevelUpdate();
			update.AddLevel(401, 3, "Country");
			update.AddLevel(401, 3, "City");
			// Levels take ids 1, 2, ... within a dimension in the order added, so City is level 2
			// and becomes Town.
			update.UpdateLevel(401, 3, 2, "Town");
			cDimLevel level = new cDimLevel();
			_CABMDataSet levels = level.GetLevels(401);
			Assert.Equal(2, levels.RecordCount);
			levels.MoveNext();
			// Columns 0 to 2 are dimension id, level id and name; after MoveNext this is the
			// second level.
			Assert.Equal(new object[] { 3, 2, "Town" }, new[] { levels.GetCollect(0), levels.GetCollect(1), levels.GetCollect(2) });

			Assert.False(level.IsInUse(401, 3, 2));
			// A single member at level 2 is enough to put the level in use.
			new cDimMemberUpdate().AddDimMember(401, 10, 3, 0, "Lyon", "LY", 2);
			Assert.True(level.IsInUse(401, 3, 2));

			update.DeleteLevel(401, 3, 2);
			Assert.Equal(1, level.GetLevels(401).RecordCount);
			// GetDetails with dimension 3 returns the dimension's row, named Region; with 0 it
			// still returns one row.
			Assert.Equal("Region", level.GetDetails(401, 3).GetCollect("Name"));
			Assert.Equal(1, level.GetDetails(401, 0).RecordCount);
		}

		[Fact]
		public void MembersAreReadByIdChildrenDepthAndNameAndCheckedForUseDownTheTree()
		{
			AddRegions(402);
			cDimMember member = new cDimMember();
			Assert.Equal("Paris", member.GetById(402, 12).GetCollect("Name"));
			// Only Europe's direct children, France and Spain, are counted; Paris, a grandchild,
			// is not.
			Assert.Equal(2, member.GetChildCount(402, 10));
			// Depth 2 keeps the members of levels 1 and 2 (Europe, France, Spain, Asia) and leaves
			// out Paris at level 3; Asia comes first, ahead of Europe.
			_CABMDataSet twoLevels = member.GetMembers(402, 3, 2);
			Assert.Equal(4, twoLevels.RecordCount);
			Assert.Equal("Asia", twoLevels.GetCollect("Name"));

			XmlDocument top = new XmlDocument();
			// Parent 0 with dimension 3 returns the top members of dimension 3, Asia first.
			top.LoadXml(member.GetChildMembers(402, 3, 0));
			Assert.Equal("Asia", ((XmlElement) top.DocumentElement.FirstChild).GetAttribute("Name"));
			Assert.Equal(2, top.DocumentElement.ChildNodes.Count);
			XmlDocument children = new XmlDocument();
			// Dimension 0 with parent 10 returns Europe's children; a member's Refnum appears as
			// the Reference attribute, Spain (ES) last.
			children.LoadXml(member.GetChildMembers(402, 0, 10));
			Assert.Equal("ES", ((XmlElement) children.DocumentElement.LastChild).GetAttribute("Reference"));

			// each ancestor as "its parent's id:its name;", up to the top member
			XmlDocument found = new XmlDocument();
			// The lower-case pattern with the % wildcard still finds Paris; the matching element
			// sits two levels below the document element.
			found.LoadXml(member.GetDimMemberByName(402, 3, "par%", 5, true));
			XmlElement paris = (XmlElement) found.DocumentElement.FirstChild.FirstChild;
			Assert.Equal("12", paris.GetAttribute("Id"));
			Assert.Equal("11:Paris;10:France;0:Europe;", paris.GetAttribute("ParentInfo"));

			Assert.False(member.IsInUse(402, 3, 10));
			qE.RunSQL("INSERT INTO M402_AccountCenter (Id, PeriodId, ScenarioId, Dim3) VALUES (1, 1, 1, 12)", true);
			// An item on Paris (12) puts its grandparent Europe (10) in use, while Asia (20),
			// outside that branch, stays unused.
			Assert.True(member.IsInUse(402, 3, 10));
			Assert.False(member.IsInUse(402, 3, 20));
		}

		[Fact]
		public void MembersAreUpdatedRenamedAndDeletedWithTheMembersBelow()
		{
			AddRegions(403);
			cDimMemberUpdate update = new cDimMemberUpdate();
			// The Props form sets columns by EProperty id; eLevelId moves Spain to level 4.
			update.UpdateDimMember(403, 13, "<Props><Prop PropId=\"" + (int) EProperty.eLevelId + "\" Value=\"4\"/></Props>");
			update.UpdateDimMemberNameRefnum(403, 11, "Francia", "FRA");
			cDimMember member = new cDimMember();
			_CABMDataSet france = member.GetById(403, 11);
			Assert.Equal(new object[] { "FRA", "Francia" }, new[] { france.GetCollect("Refnum"), france.GetCollect("Name") });
			Assert.Equal(4, member.GetById(403, 13).GetCollect("LevelId"));

			// Deleting Europe takes France, Paris and Spain with it; a depth of 9 reaches every
			// level used, so only Asia is left.
			update.DeleteDimMember(403, 3, 10);
			Assert.Equal(1, member.GetMembers(403, 3, 9).RecordCount);
		}

		// A member added below a terminal member of a view gives the view's items of that member a new parent item
		// (with the item's name and reference, and a copy of its data), which deleting the member takes away again.
		[Fact]
		public void AddingAndDeletingAMemberBelowATerminalMemberReshapesTheViewItems()
		{
			AddRegions(404);
			// Arguments after the name are the module and the default flag; the next line gives
			// dimension 3 position 1 in this view's order.
			new cDimViewUpdate().AddDimView(404, 1, "By region", 1, true);
			new cDimViewOrderUpdate().AddDimViewOrder(404, 1, 3, 1);
			// Item 500 is a top item (parent 0) whose terminal member is Asia (20), a member with
			// no children yet.
			new cDimViewHierarchyUpdate().AddHierarchyEntry(404, 1, 500, 0, 20, "AS1", "Asia sales");
			qE.RunSQL("INSERT INTO PeriodScenario (ModelId, PeriodId, ScenarioId) VALUES (404, 1, 1)", true);
			// Item 500 is stored for period 1 / scenario 1, the pair registered just above, with
			// Type 11, driver 2 and Asia in Dim3; the copy is checked against these values.
			qE.RunSQL("INSERT INTO M404_AccountCenter (Id, PeriodId, ScenarioId, Type, DriverId, Dim3) VALUES (500, 1, 1, 11, 2, 20)", true);

			new cDimMemberUpdate().AddDimMember(404, 21, 3, 20, "Japan", "JP", 2);
			// Item 500's parent is now the new item, whose id the writer chose.
			int newItem = new cDimViewHierarchy().GetParentId(404, 1, 500);
			Assert.True(newItem > 0);
			_CABMDataSet entry = qE.RunSQLReturnDS("SELECT ParentId, TerminalDimMemberId, Refnum, Name FROM M404_DimViewHierarchy WHERE ItemId = ?",
				true, new DBParameter("ItemId", DbType.Int32, newItem));
			Assert.Equal(new object[] { 0, 20, "AS1", "Asia sales" }, new[] { entry.GetCollect(0), entry.GetCollect(1), entry.GetCollect(2), entry.GetCollect(3) });
			_CABMDataSet copy = qE.RunSQLReturnDS("SELECT Type, DriverId, Dim3 FROM M404_AccountCenter WHERE Id = ?",
				true, new DBParameter("Id", DbType.Int32, newItem));
			// The copy keeps Dim3 20, but its Type is 10 and its DriverId NULL instead of item
			// 500's 11 and 2.
			Assert.Equal(new object[] { 10, System.DBNull.Value, 20 }, new[] { copy.GetCollect(0), copy.GetCollect(1), copy.GetCollect(2) });

			new cDimMemberUpdate().DeleteDimMember(404, 3, 21);
			// Deleting Japan restores 500's parent 0, takes the new item out of view 1 (-1),
			// removes its copy so one item row remains, and leaves Asia childless.
			Assert.Equal(0, new cDimViewHierarchy().GetParentId(404, 1, 500));
			Assert.Equal(-1, new cDimViewHierarchy().GetParentId(404, 1, newItem));
			Assert.Equal(1, System.Convert.ToInt32(Scalar("SELECT COUNT(*) FROM M404_AccountCenter")));
			Assert.Equal(0, new cDimMember().GetChildCount(404, 20));

			// a terminal member with no data and no more than two children is not in use: its view gets no new item
			new cDimViewHierarchyUpdate().AddHierarchyEntry(404, 1, 501, 0, 13, "ES1", "Spain sales");
			new cDimMemberUpdate().AddDimMember(404, 14, 3, 13, "Madrid", "MA", 3);
			// The two items are 500 and 501.
			Assert.Equal(2, new cDimViewHierarchy().GetAllDimViewItemIds(404, 1, 0, 0, 0).RecordCount);
		}

		[Fact]
		public void ViewsAreAddedAndReadByModuleAndDefault()
		{
			NewModel(405);
			cDimViewUpdate update = new cDimViewUpdate();
			update.AddDimView(405, 1, "By region", 2, false);
			update.AddDimView(405, 2, "By product", 2, true);
			update.AddDimView(405, 3, "Costs", 3, true);
			cDimView view = new cDimView();
			// View 2 is module 2's default because view 1, also in module 2, was added with false;
			// module 4 has no view and gets null.
			Assert.Equal(2, view.GetDefaultDimViewId(405, 2));
			Assert.Null(view.GetDefaultDimViewId(405, 4));
			Assert.Equal(2, view.GetDimViewIds(405, 2).RecordCount);
			// Module -1 lists the views of every module, 3 here.
			Assert.Equal(3, view.GetDimViewIds(405, -1).RecordCount);
			_CABMDataSet views = view.GetDimViews(405);
			Assert.Equal(3, views.RecordCount);
			// View 1 leads although "By product" sorts first by name.
			Assert.Equal("By region", views.GetCollect("Name"));
		}

		// item tree of view 1 (module 1): 100 > 101 > 102; view 2 (module 2): 200 > 102
		[Fact]
		public void TheViewItemTreeIsAddedAndNavigated()
		{
			NewModel(406);
			new cDimViewUpdate().AddDimView(406, 1, "By region", 1, true);
			new cDimViewUpdate().AddDimView(406, 2, "By product", 2, true);
			cDimViewHierarchyUpdate update = new cDimViewHierarchyUpdate();
			update.AddHierarchyEntry(406, 1, 100, 0, 10, "W", "World");
			update.AddHierarchyEntry(406, 1, 101, 100, 11, "E", "Europe");
			update.AddHierarchyEntry(406, 1, 102, 101, 12, "P", "Paris");
			update.AddHierarchyEntry(406, 2, 200, 0, 30, "T", "Toys");
			update.AddHierarchyEntry(406, 2, 102, 200, 31, "P", "Paris");
			// This item row gives 102 module 1, which the ancestor lookup below filters on.
			qE.RunSQL("INSERT INTO M406_AccountCenter (Id, PeriodId, ScenarioId, ModuleId) VALUES (102, 1, 1, 1)", true);

			cDimViewHierarchy hierarchy = new cDimViewHierarchy();
			Assert.Equal(101, hierarchy.GetParentId(406, 1, 102));
			Assert.Equal(200, hierarchy.GetParentId(406, 2, 102));
			// -1 is the answer for an item that is not in the given view: 101 is only in view 1.
			Assert.Equal(-1, hierarchy.GetParentId(406, 2, 101));
			Assert.Equal(2, hierarchy.GetAllDimViewItemIds(406, 2, 0, 0, 0).RecordCount);
			// View 0 with module 1 gathers the items of module 1's views, here view 1's 100, 101
			// and 102.
			Assert.Equal(3, hierarchy.GetAllDimViewItemIds(406, 0, 1, 0, 0).RecordCount);
			// the ancestors in the views of the account's module only
			Assert.Equal(new[] { 101, 100 }, ((System.Collections.ArrayList) hierarchy.GetAncestorIds(406, 102, 1, 1)).ToArray(typeof(int)));
		}

		[Fact]
		public void TheDimensionOrderOfAViewIsAddedAndReadBothWays()
		{
			NewModel(407);
			cDimViewOrderUpdate update = new cDimViewOrderUpdate();
			update.AddDimViewOrder(407, 1, 5, 2);
			update.AddDimViewOrder(407, 1, 3, 1);
			update.AddDimViewOrder(407, 2, 3, 1);
			cDimViewOrder order = new cDimViewOrder();
			// Ascending gives dimension 3 (position 1) first, descending gives dimension 5
			// (position 2).
			Assert.Equal(3, order.GetDimViewOrder(407, 1, true).GetCollect(0));
			Assert.Equal(5, order.GetDimViewOrder(407, 1, false).GetCollect(0));
			// Dimension 3 is in both views yet counts once, so two rows.
			Assert.Equal(2, order.GetStructuralDimensions(407).RecordCount);
		}
	}
}
