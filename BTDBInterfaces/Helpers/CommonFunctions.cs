using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	/// <summary>
	/// Summary description for Locals.
	/// </summary>
	internal class Locals
	{
		public Locals()
		{
		}


		/// <summary>
		/// This function adds quotes around the strings.
		/// Also it converts the single quotes inside a string to double quotes.
		/// They haven't made it explicit in the code, but it has been suggested that this
		/// function may be used only for strings of length less than 8K. This may be confirmed
		/// if needed. Also note that this function will not work properly for text fields.
		/// Current versions of ABM Studio do not have text fields. Hence, it is the call to the
		/// user of the function to adhere to restrictions on the function's usage.
		/// </summary>
		/// <param name="sString"></param>
		/// <returns></returns>
		public static string GetSingleQuotedString(string sString)
		{
			// In case of Unicode support, preface the string with N.
			return "N'" + sString.Replace("'", "''") + "'";
		}
		//Returns the string value of a Dimension Attribute Value.
		// It simply returns the VariantValue as a string.
		// Originally, this was meant to return the "name" of the value, but since that 
		// was never currently supported, the "DimAttributeValueFromVariantValue" was 
		// redefined to simply convert the VariantValue to its string value. 
		// It is quite generic, and is here rather than in the DimensionAttribute class.
		public static string GetVariantValueAsString()
		{
			return "";
		}

		/// <summary>
		/// The method will allot spaces for each names stored in ddl or vw_
		/// Truncations will occur if 24 or 50 spaces exceeds
		/// eg : 5 names,4 names of length 10 can be given,and the 5'TH names should be
		/// truncated to have 8 (( 50 or 24) - (4*10))spaces.
		/// The aggrgate signauture should always be less than 50,or 24.
		/// Also trailing spaces will not be stored.
		/// </summary>
		/// <param name="nCharCountForNameAtOurDisposal"></param>
		/// <param name="nRemainingNameCount"></param>
		/// <param name="nIndexOfCurrentName"></param>
		/// <param name="nLengthsOfNames"></param>
		/// <param name="nAllotmentForNames"></param>
		/// <param name="nNoOfTruncatedNames"></param>
		/// <param name="strSeperator"></param>
		public static void PerformAllotmentForCurrentName(ref int nCharCountForNameAtOurDisposal,
			int nRemainingNameCount, 
			int nIndexOfCurrentName, 
			ref System.Array DimSignatureArray,
			ref int[] nLengthsOfNames, 
			ref int[] nAllotmentForNames, 
			ref int nNoOfTruncatedNames, 
			string strSeperator)
		{
			int nRem1 = 0;
			int nAllowedLength = 0;
			int nLength = 0;
			int nUnUsedLength = 0; // variable used to gather an unused allotmernt .
			int i = 0;
			int nNoOfChancesCount = 0;
			
			// With no names left nothing is divided, so the allotment stored below stays 0. This
			// also keeps the modulo and the division away from a zero divisor.
			if (nRemainingNameCount > 0) // We have some length to allot
			{
				nLength = (int) nLengthsOfNames.GetValue(nIndexOfCurrentName);


				//find allotment for the  current name 
				nRem1 =  nCharCountForNameAtOurDisposal % nRemainingNameCount; 
				// Each name gets an even share, rounded down, and the remainder stays in the pool
				// for later names. E.g. 24 characters over 5 names gives 4 each, with 4 left over.
				nAllowedLength = (nCharCountForNameAtOurDisposal - nRem1) / nRemainingNameCount;   

				if (nLength < nAllowedLength)
				{
					// Not a truncated name
					// Since we are winding up this name #(nIndex) completely/we dont want to replicate
					//the leftover value <RestLength> due to truncation

					nUnUsedLength = nAllowedLength - nLength;
					// The full share is taken out first. Whatever of the freed amount earlier
					// truncated names do not absorb is added back after the adjustment.
					nCharCountForNameAtOurDisposal = nCharCountForNameAtOurDisposal - nAllowedLength;
					nAllowedLength = nAllowedLength - nUnUsedLength;
					//put some routine to adjust the total allotment for unused allotment
					AdjustmentUnusedAllotment( nIndexOfCurrentName,
						ref nUnUsedLength,
						ref nNoOfTruncatedNames,
						ref nLengthsOfNames,
						ref nAllotmentForNames,
						false);
					nCharCountForNameAtOurDisposal = nCharCountForNameAtOurDisposal + nUnUsedLength;
				}
				else
				{
					// A name exactly as long as its share fits and is not counted as truncated.
					if (nLength != nAllowedLength)
					{
						nNoOfTruncatedNames = nNoOfTruncatedNames + 1;
					}
					nCharCountForNameAtOurDisposal = nCharCountForNameAtOurDisposal - nAllowedLength;
				}
			}
			//Adjusment done for unused allotment if any
			nAllotmentForNames.SetValue(nAllowedLength,nIndexOfCurrentName);

		
			//adjustments made for Trailing spaces
			if (nIndexOfCurrentName == nAllotmentForNames.Length - 1) 
			{
				//calculate the number of times we iterate to consume the 'unused allotment'
				nNoOfChancesCount = DimSignatureArray.Length * 5;
			
				// Whatever the pool still holds after the last name goes to earlier truncated
				// names.
				nUnUsedLength = nCharCountForNameAtOurDisposal;

				// The cap of 5 passes per element ends the loop when a pass hands nothing out. One
				// such case is when the only truncated name is the current one, which
				// AdjustmentUnusedAllotment never visits.
				while ((nUnUsedLength > 0 ) && (nNoOfTruncatedNames > 0) 
					&& (i < nNoOfChancesCount))
				{
					i = i + 1;
					AdjustmentUnusedAllotment(nIndexOfCurrentName,
						ref nUnUsedLength,ref nNoOfTruncatedNames,
						ref nLengthsOfNames,
						ref nAllotmentForNames,
						true);
				}

				//adjustment requird for removing trailing spaces and truncated names after processing
				//the allotment for the last name

				if (nNoOfTruncatedNames > 0)
				{
					// Trimming runs only while some name is still cut short.
					AdjustTrailingSpacesAndSeperators(
						ref DimSignatureArray,
						ref nLengthsOfNames,
						ref nAllotmentForNames,
						ref nNoOfTruncatedNames,
						strSeperator);
				}
			}
			    
			
		}
		
		/// <summary>
		/// the unused allotment from the name if any is made available for processing of 
		/// both truncated as well as those names which were within its boundary so that 
		/// truncated names can display the actual value rather than an abbreviated one
		/// </summary>
		/// <param name="nIndexOfCurrentName"></param>
		/// <param name="nUnusedAllotment"></param>
		/// <param name="nNoOfTruncatedNames"></param>
		/// <param name="nLengthsOfNames"></param>
		/// <param name="nAllotmentForNames"></param>
		/// <param name="bLastName"></param>
		public static void AdjustmentUnusedAllotment(
			int nIndexOfCurrentName,
			ref int nUnusedAllotment,
			ref int nNoOfTruncatedNames,
			ref int[] nLengthsOfNames,
			ref int[] nAllotmentForNames,
			bool bLastName)
		{
			int nAllowedMaxLength,nRemainder;
			//Consider names with extra allotment unused till the currently processed name.
			//try to accumulate it to distribute to above(previously concluded names) truncated names
			int nModdedUnusedAllotment = nUnusedAllotment;
			
			// Spare characters are split evenly among truncated names, rounded down: 7 spare over
			// 3 names gives 2 each with 1 left. With 1 spare or no truncated names, the whole
			// amount is the share.
			if (nUnusedAllotment > 1 && nNoOfTruncatedNames > 0)
			{
				nRemainder = nUnusedAllotment % nNoOfTruncatedNames;
				nModdedUnusedAllotment = (nUnusedAllotment - nRemainder) / nNoOfTruncatedNames;

				// Fewer spare characters than truncated names gives a share of 0. Only the
				// last-name pass raises it to 1, so the first truncated names get one each; other
				// calls hand out nothing.
				if (nModdedUnusedAllotment == 0 && nRemainder > 0)
				{
					if (bLastName )
					{
						nModdedUnusedAllotment = 1;
						nRemainder = 0;
					}
				}
			}
			// Only names before the current index are topped up, each by at most one share.
			for (int i = 0; i < nIndexOfCurrentName ; i++)
			{
			
				if (nUnusedAllotment > 0 && nNoOfTruncatedNames > 0 && (int)nLengthsOfNames.GetValue(i) > (int)nAllotmentForNames.GetValue(i))
				{
					nAllowedMaxLength = (int)nLengthsOfNames.GetValue(i) - (int)nAllotmentForNames.GetValue(i);
					// The gap closes exactly, so the name stops counting as truncated.
					if (nAllowedMaxLength == nModdedUnusedAllotment)
					{
						nNoOfTruncatedNames = nNoOfTruncatedNames - 1;
						nAllotmentForNames.SetValue((int)nAllotmentForNames.GetValue(i) + nModdedUnusedAllotment,i);
						nUnusedAllotment = nUnusedAllotment - nModdedUnusedAllotment;
					}
					else if (nAllowedMaxLength < nModdedUnusedAllotment)
					{
						nNoOfTruncatedNames = nNoOfTruncatedNames - 1;
						nAllotmentForNames.SetValue((int)nAllotmentForNames.GetValue(i) + nAllowedMaxLength,i);
						nUnusedAllotment = nUnusedAllotment - nModdedUnusedAllotment + (nModdedUnusedAllotment - nAllowedMaxLength) ;
						nModdedUnusedAllotment = nUnusedAllotment;

						if (nUnusedAllotment > 1 && nNoOfTruncatedNames > 0)
						{
							nRemainder = nUnusedAllotment % nNoOfTruncatedNames;
							nModdedUnusedAllotment = (nUnusedAllotment - nRemainder) / nNoOfTruncatedNames;
						}
					}
					else
					{
						// When the gap is larger than the share, the name grows by one share and
						// stays truncated.
						nAllotmentForNames.SetValue((int)nAllotmentForNames.GetValue(i) + nModdedUnusedAllotment,i);
						nUnusedAllotment = nUnusedAllotment - nModdedUnusedAllotment;
					}
				}
			}
		}

		/// <summary>
		/// Returns the name of the field used to store the respective attribute value in the Adriand database.
		/// </summary>
		/// <param name="nAttributeID"></param>
		/// <returns></returns>
		public static string FormDimensionFieldName(int nAttributeID)
		{
			// Invariant culture keeps the digits plain, so 12 always yields Dim12.
			return "Dim" + System.Convert.ToString(nAttributeID,
				System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Adjustment are made for removing trailing spaces and truncated names
		/// after processing the allotment for the last name
		/// </summary>
		/// <param name="ArrDimSignature"></param>
		/// <param name="nLengthsOfNames"></param>
		/// <param name="nAllotmentForNames"></param>
		/// <param name="nNoOfTruncatedNames"></param>
		/// <param name="strSeperator"></param>
		public static void AdjustTrailingSpacesAndSeperators(
			ref System.Array ArrDimSignature,
			ref int[] nLengthsOfNames,
			ref int[] nAllotmentForNames,
			ref int nNoOfTruncatedNames,
			string strSeperator)
		{
			int nLength;
			int nUnUsedLength;
			int i;
			int j = 0;
			int nChance = 0;
			int nNoOfChancesCount = 0;
			nUnUsedLength = 0;
			
			for (i = 0; i<=ArrDimSignature.Length-1; i++)
			{
				// Null entries are skipped and keep their allotment.
				if (ArrDimSignature.GetValue(i) != null)
				{
					nLength = (int)nAllotmentForNames.GetValue(i);

					string strAdjusted = (string)ArrDimSignature.GetValue(i);
					// Each signature string must be at least as long as its allotment, or
					// Substring throws.
					string strTruncated = strAdjusted.Substring(0,nLength); 

					strAdjusted = strTruncated.Substring(0,nLength).Trim();
					nUnUsedLength = nLength - strAdjusted.Length;

					if (nUnUsedLength > 0)
					{
						nLength = nLength - nUnUsedLength;
						// Separators left at the cut end are dropped as well, each adding its
						// length to the freed space. E.g. with separator "|" and allotment 10,
						// "Abc|Def|  " trims to 8 characters and then to 7.
						while(nLength >= strSeperator.Length && strTruncated.Substring(nLength - strSeperator.Length, strSeperator.Length) == strSeperator)
						{
							nLength = nLength - strSeperator.Length;
							nUnUsedLength = nUnUsedLength + strSeperator.Length;
						}
						// This is checked before the lengths are overwritten, since afterwards the
						// name no longer looks truncated.
						if ((int)nLengthsOfNames.GetValue(i) > (int)nAllotmentForNames.GetValue(i))
						{
							nNoOfTruncatedNames = nNoOfTruncatedNames - 1;
						}
						// Length and allotment are set equal, so this name is never topped up
						// again.
						nLengthsOfNames.SetValue(nLength,i);
						nAllotmentForNames.SetValue(nLength,i);
						j = j + nUnUsedLength;
					}
				}
			
				nNoOfChancesCount = ArrDimSignature.Length * 5;
			
				// This runs after every element, not once at the end, and nChance is never reset,
				// so the cap bounds all passes together. Passing the array length as the index
				// lets every name receive space.
				while ((j > 0 ) && ( nNoOfTruncatedNames > 0) && (nChance < nNoOfChancesCount))
				{
					nChance = nChance + 1;
					AdjustmentUnusedAllotment(ArrDimSignature.Length,
						ref j,ref nNoOfTruncatedNames,
						ref nLengthsOfNames,
						ref nAllotmentForNames,
						true);
				}

			}
				

		}
	}
	
}
