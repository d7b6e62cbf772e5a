/*
 * Attribute data for a model, written through a COM dual interface: adding, updating and deleting
 * attributes of several kinds (plain, centers, dimension attributes and members, tags, bool,
 * formula, numeric, text and periodic numeric) and their associations with model items per period
 * and scenario. Every member takes modelID first. Adds take caller-supplied IDs and types. Most
 * updates pass properties as an XML string by ref, so the implementation can change the caller's
 * copy. Several members carry parameters named unUsed that callers must still supply.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	[Guid("2ACA6D60-8B5E-4b3d-8424-0A815EECEBA9")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	//These methods are supposed to be implemented by Database Wizards. 
	//It is the responsibility of the Database group to
	// a.Validate all parameters that are passed in to the method. 
	// b.Sanity check the result before passing the ADO recordset to the Business
	// Tier. 
	// At the least they should verify that the connection string is not null or an empty string, after substituting any
	// macros in it. They must substitute ? with the modelID in the Connection String. If the Connection string is null then
	// it should log an error and throw an exception.
	public interface IAttributeUpdate
	{
		/// <summary>
		/// The caller supplies the attribute ID; nothing is returned, unlike AddDimAttribute.
		/// </summary>
		void AddAttribute(int modelID, int attributeID, int atributeType, string name, string reference, int parentID);
		void AddAttributeAssociation(int modelID, int associationID, int periodID, int scenarioID, int attributeID, int attributeType, int modelItemID , int modelItemType);
		/// <summary>
		/// Adds the association and its string value in one call; the next member does the same
		/// with a double.
		/// </summary>
		void AddAttributeAssociationAndStringValue(int modelID, int associationID, int periodID, int scenarioID, int attributeID, int attributeType, int modelItemID, int modelItemType,string sValue);
		void AddAttributeAssociationAndNumericValue(int modelID, int associationID, int periodID, int scenarioID, int attributeID, int attributeType, int modelItemID, int modelItemType,double dValue);
		void AddAttributeCenter(int modelID, int attributeCenterID, int attributeCenterType, string name, string reference, int parentID);
		/// <summary>
		/// The only Add member here that returns an int.
		/// </summary>
		int AddDimAttribute(int modelID, int dimAttributeID, int dimAttributeType, string name, string reference, int parentID);
		void AddDimAttributeMember(int modelID, int dimAttibuteMemberID, int dimAttributeMemberType, string name, string reference, int parentID, int dimensionID);
		/// <summary>
		/// Links a dimension member, given with its dimension ID, to a model item for one period
		/// and scenario; the second parameter is named unUsed.
		/// </summary>
		void AddDimAttributeMemberAssociation(int modelID, int unUsed, int periodID, int scenarioID, int dimID, int dimAttributeMemberID, int modelItemID, int modelItemType);
		/// <summary>
		/// Default value and formula are typed object, so COM callers pass VARIANTs.
		/// </summary>
		void AddPeriodicNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, int periodID, int scenarioID, object defaultValue, object formula); 
		void AddTagAttribute(int modelID, int tagAttributeID, int tagAttributeType, string name, string reference, int parentID);
		void AddValueBoolAttribute(int modelID, int boolAttributeID, int boolAttributeType, string name, string reference, int parentID, bool defaultValue);
		/// <summary>
		/// Formula and default value are both strings.
		/// </summary>
		void AddValueFormulaAttribute(int modelID, int formulaAttributeID, int formulaAttributeType, string name, string reference, int parentID, string formula, string defaultValue);
		/// <summary>
		/// The default value is an int here, while association numeric values elsewhere in this
		/// interface are doubles.
		/// </summary>
		void AddValueNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, string name, string reference, int parentID, string measure, int defaultValue);
		void AddValueTextAttribute(int modelID, int textAttributeID, int textAttributeType, string name, string reference, int parentID, string defaultValue);
		void DeleteAllAssociations(int modelID, int periodID, int scenarioID, int itemID, int itemType);
		void DeleteAttribute(int modelID, int attributeID);
		/// <summary>
		/// The association is found by period, scenario, attribute and item IDs; the two type
		/// parameters are named _unUsed.
		/// </summary>
		void DeleteAttributeAssociation(int modelID, int periodID, int scenarioID, int attributeID, int attributeType_unUsed, int modelItemID, int modelItemType_unUsed);
		void DeleteAttributeCenter(int modelID, int attributeCenterID);
		/// <summary>
		/// Needs the dimension ID besides the attribute ID; the third parameter is named unUsedID.
		/// </summary>
		void DeleteDimAttribute(int modelID, int dimAttributeID, int unUsedID, int dimID);
		void DeleteDimAttributeMember(int modelID, int dimAttributeMemberID, int unUsedID, int dimensionID);
		void DeleteDimAttributeMemberAssociation(int modelID, int periodID, int scenarioID, int dimID, int modelItemID, int modelItemType);
		/// <summary>
		/// Plural form keyed by a dimension member, whereas DeleteDimAttributeMemberAssociation is
		/// keyed by a model item and its type.
		/// </summary>
		void DeleteDimAttributeMemberAssociations(int modelID, int periodID, int scenarioID, int dimID, int dimMemberID);
		void DeleteTagAttribute(int modelID, int tagAttributeID);
		void DeleteValueBoolAttribute(int modelID, int boolAttributeID);		
		void DeleteValueFormulaAttribute(int modelID, int formulaAttributeID);
		void DeleteValueNumericAttribute(int modelID, int valueNumericAttributeID);
		void DeleteValueTextAttribute(int modelID, int valueTextAttributeID);
		/// <summary>
		/// xmlProps is by ref, so any change the implementation makes reaches the caller.
		/// </summary>
		void UpdateAttribute(int modelID, int itemID, int unUsed1, ref string xmlProps);
		/// <summary>
		/// Changes one association's value, located by period, scenario, attribute and item IDs;
		/// the numeric twin below takes a double, matching its Add variant.
		/// </summary>
		void UpdateAttributeAssociationStringValue(int modelID, int periodID, int scenarioID, int attributeID, int modelItemId, string sValue);
		void UpdateAttributeAssociationNumericValue(int modelID, int periodID, int scenarioID, int attributeID, int modelItemId, double dValue);
		void UpdateAttributeCenter(int modelID, int attributeCenterID, int unUsed, ref string xmlProps);
		/// <summary>
		/// The only XML update that also takes a dimension ID.
		/// </summary>
		void UpdateDimAttribute(int modelID, int dimAttributeID,int unUsedId, int dimID, ref string xmlProps);
		void UpdateDimAttributeMember(int modelID, int dimAttributeMemberID, int unUsed, ref string xmlProps);
		/// <summary>
		/// Unlike the other XML updates, also keyed by attribute type, period and scenario.
		/// </summary>
		void UpdatePeriodicNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, int periodID, int scenarioID, ref string xmlProps);
		void UpdateTagAttribute(int modelID, int tagAttributeID, int unUsed, ref string xmlProps);
		/// <summary>
		/// Its third parameter is named parentID where sibling updates use an unused ID.
		/// </summary>
		void UpdateValueBoolAttribute(int modelID, int boolAttributeID, int parentID, ref string xmlProps);
		void UpdateValueFormulaAttribute(int modelID, int formulaAttributeID, int unUsedId, ref string xmlProps);
		void UpdateValueNumericAttribute(int modelID, int numericAttributeID, int unUsed, ref string xmlProps);
		void UpdateValueTextAttribute(int modelID, int textAttributeID, int unUsedId, ref string xmlProps);
	}
}
