/*
 * Answers dimension and driver questions for the data tier by building SQL through one reused
 * QueryGen and running it on the shared QueryExecutor. Driver helpers fill DriverInfo and
 * ModelInfo with sentinel values and compare two DriverInfo values field by field to set
 * side-effect flags. IsDimMemberInUse counts a member's children and then looks for basic-data
 * rows that reference it. OnDimMemberAdd runs only when that check reports the parent as in use;
 * it walks the terminal dimension views from GetTerminalDimViewsInOrder and adds member ids,
 * basic-data rows and hierarchy entries. Every query here starts with FormSelectStmt, then adds
 * aliases, conditions or grouping, and calls GenerateQuery last.
 */
using System;
using System.Data;
using System.Globalization;
using ABCTYPESLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.bus_TakeANumber;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	internal partial class BusTierHelpers
	{
		/// <summary>
		/// Sentinel stored by the Init methods in integer and enum fields to mark a value as not
		/// yet set.
		/// </summary>
		public const int InvalidValue = -2;
		/// <summary>
		/// Sentinel for string fields, so that a real name, description or formula is not taken for
		/// an unset one.
		/// </summary>
		public const string InvalidString = "I@n%v*a(l)i+d_S!t~r&i^n0g";

		public const double I_MODEL_CALC_REQUIRED_CELLTEXT = 1.46875E-128;
		public const double E_MODEL_CALC_REQUIRED = 1.46875E-128;

		/// <summary>
		/// Integer flag values for columns that hold booleans as 0 or 1.
		/// </summary>
		public const int valFalse = 0;
		public const int valTrue = 1;

		/// <summary>
		/// Taken from QueryExecutor.Instance, so every BusTierHelpers works through the same
		/// executor.
		/// </summary>
		private QueryExecutor qE = null;

		/// <summary>
		/// One generator per helper, reused by each query in turn, so calls on one instance must
		/// not overlap.
		/// </summary>
		private QueryGen QG = null;
		public BusTierHelpers()
		{
			qE = QueryExecutor.Instance;
			QG = new QueryGen();
		}

		public void InitModelInfo(ref ModelInfo oModelInfo)
		{
			// Model, module, period and scenario ids all start at InvalidValue.
			oModelInfo.ModelId = InvalidValue;
			oModelInfo.ModuleId = InvalidValue;
			oModelInfo.PeriodId = InvalidValue;
			oModelInfo.ScenarioId = InvalidValue;
			return;
		}

		public void InitDriverInfo(ref DriverInfo oDriverInfo)
		{
			oDriverInfo.Id = InvalidValue;
			oDriverInfo.ParentId = InvalidValue;
			oDriverInfo.Name = InvalidString;
			oDriverInfo.Description = InvalidString;
			// The enum fields get InvalidValue through a cast, so they hold -2 even when the enum
			// has no member with that value.
			oDriverInfo.ImplementationType = (EDriverType) InvalidValue;
			oDriverInfo.QuantityType = (EDriverQuantityType) InvalidValue;
			oDriverInfo.UseFixedQuantities = InvalidValue;
			oDriverInfo.UseVariableQuantities = InvalidValue;
			oDriverInfo.UseWeightedQuantities = InvalidValue;
			oDriverInfo.FixedDQOverride = InvalidValue;
			oDriverInfo.VariableDQOverride = InvalidValue;
			oDriverInfo.IdleFlowMethod = InvalidValue;
			oDriverInfo.UserEnteredCostAllocation = InvalidValue;
			oDriverInfo.Formula = InvalidString;
			oDriverInfo.SequenceNo = InvalidValue;
			return;
		}

		/// <summary>
		/// Clears HasSideEffects and eight change flags to false; IdChange and IdleFlowChange are
		/// not written here.
		/// </summary>
		public void InitDriverSEs(ref DriverSideEffects oDriverSEs)
		{
			oDriverSEs.HasSideEffects = false;
			oDriverSEs.ImplTypeChange = false;
			oDriverSEs.QtyTypeChange = false;
			oDriverSEs.UFixQtyChange = false;
			oDriverSEs.UVarQtyChange = false;
			oDriverSEs.UWtQtyChange = false;
			oDriverSEs.UCostAllocChange = false;
			oDriverSEs.FixDQOvrdChange = false;
			oDriverSEs.VarDQOvrdChange = false;
			return;
		}

		public void AreThereAnyDriverSideEffects(ref DriverInfo oNewDriverInfo,
		                                         ref DriverInfo oExistDriverInfo,
		                                         ref DriverSideEffects oDriverSEs)
		{
			// The branches below only set flags to true, so any reset has to come from Init.
			oDriverSEs.Init();

			// Only the id, the type fields, the quantity and override settings, the cost
			// allocation and the idle-flow method are compared; differences in Name, Description,
			// Formula, ParentId or SequenceNo raise no flag.
			if (oNewDriverInfo.Id != oExistDriverInfo.Id)
				oDriverSEs.IdChange = true;

			if (oNewDriverInfo.ImplementationType != oExistDriverInfo.ImplementationType)
				oDriverSEs.ImplTypeChange = true;

			if (oNewDriverInfo.QuantityType != oExistDriverInfo.QuantityType)
				oDriverSEs.QtyTypeChange = true;

			if (oNewDriverInfo.UseFixedQuantities != oExistDriverInfo.UseFixedQuantities)
				oDriverSEs.UFixQtyChange = true;

			if (oNewDriverInfo.UseVariableQuantities != oExistDriverInfo.UseVariableQuantities)
				oDriverSEs.UVarQtyChange = true;

			if (oNewDriverInfo.UseWeightedQuantities != oExistDriverInfo.UseWeightedQuantities)
				oDriverSEs.UWtQtyChange = true;

			if (oNewDriverInfo.FixedDQOverride != oExistDriverInfo.FixedDQOverride)
				oDriverSEs.FixDQOvrdChange = true;

			if (oNewDriverInfo.VariableDQOverride != oExistDriverInfo.VariableDQOverride)
				oDriverSEs.VarDQOvrdChange = true;

			if (oNewDriverInfo.UserEnteredCostAllocation != oExistDriverInfo.UserEnteredCostAllocation)
				oDriverSEs.UCostAllocChange = true;

			if (oNewDriverInfo.IdleFlowMethod != oExistDriverInfo.IdleFlowMethod)
				oDriverSEs.IdleFlowChange = true;

			// HasSideEffects is true when any of the ten flags is set, for example when only
			// QuantityType differs, which first sets QtyTypeChange.
			if (oDriverSEs.IdChange || oDriverSEs.ImplTypeChange ||
			    oDriverSEs.QtyTypeChange || oDriverSEs.UFixQtyChange ||
			    oDriverSEs.UVarQtyChange || oDriverSEs.UWtQtyChange ||
			    oDriverSEs.UCostAllocChange || oDriverSEs.FixDQOvrdChange ||
			    oDriverSEs.IdleFlowChange || oDriverSEs.VarDQOvrdChange)
				oDriverSEs.HasSideEffects = true;

			return;
		}

		/// <summary>
		/// Returns true if the member has more than two children, or failing that if any basic-data
		/// row references it in this dimension's column; otherwise false.
		/// </summary>
		public bool IsDimMemberInUse(int modelID, int dimensionID, int dimMemberID)
		{
			bool IsInUse = false;
			_CABMDataReader oDR = null;

			try
			{
				#region ChildCountCheck

				// The arrays are reused and overwritten for the second query below.
				ETables[] SelTables = new ETables[] {
					                                    ETables.eModelStageDimensionItems
				                                    };

				string[] SelColumns = new string[] {
					                                   "*"
				                                   };

				QG.FormSelectStmt(SelTables, SelColumns, modelID);

				// Aggregation and alias strings use the form "columnIndex=value"; index 0 is the
				// single selected column.
				QG.AddColumnAggregations("0=2");
				QG.AddColumnAliases("0=NoOfChildren");

				QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropParentId, CompareOperator.Equal);

				// GROUP BY ParentId
				QG.CreateGroupBy(SelTables[0], EProperty.ePropParentId);

				string stmt = QG.GenerateQuery();
				int NumChildren = 0;

				// ParentId is bound to dimMemberID, so the grouped count covers only that member's
				// children.
				oDR = qE.RunSQLReturnRS(stmt, true, new DBParameter("ParentId", DbType.Int32, dimMemberID));
				// Get no. of children. Dimension member can be deleted only if it has 2 or less children.
				if (oDR.HasRows && oDR.Read())
					NumChildren = Convert.ToInt32(oDR.GetCollectByIndex(0), NumberFormatInfo.InvariantInfo);
				// If no row comes back, NumChildren stays 0 and the member passes this check, e.g.
				// a count of 3 marks it in use while 2 goes on to the basic-data check.
				oDR.Close();

				if (NumChildren > 2)
					IsInUse = true;

				#endregion

				#region BasicDataUsageCheck

				if (!IsInUse)
				{
					// The basic-data check runs only while the member still counts as unused.
					SelTables[0] = ETables.eModelStageBasicData;
					SelColumns[0] = "Id";

					QG.FormSelectStmt(SelTables, SelColumns, modelID);

					// The column is picked from the dimension id, e.g. dimensionID 4 gives column
					// and parameter "Dim4", so the name and the parameter must match.
					QG.WherePhrase.AddCompareCondition(SelTables[0], "Dim" + dimensionID.ToString(CultureInfo.InvariantCulture),
					                                   CompareOperator.Equal);

					stmt = QG.GenerateQuery();

					_CABMDataSet oBasicDS = qE.RunSQLReturnDS(stmt, true, new DBParameter("Dim" + dimensionID.ToString(CultureInfo.InvariantCulture), DbType.Int32, dimMemberID));
					// Item contains data, Don't allow to delete.
					if (oBasicDS.RecordCount > 0)
						IsInUse = true;
					// Terminate is called right after RecordCount is read, so the dataset is not
					// left open.
					oBasicDS.Terminate();
				}

				#endregion
			}
			catch (Exception exc)
			{
				// The reader is closed before the error is raised; if CtxRaiseError returns,
				// IsInUse is returned as it stood at the failure.
				if (oDR != null)
					oDR.Close();
				Global.CtxRaiseError(exc, "BusTierHelpers", "::IsDimMemberInUse()");
			}

			return IsInUse;
		}

		/// <summary>
		/// Returns one row per dimension with its dimension view id, picked where the view item's
		/// SequenceNo matches the dimension's aggregated SequenceNo and the item is terminal.
		/// </summary>
		private _CABMDataSet GetTerminalDimViewsInOrder(int modelID, int dimID)
		{
			_CABMDataSet oDimViewsDS = null;
			try
			{
				ETables[] SelTables = new ETables[] {
					                                    ETables.eModelStageDimViewItems
				                                    };

				EProperty[] SelColumns = new EProperty[] {
					                                         EProperty.ePropDimId, EProperty.ePropSequenceNo
				                                         };
				QG.FormSelectStmt(SelTables, SelColumns, modelID);

				// Aggregates column 1 (SequenceNo) per DimId and keeps the name SequenceNo, so the
				// outer query can join on it.
				QG.AddColumnAggregations("1=5");
				QG.AddColumnAliases("1=SequenceNo");

				QG.CreateGroupBy(SelTables[0], SelColumns[0]);

				string stmt = QG.GenerateQuery();

				// The grouped statement is not run by itself; it becomes a derived table in the
				// query below.
				if (stmt.Length > 0)
				{
					SelTables = new ETables[] {
						            ETables.eModelStageDimViewItems, ETables.eModelStageDimViews
					            };
					// The second selected column becomes DimViewId, and the map "0=0;1=1" takes
					// DimId from view items and DimViewId from dim views.
					SelColumns[1] = EProperty.ePropDimViewId;

					QG.FormSelectStmt(SelTables, SelColumns, modelID);
					QG.SetSelectColumnTableMap("0=0;1=1");

					QG.AddFromClauseSubQuery(stmt, "NONE");

					QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropDimId,
					                                   SelTables[1], EProperty.ePropId,
					                                   CompareOperator.Equal);
					// These two conditions pair DimId and SequenceNo with the columns of the
					// derived table named by the ETables.eTableInvalid slot.
					QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropDimId, ETables.eTableInvalid,
					                                   EProperty.ePropDimId, CompareOperator.Equal);
					QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropSequenceNo, ETables.eTableInvalid,
					                                   EProperty.ePropSequenceNo, CompareOperator.Equal);
					QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropIsTerminal, CompareOperator.Equal);

					stmt = QG.GenerateQuery();

					// Only DimensionId is supplied as a parameter value.
					oDimViewsDS = qE.RunSQLReturnDS(stmt, true, new DBParameter("DimensionId", DbType.Int32, dimID));
				}
			}
			catch (Exception exc)
			{
				Global.CtxRaiseError(exc, "BusTierHelpers", "::GetTerminalDimViewsInOrder()");
			}

			// On an empty statement or a caught error an empty CABMDataSet is returned, so callers
			// can call Read on it without a null check.
			if (oDimViewsDS == null)
				oDimViewsDS = new CABMDataSet();

			return oDimViewsDS;
		}

		/// <summary>
		/// Does nothing unless IsDimMemberInUse reports the parent member as in use; otherwise, for
		/// each terminal dimension view, it may assign new member ids, copy basic-data rows and add
		/// hierarchy entries.
		/// </summary>
		public void OnDimMemberAdd(int modelID, int dimID, int parentDimMemberID)
		{
			string stmt = "";
			bool hasTripped = false;
			bool isFirstTime = true;
			_CABMDataSet oTempDS = null;
			DataSet oDS, oCopyDS;
			DIDataAdapter diAdapter = default(DIDataAdapter), adp1 = default(DIDataAdapter);

			try
			{
				oCopyDS = null;

				if (IsDimMemberInUse(modelID, dimID, parentDimMemberID))
				{
					// Model HasCalculations ?
					ETables[] SelTables = new ETables[] {
						                                    ETables.eModelsOverview
						                                    };
					EProperty[] SelColumns = new EProperty[] {
						                                         EProperty.ePropHasCalculations, EProperty.ePropHasBeenCalculated
						                                         };
					// Passing -1 as the model id queries the overview table for this model by its
					// ModelId condition.
					QG.FormSelectStmt(SelTables, SelColumns, -1);
					QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropModelId, CompareOperator.Equal);

					stmt = QG.GenerateQuery();
					_CABMDataSet CD = qE.RunSQLReturnDS(stmt, true, new DBParameter("ModelId", DbType.Int32, modelID));

					// With no overview row for the model, no dimension view is processed.
					if (CD.RecordCount > 0)
					{
						// Calculate all possible Dim Col values for the New Dimension Member Added
						// Get Terminal DimViews in Order
						oTempDS = GetTerminalDimViewsInOrder(modelID, dimID);
						while (oTempDS.Read())
						{
							int dimViewID = 0;
							// hasTripped and isFirstTime are reset for each dimension view, so a
							// commit or stop in one view does not carry into the next.
							hasTripped = false;
							isFirstTime = true;

							CD.MoveFirst();
							// DimViewId may come back as int or decimal, depending on the
							// provider; any other type leaves dimViewID at 0.
							if (oTempDS.GetCollect("DimViewId") is int) dimViewID = (int) oTempDS.GetCollect("DimViewId");
							else if (oTempDS.GetCollect("DimViewId") is decimal) dimViewID = (int) (decimal) oTempDS.GetCollect("DimViewId");

							// Get Dim Names for Terminal DimViews in Order
							SelTables = new ETables[] {
								            ETables.eModelStageDimViewColumns
							            };
							SelColumns = new EProperty[] {
								             EProperty.ePropDimId, EProperty.ePropItemId, EProperty.ePropParentId,
								             EProperty.ePropColumnId, EProperty.ePropName
							             };

							QG.FormSelectStmt(SelTables, SelColumns, modelID);
							// Maps the first four columns to the columns table; the read-write
							// load with diAdapter lets ParentId edits be written back later.
							QG.SetSelectColumnTableMap("0=0;1=0;2=0;3=0");
							QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropDimId, CompareOperator.Equal);
							QG.WherePhrase.AddCompareCondition(SelTables[0], EProperty.ePropIsDimMemberColumn, CompareOperator.Equal);

							stmt = QG.GenerateQuery();

							oDS = qE.RunSQLReturnDS_RW(stmt, ref diAdapter,
							                           new DBParameter("DimViewId", DbType.Int32, dimViewID),
							                           new DBParameter("TerminalDimMemberId", DbType.Int32, parentDimMemberID));

							DataTable oDT = oDS.Tables[0];

							//---------------------------------------------------
							// Populate all terminal dimview combinations
							for (int i = 0; i < oDT.Rows.Count; i++)
							{
								// Check if current dim has 1 member. Don't generate new dims if True
								int intParentId =
									Convert.ToInt32(oDT.Rows[i]["ParentId"], NumberFormatInfo.InvariantInfo);
								// Once some row's ItemId equals this row's ParentId, isFirstTime
								// becomes false and stays false for the remaining rows of this
								// view.
								if (isFirstTime)
								{
									DataView oDV = new DataView(oDT);
									oDV.RowFilter = "ItemId = " + intParentId.ToString(CultureInfo.InvariantCulture);
									if (oDV.Count != 0)
									{
										isFirstTime = false;
									}
									oDV.Dispose();
									oDV = null;
								}

								if (isFirstTime)
								{
									ITakeANumber oItem = new cTakeANumber();
									// A fresh ItemId comes from the number service, e.g. 1050, and
									// replaces the row's old ParentId (say 7) in memory.
									int newDimMemberId = oItem.GetANumber(modelID, "ItemId");
									((IDisposable) oItem).Dispose(); // release cTakeANumber

									oDT.Rows[i]["ParentId"] = newDimMemberId;

									string itemName = (string) oDT.Rows[i]["Name"];
									string itemRef = (string) oDT.Rows[i]["RefNum"];

									// Add model element - if model element is as follows :
									// COL_MODTYP_CELLTEXT or COL_MODTYP_CALC_REQD, add new row, if any for all
									// modelstage items
									// with same dimension combos.
									CD.MoveFirst();
									// For each overview row, loads the basic-data row for this
									// ItemId, PeriodId and ScenarioId through adp1 so that a new
									// row can be committed.
									while (CD.Read())
									{
										SelTables = new ETables[] {
											            ETables.eModelStageBasicData
										            };
										string[] SelColumnNames = new string[] {
											                                       "*"
										                                       };
										QG.FormSelectStmt(SelTables, SelColumnNames, modelID);
										QG.WherePhrase.AddCompareCondition(SelTables[0], "Id", CompareOperator.Equal);
										QG.WherePhrase.
											AddCompareCondition(SelTables[0], "PeriodId", CompareOperator.Equal);
										QG.WherePhrase.AddCompareCondition(SelTables[0], "ScenarioId",
										                                   CompareOperator.Equal);

										stmt = QG.GenerateQuery();
										DataSet CD1 = qE.RunSQLReturnDS_RW(stmt, ref adp1,
										                                   new DBParameter("Id", DbType.Int32, Convert.ToInt32(oDT.Rows[i]["ItemId"], NumberFormatInfo.InvariantInfo)),
										                                   new DBParameter("PeriodId", DbType.Int32, Convert.ToInt32(CD.GetCollect("PeriodId"), NumberFormatInfo.InvariantInfo)),
										                                   new DBParameter("ScenarioId", DbType.Int32, Convert.ToInt32(CD.GetCollect("ScenarioId"), NumberFormatInfo.InvariantInfo)));
										if (CD1.Tables[0].Rows.Count > 0)
										{
											DataRow oModelElemDR = CD1.Tables[0].Rows[0];

											bool hasAnyTypeCheckPassed = false;
											// Only a row of type eDerivedImpacted is copied.
											if (Convert.ToInt32(oModelElemDR["Type"], NumberFormatInfo.InvariantInfo) == (int) EItemType.eDerivedImpacted)
											{
												oCopyDS = CD1.Copy();

												int columns = oCopyDS.Tables[0].Columns.Count;
												DataTable tempDataTable = CD1.Tables[0];
												DataRow NewDataRow = tempDataTable.NewRow();

												// Column names are compared case-insensitively: Id
												// gets the new member id, Type becomes eInvolved,
												// the driver id and the three driver-quantity
												// columns become DBNull, and every other column is
												// copied from the source row.
												for (int j = 0; j < columns; j++)
												{
													if (string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "Id", true) == 0)
														NewDataRow["Id"] = newDimMemberId;
													else if (string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "Type", true) == 0)
														NewDataRow["Type"] = EItemType.eInvolved;
													else if (string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "DriverId", true) == 0 ||
													         string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "TotalDriverQuantityBasic", true) ==
													         0 ||
													         string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "TotalDriverQuantityCalculated", true) ==
													         0 ||
													         string.Compare(oCopyDS.Tables[0].Columns[j].ColumnName, "UserTotalDriverQuantity", true) == 0)
														//ePropDriverId, eProp TDQBasic, eProp TDQCalculated, eProp UserTDQ
														NewDataRow[j] = Convert.DBNull;
													else
														NewDataRow[j] = oCopyDS.Tables[0].Rows[0][j];
													hasAnyTypeCheckPassed = true;
												} // for each column

												// True once the column loop has run at least once;
												// the new row is then added and committed through
												// adp1.
												if (hasAnyTypeCheckPassed)
												{
													tempDataTable.Rows.Add(NewDataRow);
													qE.CommitDSChangesToDB(adp1, CD1);
													// Marks the view so that the ParentId edits in oDT
													// are written back after all rows are processed.
													hasTripped = true;
												}
											}

											if (oCopyDS != null)
												oCopyDS.Dispose();
										}
										CD1.Dispose();
										CD1 = null;
										CD.MoveNext();
									}

									IDimViewHierarchyUpdate oHU = new cDimViewHierarchyUpdate();
									// Records the new member under the old parent id, e.g. 1050
									// under 7, with the name and reference of the row it came
									// from.
									oHU.AddHierarchyEntry(modelID, dimViewID, newDimMemberId, intParentId, parentDimMemberID, itemRef, itemName);
									((IDisposable) oHU).Dispose(); // release cDimViewHierarchyUpdate
								}
							} // for all rows

							// The ParentId rewrites in oDS are committed only when at least one
							// basic-data row was added for this view.
							if (hasTripped)
								qE.CommitDSChangesToDB(diAdapter, oDS);
							oDS.Dispose();

							oTempDS.MoveNext();
						} // end while; process next terminal dim view
						oTempDS.Terminate();
						oTempDS = null;
					} //if (CD.RecordCount > 0)
					CD.Terminate();
					CD = null;
				} // if dimension member's being added to a dim that's being used
			}
			catch (Exception exc)
			{
				// Errors go to CtxRaiseError; datasets opened before the failure are not
				// terminated here.
				Global.CtxRaiseError(exc, "BusTierHelpers", "::OnDimMemberAdd()");
			}
		}
	}
} // end namespace
