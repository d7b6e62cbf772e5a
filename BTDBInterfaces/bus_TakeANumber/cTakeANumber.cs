/*
 * Hands out numeric ids per model and group from counters kept in the COM+ Shared Property
 * Manager, so every caller in the process shares one next value and one maximum per group and
 * model. When next reaches the maximum, cTakeANumberUpdate.Update supplies a fresh starting value
 * and another 1000 numbers are reserved. A group name with _BatchNumber after its first character
 * moves next straight to the maximum.
 */
using System;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber;

using Trans=System.EnterpriseServices.TransactionOption;

namespace garretra.abcm.Datatier.BTDBInterfaces.bus_TakeANumber
{
	[
		Transaction(Trans.Required),
                ClassInterface(ClassInterfaceType.None), 
                Guid("4157AA69-AA4D-49b6-A066-D5B561B54400"), 
                JustInTimeActivation(true),
		EventTrackingEnabled(true),
		Synchronization(), 
                ProgId("garretra.abcm.Datatier.TakeANumber"),
                MustRunInClientContext(false), 
                Description("Get a number forthe next ID")
	]
	public class cTakeANumber: System.EnterpriseServices.ServicedComponent, ITakeANumber
	{
		#region DATA
		private const string MODULE_NAME = "cTakeANumber";
		#endregion

		#region METHODS - Construction
		public cTakeANumber(){}
		#region METHODS - constructed
		protected override void Construct(string constructionString)
		{
		}

		protected override void Activate() 
		{
		}
        
		protected override void Deactivate() 
		{
		}

		protected override bool CanBePooled() 
		{
			return true;
		}
		protected override void Dispose( Boolean disposing ) 
		{
			base.Dispose( disposing );
		}
		#endregion
		#endregion
		#region METHODS - Exposed
		/// <summary>
		/// Example: "Account_BatchNumber" gives group Account with bLock set. "_BatchNumber" alone
		/// is found at index 0, which is not above 0, so it stays the group name and bLock stays
		/// false. An empty string becomes ItemId.
		/// </summary>
		public int GetANumber(int lModelId, string strPropGroupIn)
		{
			SharedProperty oSharedPropNextNumber = null;
			try
			{
                if (strPropGroupIn.Length == 0) 
				{
					strPropGroupIn  = "ItemId";
                }
				string sGroupName;
				bool bLock = false;
                int nPos = strPropGroupIn.IndexOf("_BatchNumber");
				if (nPos > 0)
				{
                   bLock = true;
                    sGroupName = strPropGroupIn.Substring(0, nPos);
				}
                else 
				{
                    bLock = false;
                    sGroupName = strPropGroupIn;
				}
				var oGroupMan = new SharedPropertyGroupManager();
				// Method lock keeps the group locked until this method returns, so the read,
				// refill and increment below happen as one step. Process release keeps the values
				// for the life of the process.
				PropertyLockMode oLock = PropertyLockMode.Method;
				PropertyReleaseMode oRelease = PropertyReleaseMode.Process;
				bool bGrpExisted = false;
				SharedPropertyGroup oGrp =
					oGroupMan.CreatePropertyGroup(sGroupName, ref oLock, ref oRelease, out bGrpExisted);
				string sMaxState = Global.GetModelSpecificName(lModelId, "MaxNumber");
				string sNextState = Global.GetModelSpecificName(lModelId, "NextNumber");

				SharedProperty oShrdPropLongInt = oGrp.CreateProperty(sMaxState, out bGrpExisted);
				if (bGrpExisted == false)
					oShrdPropLongInt.Value = 0;
				oSharedPropNextNumber = oGrp.CreateProperty(sNextState, out bGrpExisted);
				if (bGrpExisted == false)
				{
					oSharedPropNextNumber.Value = 1;
				}
				// Trace for a new group and model: next 1 >= max 0, so Update runs. If it returns
				// 500, next becomes 500 and max 1500. The plain path then returns 501, while the
				// batch path returns 1500 and forces a refill on the next call.
				if ((int) oSharedPropNextNumber.Value >= (int) oShrdPropLongInt.Value)
				{
					// Update the account catalog with the Next available number
					ITakeANumberUpdate oUpdate = new cTakeANumberUpdate();
					int newNextNumber = oUpdate.Update(lModelId, 1000, sGroupName); //Passed In Batch Size
					// If Update returns less than the current next, it is called again with the
					// gap as its size. Next keeps its value, and max is set from the second result
					// plus 1000.
					if (newNextNumber < (int)oSharedPropNextNumber.Value)
					{
						newNextNumber = oUpdate.Update(lModelId, ((int)oSharedPropNextNumber.Value - newNextNumber), sGroupName); //Corrects next number if that number is already taken
					}
					else
					{
						oSharedPropNextNumber.Value = newNextNumber; //Needed for Surrogate Key Counter reset.
					}
					oShrdPropLongInt.Value = newNextNumber + 1000; 
				}
                if (bLock == true)
				{
					oSharedPropNextNumber.Value = (int) oShrdPropLongInt.Value;
				}
				else
				{
					oSharedPropNextNumber.Value = (int) oSharedPropNextNumber.Value + 1;
				}
				ContextUtil.SetComplete();
			}
			catch (Exception oE)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(oE, MODULE_NAME, "::GetANumber()");
			}
			strPropGroupIn = "";
			return (int) oSharedPropNextNumber.Value;
		}
		#endregion
	}
}
