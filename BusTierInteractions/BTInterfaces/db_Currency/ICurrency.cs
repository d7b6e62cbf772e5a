/*
 * Read access for COM clients to currency definitions, rates and date-range regimes, plus a check
 * on whether a rate exists for a from/to code pair in a given period and scenario.
 */
using System;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Currency
{
	/// <summary>
	/// Summary description for _ICurrency.
	/// </summary>
	[Guid("F8DA45E5-881D-4b45-AEDD-3133A77BD3A7")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICurrency
	{
		_CABMDataSet GetCurrencyDefinitions();
		_CABMDataSet GetCurrencyRates();
		_CABMDataSet GetDateRangeRegimes();
		bool RateExists(string strCodeFrom, string strCodeTo, int nPeriodId, int nScenarioId);
	}
}
