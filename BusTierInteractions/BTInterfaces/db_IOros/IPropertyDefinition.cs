/*
 * Declares COM-visible reads of a model's property definitions.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

	[GuidAttribute("D4EC50EF-A24F-4dca-86A1-1B5A50ACCA27"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IPropertyDefinition
	{
		/// <summary>
		/// Returns an LPWStr rather than the default BSTR, and hands the data type ID back through
		/// the ref argument.
		/// </summary>
		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetPropertyColumnNameAndType(int modelID, int propertyID, ref int dataTypeID);
		_CABMDataSet GetPropertyDefinitions(int modelID);
	}
}
