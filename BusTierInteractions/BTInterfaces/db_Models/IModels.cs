/*
 * Declares COM-visible model management: adding and deleting models both directly and in admin,
 * generating report tables, reading model info, resetting a model, and updating its default
 * quantity and info.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Models
{
	using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("D7D21A2A-D225-4e7e-9D46-8406C0D73E1A"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IModels
	{
    int AddModel(string modelName, string description, short dataBaseID);
    int AddModelInAdmin(short modelType, string modelName, string description, short dataBaseID);
    int DeleteModel(int modelID);
    void DeleteModelInAdmin (int modelID);  
    void GenerateReportTables(int modelID);
    _CABMDataSet GetModelInfo(int modelID);
    /// <summary>
    /// Returns object, which COM callers see as a VARIANT, unlike GetModelsByType, which returns a
    /// _CABMDataSet.
    /// </summary>
    object GetModels();
    _CABMDataSet GetModelsByType(short modelType);
    void ResetModel(int modelID);
    void UpdateDefaultQuantity(int modelID, double defOutputQty);
    short UpdateModelInfo(int modelID, string name, string description, string options);
  }
}
