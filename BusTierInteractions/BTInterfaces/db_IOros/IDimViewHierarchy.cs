/*
 * Declares COM-visible reads of a dimension view's hierarchy: one item's parent ID, all item IDs
 * for a module, period and scenario, and an item's ancestor IDs.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
	using garretra.abcm.Datatier.DAL;

	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual), GuidAttribute("9A8C732F-896B-45e8-96CA-583C7A4B08A3")]
	public interface IDimViewHierarchy
	{
    int GetParentId(int lModelId,	int lDimViewId,	int lItemId);
    _CABMDataSet GetAllDimViewItemIds(int nModelId, int nDimViewId, int nModuleId, int nPeriodId, int nScenarioId);
    object GetAncestorIds(int nModelId,	int nAcctId,	int nPeriodId, int nScenarioId);
	}
}
