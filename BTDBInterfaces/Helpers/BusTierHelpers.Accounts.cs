/*
 * Handles the side effects of changes to assignments and accounts by reading rows, working out new
 * column values and writing them back. OnAssignment acts only on updates. It loads an assignment
 * row and the driver of its source, then either copies quantities from a query over TDQPeriod and
 * Account (distance drivers) or clears and defaults quantity and weight columns from the driver's
 * flags and implementation type. It then commits the row through the adapter it was loaded with.
 * OnAccountNameReferenceChange runs an update on the account table for the given property names.
 * OnAccountDriverChange splits an account's driver rows into new and old and either asks the
 * caller for an insert or runs the driver-change side effects. Each query is built through QG in
 * the order FormSelectStmt or FormUpdateStmt, then WherePhrase, then GenerateQuery, and run
 * through qE.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Globalization;


using ABCTYPESLib; 

using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{		
	internal partial class BusTierHelpers
	{
		// side effects on assignments which have total distance as a driver
		//just update the assignment table with the correct quantity type values...get out
		public void OnAssignment(ref BusTierHelpers.ModelInfo oModelInfo, int nCeId, ABCTYPESLib.EVerbType eOp)
		{
			// Set only once a driver row is found for the source, so an assignment with no source
			// or no driver definitions is never committed.
			bool UpdateFlag = false;

			// Stays 0 when the column is DBNull, and 0 skips all driver work below; nDestId stays
			// 0 in the same way but is still passed on as a parameter.
			int nSourceId = 0;
			int nDestId=0; 
			
			// GetCeRow supplies this adapter together with rsCe, and the commit at the end must
			// use the same pair so the edits to rowCe reach the database.
			DIDataAdapter daCE = null;
			DataSet rsCe=null;
			DataSet rsDriver=null;
			DataRow rowCe=null;
			DataRow rowDriver=null;

			try
			{
				// Inserts, deletes and other verbs fall straight through with no effect.
				if(eOp == EVerbType.eVerbUpdate)
				{
					//get all the other info fromt his record
					rsCe = GetCeRow(ref oModelInfo, nCeId,out daCE);

					// Only the first returned row is used as the assignment record.
					if(rsCe != null && rsCe.Tables[0].Rows.Count >0)
					{
						rowCe=rsCe.Tables[0].Rows[0];
						// The DBNull check comes first because Convert.ToInt32 throws on
						// DBNull.Value.
						if(rowCe["SourceId"] != System.Convert.DBNull)
							nSourceId = Convert.ToInt32(rowCe["SourceId"], NumberFormatInfo.InvariantInfo); 

						if(rowCe["DestinationId"] != System.Convert.DBNull)
							nDestId = Convert.ToInt32(rowCe["DestinationId"],NumberFormatInfo.InvariantInfo);

						if(nSourceId > 0)
						{
							ArrayList parameters = new ArrayList();
							
							DIDataAdapter daDriver= null; 
							// The parameter list is empty here; driver definitions are looked up
							// for the source id as an entity item.
							rsDriver = GetDriverDefinitions(ref oModelInfo, ABCTYPESLib.EItemType.eABCEntity, parameters, nSourceId, out daDriver);

                            if (rsDriver != null && rsDriver.Tables[0].Rows.Count > 0)
                            {
                                DriverInfo oNewDriverInfo;
                                oNewDriverInfo = new DriverInfo(true);

                                // Only the first driver row is used, even if several come back.
                                rowDriver = rsDriver.Tables[0].Rows[0];

                                oNewDriverInfo.Id = Convert.ToInt32(rowDriver["Id"], NumberFormatInfo.InvariantInfo);
                                oNewDriverInfo.QuantityType = (ABCTYPESLib.EDriverQuantityType)Convert.ToInt32(rowDriver["QuantityType"], NumberFormatInfo.InvariantInfo);
                                oNewDriverInfo.ImplementationType = (ABCTYPESLib.EDriverType)Convert.ToInt32(rowDriver["ImplementationType"], NumberFormatInfo.InvariantInfo);
                                // These are short flags, where 0 means the driver does not use
                                // that column; the branches below test them for 0 or greater than
                                // 0.
                                oNewDriverInfo.UseFixedQuantities = Convert.ToInt16(rowDriver["UseFixedQuantities"], NumberFormatInfo.InvariantInfo);
                                oNewDriverInfo.UseVariableQuantities = Convert.ToInt16(rowDriver["UseVariableQuantities"], NumberFormatInfo.InvariantInfo);
                                oNewDriverInfo.UseWeightedQuantities = Convert.ToInt16(rowDriver["UseWeightedQuantities"], NumberFormatInfo.InvariantInfo);

                                int nDriverId;
                                ABCTYPESLib.EDriverQuantityType nDriverQtyType;
                                int nImpType;

                                // Read again from the same row; nDriverId is the value bound to
                                // the DriverId parameter of the distance query.
                                nDriverId = Convert.ToInt32(rowDriver["Id"], NumberFormatInfo.InvariantInfo);
                                nDriverQtyType = (ABCTYPESLib.EDriverQuantityType)Convert.ToInt32(rowDriver["QuantityType"], NumberFormatInfo.InvariantInfo);
                                nImpType = Convert.ToInt32(rowDriver["ImplementationType"], NumberFormatInfo.InvariantInfo);

                                // Distance drivers take their quantities from stored period data,
                                // while every other driver type gets its columns cleared or
                                // defaulted from its flags in the else branch.
                                if (nDriverQtyType == EDriverQuantityType.eToDistance)
                                {
                                    ETables[] aTables;
                                    aTables = new ETables[2];

                                    string[] aColumns;

                                    // TDQPeriod is joined to Account, and the first WherePhrase
                                    // condition links TDQId to the account Id.
                                    aTables[0] = ETables.eTDQPeriod;
                                    aTables[1] = ETables.eAccount;

                                    aColumns = new string[1];
                                    aColumns[0] = "*";

                                    // first get the fixed quantity, variable quantity and weighted quantity
                                    QG.FormSelectStmt(aTables, aColumns, oModelInfo.ModelId);

                                    QG.Distinct = true;

                                    QG.SetSelectColumnTableMap("0=0");

                                    // Conditions given a second table compare two columns, while
                                    // those without one compare against the named parameters bound
                                    // in the RunSQLReturnDS call.
                                    QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.eTDQPeriod_TDQId, aTables[1], EProperty.eAccount_Id, CompareOperator.eEqual);
                                    QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.eTDQPeriod_PeriodId, CompareOperator.eEqual);
                                    QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.eTDQPeriod_ScenarioId, CompareOperator.eEqual);
                                    QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.eTDQPeriod_UnitId, CompareOperator.eEqual);

                                    QG.WherePhrase.AddCompareCondition(aTables[1], EProperty.eAccount_Id, CompareOperator.eNotEqual);
                                    QG.WherePhrase.AddCompareCondition(aTables[1], EProperty.eTotalDistanceDefinition_FromObject, CompareOperator.eEqual);

                                    string strSql = QG.GenerateQuery();

                                    // The parameters are bound by name, so their names must match
                                    // the ones the generated query expects.
                                    _CABMDataSet qd = qE.RunSQLReturnDS(strSql, true,
                                            new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                                            new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId),
                                            new DBParameter("DestinationId", DbType.Int32, nDestId),
                                            new DBParameter("Id", DbType.Int32, nSourceId),
                                            new DBParameter("DriverId", DbType.Int32, nDriverId));

                                    if (qd != null)
                                    {
                                        // When a row exists, its six values overwrite the
                                        // assignment's columns as they are, DBNull included, and
                                        // no flag check is applied.
                                        if (qd.RecordCount > 0)
                                        {
                                            qd.Read();

                                            rowCe["FixedQuantity"] = qd.GetCollect("FixedQuantity");
                                            rowCe["VariableQuantity"] = qd.GetCollect("VariableQuantity");
                                            rowCe["QuantityBasic"] = qd.GetCollect("QuantityBasic");
                                            rowCe["QuantityCalculated"] = qd.GetCollect("QuantityCalculated");
                                            rowCe["FixedWeight"] = qd.GetCollect("FixedWeight");
                                            rowCe["VariableWeight"] = qd.GetCollect("VariableWeight");
                                        }
                                        else	// null it
                                        {
                                            // With no stored row, columns the driver does not use
                                            // are cleared first, so the totals below read the
                                            // cleared values.
                                            if (oNewDriverInfo.UseFixedQuantities == 0)
                                                rowCe["FixedQuantity"] = System.Convert.DBNull;

                                            if (oNewDriverInfo.UseVariableQuantities == 0)
                                                rowCe["VariableQuantity"] = System.Convert.DBNull;

                                            // if weighted column is not there then use the other 2
                                            if (oNewDriverInfo.UseWeightedQuantities == 0 && oNewDriverInfo.UseFixedQuantities == 0)
                                                rowCe["FixedWeight"] = System.Convert.DBNull;

                                            // if weighted column is not there then use the other 2
                                            if (oNewDriverInfo.UseWeightedQuantities == 0 && oNewDriverInfo.UseVariableQuantities == 0)
                                                rowCe["VariableWeight"] = System.Convert.DBNull;

                                            // assume tdq period wasnt present or the distance wasnt there
                                            rowCe["QuantityBasic"] = GetNullablePropValue(rowCe["FixedQuantity"], 0d) + GetNullablePropValue(rowCe["VariableQuantity"], 0d);


                                            // Example: fixed 2, fixed weight 1.5, variable 3,
                                            // variable weight 0.5 and GetTDQ 10 give QuantityBasic
                                            // 5 and QuantityCalculated 2*1.5 + 0.5*3*10 = 18.
                                            rowCe["QuantityCalculated"] = GetNullablePropValue(rowCe["FixedQuantity"], 0d) * GetNullablePropValue(rowCe["FixedWeight"], 1d) +
                                                GetNullablePropValue(rowCe["VariableWeight"], 1d) * GetNullablePropValue(rowCe["VariableQuantity"], 0d) * GetTDQ(ref oModelInfo, nDestId);
                                        }
                                    }
                                }
                                else
                                {
                                    // Same clearing rules as the no-row distance case; the steps
                                    // after it run in order, and later steps override earlier
                                    // ones.
                                    if (oNewDriverInfo.UseFixedQuantities == 0)
                                        rowCe["FixedQuantity"] = System.Convert.DBNull;

                                    if (oNewDriverInfo.UseVariableQuantities == 0)
                                        rowCe["VariableQuantity"] = System.Convert.DBNull;

                                    // if weighted column is not there then use the other 2
                                    if (oNewDriverInfo.UseWeightedQuantities == 0 && oNewDriverInfo.UseFixedQuantities == 0)
                                        rowCe["FixedWeight"] = System.Convert.DBNull;

                                    // if weighted column is not there then use the other 2
                                    if (oNewDriverInfo.UseWeightedQuantities == 0 && oNewDriverInfo.UseVariableQuantities == 0)
                                        rowCe["VariableWeight"] = System.Convert.DBNull;

                                    //if allocation method, put 1 in quantity		
                                    if (oNewDriverInfo.ImplementationType == EDriverType.eAllocation) // allocation
                                    {
                                        // if fixed column is there then put 1 in it
                                        if (oNewDriverInfo.UseFixedQuantities > 0)
                                            rowCe["FixedQuantity"] = 1d;
                                    }
                                    else if (oNewDriverInfo.ImplementationType == EDriverType.eUnits) // units
                                    {
                                        // if fixed column is there then put 0 in it
                                        if (oNewDriverInfo.UseFixedQuantities > 0)
                                            rowCe["FixedQuantity"] = 0d;
                                    }

                                    // if it is not a weighted driver type then clear the weights
                                    if (oNewDriverInfo.ImplementationType != EDriverType.eLEEPercentage &&
                                        oNewDriverInfo.ImplementationType != EDriverType.eLEEPercentageOfPool)
                                    {
                                        // other 2 weighted cols are irrelevant for this driver type
                                        rowCe["FixedWeight"] = System.Convert.DBNull;
                                        rowCe["VariableWeight"] = System.Convert.DBNull;
                                    }

                                    // if we have a lee based assignment
                                    if (Convert.ToInt32(oNewDriverInfo.ImplementationType, NumberFormatInfo.InvariantInfo) == (int)EDriverType.eLEEPercentageOfPool)
                                    {
                                        // if fixed column is there then put 0 in it
                                        if (oNewDriverInfo.UseFixedQuantities > 0)
                                            rowCe["FixedQuantity"] = 0d;

                                        // if variable column is there then put 0 in it
                                        if (oNewDriverInfo.UseVariableQuantities > 0)
                                            rowCe["VariableQuantity"] = 0d;
                                    }
                                    else if (oNewDriverInfo.UseVariableQuantities > 0)
                                    {
                                        // leave fixed quantity as is
                                        rowCe["VariableQuantity"] = System.Convert.DBNull;
                                    }

                                    // Example: an eLEEPercentage driver using all three column
                                    // kinds keeps FixedQuantity and FixedWeight, while
                                    // VariableQuantity (cleared above) and VariableWeight end up
                                    // DBNull.
                                    if (oNewDriverInfo.ImplementationType == EDriverType.eLEEPercentage) // percent alloc
                                    {
                                        rowCe["VariableWeight"] = System.Convert.DBNull;
                                    }
                                }

                                // Also set when the distance query returned no data set, so rowCe
                                // is committed in that case too.
                                UpdateFlag = true;
                            }
						}
					}
				
					// if we need to update the record
					if(UpdateFlag)
					{
						// This is the only write in the method, and it sends every edit made to
						// rowCe in one commit.
						qE.CommitDSChangesToDB(daCE,rsCe);
					}
				}
			}
			catch(Exception oExc)
			{
				// Any exception, including one from the commit, is passed on with the class and
				// method names.
				Global.CtxRaiseError (oExc, "BusTierHelper", "OnAssignment");
			}
		}

		/// <summary>
		/// Updates the account whose Id is nAcctId, setting the columns named in ArrPropertyNames
		/// from values the caller already placed in parameters.
		/// </summary>
		public void OnAccountNameReferenceChange(int nModelId, int nAcctId, ref ArrayList parameters, System.Collections.ArrayList ArrPropertyNames)
		{
			ETables eTable;
			ETables[] aTables = { ETables.eAccount };
			
			eTable=aTables[0];

			// Each entry must be a string, or the cast throws InvalidCastException.
			string[] aProperties = (string[]) Array.CreateInstance(typeof(string),ArrPropertyNames.Count);
			for(int j =0;j<ArrPropertyNames.Count;j++)
				aProperties[j] = (string)ArrPropertyNames[j];

			QG.FormUpdateStmt(eTable,aProperties,nModelId);
			// The Id condition uses ETables.eNone as its table and compares against the "Id"
			// parameter added below.
			QG.WherePhrase.AddCompareCondition(ETables.eNone, EProperty.eAccount_Id, garretra.abcm.Datatier.QG.CompareOperator.eEqual);
			//Update the name reference
			DBParameter oDBParameter = new DBParameter("Id",System.Data.DbType.Int32,nAcctId);
			// Id is appended after the caller's own parameters.
			parameters.Add(oDBParameter);			
			string strSql = QG.GenerateQuery();
			qE.RunSQL (strSql, true,(DBParameter[])parameters.ToArray(typeof(DBParameter)));	
			// Removing the last entry restores the caller's list to its earlier contents; if
			// RunSQL throws, this line is skipped and Id stays in the list.
			parameters.RemoveAt(parameters.Count-1);
		}

		// called when the driver associated w/ an account has changed
		public void OnAccountDriverChange (ref BusTierHelpers.ModelInfo oModelInfo, int nAcctId, ref DriverInfo oNewDriverInfo, ref object param,ref ArrayList ArrPropertyNames)
		{
			try
			{
				// Filled in by AreThereAnyDriverSideEffects and then read by PerformDriverChange.
				DriverSideEffects oDriverSideEffects = new DriverSideEffects(true);
				DriverInfo oOldDriverInfo = new DriverInfo(true);
				
				// get a flag list for drivers
				// for now get the implementation type is all thats needed
				oOldDriverInfo.ImplementationType = EDriverType.UNDEFINED; 
				oOldDriverInfo.QuantityType = (ABCTYPESLib.EDriverQuantityType)(-1); 

				ArrayList parameters = new ArrayList();
				// The new driver's id is bound as "Id" for GetDriverDefinitions, which is called
				// for the account as an entity item.
				DBParameter oDBParameter = new DBParameter("Id",System.Data.DbType.Int32,oNewDriverInfo.Id);
				parameters.Add(oDBParameter);

				DIDataAdapter da=null;
				// call the call back 
				DataSet rs = GetDriverDefinitions(ref oModelInfo, ABCTYPESLib.EItemType.eABCEntity, parameters, nAcctId, out da);

				// If no rows come back, nothing changes and param is left untouched.
				if(rs != null && rs.Tables[0].Rows.Count >0)
				{
					int nId;
					DataRow row=null;
					// The row whose id equals the new driver's id fills oNewDriverInfo, and each
					// other row fills oOldDriverInfo, so with several other rows the last one
					// wins.
					for(int i=0;i<rs.Tables[0].Rows.Count;i++)
					{
						row = rs.Tables[0].Rows[i];

						nId = Convert.ToInt32(row["id"], NumberFormatInfo.InvariantInfo);

						if(nId == oNewDriverInfo.Id)
						{					
							oNewDriverInfo.ImplementationType = (ABCTYPESLib.EDriverType)Convert.ToInt32(row["ImplementationType"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.QuantityType = (ABCTYPESLib.EDriverQuantityType)Convert.ToInt32(row["QuantityType"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.UseFixedQuantities = Convert.ToInt16(row["UseFixedQuantities"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.UseVariableQuantities = Convert.ToInt16(row["UseVariableQuantities"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.UseWeightedQuantities = Convert.ToInt16(row["UseWeightedQuantities"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(row["UserEnteredCostAllocation"], NumberFormatInfo.InvariantInfo);
							oNewDriverInfo.IdleFlowMethod = Convert.ToInt16(row["IdleFlowMethod"], NumberFormatInfo.InvariantInfo);
						}
						else
						{
							oOldDriverInfo.Id = Convert.ToInt32(row["Id"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.ImplementationType = (ABCTYPESLib.EDriverType)Convert.ToInt32(row["ImplementationType"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.QuantityType = (ABCTYPESLib.EDriverQuantityType)Convert.ToInt32(row["QuantityType"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.UseFixedQuantities = Convert.ToInt16(row["UseFixedQuantities"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.UseVariableQuantities = Convert.ToInt16(row["UseVariableQuantities"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.UseWeightedQuantities = Convert.ToInt16(row["UseWeightedQuantities"], NumberFormatInfo.InvariantInfo);
							oOldDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(row["UserEnteredCostAllocation"], NumberFormatInfo.InvariantInfo);						
							oOldDriverInfo.IdleFlowMethod = Convert.ToInt16(row["IdleFlowMethod"], NumberFormatInfo.InvariantInfo);
						}
					}

					// if there is no record
					if(oOldDriverInfo.Id <= 0)
					{
						// make the caller do an insert rather than an update
						// BusinessTier is then responsible for adding the driver id to the 
						// insert statement
						ArrPropertyNames.Add("DriverId");
						param = new DBParameter("DriverId",System.Data.DbType.Int32,oNewDriverInfo.Id);
					}
					else if(oNewDriverInfo.Id >0 && oNewDriverInfo.Id != oOldDriverInfo.Id)
					{
						// Side effects must be worked out before PerformDriverChange, which
						// receives them together with both driver records, the insert verb and the
						// account id.
						AreThereAnyDriverSideEffects(ref oNewDriverInfo, ref oOldDriverInfo, ref oDriverSideEffects);
						PerformDriverChange(ref oModelInfo,ref oNewDriverInfo,ref oOldDriverInfo, ref oDriverSideEffects, ABCTYPESLib.EVerbType.eVerbInsert, ABCTYPESLib.EItemType.eABCEntity, nAcctId);
					}
				}
			}
			catch (System.Exception oExc)
			{			
				// Exceptions from the lookup or the driver change are passed on with the class and
				// method names.
				Global.CtxRaiseError (oExc, "BusTierHelper", "OnAccountDriverChange");
			}
		
		}
	}
}
