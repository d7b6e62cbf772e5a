/*
 * Declares the COM-visible call that adds a dimension view to a model for one module, optionally
 * marked as the default.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("6FC1B098-77F7-4042-B185-E52EBE96FE0F"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDimViewUpdate
	{
		void AddDimView(int ModelId, int ItemId, string Name, int module, bool IsDefault);
	}
}
