/*
 * Declares COM-visible add, delete and name update of period levels, where each level is
 * identified by its int number.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("2F9C7493-085F-4fb8-8746-67C8D30104A4"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IPeriodLevelUpdate
	{
		void AddLevel(int periodLevel, string name);
		void DeleteLevel(int level);
		void UpdateLevel(int periodLevel, string name);
	}
}
