/*
 * Declares COM-visible management of report templates, plus two database calls: running a command
 * string and reading database information by parameter.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("BA8C98A2-CFD3-45b6-A873-F1F2E65247A9"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IReports
	{
		int AddReportTemplate(string templateName, string description, string reportFileName, string reportFileClient, int bIsSystem, string owner);
		/// <summary>
		/// Delete and update return object, which COM callers see as a VARIANT, while add returns
		/// an int.
		/// </summary>
		object DeleteReportTemplate(int reportID);
		_CABMDataSet ExecuteCommand(string cmd);

		string GetDatabaseInfo(string param);
		_CABMDataSet GetReportTemplates();
		object UpdateReportTemplate(int reportTemplateID, string templateName, string description, int bIsUploaded, string reportFileName, string reportFileClient, int bIsSystem, string owner);
	}
}
