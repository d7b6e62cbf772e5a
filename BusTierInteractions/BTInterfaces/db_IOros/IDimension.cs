/*
 * Declares COM-visible reads of a model's dimensions: existence and in-use checks, lookup by name
 * as either a _CABMDataSet or an int ID, and the full list.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("74A57A04-DAA1-4b67-9C6F-A177169347AC"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IDimension
  {
    /// <summary>
    /// Both bool results in this interface are marshaled as VARIANT_BOOL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool Exists (int modelID, string name);
    _CABMDataSet GetDimensionByName (int modelID, string name);
    int GetDimensionIdByName (int modelID, string name);
    _CABMDataSet GetDimensions (int modelID);
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool IsInUse (int modelID, int dimensionID);
  }
}
