/*
 * Declares the one COM-visible call that lists the modules of a single model, returned as a
 * _CABMDataSet.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("1D75D1A3-CB9C-4df1-BCE0-0D09340006F6"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IModelModule
	{
    _CABMDataSet GetModules(int modelId);
	}
}
