/*
 * Declares a COM-visible holder that pairs a field name and ID with a value of any type, carried
 * as a VARIANT.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System.Runtime.InteropServices;

	[GuidAttribute("97ED6404-58EF-4137-937E-ECC6E3A88ECC"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IFieldValue
	{
		object Value { get; set; }
		int Id { get; set; }
		string FieldName { get; set; }
	}
}
