/*
 * Declares COM-visible writes to drivers and driver centers. A driver can be added in three forms:
 * with implementation and quantity types, with field values packed into one object, or with every
 * setting as its own argument. FindExistingIdByName hands back the existing driver and quantity
 * types through ref arguments. UpdateDriver takes those same two types as inputs, so a caller can
 * look them up first and pass them on.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("C2C5F450-C6C8-46c0-B6BC-17A212E32861"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IDriverUpdate
	{
		int FindExistingIdByName(int lModelId, int iItemType, string DriverName, ref int ExistingDriverType, ref int ExistingQuantityType);
		void AddDriver(int nModelId, int nDriverId, int nParentId, string strItemName, string strDescription, int nImplId, int nQuantityId);
		void AddDriver2(int nModelId, int nDriverId, int nParentId, string strDriverName, object vFieldValues);
		void AddDriver3
		(
			int nModelId, int nDriverId, int nParentId, string strDriverName, string strDescription,
			int nImplementationType, int nQuantityType, string strFormula, int nUseFixedQuantities, int nUseVariableQuantities,
			int nUseWeightedQuantities, int nIdleFlowMethod, int nSequenceNumber, int nFixedDQOverride,
      int nVariableDQOverride, int nUserEnteredCostAllocation
		);

		/// <summary>
		/// Passed by ref, so any change the implementation makes to the string comes back to the
		/// caller.
		/// </summary>
		void UpdateDriver(int nModelId, int nDriverId, int eExistingDriverType, int eExistingQuantityType, ref string xmlProps);

		void DeleteDriver(int nModelId, int nDriverId);

		void AddDriverCenter(int nModelId, int nDriverId, int nDriverTypeId, int nParentId, string strItemName);

		void UpdateDriverCenter(int nModelId, int nDriverId, int nDriverTypeId, int nParentId, string strItemName);

		void DeleteDriverCenter(int nModelId, int nDriverCenterId);

		[return: MarshalAs(UnmanagedType.VariantBool)]
		bool IsDriverUsed(int lModelId, int lDriverId);
	}
}
