/*
 * Declares COM-visible period lookups, and of these only GetModelPeriods takes a model ID. Lookups
 * by name and by reference each come in two forms, one returning a _CABMDataSet and one returning
 * just the int ID.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
  using System.Runtime.InteropServices;
  using garretra.abcm.Datatier.QG;
  using garretra.abcm.Datatier.DAL;

  [GuidAttribute("6BDE377A-5046-42eb-9814-969E217F7D92"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
  public interface IPeriod
  {
    _CABMDataSet GetPeriods();
    _CABMDataSet GetPeriodByName(string name);
    _CABMDataSet GetModelPeriods(int modelId);
    int GetPeriodIdByName(string name);
    _CABMDataSet GetPeriodByReference(string reference);
    int GetPeriodIdByReference(string reference);
    string GetPeriodName(int periodId);
  }
}
