/*
 * A one-method COM dual interface that returns an int for a model ID and a property group name.
 * ITakeANumberUpdate keys its update on the same pair.
 */
using System;
using System.Runtime.InteropServices;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber
{
	[Guid("3C367596-3A56-4215-AF8F-3DF843C1EA88")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITakeANumber
	{
		int GetANumber(int lModelId, string strPropGroupIn);
	}
}
