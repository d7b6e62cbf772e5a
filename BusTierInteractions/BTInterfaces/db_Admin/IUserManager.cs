/*
 * Users through a COM dual interface: map an NT SID string to an int user ID and back, add and
 * delete users, and read a user's admin status, operational and organisation roles and licenses,
 * the last optionally per product GUID string.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin
{
	[Guid("35973910-2CF0-4521-8C79-3E15984BFE28")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUserManager
	{
		int GetUserIdFromSID(string strNTSID);
		int AddUser(string strNTSID);
		/// <summary>
		/// Delete and the two role-clearing calls return bool, unlike the void removals in the role
		/// managers.
		/// </summary>
		bool DeleteUser(int nUserId);
		bool IsAdmin(int nUserId);
		_CABMDataSet GetUsers();
		_CABMDataSet GetUserSIDFromId(int nUserId);
		_CABMDataSet GetOperationalRolesForUser(int nUserId);
		_CABMDataSet GetOrganizationRolesForUser(int nUserId);
		_CABMDataSet GetLicenseForUser(int nUserId);
		bool RemoveAllUserOpRoles(int nUserId);
		bool RemoveAllUserOrgRoles(int nUserId);
		_CABMDataSet GetLicenseForUserByProduct(int nUserId, string strProductGUID);
	}
}
