using System;
using garretra.abcm.Datatier.BTDBInterfaces.AbcUtil;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_Models;

namespace garretra.abcm.Datatier.Example
{
	/// <summary>
	/// Creates a model, adds a period and a scenario to it and reads them back, through the data tier's
	/// components, on the MariaDB that db/start.sh starts (connection settings from db/settings.env).
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			int modelId = new cModels().AddModel("Example model", "made by the README's example", 1);

			int periodId = new cPeriodUpdate().AddPeriodDefinition("January 2026", "P2026-01", 0, 1,
				new DateTime(2026, 1, 1), new DateTime(2026, 1, 31), "the example's period");
			int scenarioId = new cScenarioUpdate().AddScenarioDefinition("Actual", "ACT", 1, 0, "the example's scenario");
			new cPeriodScenarioUpdate().AddPeriodScenario(modelId, periodId, scenarioId, 0, 0, 0, "");

			cModelSummary summary = new cModelSummary();
			Console.WriteLine("model {0}: {1} period(s), {2} scenario(s), {3} driver(s)", modelId,
				summary.GetNumOfPeriods(modelId), summary.GetNumOfScenarios(modelId), summary.GetNumOfDrivers(modelId));
			Console.WriteLine("period {0}: {1}", periodId, new cPeriod().GetPeriodName(periodId));
			Console.WriteLine("scenario {0}: {1}", scenarioId, new cScenario().GetScenarioName(scenarioId));
		}
	}
}
