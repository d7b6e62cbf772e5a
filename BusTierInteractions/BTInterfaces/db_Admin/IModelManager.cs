/*
 * Model access rights, exposed to COM as a dual interface: read them by organisation role, user,
 * model, model type or user plus type, and set one role's rights on one model. Reads return data
 * sets; the single write takes the rights as a plain int.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin
{
	[Guid("DA189315-F977-4711-9A38-AE0D4C20C9F7")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IModelManager
	{
		string GetModelDbName();
		_CABMDataSet GetOrgRoleModelRights(int nModelId, int nRoleId);
		/// <summary>
		/// Narrows by a product ID string as well as the user ID.
		/// </summary>
		_CABMDataSet GetRightsForModelsByUser(int nUserId, string strProductId);
		_CABMDataSet GetAccessibleModelsByOrgRole(int nRoleId);
		void UpdateOrgRoleModelRights(int nModelId, int nRoleId, int nRights);
		_CABMDataSet GetModelUsers(int nModelId);
		_CABMDataSet GetModelUserRightsByModel(int nModelId);
		_CABMDataSet GetModelUserRightsByUser(int nUserId);
		/// <summary>
		/// Takes no filter, unlike its ByModel, ByUser and ByType siblings.
		/// </summary>
		_CABMDataSet GetModelUserRights();
		_CABMDataSet GetModelUserRightsByType(int nModelType);
		_CABMDataSet GetModelUserRightsByUserAndType(int nUserId, int nModelType);

	}
}
