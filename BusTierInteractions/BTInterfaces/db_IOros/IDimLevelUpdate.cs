/*
 * The COM dual write interface for dimension levels: add a level by name, rename it, or delete it.
 * An existing level is identified by model ID, dimension ID and an int level.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for _IDimLevelUpdate.
	/// </summary>
	[Guid("4417C889-468C-4e4a-9EFF-619AA067BE0F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDimLevelUpdate
	{
		void AddLevel(int modelID, int dimensionID, string Name);
		void DeleteLevel(int modelID, int dimensionID, int level);
		void UpdateLevel(int modelID, int dimensionID, int level, string Name);
	}
}
