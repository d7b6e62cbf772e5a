/*
 * Count and total queries over a model, exposed to COM as a dual interface. Each result is a
 * scalar, an int count or a double cost total, rather than a data set. Module, period and scenario
 * narrow the result only for the members that take them.
 */
using System;
using System.Runtime.InteropServices;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil
{
	[Guid("885D3DF7-1991-4c95-BDC0-05C25FCBC299")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IModelSummary
	{
		/// <summary>
		/// Only the account count offers the includeBalAdj flag.
		/// </summary>
		int GetNumOfAccounts(int modelID, int moduleID, int periodID, int scenarioID, bool includeBalAdj);
		int GetNumOfCenters(int modelID, int moduleID, int periodID, int scenarioID);
		int GetNumOfCostElements(int modelID, int periodID, int scenarioID, int ceType);
		int GetNumOfCycles(int modelID, int periodID, int scenarioID);
		int GetNumOfDrivers(int modelID);
		int GetNumOfExternalUnits(int modelID, int periodID, int scenarioID);
		int GetNumOfPeriods(int modelID);
		int GetNumOfScenarios(int modelID);
		double GetTotalCost(int modelID, int moduleID, int periodID, int scenarioID);
	}
}
