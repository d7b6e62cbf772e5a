/*
 * Declares COM-visible add, delete and update of dimensions, where an update takes the changed
 * properties as one string rather than as separate arguments.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("3195C74B-E80F-41b1-B4B0-BD4435C99BD5"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDimensionUpdate
	{
    void AddDimension(int modelID, int dimID, string name, string reference, int icon, string description);
		void DeleteDimension(int modelID, int dimID);
		void UpdateDimension(int modelID, int dimID, string xmlProps);
	}
}
