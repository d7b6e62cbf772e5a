/*
 * Declares COM-visible reads of drivers: a model's root entries, the children of a parent named by
 * both ID and type ID, all drivers as a string, and metadata per property ID.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
	using garretra.abcm.Datatier.DAL;

	[GuidAttribute("FF131821-4586-4567-A740-648686BCD2EE"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDriver
	{
		_CABMDataSet GetRoot(int nModelId);
		_CABMDataSet GetChildren(int nModelId, int nParentId, int nParentTypeId);
		string GetDrivers(int nModelId);
		_CABMDataSet GetDriverImplTypeMetaData(int nModelId, int nPropId);
		_CABMDataSet GetDriverQuantityTypeMetaData(int nModelId, int nPropId);
	}
}
