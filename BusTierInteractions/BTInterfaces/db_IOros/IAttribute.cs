using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	[Guid("1CDF982C-259E-4e83-9F6C-449C9B1C68F2")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	//These methods are supposed to be implemented by Database Wizards. 
	//It is the responsibility of the Database group to
	// a.Validate all parameters that are passed in to the method. 
	// b.Sanity check the result before passing the ADO recordset to the Business
	// Tier. 
	// At the least they should verify that the connection string is not null or an empty string, after substituting any
	// macros in it. They must substitute ? with the modelID in the Connection String. If the Connection string is null then
	// it should log an error and throw an exception.
	public interface IAttribute
	{
		_CABMDataSet GetAllAttributeDefs(int modelID);
		/// <summary>
		/// GetAllAttributes filters by item, while GetAllItems does the inverse and filters by
		/// attribute.
		/// </summary>
		_CABMDataSet GetAllAttributes(int modelID, int periodID, int scenarioID, int itemID);
		_CABMDataSet GetAllDimensionsIDs(int modelID);
		_CABMDataSet GetAllItems(int modelID, int periodID, int scenarioID, int attributeID);
		_CABMDataSet GetAllItemsForDimAttribute(int modelID, int periodID, int scenarioID, int attributeType, int dimID, int attributeID);
		_CABMDataSet GetAllPeriodicAttributes(int modelID);
		/// <summary>
		/// parentID together with parentTypeID identifies the parent; the dimension variants below
		/// also need dimensionID.
		/// </summary>
		_CABMDataSet GetChildren(int modelID, int parentID, int parentTypeID);
		_CABMDataSet GetDimAttributeChildren(int modelID, int parentID, int parentTypeID, int dimensionID);
		_CABMDataSet GetDimAttributeMemberChildren(int modelID, int parentID, int parentTypeID, int dimensionID);
		_CABMDataSet GetPeriodicAttributes(int modelID, int periodID, int scenarioID);
		_CABMDataSet GetRoot(int modelID);
		_CABMDataSet GetRootChildren(int modelID);
		/// <summary>
		/// nType is ref, so the type comes back through it alongside the name; C# requires the
		/// caller to initialise it first.
		/// </summary>
		string GetAttributeNameById(int nModelId,int nAttrId,ref int nType);
	}
}
