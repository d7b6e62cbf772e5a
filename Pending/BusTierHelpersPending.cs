// TEMPORARY: members that callers use and no part of BusTierHelpers defines yet. The job-area
// helpers write each one for real in a part of BusTierHelpers and delete it here; this file goes.
using System;
using System.Collections;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	internal partial class BusTierHelpers
	{
		public void OnCePropChange(ref ModelInfo oModelInfo, EVerbType verb, EItemType itemType, int id, EProperty prop, object value) { throw new NotImplementedException(); }
		public void OnCostElement(ref ModelInfo oModelInfo, int id, EVerbType verb, EItemType itemType) { throw new NotImplementedException(); }
		ArrayList GetAncestorsForDelete(ref ModelInfo oModelInfo, int nChildId, int nAcctId) { throw new NotImplementedException(); }
		void PerformRollupOnAccountDelete(ref ModelInfo oModelInfo, int nAcctId) { throw new NotImplementedException(); }
	}
}
