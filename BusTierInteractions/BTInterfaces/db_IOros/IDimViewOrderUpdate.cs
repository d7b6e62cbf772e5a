/*
 * Declares the COM-visible call that records one dimension's sequence number within a dimension
 * view.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("C7CDFE33-A493-4289-B66D-DA5C4C936878"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDimViewOrderUpdate
	{
		void AddDimViewOrder(int lModelId, int lDimViewId, int lDimId, int lSequenceNo);
	}
}
