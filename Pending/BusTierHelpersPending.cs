// TEMPORARY: members that callers use and no part of BusTierHelpers defines yet. The job-area
// helpers write each one for real in a part of BusTierHelpers and delete it here; this file goes.
using System;
using System.Collections;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	internal partial class BusTierHelpers
	{
		public bool IsAttributeCalculated(ref ModelInfo oModelInfo, ref AttributeAssociationInfo oInfo) { throw new NotImplementedException(); }
		public void SetCalcStatus(ref ModelInfo oModelInfo, ECalculateStatus status) { throw new NotImplementedException(); }
		public void OnAttributeUpdate(ref ModelInfo oModelInfo, ref AttributeInfo oInfo) { throw new NotImplementedException(); }
	}
}
