/*
 * Copies driver quantities onto allocation rows when a cost object's driver changes, and writes
 * driver totals back to assignment detail rows. OnDriverQtyShared builds two queries with the
 * shared QG builder: an inner select of the allocation targets for the existing driver, and an
 * outer select of the quantities that sources already using the new driver hold for the same
 * destination, period and scenario. Each row of rsOne and the row at the same index in
 * rsOneForUpdate then either takes those values or is cleared through ClearAssignmentValues and
 * ClearIdleQuantities. The two UpdateQuery methods send parameterised UPDATE statements through qE
 * for one detail row.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
    partial class BusTierHelpers
    {
        /// <summary>
        /// Fills rsOne and rsOneForUpdate, which must have the same row count and order in their
        /// first table, with quantities shared from the new driver. Returns true when the work
        /// finishes; if CtxRaiseError returns after an exception, the method returns false.
        /// </summary>
        private bool OnDriverQtyShared(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo, int ModuleFilter, string strFromClauseCETblName, string strFromClauseACTblName, ref DataSet rsOne, ABCTYPESLib.EItemType eCallerContext, ref DataSet rsOneForUpdate,int nAcctId)
        {
            bool functionReturnValue = false;
            string strQuery = "";
            string strPlaneACQRY = "";
            // Table positions for the inner query: position 0 is the allocation rule table and
            // position 1 is the assignment detail table.
            ABCTYPESLib.ETables[] arrTbls = { ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail };
            ABCTYPESLib.EProperty[] arrCols = {
                ABCTYPESLib.EProperty.brSourceID, ABCTYPESLib.EProperty.brDestinationId,
                ABCTYPESLib.EProperty.brModuleId, ABCTYPESLib.EProperty.brPeriodId,
                ABCTYPESLib.EProperty.brScenarioId
            };
            ABCTYPESLib.ETables[] arrACD;
            string[] arrDist;
            try
            {
                // The inner query selects the distinct source, destination, module, period and
                // scenario of the allocation rules whose source is an assignment detail row.
                this.QG.FormSelectStmt(arrTbls, arrCols, oModelInfo.ModelId);
                this.QG.Distinct = true;
                // Each pair maps a column position in arrCols to a position in arrTbls. ModuleId
                // (column 2) is read from the assignment detail table, and the other four columns
                // are read from the allocation rule table.
                this.QG.SetSelectColumnTableMap("0=0;1=0;2=1;3=0;4=0");
                // These three conditions join each rule to the detail row that is its source, in
                // the same period and scenario.
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brSourceID,
                                                    ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brId, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brPeriodId,
                                                    ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brPeriodId, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brScenarioId,
                                                    ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brScenarioId, CompareOperator.co_EQ);
                // A driver Id of zero or below means there was no existing driver, so detail rows
                // with a NULL DriverId are matched instead of an Id comparison.
                if (oExistDriverInfo.Id <= 0)
                {
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brDriverId, CompareOperator.co_IS_NULL);
                }
                else
                {
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail,
                                                    ABCTYPESLib.EProperty.brDriverId, oExistDriverInfo.Id, false, CompareOperator.co_EQ);
                }
                // A ModuleFilter of -1 means all modules; any other value keeps only detail rows
                // of that module.
                if (ModuleFilter != -1)
                {
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail,
                                                        ABCTYPESLib.EProperty.brModuleId, ModuleFilter, false, CompareOperator.co_EQ);
                }
                // In account context the inner query covers only the account nAcctId, in the
                // model's current period and scenario.
                if (eCallerContext == ABCTYPESLib.EItemType.eit_Account)
                {
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail,
                                                        ABCTYPESLib.EProperty.brId, nAcctId, false, CompareOperator.co_EQ);
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule,
                                                        ABCTYPESLib.EProperty.brPeriodId, oModelInfo.PeriodId, false, CompareOperator.co_EQ);
                    this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule,
                                                        ABCTYPESLib.EProperty.brScenarioId, oModelInfo.ScenarioId, false, CompareOperator.co_EQ);
                }
                // The inner SQL text is captured here, before QG is reused for the outer query, so
                // it can be embedded as a subquery.
                strQuery = this.QG.GenerateQuery();
                arrACD = new ABCTYPESLib.ETables[2] { ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail };
                //rewrite the sql
                arrDist = new string[13] {
                    "ModuleId", "PeriodId", "ScenarioId", "SourceId", "DestinationId",
                    "FixedQuantity", "VariableQuantity", "QuantityBasic", "QuantityCalculated",
                    "FixedWeight", "VariableWeight", "UserIdleQuantity", "AssignedIdleQuantity"
                };
                // The outer query returns the quantities and weights of rules whose destinations
                // match rows of the inner result. In the column map, ModuleId (position 0) comes
                // from the assignment detail table and the other twelve columns from the
                // allocation rule table.
                this.QG.FormSelectStmt(arrACD, arrDist, oModelInfo.ModelId);
                this.QG.Distinct = true;
                this.QG.SetSelectColumnTableMap("0=1;1=0;2=0;3=0;4=0;5=0;6=0;7=0;8=0;9=0;10=0;11=0;12=0");
                // The inner query becomes a FROM subquery aliased "NONE", which the following
                // conditions refer to as eTbl_NONE.
                this.QG.AddFromClauseSubQuery(strQuery, "NONE");

                // Joins each outer rule to its source detail row, then pins the rule, the detail
                // row and the subquery to the same period and scenario.
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brId,
                                                    ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brSourceID, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_NONE, ABCTYPESLib.EProperty.brPeriodId,
                                                    ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brPeriodId, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_NONE, ABCTYPESLib.EProperty.brScenarioId,
                                                    ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brScenarioId, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brPeriodId,
                                                    ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brPeriodId, CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, ABCTYPESLib.EProperty.brScenarioId,
                                                    ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brScenarioId, CompareOperator.co_EQ);
                // Only rules that go to a destination already in the inner result are kept.
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_AllocationRule, ABCTYPESLib.EProperty.brDestinationId,
                                                    ABCTYPESLib.ETables.eTbl_NONE, ABCTYPESLib.EProperty.brDestinationId, CompareOperator.co_EQ);
                // The source detail row must carry the new driver, so the result holds the values
                // that sources on the new driver already use for those destinations.
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail,
                                                    ABCTYPESLib.EProperty.brDriverId, oNewDriverInfo.Id, false, CompareOperator.co_EQ);
                strPlaneACQRY = this.QG.GenerateQuery();

                // qE runs the outer SQL and returns the shared rows; rsTwo is only read from here
                // on.
                _CABMDataSet qrTwo = qE.RunSQLReturnDS(strPlaneACQRY, true);
                DataSet rsTwo = qrTwo.Dataset;
                DataView dvTwo = null;
                DataRow drOne = null;
                DataRow drTwo = null;
                DataRow drOneUpdate = null;

                if (rsTwo != null)
                {
                    // Values are copied only when shared rows exist and the driver really changes.
                    // Otherwise every row is cleared by the else branch.
                    if (rsTwo.Tables[0].Rows.Count > 0 && oNewDriverInfo.Id != oExistDriverInfo.Id)
                    {
                        // rsOne and rsOneForUpdate are walked by the same index, and each change
                        // is written to both rows.
                        for (int i = 0; i < rsOne.Tables[0].Rows.Count; i++)
                        {
                            drOne = rsOne.Tables[0].Rows[i];
                            drOneUpdate = rsOneForUpdate.Tables[0].Rows[i];

                            dvTwo = new DataView(rsTwo.Tables[0]);
                            Object destId = drOne["DestinationId"];
                            Object periodID = drOne["PeriodId"];
                            Object ScenarioID = drOne["ScenarioId"];
                            // Builds the filter text with invariant culture so the numbers format
                            // the same on any locale. Example: destination 12, period 3 and
                            // scenario 1 give " DestinationId = 12 AND PeriodId = 3 AND ScenarioId
                            // = 1".
                            dvTwo.RowFilter = " DestinationId = " + Convert.ToString(destId, CultureInfo.InvariantCulture) +
                                              " AND PeriodId = " + Convert.ToString(periodID, CultureInfo.InvariantCulture) +
                                              " AND ScenarioId = " + Convert.ToString(ScenarioID, CultureInfo.InvariantCulture);
                            if (dvTwo.Count > 0)
                            {
                                // With several matches, each one overwrites the previous values,
                                // so the last matching row in the view decides the result.
                                for (int j = 0; j < dvTwo.Count; j++)
                                {
                                    drTwo = dvTwo[j].Row;
                                    // Idle quantities are cleared before the copy, depending on
                                    // how the idle flow methods of the new and existing drivers
                                    // compare.
                                    ClearIdleQuantities(ref oNewDriverInfo, ref oExistDriverInfo, ref drOne, ref drOneUpdate);
                                    // Fixed and variable quantities and weights are copied as
                                    // found, including DBNull values.
                                    drOne["FixedQuantity"] = drTwo["FixedQuantity"];
                                    drOneUpdate["FixedQuantity"] = drTwo["FixedQuantity"];
                                    drOne["VariableQuantity"] = drTwo["VariableQuantity"];
                                    drOneUpdate["VariableQuantity"] = drTwo["VariableQuantity"];
                                    drOne["FixedWeight"] = drTwo["FixedWeight"];
                                    drOneUpdate["FixedWeight"] = drTwo["FixedWeight"];
                                    drOne["VariableWeight"] = drTwo["VariableWeight"];
                                    drOneUpdate["VariableWeight"] = drTwo["VariableWeight"];
                                    // Any UseFixedQuantities or UseVariableQuantities value below
                                    // 1 means the new driver does not use that quantity, so the
                                    // copied value is set to DBNull.
                                    if (((oNewDriverInfo.UseFixedQuantities < 1) && (drOne["FixedQuantity"] != Convert.DBNull)))
                                    {
                                        drOne["FixedQuantity"] = Convert.DBNull;
                                        drOneUpdate["FixedQuantity"] = Convert.DBNull;
                                    }
                                    if (((oNewDriverInfo.UseVariableQuantities < 1) && (drOne["VariableQuantity"] != Convert.DBNull)))
                                    {
                                        drOne["VariableQuantity"] = Convert.DBNull;
                                        drOneUpdate["VariableQuantity"] = Convert.DBNull;
                                    }
                                    // A weight is kept when the new driver uses either the
                                    // matching quantity kind or weighted quantities; it is nulled
                                    // only when it uses neither.
                                    if (((oNewDriverInfo.UseFixedQuantities < 1 && oNewDriverInfo.UseWeightedQuantities < 1) && (drOne["FixedWeight"] != Convert.DBNull)))
                                    {
                                        drOne["FixedWeight"] = Convert.DBNull;
                                        drOneUpdate["FixedWeight"] = Convert.DBNull;
                                    }
                                    if (((oNewDriverInfo.UseVariableQuantities < 1 && oNewDriverInfo.UseWeightedQuantities < 1) && (drOne["VariableWeight"] != Convert.DBNull)))
                                    {
                                        drOne["VariableWeight"] = Convert.DBNull;
                                        drOneUpdate["VariableWeight"] = Convert.DBNull;
                                    }
                                    // QuantityBasic = Fixed + Variable × GetTDQ for the
                                    // destination, with NULL quantities counted as 0. Example:
                                    // Fixed 10, Variable 2 and GetTDQ 5 give 10 + 2×5 = 20.
                                    drOne["QuantityBasic"] = (GetNullablePropValue(drOne["FixedQuantity"], 0d) +
                                        GetNullablePropValue(drOne["VariableQuantity"], 0d) * GetTDQ(ref oModelInfo, Convert.ToInt32(drOne["DestinationId"], NumberFormatInfo.InvariantInfo)));
                                    drOneUpdate["QuantityBasic"] = (GetNullablePropValue(drOne["FixedQuantity"], 0d) +
                                        GetNullablePropValue(drOne["VariableQuantity"], 0d) * GetTDQ(ref oModelInfo, Convert.ToInt32(drOne["DestinationId"], NumberFormatInfo.InvariantInfo)));
                                    // QuantityCalculated = Fixed × FixedWeight + VariableWeight ×
                                    // Variable × GetTDQ, with NULL weights counted as 1 and NULL
                                    // quantities as 0. Example: Fixed 10, FixedWeight NULL,
                                    // Variable 2, VariableWeight 3 and GetTDQ 5 give 10×1 + 3×2×5
                                    // = 40.
                                    drOne["QuantityCalculated"] = (GetNullablePropValue(drOne["FixedQuantity"], 0d) *
                                        GetNullablePropValue(drOne["FixedWeight"], 1d) +
                                        GetNullablePropValue(drOne["VariableWeight"], 1d) *
                                        GetNullablePropValue(drOne["VariableQuantity"], 0d) *
                                         GetTDQ(ref oModelInfo, Convert.ToInt32(drOne["DestinationId"], NumberFormatInfo.InvariantInfo)));
                                    drOneUpdate["QuantityCalculated"] = (GetNullablePropValue(drOne["FixedQuantity"], 0d) *
                                        GetNullablePropValue(drOne["FixedWeight"], 1d) +
                                        GetNullablePropValue(drOne["VariableWeight"], 1d) *
                                        GetNullablePropValue(drOne["VariableQuantity"], 0d) *
                                         GetTDQ(ref oModelInfo, Convert.ToInt32(drOne["DestinationId"], NumberFormatInfo.InvariantInfo)));
                                }
                            }
                            else
                            {
                                // No shared row exists for this destination, period and scenario,
                                // so the assignment values are reset.
                                ClearAssignmentValues(ref oNewDriverInfo, ref oExistDriverInfo, ref drOne, ref drOneUpdate);
                            }
                        }
                    }
                    else
                    {
                        // Rows are reset both when the outer query finds nothing and when the new
                        // and existing driver Ids are equal.
                        for (int i = 0; i < rsOne.Tables[0].Rows.Count; i++)
                        {
                            drOne = rsOne.Tables[0].Rows[i];
                            drOneUpdate = rsOneForUpdate.Tables[0].Rows[i];
                            ClearAssignmentValues(ref oNewDriverInfo, ref oExistDriverInfo, ref drOne, ref drOneUpdate);
                        }
                    }
                    // When rsTwo is null, no row is changed and the method still returns true.
                    rsTwo.Dispose();
                }
                functionReturnValue = true;
            }
            catch (Exception expr)
            {
                // The error goes to CtxRaiseError together with the class and method names.
                Global.CtxRaiseError(expr, "BusTierHelpers", "OnDriverQtyShared");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Writes one or both driver totals of the detail row acIDs[0], in the model's period and
        /// scenario, as the current value in DRAC plus a delta. acIDs must hold at least one
        /// element.
        /// </summary>
        private void UpdateQueryForDQAndTDQ(BusTierHelpers.ModelInfo oModelInfo, ArrayList acIDs, DataRow DRAC, double nBasicDelta, double nCalcDelta, eUpdateTDQBTDQC updateDQBC, object checkISNULLs)
        {
            string[] arrDataUpdate, arrDataUpdateCalc, arrDataUpdateBasic;
            string strQuery;
            try
            {
                // Column sets for the three modes: both totals, the calculated total only, or the
                // basic total only.
                arrDataUpdate = new string[2] { "TotalDriverQuantityCalculated", "TotalDriverQuantityBasic" };
                arrDataUpdateCalc = new string[1] { "TotalDriverQuantityCalculated" };
                arrDataUpdateBasic = new string[1] { "TotalDriverQuantityBasic" };

                // eUpdateTDQB sets only the basic total and eUpdateTDQC only the calculated total.
                // Any other value sets both columns.
                if (updateDQBC == eUpdateTDQBTDQC.eUpdateTDQB)
                {
                    this.QG.FormUpdateStmt(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, arrDataUpdateBasic, oModelInfo.ModelId);
                }
                else if (updateDQBC == eUpdateTDQBTDQC.eUpdateTDQC)
                {
                    this.QG.FormUpdateStmt(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, arrDataUpdateCalc, oModelInfo.ModelId);
                }
                else
                {
                    this.QG.FormUpdateStmt(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, arrDataUpdate, oModelInfo.ModelId);
                }
                // These conditions name the key columns without values; the matching DBParameters
                // below supply the Id, period and scenario.
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "Id", CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "PeriodId", CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "ScenarioId", CompareOperator.co_EQ);
                strQuery = this.QG.GenerateQuery();

                // Each new total is the DRAC value, with NULL counted as 0, plus its delta.
                // Example: a calculated total of 100 with nCalcDelta -15 writes 85.
                if (updateDQBC == eUpdateTDQBTDQC.eUpdateBoth)
                {
                    qE.RunSQL(strQuery, true,
                        new DBParameter("TotalDriverQuantityCalculated", DbType.Double,
                                     (GetNullablePropValue(DRAC["TotalDriverQuantityCalculated"], 0d) + nCalcDelta)),
                        new DBParameter("TotalDriverQuantityBasic", DbType.Double,
                                     (GetNullablePropValue(DRAC["TotalDriverQuantityBasic"], 0d) + nBasicDelta)),
                        new DBParameter("Id", DbType.Int32, acIDs[0]),
                        new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                        new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                }
                else if (updateDQBC == eUpdateTDQBTDQC.eUpdateTDQC)
                {
                    qE.RunSQL(strQuery, true,
                        new DBParameter("TotalDriverQuantityCalculated", DbType.Double,
                                     (GetNullablePropValue(DRAC["TotalDriverQuantityCalculated"], 0d) + nCalcDelta)),
                        new DBParameter("Id", DbType.Int32, acIDs[0]),
                        new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                        new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                }
                else
                {
                    // This branch covers eUpdateTDQB and supplies only the basic total.
                    qE.RunSQL(strQuery, true,
                        new DBParameter("TotalDriverQuantityBasic", DbType.Double,
                                                        (GetNullablePropValue(DRAC["TotalDriverQuantityBasic"], 0d) + nBasicDelta)),
                        new DBParameter("Id", DbType.Int32, acIDs[0]),
                        new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                        new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                }
            }
            catch (Exception exp)
            {
                Global.CtxRaiseError(exp, "BusTierHelpers", "::UpdateQueryForDQAndTDQ()");
            }
        }

        /// <summary>
        /// Detaches the driver from the detail row acIDs[0] in the model's period and scenario by
        /// setting DriverId and both totals to NULL in one UPDATE.
        /// </summary>
        private void UpdateQueryForDriverDQAndTDQ(ModelInfo oModelInfo, ArrayList acIDs, DataRow DRAC)
        {
            string[] arrDataUpdate;
            string strQuery;
            try
            {
                arrDataUpdate = new string[3] { "DriverId", "TotalDriverQuantityCalculated", "TotalDriverQuantityBasic" };
                this.QG.FormUpdateStmt(ABCTYPESLib.ETables.eTbl_HRGDriverAssignmentDetail, arrDataUpdate, oModelInfo.ModelId);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "Id", CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "PeriodId", CompareOperator.co_EQ);
                this.QG.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTbl_Unknown, "ScenarioId", CompareOperator.co_EQ);
                strQuery = this.QG.GenerateQuery();

                // All three SET values are DBNull. Only the key parameters carry values.
                qE.RunSQL(strQuery, true,
                        new DBParameter("DriverId", DbType.Int32, Convert.DBNull),
                        new DBParameter("TotalDriverQuantityCalculated", DbType.Double, Convert.DBNull),
                        new DBParameter("TotalDriverQuantityBasic", DbType.Double, Convert.DBNull),
                        new DBParameter("Id", DbType.Int32, acIDs[0]),
                        new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                        new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
            }
            catch (Exception exp)
            {
                Global.CtxRaiseError(exp, "BusTierHelpers", "::UpdateQueryForDriverDQAndTDQ()");
            }
        }

        /// <summary>
        /// Sets AssignedIdleQuantity and UserIdleQuantity to DBNull in both rows when the new
        /// driver's idle flow method calls for it.
        /// </summary>
        private void ClearIdleQuantities(ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo, ref DataRow DRONE, ref DataRow DRONEUPDATE)
        {
            // The clear happens when the new IdleFlowMethod is -1 or 0, or when it is Ignore,
            // COA_Cap or OUA_Cap and the existing driver had a different method. If both drivers
            // share one of those three methods, the idle values are kept.
            if ((oNewDriverInfo.IdleFlowMethod == -1 || oNewDriverInfo.IdleFlowMethod == 0) ||
                        ((oNewDriverInfo.IdleFlowMethod == ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_Ignore) && oExistDriverInfo.IdleFlowMethod != ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_Ignore)) ||
                        ((oNewDriverInfo.IdleFlowMethod == ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_COA_Cap) && oExistDriverInfo.IdleFlowMethod != ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_COA_Cap)) ||
                        ((oNewDriverInfo.IdleFlowMethod == ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_OUA_Cap) && oExistDriverInfo.IdleFlowMethod != ((int)ABCTYPESLib.ECAPDriverIdleFD.eCAPDriverIdleFD_OUA_Cap))))))
            {
                if ((DRONE["UserIdleQuantity"] != null))
                {
                    DRONE["AssignedIdleQuantity"] = Convert.DBNull;
                    DRONEUPDATE["AssignedIdleQuantity"] = Convert.DBNull;
                    DRONE["UserIdleQuantity"] = Convert.DBNull;
                    DRONEUPDATE["UserIdleQuantity"] = Convert.DBNull;
                }
            }
        }

        /// <summary>
        /// Resets one row pair to having no shared assignment: idle values follow the
        /// ClearIdleQuantities rule, the four quantity and weight inputs become DBNull, and both
        /// derived quantities are set.
        /// </summary>
        private void ClearAssignmentValues(ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo, ref DataRow DRONE, ref DataRow DRONEUPDATE)
        {
            ClearIdleQuantities(ref oNewDriverInfo, ref oExistDriverInfo, ref DRONE, ref DRONEUPDATE);
            DRONE["FixedQuantity"] = Convert.DBNull;
            DRONEUPDATE["FixedQuantity"] = Convert.DBNull;
            DRONE["VariableQuantity"] = Convert.DBNull;
            DRONEUPDATE["VariableQuantity"] = Convert.DBNull;
            DRONE["FixedWeight"] = Convert.DBNull;
            DRONEUPDATE["FixedWeight"] = Convert.DBNull;
            DRONE["VariableWeight"] = Convert.DBNull;
            DRONEUPDATE["VariableWeight"] = Convert.DBNull;
            // The derived quantities are set to 0 rather than DBNull, which matches what the
            // formulas give when every input is NULL: 0 + 0×GetTDQ = 0.
            DRONE["QuantityBasic"] = 0d;
            DRONEUPDATE["QuantityBasic"] = 0d;
            DRONE["QuantityCalculated"] = 0d;
            DRONEUPDATE["QuantityCalculated"] = 0d;
        }
    }
}
