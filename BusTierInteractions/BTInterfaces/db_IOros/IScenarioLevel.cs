/*
 * Declares COM-visible reads of scenario levels: the full list, and whether a given level is in
 * use.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("2B83384C-BF35-4a17-A82F-D732B0662DEF"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IScenarioLevel
  {
    _CABMDataSet GetLevels();

    /// <summary>
    /// Marshaled as VARIANT_BOOL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool IsInUse(int level);
  }
}
