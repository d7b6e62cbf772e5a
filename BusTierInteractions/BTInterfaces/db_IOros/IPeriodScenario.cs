/*
 * Declares COM-visible reads of period and scenario pairs: those active for one item, item type
 * and action, and all pairs in a model.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("87C88DC6-31BD-49fc-B654-054255DE9C39"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IPeriodScenario
  {
    _CABMDataSet GetActivePeriodScenarioPairs(int modelID, int itemID, int itemType, int action);
    _CABMDataSet GetModelPeriodScenarios(int modelID);
  }
}
