/*
 * Organisation roles through a COM dual interface: create, rename and delete roles and manage user
 * membership. It mirrors IOpRoleManager but can also create and delete roles.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin
{
	/// <summary>
	/// Summary description for _IOrgRoleManager.
	/// </summary>

	[Guid("A9BD3D5F-DB98-48c3-B09A-CA268595C856")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IOrgRoleManager
	{
		/// <summary>
		/// Takes only a name and returns an int, whereas every other member takes an nOrgRole int.
		/// </summary>
		int AddOrgRole(string strName);
		void DeleteOrgRole(int nOrgRole);
		void RenameOrgRole(int nOrgRole, string strNewName);
		void AddUserToOrgRole(int nOrgRole, int nUserId);
		void RemoveUserFromOrgRole(int nOrgRole, int nUserId);
		void RemoveAllUsersFromOrgRole(int nOrgRole);
		_CABMDataSet GetOrganizationRoles();
		_CABMDataSet GetUsersForOrganizationRole(int nOrgRole);
	}
}
