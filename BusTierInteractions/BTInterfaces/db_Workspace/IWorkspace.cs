/*
 * Declares COM-visible reads and writes on workspace nodes, which are identified by node ID and
 * arranged by parent ID. Per-node, per-user storage and state are read and written in matching
 * pairs: GetStorage with SetStorage, and GetWSItemState with SetWSItemState. GetWSState and
 * SetWSState are keyed by user alone. GetWSItemDefinition and GetWSState return their results
 * through out arguments rather than a return value. Hierarchies come in a standard form and a
 * per-user custom form.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Workspace
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("E18B422C-624F-46f9-AFF1-0F5A3BAD9E28"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IWorkspace
	{
		void ChangeWSItemParent (int lNodeId,int lNewParentId);
		int CreateWSItem (int lType, string strName, string strDescription, string strDefinition, int lDefaultModelId, int lUserId, int lParentId, int lExistingObjectId);
		void DeleteWSItem (int lNodeId);
    _CABMDataSet GetChildren (int nNodeId);
		int GetNodeIdFromModelId (int lModeId);
		string GetStorage (int lNodeId, int lUserId);
    _CABMDataSet GetWSFolderTypes();
    _CABMDataSet GetWSItem (int lNodeId);
		void GetWSItemDefinition (int lNodeId, out int enItemType, out string strDefinition);		
    _CABMDataSet GetWSItemListByType(int itemType);
		string GetWSItemState (int lNodeId, int lUserId);
    _CABMDataSet GetWSNode (int lNodeId);
    _CABMDataSet GetWSObjectPermissions (int lObjectId);
		void GetWSState (int lUserId, out string strState);
		/// <summary>
		/// Returns an int rather than a bool.
		/// </summary>
		int IsModelExists (string strModelName, int lParentId);

    _CABMDataSet ListCustomWorkspaceHierarchy (int lUserId);
    _CABMDataSet ListStandardWorkspaceHierarchy();

    /// <summary>
    /// Marshaled as VARIANT_BOOL, so COM callers see true as -1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool SaveWSItem (int ItemId, int lType, int lDefModelId, string strName, string strDescription, string strDefinition);
		void SetStorage (int lNodeId, int lUserId, string strStorage);
		void SetWSItemName (int lNodeId, string strName);
		void SetWSItemOwner (int lNodeId, int lOldUserId, int lNewUserId);
		void SetWSItemState (int lNodeId, int lUserId, string strState);
		void SetWSObjectPermissions (int lObjectId, int lOrgRoleId, int lAccessType);
		void SetWSState (int lUserId, string strStateXml);
		void UpdateItemDate (int lNodeId);
		void UpdateItemDescription (string itemName, int itemType, string strItemDesc);
	}
}
