/*
 * Declares the COM-visible call that adds one hierarchy entry to a dimension view, linking an item
 * to its parent.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("421DD739-988D-485b-9D95-A885C4ECA999"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDimViewHierarchyUpdate
	{
		void AddHierarchyEntry(int ModelId, int DimViewId, int ItemId, int ParentId, int TerminalDimMemberId, string Refnum, string Name);
	}
}
