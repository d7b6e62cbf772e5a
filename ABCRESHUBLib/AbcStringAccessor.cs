using System.Resources;

namespace ABCRESHUBLib
{
	/// <summary>Codes of the common strings.</summary>
	public enum ABC_COMMON_STRING_CODE
	{
		common_IDS_DORIVER_NAME_1 = 1,
		common_IDS_DORIVER_NAME_2 = 2,
		common_IDS_DORIVER_NAME_3 = 3,
		common_IDS_DORIVER_NAME_4 = 4
	}

	/// <summary>Returns the product's strings by code.</summary>
	public interface AbcStringAccessor
	{
		string GetString(ABC_COMMON_STRING_CODE code);
	}

	/// <summary>Reads the strings from AbcStrings.resx (embedded), named after their codes.</summary>
	public class AbcStringAccessorClass : AbcStringAccessor
	{
		private static readonly ResourceManager strings =
			new ResourceManager("garretra.abcm.Datatier.ABCRESHUBLib.AbcStrings", typeof(AbcStringAccessorClass).Assembly);

		public string GetString(ABC_COMMON_STRING_CODE code)
		{
			return strings.GetString(code.ToString());
		}
	}
}
