using System;
using System.Diagnostics;
using System.Data;
using garretra.abcm.Datatier;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using System.Collections;
using Collections = System.Collections;
using ABCTYPESLib;
using ABCRESHUBLib;
using garretra.abcm.Datatier.DAL.Common;
using System.Globalization;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	internal partial class BusTierHelpers
	{
		#region "Code for ValidationDriverChange - Private Functions Only"

		/// <summary>
		/// Applies a driver change to the Drivers and driver pivot tables. Flow edits on the pivot
		/// rows are committed first, then the user cost allocation is redone. After that the
		/// Drivers table is either rewritten row by row or updated with a single statement.
		/// </summary>
		private void PerformDriverChange(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo, ref DriverSideEffects oDriverSEs,
							EVerbType eOp, EItemType eCallerContext, int nAcctId)
		{
			// Nothing is read or written when the change has no side effects.
			if (!oDriverSEs.HasSideEffects)
				return;

			DataSet acctDS = null;
			DataSet acctDS_RW = null;
			DIDataAdapter acctDA = null;
			bool bFlowsModified = false;
			_CABMDataSet acctQR = null;
			_CABMDataSet acctFlowQR = null;

			try
			{
				// One-element table array: it holds Drivers first and is replaced with the pivot
				// table for the read-write query.
				ABCTYPESLib.ETables[] oDrvPvtTables = new ABCTYPESLib.ETables[1];
				// Kept parallel with pUpdateValues: index i of one goes with index i of the other.
				ArrayList sUpdateFields = new ArrayList();      //Contains the name fields to update
				ArrayList pUpdateValues = new ArrayList();      //Contains the values to update
				// Turned off only when the row-by-row Drivers write commits, since that write
				// already stores the new DriverId.
				bool bUpdateDrvTable = false;                   //Update Driver table.
				// Set when flows were modified, so the allocation waits until after the commit.
				bool bAccountCenter = false;                    //Rerun the user cost allocation after the commit
				string sCostElement = "CostElement";
				string sAccountCenter = "AccountCenter";
				// New Defaults
				bUpdateDrvTable = true;

				// Do not query unless there is a change in Driver ID or ImplementationType. Res/Act driver types as well.
				if (oNewDriverInfo.Id > 0)
					if (oNewDriverInfo.Id != oExistDriverInfo.Id || oDriverSEs.ImplTypeChange || eCallerContext == EItemType.ITEM_RES_DRIVER)
					{
						// Select the columns you are interested in
						oDrvPvtTables[0] = ABCTYPESLib.ETables.DRIVERS;

						// This block runs only for a positive new driver id, and only when the id
						// or implementation type changes or the caller is a resource driver.
						// Otherwise no flows are touched and only the Drivers update at the end
						// runs.
						ABCTYPESLib.EProperty[] oDrvPvtProperties = new ABCTYPESLib.EProperty[] 
						{
							ABCTYPESLib.EProperty.ACCOUNTID,
							ABCTYPESLib.EProperty.MODULEID,		//ModuleId
							ABCTYPESLib.EProperty.PERIODID,
							ABCTYPESLib.EProperty.SCENARIOID
						};

						QG.FormSelectStmt(oDrvPvtTables, oDrvPvtProperties, oModelInfo.ModelId);

						//  No duplication unless needed by Resource and Activity
						QG.Distinct = true;

						// If there is no previous driver we select everything to get the list of columns
						if (oExistDriverInfo.Id <= 0)
							QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0], ABCTYPESLib.EProperty.DRIVERID, CompareOperator.cmpNone);
						else
							QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0],
											ABCTYPESLib.EProperty.DRIVERID,
											oExistDriverInfo.Id,
											false,
											CompareOperator.cmpEqualTo);

						// The module filter applies only to a resource driver insert or the
						// generic driver context. This is the same condition used for the final
						// update.
						if (oModelInfo.ModuleId >= 0 && ((eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER
							&& eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT) || eCallerContext == ABCTYPESLib.EItemType.CItemType_Driver))
							QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0], 
											ABCTYPESLib.EProperty.MODULEID,
											oModelInfo.ModuleId, 
											false, CompareOperator.cmpEqualTo);

						if (eCallerContext == ABCTYPESLib.EItemType.ITEM_ACT_DRIVER)
						{
							// An account id of zero or less leaves the account unfiltered, so the
							// pivot rows of every account for the period and scenario are read.
							if (nAcctId > 0)
								QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0],
									ABCTYPESLib.EProperty.ACCOUNTID,
									nAcctId,
									false, CompareOperator.cmpEqualTo);

							QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0],
											ABCTYPESLib.EProperty.PERIODID,
											oModelInfo.PeriodId,
											false, CompareOperator.cmpEqualTo);

							QG.WherePhrase.AddCompareCondition(oDrvPvtTables[0],
											ABCTYPESLib.EProperty.SCENARIOID,
											oModelInfo.ScenarioId,
											false, CompareOperator.cmpEqualTo);
						}

						// Generate query which will be used as From clause to new query
						string str_query = QG.GenerateQuery();

						// Select the pivot columns to get the table name
						ABCTYPESLib.ETables[] oDrvTables = new ABCTYPESLib.ETables[1];
						oDrvTables[0] = ABCTYPESLib.ETables.DRIVERPVT;
						string[] sDrvFields = new string[] 
						{
							"Id",
							"SourceId",
							"ModuleId",
							"PeriodId",
							"ScenarioId",
							"Type",
							"DestinationId",
							"FixedQuantity",
							"VariableQuantity",
							"QuantityBasic",
							"QuantityCalculated",
							"FixedWeight",
							"VariableWeight",
							"AllocatedCost",
							"UserIdleQuantity",
							"AssignedIdleQuantity"
						};

						// These are the columns you want to select from the temp name query
						QG.FormSelectStmt(oDrvTables, sDrvFields, oModelInfo.ModelId);
						// The first query becomes the FROM subquery under the alias NONE. The join
						// conditions below reach its columns through ETables.NONE.
						QG.AddFromClauseSubQuery(str_query, "NONE");

						//This is done to maintain the Column table mapping.
						QG.SetSelectColumnTableMap("0=0;1=0;3=0;4=0;5=0;6=0;7=0;8=0;9=0;10=0;11=0;12=0;13=0;14=0;15=0");
						// Joins pivot rows to the subquery: the pivot SourceId must equal the
						// driver AccountId, and period and scenario must match.
						QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.DRIVERPVT,
										ABCTYPESLib.EProperty.SOURCEID,
										ABCTYPESLib.ETables.NONE,
										ABCTYPESLib.EProperty.ACCOUNTID,
										garretra.abcm.Datatier.QG.CompareOperator.cmpEqualTo);

						QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.DRIVERPVT,
										ABCTYPESLib.EProperty.PERIODID,
										ABCTYPESLib.ETables.NONE,
										ABCTYPESLib.EProperty.PERIODID,
										garretra.abcm.Datatier.QG.CompareOperator.cmpEqualTo);

						QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.DRIVERPVT,
										ABCTYPESLib.EProperty.SCENARIOID,
										ABCTYPESLib.ETables.NONE,
										ABCTYPESLib.EProperty.SCENARIOID,
										garretra.abcm.Datatier.QG.CompareOperator.cmpEqualTo);

						QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.ACCOUNTID,ABCTYPESLib.ETables.DRIVERPVT);
						QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.PERIODID,ABCTYPESLib.ETables.DRIVERPVT);
						QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.SCENARIOID,ABCTYPESLib.ETables.DRIVERPVT);

						// Query to get the columns of Driver Pivot Table
						str_query = QG.GenerateQuery();

						// Run the query against Model database and get a AcctRows Object
						acctQR = qE.RunSQLReturnDS(str_query, true);

						// Get the Dataset from AcctRows Object
						acctDS = acctQR.Dataset;

						// If queried recordset is not empty proceed to make changes to Drivers table
						if (acctQR.RecordCount > 0)
						{
							// Columns you wish to select from Driver Pivot Table
							oDrvPvtTables = new ABCTYPESLib.ETables[1];
							// Read-write pivot query. Its rows are narrowed to the account, period
							// and scenario combinations returned by the previous query.
							oDrvPvtTables[0] = ABCTYPESLib.ETables.DRIVERPVT;
							string[] sDrvPvtFields = new string[] 
							{
								"Id",
								"SourceId",
								"PeriodId",
								"ScenarioId",
								"Type",
								"DestinationId",
								"FixedQuantity",
								"VariableQuantity",
								"QuantityBasic",
								"QuantityCalculated",
								"FixedWeight",
								"VariableWeight",
								"AllocatedCost",
								"UserIdleQuantity",
								"AssignedIdleQuantity"
							};
							QG.FormSelectStmt(oDrvPvtTables, sDrvPvtFields, oModelInfo.ModelId);

							//PIVOTATION START This part filters the driver pivot entries for the narrow pivot.
							//It also orders the driver pivot entries for that driver account period and scenario
							CItemsByPeriodScenario oIPS = new CItemsByPeriodScenario();

							// Add the Account, Period and Scenario to the filter
							while (!acctQR.adoEOF)
							{
								// Ordinals follow sDrvFields: 1 is SourceId, 3 PeriodId, 4
								// ScenarioId. Reordering that array changes what goes into the
								// filter.
								oIPS.Add(Convert.ToInt32(acctQR.GetCollect(3), CultureInfo.InvariantCulture.NumberFormat), //PeriodId
										Convert.ToInt32(acctQR.GetCollect(4), CultureInfo.InvariantCulture.NumberFormat),   //ScenarioId
										Convert.ToInt32(acctQR.GetCollect(1), CultureInfo.InvariantCulture.NumberFormat));  //SourceId
								acctQR.MoveNext();
							}

							// Convert the filter into a where clause which will be used for querying Driver Pivot Table
							QG.WherePhrase.SubClauses.Add(oIPS.GenerateQGWhereClause(EProperty.SOURCEID));
							//PIVOTATION FIN

							// The ordering is needed for the recordset to be passed as parameter to commit changes
							QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.ACCOUNTID, ETables.DRIVERPVT);
							QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.PERIODID, ETables.DRIVERPVT);
							QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.SCENARIOID, ETables.DRIVERPVT);

							str_query = QG.GenerateQuery();
							// acctDS_RW and acctDA exist only when the pivot query returned rows.
							// For the same reason, the commit after the handlers checks
							// acctQR.RecordCount before using them.
							acctDS_RW = qE.RunSQLReturnDS_RW(str_query, 
															ref acctDA);
						}

						// Driver Check------------------------------------------------
						if (oDriverSEs.IdChange ||		//Driver change
							oDriverSEs.ImplTypeChange || //Impl-type change
							oDriverSEs.QtyTypeChange ||	//Quantity Type change
							oDriverSEs.UFixQtyChange || //Fix Qty change
							oDriverSEs.UVarQtyChange || //Var Qty change
							oDriverSEs.UWtQtyChange || //Weight Quantity change
							oDriverSEs.IdleFlowChange) //Idle-flow change
						{
							// The driver handlers run only when the pivot query found rows.
							if (acctDS != null && acctDS.Tables[0].Rows.Count > 0)
							{
								//Conditions for BOC specification change
								if (oNewDriverInfo.ImplementationType == EDriverType.CALC_DRIVER || oExistDriverInfo.ImplementationType == EDriverType.CALC_DRIVER)
								{
									// Assigned rather than combined, which is correct only because
									// this is the first handler to set the flag. Moving it after
									// the quantity-type handlers would discard their result.
									bFlowsModified = OnBOCDriverTypeChange(ref oModelInfo,
																			ref oNewDriverInfo,
																			ref oExistDriverInfo,
																			ref acctDS, ref acctDS_RW);
								}

								//Conditions for unique changes
								if (oNewDriverInfo.QuantityType == EDriverQuantityType.Unique)
								{
									ArrayList sDrvWtFields = new ArrayList();
									ArrayList MdlDSDrvWtFld = new ArrayList();
									if (OnDriverQtyUnique( ref oModelInfo,
															ref oNewDriverInfo,
															ref oExistDriverInfo,
															ref acctDS, ref sDrvWtFields,
															ref MdlDSDrvWtFld, ref acctDS_RW))
									{
										bFlowsModified = true;
									}
								}
								else if (oNewDriverInfo.QuantityType == EDriverQuantityType.Shared)
								{
									// Stays -1 unless this is a resource driver insert with a
									// module id of zero or more.
									int nModuleId = -1;

									if ((oModelInfo.ModuleId >= 0)
										&& (eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER) 
										&& (eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT))
										nModuleId = oModelInfo.ModuleId;
									sCostElement = "CostElement";
									sAccountCenter = "AccountCenter";
									if (OnDriverQtyShared(ref oModelInfo,
															ref oNewDriverInfo,
															ref oExistDriverInfo,
															nModuleId,
															sCostElement, sAccountCenter,
															ref acctDS,eCallerContext,ref acctDS_RW,nAcctId))
										bFlowsModified = true;

									// Add the extra quantity fields for uniform drivers only
									if (oNewDriverInfo.ImplementationType == EDriverType.UNIFORM_DRIVER)
									{
										// These three names and the three DBNull values below are
										// parallel lists. The final update reads them by index 0
										// to 2 and names its columns in the same order.
										sUpdateFields.Add("UserTotalDriverQuantity");
										sUpdateFields.Add("TotalDriverQuantityBasic");
										sUpdateFields.Add("TotalDriverQuantityCalculated");

										pUpdateValues.Add(DBNull.Value);
										pUpdateValues.Add(DBNull.Value);
										pUpdateValues.Add(DBNull.Value);
									}
								}
							}
						}// End Driver Check
						//  ------------------------------------------------------------------------------
						//  BEGIN Code for user cost allocation weights that use driver qty to calculate %.
						//  ------------------------------------------------------------------------------
						if (oDriverSEs.UCostAllocChange) // Different than before!
						{
							// Setting bAccountCenter instead of calling now makes the allocation
							// run after the pivot rows are committed, so it reads the new flows.
							if (bFlowsModified) // May or may not be different than before (changing from Unique to Shared)
							{ // The allocation is redone once the modified flows are committed
								bAccountCenter = true;
							} // Even if these flows are not modified a user cost allocation change still needs to be done
							else if (OnUserCostAllocationChange(ref oModelInfo,
													ref oNewDriverInfo,
													ref oExistDriverInfo,
													ref oDriverSEs, eOp,
													eCallerContext,nAcctId))
							{
								bFlowsModified = true;
							}
						}
						//  ----------------------------------------------------------------------------
						//  END code for user cost allocation weights that use driver qty to calculate %
						//  ----------------------------------------------------------------------------
					}  //Closing End of if-block... if Old and New Driver are same

				// Declare two booleans which are flags to identify if New Driver is of type Naive or OC Output
				bool bDriverIsNaives = false;			//Set flag to false during declaration
				bool bDriverIsOCOutput = false;		//Set flag to false during declaration
				bool bChangeComesFromResIntv = false;	//Set flag to false during declaration
				bool bChangeComesFromActIntv = false;	//Set flag to false during declaration
				bool bChangeComesFromModulesInsert = false;

				if (bFlowsModified)
				{
					// Commit the flow changes made on the driver pivot rows.
					if (acctQR != null && acctQR.RecordCount > 0)
						qE.CommitDSChangesToDB(acctDA, acctDS_RW);

					// Runs only after the commit above, so the allocation sees the committed
					// flows.
					if (bAccountCenter)
						OnUserCostAllocationChange(ref oModelInfo,
													ref oNewDriverInfo,
													ref oExistDriverInfo,
													ref oDriverSEs, eOp,
													eCallerContext,nAcctId);

					// Check if Driver is of type Naive
					// Check if OLD driver is Naive & New driver is not Naive Or...
					if ((oNewDriverInfo.ImplementationType == EDriverType.NAIVE_DRIVER) && (oExistDriverInfo.ImplementationType != EDriverType.NAIVE_DRIVER))
					{
						bDriverIsNaives = true; // New driver is of type Naive
					}

					// Check if OLD driver is OCOutput & New driver is not OCOutput
					else if ((oNewDriverInfo.ImplementationType == EDriverType.OC_OUTPUT_DRIVER) && (oExistDriverInfo.ImplementationType != EDriverType.OC_OUTPUT_DRIVER))
					{
						bDriverIsOCOutput = true; // New driver is of type OC Output
					}

					// Check if BOC or Undefined is new driver type: no change. Below, Naive or OCOutput have no change from existing Driver type.
					else if ((oExistDriverInfo.ImplementationType != EDriverType.CALC_DRIVER && oNewDriverInfo.ImplementationType == EDriverType.CALC_DRIVER) || (oExistDriverInfo.ImplementationType != EDriverType.UNDEFINED && oNewDriverInfo.ImplementationType == EDriverType.UNDEFINED))
					{
						// No change
					}
					else
					{
						// Reached for every pair not covered above, including a new driver that
						// keeps the same Naive or OC Output type; in that case both flags stay
						// false. Any other new type is handled like an OC Output change.
						if (oNewDriverInfo.ImplementationType != EDriverType.OC_OUTPUT_DRIVER && oNewDriverInfo.ImplementationType != EDriverType.NAIVE_DRIVER)
							bDriverIsOCOutput = true;
					}

					// Uniform drivers skip the total recalculation here. Their totals are cleared
					// through sUpdateFields when the shared branch ran.
					if (oNewDriverInfo.ImplementationType != EDriverType.UNIFORM_DRIVER)
					{
						// No need to check for Interactivity as because OCOutput can affect EVEN if Interactivity is NOT present we can commit it.
						if (bDriverIsNaives || bDriverIsOCOutput)										
						{
							// Module filtering of the flow queries applies only to a resource
							// driver insert with a module id of zero or more.
							if (oModelInfo.ModuleId >= 0 && eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER
								&& eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT)
								bChangeComesFromModulesInsert = true;

							if (eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER)
								bChangeComesFromResIntv = true;
							else if (eCallerContext == ABCTYPESLib.EItemType.ITEM_ACT_DRIVER)
								bChangeComesFromActIntv = true;

							// Only resource and activity driver contexts rebuild totals here.
							// Other contexts fall through to the plain update.
							if (bChangeComesFromResIntv || bChangeComesFromActIntv)
							{
								// Create the FROM statement for query
								ABCTYPESLib.ETables[] oUpdTables = new ABCTYPESLib.ETables[2];
								oUpdTables[0] = ABCTYPESLib.ETables.DRIVERS;	// Driver table
								oUpdTables[1] = ABCTYPESLib.ETables.DRIVERPVT;	// Driver Pivot table

								// Create the SELECT statement for query
								ArrayList sQtyFlowFld = new ArrayList();
								sQtyFlowFld.Add("Id");
								sQtyFlowFld.Add("DriverId");
								sQtyFlowFld.Add("TotalDriverQuantityBasic");
								sQtyFlowFld.Add("TotalDriverQuantityCalculated");
								sQtyFlowFld.Add("UserTotalDriverQuantity");
								sQtyFlowFld.Add("ModuleId");
								sQtyFlowFld.Add("PeriodId");
								sQtyFlowFld.Add("ScenarioId");
								if (bDriverIsNaives)
									sQtyFlowFld.Add("DestinationId");
								if (bDriverIsOCOutput)
								{
									sQtyFlowFld.Add("QuantityBasic");
									sQtyFlowFld.Add("QuantityCalculated");
								}
								QG.FormSelectStmt(oUpdTables, (string[])sQtyFlowFld.ToArray(typeof(string)), oModelInfo.ModelId);
								if (bDriverIsNaives)
								{
									// For a Naive change, column 8 is DestinationId from the pivot
									// table, exposed as "Total" and read back by that name in the
									// write loop.
									QG.AddColumnAliases("8=Total");
									QG.AddColumnAggregations("8=2");
									QG.SetSelectColumnTableMap("8=1");
								}

								// The first eight columns come from the Drivers table, index 0 of
								// oUpdTables.
								QG.SetSelectColumnTableMap("0=0;1=0;2=0;3=0;4=0;5=0;6=0;7=0");

								if (bDriverIsOCOutput)
								{
									QG.SetSelectColumnTableMap("9=1");

									if (!bDriverIsNaives)
									{
										// Without the Naive column, 8 is QuantityBasic and 9 is
										// QuantityCalculated, both from the pivot table. The write
										// loop reads them as "Basic" and "Calc".
										QG.AddColumnAliases("8=Basic;9=Calc");
										QG.AddColumnAggregations("8=1;9=1");
										QG.SetSelectColumnTableMap("8=1");
									}
									else
									{
										QG.AddColumnAliases("9=Basic;10=Calc");
										QG.AddColumnAggregations("9=1;10=1");
										QG.SetSelectColumnTableMap("9=1");
									}
								}

								if (bChangeComesFromResIntv)
								{
									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,			// From Drivers table
																		ABCTYPESLib.EProperty.ACCOUNTID,
																		ABCTYPESLib.ETables.DRIVERPVT,			// Match value with Driver Pivot table
																		ABCTYPESLib.EProperty.SOURCEID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.PERIODID,
																		ABCTYPESLib.ETables.DRIVERPVT,
																		ABCTYPESLib.EProperty.PERIODID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.SCENARIOID,
																		ABCTYPESLib.ETables.DRIVERPVT,
																		ABCTYPESLib.EProperty.SCENARIOID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.DRIVERID,
																		oExistDriverInfo.Id, false,
																		CompareOperator.cmpEqualTo);

									if (bChangeComesFromModulesInsert)
									{
											QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																				ABCTYPESLib.EProperty.MODULEID,
																				oModelInfo.ModuleId, false,
																				CompareOperator.cmpEqualTo);
									}
								}
								else if (bChangeComesFromActIntv)
								{
									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.ACCOUNTID,
																		ABCTYPESLib.ETables.DRIVERPVT,
																		ABCTYPESLib.EProperty.SOURCEID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.PERIODID,
																		ABCTYPESLib.ETables.DRIVERPVT,
																		ABCTYPESLib.EProperty.PERIODID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.SCENARIOID,
																		ABCTYPESLib.ETables.DRIVERPVT,
																		ABCTYPESLib.EProperty.SCENARIOID,
																		CompareOperator.cmpEqualTo);

									QG.WherePhrase.AddCompareCondition(	ABCTYPESLib.ETables.DRIVERS,
																		ABCTYPESLib.EProperty.ACCOUNTID,
																		nAcctId,false,
																		CompareOperator.cmpEqualTo);

									if (eCallerContext == ABCTYPESLib.EItemType.ITEM_ACT_DRIVER)
									{
										QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.DRIVERPVT,
																		   ABCTYPESLib.EProperty.PERIODID,
																		   oModelInfo.PeriodId, false,
																		   CompareOperator.cmpEqualTo);

										QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.DRIVERPVT,
																			ABCTYPESLib.EProperty.SCENARIOID,
																			oModelInfo.ScenarioId, false,
																			CompareOperator.cmpEqualTo);
									}
								}

								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.ACCOUNTID);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.DRIVERID);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.QUANTITYBASIC);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.QUANTITYCALCULATED);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.USERTOTALDRIVERQUANTITY);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.USEROUTPUTQUANTITY);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.MODULEID);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.PERIODID);
								QG.CreateGroupBy(ABCTYPESLib.ETables.DRIVERS, ABCTYPESLib.EProperty.SCENARIOID);


								QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.ACCOUNTID,ABCTYPESLib.ETables.DRIVERS);
								QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.PERIODID,ABCTYPESLib.ETables.DRIVERS);
								QG.CreateOrderBy(OrderByDirection.Ascending,ABCTYPESLib.EProperty.SCENARIOID,ABCTYPESLib.ETables.DRIVERS);

								// Get the Select Statement
								string str_flow_query = QG.GenerateQuery();

								// Query database for records
								acctFlowQR = qE.RunSQLReturnDS(str_flow_query, true);

								// Without matching flow rows nothing is rebuilt, and the plain
								// update at the end runs.
								if (acctFlowQR.RecordCount > 0)
								{
									ABCTYPESLib.ETables[] oManageFlowsTables = new ABCTYPESLib.ETables[1];
									oManageFlowsTables[0] = ABCTYPESLib.ETables.DRIVERS;

									string[] sManageFlowsFields = new string[] 
									{
										"Id",
										"PeriodId",
										"ScenarioId",
										"DriverId",
										"TotalDriverQuantityBasic",
										"TotalDriverQuantityCalculated",
										"UserTotalDriverQuantity",
										"UserOutputQuantity"
									};
									CItemsByPeriodScenario oIPSManageFlows = new CItemsByPeriodScenario();
									QG.FormSelectStmt(oManageFlowsTables, sManageFlowsFields, oModelInfo.ModelId);

									// Add the Account, Period and Scenario to the filter
									while (!acctFlowQR.adoEOF)
									{
										// Ordinals follow sQtyFlowFld: 6 is PeriodId, 7
										// ScenarioId, and 0 is the first selected column, which
										// serves as the key of the ACCOUNTID filter below.
										oIPSManageFlows.Add(Convert.ToInt32(acctFlowQR.GetCollect(6), CultureInfo.InvariantCulture.NumberFormat),  //PeriodId
															Convert.ToInt32(acctFlowQR.GetCollect(7), CultureInfo.InvariantCulture.NumberFormat),  //ScenarioId
															Convert.ToInt32(acctFlowQR.GetCollect(0), CultureInfo.InvariantCulture.NumberFormat)); //AccountId
										acctFlowQR.MoveNext();
									}

									// The loop above leaves the cursor at EOF, and the write loop
									// below walks it again in step with the read-write rows, so it
									// must be rewound here.
									acctFlowQR.MoveFirst();

									if (oModelInfo.ModuleId >= 0 && eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER
										&& eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT)
										QG.WherePhrase.AddCompareCondition(oManageFlowsTables[0],
																		   ABCTYPESLib.EProperty.MODULEID,
																		   oModelInfo.ModuleId, false,
																		   CompareOperator.cmpEqualTo);

									// Convert the filter into a where clause which will be used for querying Drivers Table
									QG.WherePhrase.SubClauses.Add(oIPSManageFlows.GenerateQGWhereClause(EProperty.ACCOUNTID));

									// The ordering is needed for the recordset to be passed as parameter to commit changes
									QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.ACCOUNTID, ETables.DRIVERS);
									QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.PERIODID, ETables.DRIVERS);
									QG.CreateOrderBy(OrderByDirection.Ascending, EProperty.SCENARIOID, ETables.DRIVERS);

									str_flow_query = QG.GenerateQuery();
									DIDataAdapter oDA = null;
									DataSet oDS = qE.RunSQLReturnDS_RW(str_flow_query, ref oDA);

									// Read-Write query on drivers table
									// Should execute only when number of records in both backed collection and drivers table match.
									if (acctFlowQR.RecordCount == oDS.Tables[0].Rows.Count)
									{
										DataRow row;
										bool bRowFound = false;
										for (int i = 0; !acctFlowQR.adoEOF; i++)
										{
											row = oDS.Tables[0].Rows[i];
											row["DriverId"] = oNewDriverInfo.Id;

											// Same test that set bDriverIsNaives. A Naive change
											// copies "Total" into both totals; otherwise "Basic"
											// and "Calc" are copied, with DBNull kept as DBNull.
											if ((oNewDriverInfo.ImplementationType == EDriverType.NAIVE_DRIVER) && (oExistDriverInfo.ImplementationType != EDriverType.NAIVE_DRIVER))
											{
												row["TotalDriverQuantityBasic"] = acctFlowQR.GetCollect("Total");
												row["TotalDriverQuantityCalculated"] = acctFlowQR.GetCollect("Total");

												row["UserOutputQuantity"] = DBNull.Value;
											}
											else
											{
												if (acctFlowQR.GetCollect("Basic") == DBNull.Value)
													row["TotalDriverQuantityBasic"] = DBNull.Value;
												else
													row["TotalDriverQuantityBasic"] = Convert.ToDouble(acctFlowQR.GetCollect("Basic"), CultureInfo.InvariantCulture.NumberFormat);

												if (acctFlowQR.GetCollect("Calc") == DBNull.Value)
													row["TotalDriverQuantityCalculated"] = DBNull.Value;
												else
													row["TotalDriverQuantityCalculated"] = Convert.ToDouble(acctFlowQR.GetCollect("Calc"));
											}
											if ((oNewDriverInfo.ImplementationType == EDriverType.NAIVE_DRIVER) ||
												(oNewDriverInfo.ImplementationType == EDriverType.OC_OUTPUT_DRIVER) ||
												(oNewDriverInfo.ImplementationType == EDriverType.UNIFORM_DRIVER))
											{
												row["UserTotalDriverQuantity"] = DBNull.Value;
												row["UserOutputQuantity"] = DBNull.Value;
											}

											bRowFound = true;
											acctFlowQR.MoveNext();
										}
										// The new DriverId was already written into each row, so
										// the separate Drivers update is turned off once these
										// rows are committed.
										if (bRowFound)
										{
											bUpdateDrvTable = false;
											qE.CommitDSChangesToDB(oDA,oDS);
										}
										oDS.Dispose();
									}
								}
							}             //End of Dest =1 or 2
						}              //End of if-block that checks for ModuleId | ACTIVITY | RESOURCE
					}
				}

				//Update Driver Table 
				if (bUpdateDrvTable)
				{
					// DriverId is always set. With a new id of zero or less, the query block above
					// is skipped and this update alone runs.
					ArrayList sUpdateStmtFields = new ArrayList();
					sUpdateStmtFields.Add("DriverId");
					if (sUpdateFields.Count > 0)
					{
						sUpdateStmtFields.Add("UserTotalDriverQuantity");
						sUpdateStmtFields.Add("TotalDriverQuantityBasic");
						sUpdateStmtFields.Add("TotalDriverQuantityCalculated");
					}

					// create update stmt
					QG.FormUpdateStmt(ABCTYPESLib.ETables.DRIVERS, (string[])sUpdateStmtFields.ToArray(typeof(string)), oModelInfo.ModelId);

					// For resource and generic driver contexts the update is limited to rows of
					// the old driver id, plus the module where it applies. For activity drivers it
					// is limited to one account, period and scenario.
					if (eCallerContext == ABCTYPESLib.EItemType.ITEM_RES_DRIVER || eCallerContext == ABCTYPESLib.EItemType.CItemType_Driver)
					{
						// update only for the old driver id
						if (oExistDriverInfo.Id <= 0)
							QG.WherePhrase.AddCompareCondition(0, EProperty.DRIVERID, CompareOperator.cmpNone);
						else
							QG.WherePhrase.AddCompareCondition(0, EProperty.DRIVERID,
												oExistDriverInfo.Id, false,
												CompareOperator.cmpEqualTo);

						if ((oModelInfo.ModuleId >= 0) 
							&& (eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT || eCallerContext == ABCTYPESLib.EItemType.CItemType_Driver))
							QG.WherePhrase.AddCompareCondition(0,
															   ABCTYPESLib.EProperty.MODULEID,
															   oModelInfo.ModuleId, false,
															   CompareOperator.cmpEqualTo);
					}
					else if (eCallerContext == ABCTYPESLib.EItemType.ITEM_ACT_DRIVER)
					{
						// Unlike the pivot query, the account filter here is added whatever the
						// value of nAcctId.
						QG.WherePhrase.AddCompareCondition(0,
														   ABCTYPESLib.EProperty.ACCOUNTID,
														   nAcctId, false,
														   CompareOperator.cmpEqualTo);

						if ((oModelInfo.ModuleId >= 0) 
							&& (eOp == ABCTYPESLib.EVerbType.BTINVOKE_INSERT))
							QG.WherePhrase.AddCompareCondition(0,
															   ABCTYPESLib.EProperty.MODULEID,
															   oModelInfo.ModuleId, false,
															   CompareOperator.cmpEqualTo);

						QG.WherePhrase.AddCompareCondition(0,
										ABCTYPESLib.EProperty.PERIODID,
										oModelInfo.PeriodId, false,
										CompareOperator.cmpEqualTo);

						QG.WherePhrase.AddCompareCondition(0,
										ABCTYPESLib.EProperty.SCENARIOID,
										oModelInfo.ScenarioId, false,
										CompareOperator.cmpEqualTo);
					}

					// get the final update query
					string strDrvUpdateSQL = QG.GenerateQuery();

					// Parameter names come from sUpdateFields and must match the three columns
					// added to the update statement above, in the same order. Each bound value is
					// the DBNull taken from pUpdateValues.
					if (sUpdateFields.Count > 0)
					{
						// The quantity fields are reset along with the DriverId
						qE.RunSQL(strDrvUpdateSQL, true,
								new DBParameter("DriverId", DbType.Int32, oNewDriverInfo.Id),
								new DBParameter(Convert.ToString(sUpdateFields[0], CultureInfo.InvariantCulture), DbType.Double, pUpdateValues[0]),
								new DBParameter(Convert.ToString(sUpdateFields[1], CultureInfo.InvariantCulture), DbType.Double, pUpdateValues[1]),
								new DBParameter(Convert.ToString(sUpdateFields[2], CultureInfo.InvariantCulture), DbType.Double, pUpdateValues[2]));
					}
					else // Only the DriverId is updated
						qE.RunSQL(strDrvUpdateSQL, true,
								new DBParameter("DriverId", DbType.Int32, oNewDriverInfo.Id));
				}
			}
			catch (Exception ex) //Error handling code
			{
				// Errors go to Global.CtxRaiseError. Commits already made in this method are not
				// rolled back here.
				Global.CtxRaiseError(ex, "BusTierHelpers", "PerformDriverChange");
			}
			finally
			{
				// Both read cursors are terminated on every path, including a failure before they
				// were created.
				if (acctQR != null)
				{
					acctQR.Terminate();
				}
				if (acctFlowQR != null)
					acctFlowQR.Terminate();
			}
		}
		#endregion
	}
}
