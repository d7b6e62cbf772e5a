/*
 * Declares COM-visible reads over a model's dimension view tree, and every member takes a period
 * ID and a scenario ID. Top-level rows and children each come in a full form and a partial form
 * that also takes a top row ID and a count of rows to get. Cost elements and items can be read by
 * an ID list, by relation or by a source flag. The Report variants return a _CABMDataSet narrowed
 * by a filter string instead of returning a string.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_ModelHierarchy
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("7ECA0A36-74DB-4201-9B62-063FFA0350CC"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IDimViewProvider
  {
    _CABMDataSet GetAllDimViewItemIds(int nModelId, int nDimViewId, int nModuleId, int nPeriodId, int nScenarioId);
    string GetTopLevel (int nModelId, int nDimViewId, int nModuleId, int nPeriodId, int nScenarioId);
    string GetTopLevelPartialSet(int nModelId, int nDimViewId, int nModuleId, int nPeriodId, int nScenarioId, int nTopRowId, int nNumRowsToGet);
    string GetChildren (int nModelId, int nDimViewId, int nModuleId, int nParentId, int nParentTypeId, int nPeriodId, int nScenarioId);
    string GetChildrenPartialSet(int nModelId, int nDimViewId, int nModuleId, int nParentId, int nParentTypeId, int nPeriodId, int nScenarioId, int topRowId, int numRowsToGet);

    string GetCostElementItems(int nModelId, int nPeriodId, int nScenarioId, string strItemIds);
    string GetCostElements(int nModelId, int unUsed, int eunUSed, bool isSource, int nItemId, int nPeriodId, int nScenarioId);
    string GetCostElementsPartialSet(int nModelId, int unUsed, int eunUSed, bool isSource, int nItemId, int nPeriodId, int nScenarioId, int topRowId, int numRowsToGet);
    _CABMDataSet GetCostElementsReport(int nModelId, int unUsed, int eunUSed, bool isSource, int nItemId, int nPeriodId, int nScenarioId, string filterString);
    string GetItems(int nModelId, int nPeriodId, int nScenarioId, string strItemIds);
    /// <summary>
    /// Unlike GetItems, this takes a last max ID and a row count in place of an ID list.
    /// </summary>
    string GetItems2(int nModelId, int nPeriodId, int nScenarioId, bool isSource, int nLastMaxId, int nItemId, int nModuleId, int nNumRowsToGet);
    string GetItemsByRelation (int nModelId, int nPeriodId, int nScenarioId, int nAcctId, bool inComing);
    _CABMDataSet GetRootReport (int nModelId, int nDimViewId, int nModuleId, int nPeriodId, int nScenarioId, string filterString);

  }
}
