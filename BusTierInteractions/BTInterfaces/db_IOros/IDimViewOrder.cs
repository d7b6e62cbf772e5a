/*
 * Declares COM-visible reads of the dimension order within a dimension view and of a model's
 * structural dimensions, both returned as _CABMDataSet.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("B47D211F-EE86-43bd-9899-D0E73C1FC21D"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IDimViewOrder
  { 
    _CABMDataSet GetDimViewOrder(int modelID, int dimViewId, bool ascendingOrder);
    _CABMDataSet GetStructuralDimensions(int modelID );
  }
}
