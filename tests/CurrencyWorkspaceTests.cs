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
			for (ds.MoveFirst(); !ds.adoEOF; ds.MoveNext())
				if (Equals(ds.GetCollect(column), value))
					return ds;
			return null;
		}

		private static string Unique()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		[Fact]
		public void CurrencyDefinitionsAreAddedReadUpdatedAndDeleted()
		{
			CurrencyUpdate update = new CurrencyUpdate();
			Currency currency = new Currency();
			int id = update.AddCurrencyDefinition("Euro", "Euro", "EUR", 978, "E", 100, "Cent",
				new DateTime(2002, 1, 1), DBNull.Value, true);
			int other = update.AddCurrencyDefinition("Dollar", "US dollar", "USD", 840, "$", 100, "Cent", null, null, false);
			Assert.True(id > 0);
			Assert.Equal(id + 1, other);
			_CABMDataSet ds = Find(currency.GetCurrencyDefinitions(), "ID", id);
			Assert.Equal(1, ds.GetCollect("IsOfficialRegimeCurrency"));
			Assert.Equal(DBNull.Value, ds.GetCollect("EndDate"));

			update.UpdateCurrencyDefinition(id, "Euro", "European euro", "EUR", 978, "EU", 100, "Cent",
				new DateTime(2002, 1, 1), new DateTime(2099, 12, 31), false);
			ds = Find(currency.GetCurrencyDefinitions(), "ID", id);
			Assert.Equal("European euro", ds.GetCollect("FullName"));
			Assert.Equal("EU", ds.GetCollect("SymbolString"));
			Assert.Equal(0, ds.GetCollect("IsOfficialRegimeCurrency"));
			Assert.Equal(new DateTime(2099, 12, 31), ds.GetCollect("EndDate"));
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
			update.AddCurrencyRate(from, to, 801, 802, 0, 0.9);
			update.AddCurrencyRate(from, to, 801, 803, 0, 0.8);
			Assert.True(currency.RateExists(from, to, 801, 802));
			Assert.False(currency.RateExists(to, from, 801, 802));
			Assert.False(currency.RateExists(from, to, 802, 801));

			update.UpdateCurrencyRate(from, to, 801, 802, 1, 0.95);
			_CABMDataSet ds = currency.GetCurrencyRates();
			int seen = 0;
			for (; !ds.adoEOF; ds.MoveNext())
				if ((string) ds.GetCollect("CyFrom") == from)
				{
					bool updated = (int) ds.GetCollect("ScenarioId") == 802;
					Assert.Equal(updated ? (short) 1 : (short) 0, ds.GetCollect("Origin"));
					Assert.Equal(updated ? 0.95 : 0.8, ds.GetCollect("Rate"));
					seen++;
				}
			Assert.Equal(2, seen);

			update.DeleteCurrencyRate(from, to, 801, 802);
			Assert.False(currency.RateExists(from, to, 801, 802));
			Assert.True(currency.RateExists(from, to, 801, 803));

			string regime = "R" + Unique();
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
			reports.UpdateReportTemplate(id, "Cost 3", "costs 3", 0, "x.rpt", "x_c.rpt", 0, "carol");
			_CABMDataSet ds = Find(reports.GetReportTemplates(), "Id", id);
			Assert.Equal("Cost 3", ds.GetCollect("Name"));
			Assert.Equal(file + "2.rpt", ds.GetCollect("ReportFileName"));
			Assert.Equal(file + "2_c.rpt", ds.GetCollect("ReportFileNameClient"));
			Assert.Equal("carol", ds.GetCollect("Owner"));

			string count = "SELECT COUNT(*) AS N FROM Report WHERE Id = " + id;
			Assert.Equal(1, reports.ExecuteCommand(count).GetCollect("N"));
			reports.DeleteReportTemplate(id);
			Assert.Equal(0, reports.ExecuteCommand(count).GetCollect("N"));
		}
	}
}
