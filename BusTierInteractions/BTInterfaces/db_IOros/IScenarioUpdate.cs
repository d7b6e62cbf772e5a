/*
 * Declares COM-visible writes to scenarios: scenario definitions, which take no model ID, and the
 * links between scenarios and models.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;

  [GuidAttribute("4A045AC2-A149-4d11-A5DD-D3780FEA1DC7"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IScenarioUpdate
  {
    void AddScenario (int modelID, int ID);
    /// <summary>
    /// Returns an int. Here level comes before the parent scenario ID, the reverse of the order in
    /// AddPeriodDefinition.
    /// </summary>
    int AddScenarioDefinition(string scenarioName, string refNum, int level, int parentScenarioID, string description);
    void DeleteModelScenario(int modelID, int scenarioID);
    void DeleteScenario(int scenarioID);
    void UpdateScenario(int scenarioID, string scenarioName, string refNum, int periodLevel, string description);
  }
}
