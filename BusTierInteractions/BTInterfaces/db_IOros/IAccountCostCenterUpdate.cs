/*
 * Account items through a COM dual interface: add, update and delete them, look them up by
 * dimension members, reference, period and scenario, and run queries. Dimension IDs and dimension
 * member IDs travel as two separate object parameters, so COM callers pass them as VARIANTs.
 * Module ID and item type recur across members to pick the kind of item.
 */
using System;

using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	[Guid("6B787B58-FD60-48ed-AD14-0D5B9DE37A25")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAccountCostCenterUpdate
	{
		void AddAccount(int lModelId, int lItemId, string ItemName, string ItemReference, int PeriodId, int ScenarioId, int ModuleId, object DimIdArray, object DimMemberIdArray, int ItemType);
		int GetIdByDim(int lModelId, object lDimIDArray,object lDimMemIdArray,int iModuleId,int iItemType );
		int GetIdByDimPeriodScenario(int lModelId, object lDimIDArray,object lDimMemIdArray,int iModuleId, int iPeriodId,int iScenarioId,int iItemType);
		int GetIdByReferencePeriodScenario(int lModelId, string sReference, int iPeriodId,int iScenarioId,int iModuleId,int iItemType);
		/// <summary>
		/// Besides the int result, out parameters report whether the match exists in the given
		/// period and give the existing names and reference.
		/// </summary>
		int FindExistingIdByDimRef(int lModelId, object lDimIDArray,object lDimMemIdArray,int lPeriodId,int lScenarioId,int iModuleId,int iItemType, out bool bExistsInThisPeriod, out string sExistingNames,out string sExistingReference);
		void UpdateAccount(int lModelId, int lModuleId, int lItemId, int lUnused1, int lPeriodId, int lScenarioId, object vFieldValues);
		/// <summary>
		/// Same arguments as UpdateAccount plus a flag for optional side effects.
		/// </summary>
		void UpdateAccount2(int lModelId, int lModuleId, int lItemId, int lUnused1, int lPeriodId, int lScenarioId, object vFieldValues, bool bNeedOptionalSideEffects);
		void DeleteAccount(int lModelId, int lModuleId, int lItemId, int lItemType, int lPeriodId, int lScenarioId);
		bool IsReferenceValidInNameSpace(int lModelId, string sReference, int nModuleId);
		/// <summary>
		/// Table, view, field list, where clause and order arrive as separate strings, with a
		/// UseTable flag.
		/// </summary>
		_CABMDataSet RunQuery(int lModelId, string TableName, string ViewName, string Fields, string Where, string Order, bool UseTable);
		/// <summary>
		/// Takes a signature as an object, a unique number and a maximum length, and returns a
		/// string.
		/// </summary>
		string FormatNameFromSignature(Object DimSignatureArray,int nUniqueNumber,int nMaxLen);
		/// <summary>
		/// Four flags pick which extra sources the search query draws on.
		/// </summary>
		_CABMDataSet RunAccountSearchQuery(int lModelId, int nPeriodId, int nScenarioId, string Fields, string strFrom, string Where, bool UseDriverTable,bool UseAttrAssocTabl, bool UseDimMemberView,bool UseDimensionTable);
	}
}
