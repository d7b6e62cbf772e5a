/*
 * Declares COM-visible lookups of dimension views within a model.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("5D3B10DD-ED63-4f6d-BE25-FE8EA43C401A"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IDimView
	{
		object GetDefaultDimViewId(int modelID, int moduleID);
    /// <summary>
    /// moduleID is a short here but an int in GetDefaultDimViewId, so callers narrow it to 16 bits.
    /// </summary>
    _CABMDataSet GetDimViewIds(int modelID, short moduleID);
    _CABMDataSet GetDimViews(int modelID);
	}
}
