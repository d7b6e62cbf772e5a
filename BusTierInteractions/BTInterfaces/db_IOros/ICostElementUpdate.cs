using System;

using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	/// <summary>
	/// Dual COM interface; the GUID and member order are the binary contract with clients.
	/// </summary>
	[Guid("18EEF0D7-9C8E-4f1e-9B57-33FFEA27B5C7")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICostElementUpdate
	{
		/// <summary>
		/// implements the method to Add an entered cost element
		/// </summary>
		/// <param name="nModelId"></param> Identity of the Model
		/// <param name="nItemId"></param> Identity of the Item
		/// <param name="nPeriodId"></param> Identity of the Period 
		/// <param name="nScenarioId"></param> Identity of the Scenario
		/// <param name="strItemName"></param> Name of the Item
		/// <param name="strItemReference"></param> Reference of the Item
		/// <param name="nSourceId"></param> Soucre id of the Item
		/// <param name="nDestinationId"></param> Destination id of the Item
		/// <param name="nCost"></param> Cost of the cost element
		void AddEnteredCostElement(int nModelId,
			int nItemId,
			int nPeriodId,
			int nScenarioId,
			string strItemName,
			string strItemReference,
			int nSourceId,
			int nDestinationId,
			double nCost);

		/// <summary>
		/// The quantities and weights are object, so a caller can leave any of them as an empty
		/// VARIANT.
		/// </summary>
		void AddAssignment(int nModelId,
			int nItemId,
			int nPeriodId,
			int nScenarioId,
			int nSourceId,
			int nDestinationId,
			int nItemType,
			object vFixedQuantity,
			object vVariableQuantity,
			object vFixedWeight,
			object vVariableWeight);

		/// <summary>
		/// implements the method to update a cost element
		/// </summary>
		/// <param name="nModelId"></param> Identity of the Model
		/// <param name="nItemId"></param> Identity of the Item
		/// <param name="nPeriodId"></param> identity of the period
		/// <param name="nScenarioId"></param> scenario id for the cost element
		/// <param name="vFieldValues"></param> properties of the cost element
		void UpdateCostElement(int nModelId,
			int nItemId,
			int nPeriodId,
			int nScenarioId,
			object vFieldValues);

		/// <summary>
		/// implements the method to update a cost element based on an optional back flag
		/// </summary>
		/// <param name="nModelId"></param> Identity of the Model
		/// <param name="nItemId"></param> Identity of the Item
		/// <param name="nPeriodId"></param> identify of the period
		/// <param name="nScenarioId"></param> identify of the scenario
		/// <param name="vFieldValues"></param> value to be changed
		/// <param name="bNeedOptionalSideEffects"></param> flag wheather to invalidate the results or not
		void UpdateCostElement2(int nModelId,
			int nItemId,
			int nPeriodId,
			int nScenarioId,
			object vFieldValues,
			bool bNeedOptionalSideEffects);

		/// <summary>
		/// implements the method to delete a cost element
		/// </summary>
		/// <param name="nModelId"></param> Identity of the model
		/// <param name="nItemId"></param> Identity of the Item
		/// <param name="nPeriodId"></param> Idenity of the period
		/// <param name="nScenarioId"></param> Identity of the scenario
		void DeleteCostElement(int nModelId,
			int nItemId,
			int nPeriodId,
			int nScenarioId); 

		/// <summary>
		/// Looks up by source and destination only; unlike the Find method below, it takes no
		/// period or scenario.
		/// </summary>
		int GetIdBySrcDestAcct(int lModelId, int lSrcId, int lDestId);
		int GetIdByReference(int lModelId, string sReference, int iItemType);
		/// <summary>
		/// The extra results come back through ref parameters, which C# requires callers to
		/// initialise before the call.
		/// </summary>
		int FindExistingIdByRef(int lModelId, 
			string sReference,
			int lPeriodId,
			int lScenarioId,
			ref bool bExistsInThisPeriod,
			ref int lExistingParentId,
			ref string sExistingName);

		/// <summary>
		/// VariantBool makes the result a VARIANT_BOOL (-1 true, 0 false), the form Automation
		/// clients expect, instead of a 4-byte Win32 BOOL.
		/// </summary>
		[return: MarshalAs(UnmanagedType.VariantBool)] bool IsNameValidInNameSpace(int lModelId, string sName, int nItemType, int nItemId, int nParentId);
		[return: MarshalAs(UnmanagedType.VariantBool)] bool IsReferenceValidInNameSpace(int lModelId, string sReference, int nItemType, int nItemId, int nAnything);
		/// <summary>
		/// Shared assignments are addressed by driver and destination account within a period and
		/// scenario, not by an item id.
		/// </summary>
		void UpdateSharedAssignment(int nModelId, int nPeriodId, int nScenarioId,
			int nDriverId, int nDestAccountId, object vFieldValues);
	}
}
