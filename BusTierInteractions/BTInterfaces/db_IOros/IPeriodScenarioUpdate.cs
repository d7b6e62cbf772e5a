/*
 * Declares COM-visible add, delete and update of a model's period and scenario pairs, each keyed
 * by model, period and scenario IDs. Add takes state, access, status and notes separately, while
 * update takes its changes as one string.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;

	[GuidAttribute("0BC9F1CC-E6E8-4934-B307-B7247AFA78FF"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IPeriodScenarioUpdate
	{
		void AddPeriodScenario(int modelID, int periodID, int scenarioID, int dataState, int viewerAccess, int calcStatus, string notes);
		void DeletePeriodScenario(int modelID, int periodID, int scenarioID);
		void UpdatePeriodScenario(int modelID, int periodID, int scenarioID, int unUsed1, int unUsed2, int unUsed3, string xmlProps);
	}
}
