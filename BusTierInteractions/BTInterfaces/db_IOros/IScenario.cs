/*
 * Declares COM-visible scenario lookups, and of these only GetModelScenarios takes a model ID.
 * Lookups by name and by reference each come in a _CABMDataSet form and an int ID form.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("6C4D07A9-07B6-4508-8DF9-11D9FEF3DE02"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IScenario
  {
    _CABMDataSet GetModelScenarios(int modeID);
    _CABMDataSet GetScenarioByName(int unUsed, string name);
    _CABMDataSet GetScenarioByReference(string reference);
    int GetScenarioIdByName(int unUsed, string name);
    int GetScenarioIdByReference(string reference);
    /// <summary>
    /// Returned as an LPWStr rather than the default BSTR.
    /// </summary>
    [return: MarshalAs(UnmanagedType.LPWStr)]
    string GetScenarioName(int scenarioID);
    _CABMDataSet GetScenarios();
  }
}
