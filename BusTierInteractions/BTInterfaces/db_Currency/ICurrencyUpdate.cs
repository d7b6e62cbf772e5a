/*
 * The write side paired with ICurrency, through a COM dual interface. Definitions are deleted and
 * updated by int ID. Rates are keyed by from code, to code, period and scenario, the same key
 * RateExists checks.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Currency
{
	/// <summary>
	/// Summary description for _ICurrencyUpdate.
	/// </summary>
	[Guid("E2AA6648-5F5A-401a-8102-B9A48ECE2E6E")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICurrencyUpdate
	{
		/// <summary>
		/// Start and end dates are typed object, so a COM caller passes them as VARIANTs and null
		/// is accepted at this boundary; the call returns an int.
		/// </summary>
		int AddCurrencyDefinition(string strName, string strFullName, string strCode, int nISONumber, string strSymbol, double dblSubUnits, string strSubCurrencyName, object dtStartDate, object dtEndDate, bool fIsOfficialCurrencyRegime);
		void AddCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, int nScenarioId, short nOrigin, double dblRate);
		void DeleteCurrencyDefinition(int nCurrencyId);
		void DeleteCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, int nScenarioId);
		void UpdateCurrencyDefinition(int nDefinitionId, string strName, string strFullName, string strCode, int nISONumber, string strSymbol, double dblSubUnits, string strSubCurrencyName, object dtStartDate, object dtEndDate, bool fIsOfficialCurrencyRegime);
		/// <summary>
		/// Same key and value parameters as AddCurrencyRate, so callers can switch between add and
		/// update without reshaping arguments.
		/// </summary>
		void UpdateCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, int nScenarioId, short nOrigin, double dblRate);
	}
}
