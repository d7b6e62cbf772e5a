/*
 * Read access for COM clients to a model's dimension levels, plus an in-use check for one level.
 * IsInUse is marshalled as VARIANT_BOOL, so COM clients see -1 or 0 rather than a four-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for _IDimLevel.
	/// </summary>
	[Guid("810067FD-DDDB-437d-8D83-96AF490CC5D7")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDimLevel
	{
		_CABMDataSet GetDetails(int modelID, int dimensionID);
		_CABMDataSet GetLevels(int modelID);
		[return: MarshalAs(UnmanagedType.VariantBool)] bool IsInUse(int modelID, int dimensionID, int level);
	}
}
