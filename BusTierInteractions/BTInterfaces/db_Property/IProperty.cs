/*
 * Declares COM-visible reads of properties and their categories, all returned as _CABMDataSet. The
 * two category reads and GetPropertiesForCategory take no model ID, while the property and
 * relation reads each take one.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Property
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("CDB8DC61-4B8E-423a-A32D-3ED0C263B29D"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IProperty
	{
    _CABMDataSet GetAllCategories();
    _CABMDataSet GetAllCategoryPropertyRelations(int nModelId);
    _CABMDataSet GetAllProperties(int nModelId);
    _CABMDataSet GetAllVisibleProperties(int nModelId);
    _CABMDataSet GetAttributesHierarchy(int nModelId);
    _CABMDataSet GetCategoriesAndProperties();
    _CABMDataSet GetItemPropertyRelation(int nModelId);
    _CABMDataSet GetPropertiesForCategory(int nCategoryID);
    _CABMDataSet GetAccountPropertiesForSearch(int nModelID);
	}
}
