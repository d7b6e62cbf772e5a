using System;
using System.Collections.Generic;
using System.Data;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_ioros;
using garretra.abcm.Datatier.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Periods, scenarios, their levels, the model's period-scenario pairs and model modules (models 300..309).</summary>
	public class PeriodsTests
	{
		private readonly QueryExecutor qE = QueryExecutor.Instance;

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
			int year = update.AddPeriodDefinition("PerYear", "PY", 0, 1, new DateTime(2030, 1, 1), new DateTime(2030, 12, 31), "y");
			int jan = update.AddPeriodDefinition("PerJan", "PJ", year, 2, new DateTime(2030, 1, 1), new DateTime(2030, 1, 31), "");
			Assert.True(year > 0);
			Assert.Equal(year + 1, jan);

			cPeriod period = new cPeriod();
			Assert.Equal(jan, period.GetPeriodIdByName("perjan"));
			Assert.Equal(jan, period.GetPeriodIdByReference("pj"));
			Assert.Equal(0, period.GetPeriodIdByName("PerNone"));
			Assert.Equal("PerYear", period.GetPeriodName(year));
			Assert.Equal("PJ", period.GetPeriodByName("PERJAN").GetCollect("Refnum"));
			Assert.Equal(new DateTime(2030, 1, 31), period.GetPeriodByReference("Pj").GetCollect("EndDate"));
			List<object> ids = Column(period.GetPeriods(), "Id");
			Assert.True(ids.IndexOf(year) < ids.IndexOf(jan));

			update.UpdatePeriod(jan, "PerJanuary", "PJ1", 3, new DateTime(2030, 1, 2).ToOADate(), new DateTime(2030, 2, 1), "d");
			_CABMDataSet ds = period.GetPeriodByReference("PJ1");
			Assert.Equal("PerJanuary", ds.GetCollect("Name"));
			Assert.Equal(new DateTime(2030, 1, 2), ds.GetCollect("BeginDate"));
			Assert.Equal(3, qE.RunSQLReturnObject("SELECT LevelId FROM Period WHERE Id = ?", true, new DBParameter("Id", DbType.Int32, jan)));
			Assert.Equal(year, qE.RunSQLReturnObject("SELECT ParentId FROM Period WHERE Id = ?", true, new DBParameter("Id", DbType.Int32, jan)));

			update.DeletePeriod(jan);
			Assert.Equal(0, period.GetPeriodIdByReference("PJ1"));
			Assert.Equal("", period.GetPeriodName(jan));
		}
	}
}
