/*
 * A one-method COM dual interface taking a model ID, an int increment and a property group name;
 * the increment sits between the two keys, unlike GetANumber's order.
 */
using System;
using System.Runtime.InteropServices;

//*******************************************************************************************************
//*******************************************************************************************************
namespace garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber
{
	[Guid("E5039F22-19E7-42a8-B2F3-34D2C128B08F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITakeANumberUpdate
	{
		int Update(int lModelId, int lngInc, string strPropGroup);
	}
}
