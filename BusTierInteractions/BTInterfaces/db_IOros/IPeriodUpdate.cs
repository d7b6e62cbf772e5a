/*
 * Declares COM-visible writes to periods: period definitions, which take no model ID, and the
 * links between periods and models.
 */
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros
{
	using System;
	using System.Runtime.InteropServices;
	using garretra.abcm.Datatier.QG;

	[GuidAttribute("E4AA5502-B252-4331-92DB-3EA03B59BB97"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IPeriodUpdate
  {
    void AddPeriod(int modelID, int ID, int state);
    /// <summary>
    /// Returns an int. The start and end dates are typed as object, so COM callers pass them as
    /// VARIANTs of any type.
    /// </summary>
    int AddPeriodDefinition(string periodName, string refNum, int parentPeriodId, int periodLevel, Object dtStartDate, Object dtEndDate, string description);
    void DeleteModelPeriod(int modelID, int periodID);
    void DeletePeriod(int periodID);
    void UpdatePeriod(int periodID, string periodName, string refNum, int periodLevel, Object dtStartDate, Object dtEndDate, string description);
  }
}
