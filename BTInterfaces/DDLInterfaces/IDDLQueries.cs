/*
 * Per-model database operations exposed to COM, each keyed only by a model ID. The fixed GUID is
 * the interface's COM identity. Because the interface is dual, clients can bind through the
 * vtable, so reordering or changing these members breaks compiled callers.
 */
using System;
using System.Runtime.InteropServices;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BTInterfaces.DDLInterfaces
{

	[Guid("B899F242-849F-4f08-B2A8-2448F164C6E8")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDDLQueries
	{
		bool CreateModelInModelDatabase(int modelID);
		bool DropDDLs(int modelID);
		void GenerateReportTables(int modelID);
		bool AnalyzeTablesAfterImport(int modelID);
		bool AnalyzeTablesAfterCalc(int modelID);
	}
}
