/*
 * Operational roles through a COM dual interface: list the roles and each role's users, and add,
 * remove or clear user membership. Roles and users are identified only by int IDs.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin
{
	[Guid("DB8236DA-4C98-4faa-B0AF-3B49C14CF9C2")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IOpRoleManager
	{
		_CABMDataSet GetOperationalRoles();
		_CABMDataSet GetUsersForOperationalRole(int nOpRole);
		void AddUserToOpRole(int nOpRole, int nUserId);
		void RemoveUserFromOpRole(int nOpRole, int nUserId);
		/// <summary>
		/// Bulk form of RemoveUserFromOpRole, taking no user ID.
		/// </summary>
		void RemoveAllUsersFromOpRole(int nOpRole);
	}
}
