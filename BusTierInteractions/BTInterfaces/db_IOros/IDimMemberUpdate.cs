/*
 * Declares the write operations on dimension members for COM clients: add, delete, and two update
 * forms, one taking a properties string and one changing only name and reference number.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
	using garretra.abcm.Datatier.DAL;

	[GuidAttribute("3A9F32D6-A3CE-414c-95E2-79A5A4E1AA40"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDimMemberUpdate
	{
		void AddDimMember(int modelID, int ID, int dimID, int parentID, string name, string refNum, int level);
		void DeleteDimMember(int modelID, int dimensionID, int ID);
		void UpdateDimMember(int modelID, int ID, string xmlProps);
		void UpdateDimMemberNameRefnum(int modelID, int ID, string name, string refNum);
	}
}
