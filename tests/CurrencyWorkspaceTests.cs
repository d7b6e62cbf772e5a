/*
 * Checks currency definitions and rates, report templates and the workspace tree through their
 * data-tier classes, reading results back through those classes or with direct SQL on qE. Find
 * walks a set from its first row and returns the set itself, stopped on the matching row, so the
 * caller reads that row with GetCollect; null means no row matched. Unique adds a random
 * eight-character part to codes and names, so each run's rows differ from those any other run
 * wrote.
 */
using System;
using System.Data;
using garretra.abcm.Datatier.BTDBInterfaces.db_Currency;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTInterfaces.db_Workspace;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Currencies and rates, report templates and the workspace, on data the tests make.</summary>
	public class CurrencyWorkspaceTests
	{
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		// the row of a set whose column has the value, or null
		private static _CABMDataSet Find(_CABMDataSet ds, string column, object value)
		{
			// Equals compares boxed values, so the type must match too: an int id finds a row only
			// if the column comes back as Int32. The set is left on the match, or past its end.
			for (ds.MoveFirst(); !ds.adoEOF; ds.MoveNext())
				if (Equals(ds.GetCollect(column), value))
					return ds;
			return null;
		}

		private static string Unique()
		{
			// The "N" format gives 32 hex digits without hyphens, and eight of them are kept.
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		[Fact]
		public void CurrencyDefinitionsAreAddedReadUpdatedAndDeleted()
		{
			CurrencyUpdate update = new CurrencyUpdate();
			Currency currency = new Currency();
			// The first definition has a start date, a DBNull end date and true as the last
			// argument; the second passes null for both dates and false.
			int id = update.AddCurrencyDefinition("Euro", "Euro", "EUR", 978, "E", 100, "Cent",
				new DateTime(2002, 1, 1), DBNull.Value, true);
			int other = update.AddCurrencyDefinition("Dollar", "US dollar", "USD", 840, "$", 100, "Cent", null, null, false);
			Assert.True(id > 0);
			// The two adds take consecutive ids, which holds because no other test inserts in
			// between.
			Assert.Equal(id + 1, other);
			_CABMDataSet ds = Find(currency.GetCurrencyDefinitions(), "ID", id);
			// true is stored and read back as the int 1, and the later false as 0.
			Assert.Equal(1, ds.GetCollect("IsOfficialRegimeCurrency"));
			Assert.Equal(DBNull.Value, ds.GetCollect("EndDate"));

			update.UpdateCurrencyDefinition(id, "Euro", "European euro", "EUR", 978, "EU", 100, "Cent",
				new DateTime(2002, 1, 1), new DateTime(2099, 12, 31), false);
			ds = Find(currency.GetCurrencyDefinitions(), "ID", id);
			Assert.Equal("European euro", ds.GetCollect("FullName"));
			Assert.Equal("EU", ds.GetCollect("SymbolString"));
			Assert.Equal(0, ds.GetCollect("IsOfficialRegimeCurrency"));
			Assert.Equal(new DateTime(2099, 12, 31), ds.GetCollect("EndDate"));
			// Updating id left the other definition as it was.
			Assert.Equal("US dollar", Find(currency.GetCurrencyDefinitions(), "ID", other).GetCollect("FullName"));

			update.DeleteCurrencyDefinition(id);
			Assert.Null(Find(currency.GetCurrencyDefinitions(), "ID", id));
			Assert.NotNull(Find(currency.GetCurrencyDefinitions(), "ID", other));
		}

		[Fact]
		public void CurrencyRatesAreKeyedByPairPeriodAndScenario()
		{
			CurrencyUpdate update = new CurrencyUpdate();
			Currency currency = new Currency();
			string from = "F" + Unique(), to = "T" + Unique();
			// Rates for period 801 in scenarios 802 and 803, both with origin 0; the scenario is
			// the fourth argument, as the ScenarioId check below shows.
			update.AddCurrencyRate(from, to, 801, 802, 0, 0.9);
			update.AddCurrencyRate(from, to, 801, 803, 0, 0.8);
			Assert.True(currency.RateExists(from, to, 801, 802));
			// Adding the same pair, period and scenario again throws, whatever the rate.
			Assert.ThrowsAny<Exception>(() => update.AddCurrencyRate(from, to, 801, 802, 0, 1));
			// Swapping the currencies, or swapping period and scenario, finds nothing, so lookups
			// depend on direction and position.
			Assert.False(currency.RateExists(to, from, 801, 802));
			Assert.False(currency.RateExists(from, to, 802, 801));

			// Sets the 802 rate to 0.95 with origin 1; the 803 row keeps 0.8 and origin 0.
			update.UpdateCurrencyRate(from, to, 801, 802, 1, 0.95);
			_CABMDataSet ds = currency.GetCurrencyRates();
			int seen = 0;
			// A fresh set starts on its first row, so this walk needs no MoveFirst; only this
			// test's two rows are counted.
			for (; !ds.adoEOF; ds.MoveNext())
				if ((string) ds.GetCollect("CyFrom") == from)
				{
					bool updated = (int) ds.GetCollect("ScenarioId") == 802;
					// Origin reads back as a short, so the expected value is cast to match.
					Assert.Equal(updated ? (short) 1 : (short) 0, ds.GetCollect("Origin"));
					Assert.Equal(updated ? 0.95 : 0.8, ds.GetCollect("Rate"));
					seen++;
				}
			Assert.Equal(2, seen);

			// Deleting 802 leaves 803 of the same pair and period.
			update.DeleteCurrencyRate(from, to, 801, 802);
			Assert.False(currency.RateExists(from, to, 801, 802));
			Assert.True(currency.RateExists(from, to, 801, 803));

			string regime = "R" + Unique();
			// No regime write method is called, so the row goes in by SQL, with positional
			// parameters and a null end date.
			qE.RunSQL("INSERT INTO CurrencyRegimeItem (RegimeCurrCode, MemberCurrCode, StartDate, EndDate, Rate) VALUES (?, ?, ?, ?, ?)",
				true, new DBParameter("", DbType.String, regime), new DBParameter("", DbType.String, from),
				new DBParameter("", DbType.DateTime, new DateTime(1999, 1, 1)), new DBParameter("", DbType.DateTime, null),
				new DBParameter("", DbType.Double, 1.95583));
			ds = Find(currency.GetDateRangeRegimes(), "RegimeCurrCode", regime);
			Assert.Equal(from, ds.GetCollect("MemberCurrCode"));
			Assert.Equal(1.95583, ds.GetCollect("Rate"));
		}

		[Fact]
		public void ReportTemplatesAreAddedUpdatedListedAndDeleted()
		{
			cReports reports = new cReports();
			string file = Unique();
			int id = reports.AddReportTemplate("Cost", "costs", file + ".rpt", file + "_c.rpt", 0, "alice");
			Assert.True(id > 0);
			// uploaded: the files change too; not uploaded: they stay
			reports.UpdateReportTemplate(id, "Cost 2", "costs 2", 1, file + "2.rpt", file + "2_c.rpt", 1, "bob");
			// A later update without upload still changes name, description and owner, while the
			// file names stay those from the upload before it.
			reports.UpdateReportTemplate(id, "Cost 3", "costs 3", 0, "x.rpt", "x_c.rpt", 0, "carol");
			_CABMDataSet ds = Find(reports.GetReportTemplates(), "Id", id);
			Assert.Equal("Cost 3", ds.GetCollect("Name"));
			Assert.Equal(file + "2.rpt", ds.GetCollect("ReportFileName"));
			Assert.Equal(file + "2_c.rpt", ds.GetCollect("ReportFileNameClient"));
			Assert.Equal("carol", ds.GetCollect("Owner"));

			// ExecuteCommand runs the SQL and returns a set on its first row; the count compares
			// equal to the int 1, so it comes back as Int32.
			string count = "SELECT COUNT(*) AS N FROM Report WHERE Id = " + id;
			Assert.Equal(1, reports.ExecuteCommand(count).GetCollect("N"));
			reports.DeleteReportTemplate(id);
			Assert.Equal(0, reports.ExecuteCommand(count).GetCollect("N"));

			// the database the reports read, from the model's connection string
			Assert.Equal(Environment.GetEnvironmentVariable("BTDB_MODEL_DB"), reports.GetDatabaseInfo("database"));
			// For Port, the call gives an empty string.
			Assert.Equal("", reports.GetDatabaseInfo("Port"));
		}

		// a model in the admin catalog, as cModels.AddModelInAdmin makes it
		private int AdminModel(string name)
		{
			// Runs on the admin database (false). The new id is taken as MAX(Id), which holds
			// because the tests run one at a time.
			qE.RunSQL("INSERT INTO Model (Name, Type) VALUES (?, 1)", false, new DBParameter("", DbType.String, name));
			return (int) qE.RunSQLReturnObject("SELECT MAX(Id) FROM Model", false);
		}

		[Fact]
		public void WorkspaceItemsAreCreatedSavedRenamedMovedAndDeleted()
		{
			Workspace ws = new Workspace();
			int user = 801, other = 802, model = AdminModel("Model " + Unique());
			// Folder of type 11 at the root. The node of type 1 ties the admin model to it and
			// sits under the folder. The last argument is 0 here, while the storage test passes an
			// existing object id instead.
			int folder = ws.CreateWSItem(11, "Folder", "", "", 0, user, 0, 0);
			int node = ws.CreateWSItem(1, "Costs", "first", "", model, user, folder, 0);
			int definitionType;
			string definition;
			ws.GetWSItemDefinition(node, out definitionType, out definition);
			Assert.Equal(1, definitionType);
			Assert.Equal("", definition);
			// The model id finds its node; an unknown id gives -1.
			Assert.Equal(node, ws.GetNodeIdFromModelId(model));
			Assert.Equal(-1, ws.GetNodeIdFromModelId(-5));

			ws.SaveWSItem(node, 1, model, "Costs", "second", "<View/>");
			ws.GetWSItemDefinition(node, out definitionType, out definition);
			Assert.Equal("<View/>", definition);
			// a model's new name goes to the admin catalog too
			string name = "Costs " + Unique();
			ws.SetWSItemName(node, name);
			Assert.Equal(name, qE.RunSQLReturnObject("SELECT Name FROM Model WHERE Id = ?", false, new DBParameter("", DbType.Int32, model)));
			// Found with the name in upper case under the folder, so the match ignores case; under
			// the root (0) it gives -1.
			Assert.Equal(model, ws.IsModelExists(name.ToUpperInvariant(), folder));
			Assert.Equal(-1, ws.IsModelExists(name, 0));
			// The item is found by name and type 1, not by node id.
			ws.UpdateItemDescription(name, 1, "third");
			Assert.Equal("third", ws.GetWSItem(node).GetCollect("Description"));

			int moved = ws.CreateWSItem(11, "Moved", "", "", 0, user, 0, 0);
			// Moving the node empties the old folder and lists the node under moved.
			ws.ChangeWSItemParent(node, moved);
			Assert.Equal(0, ws.GetChildren(folder).RecordCount);
			Assert.Equal(name, ws.GetChildren(moved).GetCollect("Name"));
			// After both owner calls the owner is other, so other's custom hierarchy lists the
			// node and user's does not.
			ws.SetWSItemOwner(node, other, 803);
			ws.SetWSItemOwner(node, user, other);
			Assert.Equal(other, ws.GetWSNode(node).GetCollect("OwnerId"));
			Assert.NotNull(Find(ws.ListCustomWorkspaceHierarchy(other), "Id", node));
			Assert.Null(Find(ws.ListCustomWorkspaceHierarchy(user), "Id", node));
			Assert.NotNull(Find(ws.ListStandardWorkspaceHierarchy(), "Id", moved));

			// Backdates the node so that UpdateItemDate can be seen to set the date to the current
			// UTC year.
			qE.RunSQL("UPDATE WksHierarchy SET DateCreated = '2000-01-01' WHERE Id = ?", true, new DBParameter("", DbType.Int32, node));
			ws.UpdateItemDate(node);
			Assert.Equal(DateTime.UtcNow.Year, ((DateTime) ws.GetWSNode(node).GetCollect("DateCreated")).Year);

			// by type: a model type through the objects, a folder type through the nodes, user folders (11)
			qE.RunSQL("INSERT INTO WksFolderTypes (FolderTypesId, FolderName) VALUES (?, 'Reports')", true, new DBParameter("", DbType.Int32, 809));
			int reports = ws.CreateWSItem(809, "Reports", "", "", 0, user, 0, 0);
			Assert.NotNull(Find(ws.GetWSFolderTypes(), "FolderTypesId", 809));
			Assert.NotNull(Find(ws.GetWSItemListByType(1), "Id", node));
			Assert.Null(Find(ws.GetWSItemListByType(1), "Id", moved));
			Assert.NotNull(Find(ws.GetWSItemListByType(809), "Id", reports));
			Assert.NotNull(Find(ws.GetWSItemListByType(11), "Id", moved));
			Assert.Null(Find(ws.GetWSItemListByType(11), "Id", reports));

			// deleting a folder deletes what is under it
			ws.DeleteWSItem(moved);
			// node, its item and its model mapping go with the moved folder, while the first
			// folder stays.
			Assert.Equal(0, ws.GetWSNode(node).RecordCount);
			Assert.Equal(0, ws.GetWSItem(node).RecordCount);
			Assert.Equal(-1, ws.GetNodeIdFromModelId(model));
			Assert.Equal(1, ws.GetWSNode(folder).RecordCount);
		}

		[Fact]
		public void WorkspaceStorageStatePermissionsAndUserStateAreKept()
		{
			Workspace ws = new Workspace();
			int user = 811, other = 812;
			// node gets a new object; shortcut, owned by other, reuses that object through its
			// last argument.
			int node = ws.CreateWSItem(1, "Prices", "", "", 0, user, 0, 0);
			int objectId = (int) ws.GetWSNode(node).GetCollect("ObjectId");
			int shortcut = ws.CreateWSItem(1, "Prices", "", "", 0, other, 0, objectId);

			// storage and item state belong to the object, so a shortcut sees them
			ws.SetStorage(node, user, "<Storage/>");
			// Set through node by user, read through shortcut by other.
			Assert.Equal("<Storage/>", ws.GetStorage(shortcut, other));
			ws.SetStorage(node, user, "");
			Assert.Equal("", ws.GetStorage(node, user));
			ws.SetWSItemState(node, user, "open");
			Assert.Equal("open", ws.GetWSItemState(shortcut, user));
			// Item state is kept per user as well: other sees nothing on the same node.
			Assert.Equal("", ws.GetWSItemState(node, other));
			ws.SetWSItemState(node, user, "");
			Assert.Equal("", ws.GetWSItemState(node, user));

			// A second call for role 3 replaces its access type rather than adding a row, so three
			// calls leave two rows.
			ws.SetWSObjectPermissions(objectId, 3, 1);
			ws.SetWSObjectPermissions(objectId, 3, 2);
			ws.SetWSObjectPermissions(objectId, 4, 1);
			_CABMDataSet ds = ws.GetWSObjectPermissions(objectId);
			Assert.Equal(2, ds.RecordCount);
			Assert.Equal(2, Find(ds, "OrgRoleId", 3).GetCollect("AccessType"));

			string state;
			// Before any SetWSState the user's state is empty, and each later set replaces the
			// previous one.
			ws.GetWSState(user, out state);
			Assert.Equal("", state);
			ws.SetWSState(user, "<UI a='1'/>");
			ws.SetWSState(user, "<UI a='2'/>");
			ws.GetWSState(user, out state);
			Assert.Equal("<UI a='2'/>", state);

			// the object stays while a shortcut shows it
			ws.DeleteWSItem(node);
			// The permissions stay after node is deleted and are gone once shortcut, the remaining
			// item on the object, is deleted.
			Assert.Equal(2, ws.GetWSObjectPermissions(objectId).RecordCount);
			ws.DeleteWSItem(shortcut);
			Assert.Equal(0, ws.GetWSObjectPermissions(objectId).RecordCount);
		}
	}
}
