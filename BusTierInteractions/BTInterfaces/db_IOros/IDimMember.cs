/*
 * Declares the read operations on dimension members that COM clients can call. Each one is keyed
 * by a model ID plus dimension or member IDs, and results come back as _CABMDataSet objects,
 * strings, counts or flags.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("B5800D40-0E18-492e-856F-C1DD100F6610"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IDimMember
  {
    _CABMDataSet GetById (int modelID, int dimMemberID);
    int GetChildCount (int modelID, int dimMemberID);
    string GetChildMembers (int modelID, int dimensionID, int parentID);
    _CABMDataSet GetMembers (int modelID, int dimensionID, int depth);
    string GetDimMemberByName(int modelId, int dimensionId, string dimMemberName, int nNumRows, bool bWildCard);
    /// <summary>
    /// Marshaled as VARIANT_BOOL, so COM callers see true as -1 and false as 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.VariantBool)]
    bool IsInUse (int modelID, int dimensionID, int dimMemberID);
  }
}
