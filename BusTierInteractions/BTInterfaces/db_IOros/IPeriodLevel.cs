/*
 * Declares COM-visible reads of period levels: the full list, and whether a given level is in use.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("775F2AF8-96CE-4125-B469-5D8670D942D2"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IPeriodLevel
  {
    _CABMDataSet GetLevels();

    /// <summary>
    /// Marshaled as VARIANT_BOOL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool IsInUse(int level);
  }
}
