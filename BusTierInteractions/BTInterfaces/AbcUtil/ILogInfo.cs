/*
 * Writing, reading and deleting log entries, through a COM dual interface, in an admin store and
 * in per-model stores. The model variants take the same arguments as the admin ones plus a model
 * ID first. Entries are keyed by an operation ID string, which both text lookups and the delete
 * use.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.AbcUtil
{
	[Guid("78A6FEDA-CAA1-4883-88CC-B1D2540E8D1B")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILogInfo
	{
		string BuildXMLFromRS(_CABMDataSet DS);
		bool DeleteModelLogByOperationId(string operationID);
		string GetAdminLogText(string operationID);
		string GetLogInfoFromAdminDB(string userName);
		string GetLogInfoFromModelDB(int modelID, string userName);
		string GetModelLogText(int modelID, string operationID);
		string Test(int ID);
		/// <summary>
		/// Entry type and operation type are plain ints; the allowed codes are not defined in this
		/// contract.
		/// </summary>
		void WriteAdminLog(string userName, int entryType, string operationID, int operationType, string logText);
		void WriteModelLog(int modelID, string userName, int entryType, string operationID, int operationType, string logText);
	}
}
