/*
 * Declares COM-visible add, delete and name update of scenario levels, where each level is
 * identified by its int number.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("138804A9-0C25-4d3e-BFDC-F50CF7B5279D"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IScenarioLevelUpdate
	{
		void AddLevel(int scenarioLevel, string name);
		void DeleteLevel(int level);
		void UpdateLevel(int scenarioLevel, string name);
	}
}
