/*
 * Keeps driver quantity rows, driver definitions and account data consistent when a driver's
 * settings change or an account is deleted. OnDriverQtyUnique walks the current and to-be-written
 * quantity rows in pairs, clears values the new driver settings no longer allow, and recomputes
 * basic and calculated quantities through CalculateDQInfo, using source totals from GetTDQs for
 * activity drivers. OnBOCDriverTypeChange retags row types when a driver moves to or from the
 * input type, and GetDriverDefinitions reads driver definition rows for a driver or an account.
 * OnAccountDelete, for each account dimension view, subtracts the account's costs from its
 * ancestors, then deletes the account and its emptied ancestors and, when none of them remain,
 * their activity driver rows. Every query is built on the shared QG generator in the same order
 * (form a statement, add conditions, generate the SQL) and run through qE.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.DAL.Common;
#endregion //Using directives
namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
    internal partial class BusTierHelpers
    {
        #region Refactoring
        #region OnDriverQtyUnique
        /// <summary>
        /// Applies a driver's new settings to its quantity definitions. rsOne holds the rows as
        /// they are and rsOneForUpdate the same rows in the same order to be written; values are
        /// read from rsOne and written to rsOneForUpdate. For a GL driver it also appends three
        /// total-quantity property names with matching DBNull values to the parallel
        /// ArrPropertyName and ArrPropertyValues lists. Errors go to Global.CtxRaiseError, and if
        /// that returns, the method still returns true, as it does on every path.
        /// </summary>
        private bool OnDriverQtyUnique(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo,
                                            ref DataSet rsOne, ref ArrayList ArrPropertyName, ref ArrayList ArrPropertyValues, ref DataSet rsOneForUpdate)
        {
            bool bIsUpdateNeeded = true;

            try
            {
                // Stays null unless the new driver is an activity driver with at least one row;
                // only that branch reads it below.
                DataSet rsTDQ = null;
                DataRow myDataRow = null, myDataRowForUpdate = null;
                // Collects the period, scenario and source of each row so that one query can fetch
                // the total driver quantity of every source.
                CItemsByPeriodScenario coll = new CItemsByPeriodScenario();
                int i;

                //Get TDQs if driver type is ActivityDriver
                if (oNewDriverInfo.ImplementationType == EDriverType.ActivityDriver)
                {
                    for (i = 0; i < rsOne.Tables[0].Rows.Count; i++)
                    {
                        myDataRow = rsOne.Tables[0].Rows[i];
                        coll.Add(Convert.ToInt16(myDataRow["PeriodId"], CultureInfo.InvariantCulture.NumberFormat),
                                 Convert.ToInt16(myDataRow["ScenarioId"], CultureInfo.InvariantCulture.NumberFormat),
                                 Convert.ToInt32(myDataRow["SourceId"], CultureInfo.InvariantCulture.NumberFormat));
                    }
                    // With no rows there is nothing to look up, and the row loop below does not
                    // run either, so rsTDQ left null is never read.
                    if (!coll.IsEmpty())
                    {
                        rsTDQ = GetTDQs(oModelInfo.ModelId, coll);
                    }
                }
                else if (oNewDriverInfo.ImplementationType == EDriverType.GLDriver)
                {
                    //set quantity properties to DBNull for Account -- GLDriver 
                    ArrPropertyName.Add("UserTotalDriverQuantity");
                    ArrPropertyName.Add("TotalDriverQuantityBasic");
                    ArrPropertyName.Add("TotalDriverQuantityCalculated");
                    // Values are added in the same order as the names above, so the two lists stay
                    // aligned by index.
                    ArrPropertyValues.Add(DBNull.Value);
                    ArrPropertyValues.Add(DBNull.Value);
                    ArrPropertyValues.Add(DBNull.Value);
                }

                DataView myDataView = null;
                DataRow DQTDR = null;
                double TDQCalc = 0;

                //begin update for quantity defs
                for (int j = 0; j < rsOne.Tables[0].Rows.Count; j++)
                {
                    // Reset for each row so that a source with no TDQ match, or a zero TDQ, leaves
                    // 0 rather than the previous row's result.
                    TDQCalc = 0;
                    myDataRow = rsOne.Tables[0].Rows[j];
                    // Rows are paired by index; if the update set has fewer rows, the remaining
                    // rows of rsOne are not processed.
                    if (j >= rsOneForUpdate.Tables[0].Rows.Count)
                    {
                        break;

                    }
                    myDataRowForUpdate = rsOneForUpdate.Tables[0].Rows[j];

                    // A GL driver keeps no per-row quantities or weights, so all eight columns are
                    // cleared whatever their current values.
                    if (oNewDriverInfo.ImplementationType == EDriverType.GLDriver)
                    {
                        myDataRowForUpdate["FixedQuantity"] = DBNull.Value;
                        myDataRowForUpdate["VariableQuantity"] = DBNull.Value;
                        myDataRowForUpdate["QuantityBasic"] = DBNull.Value;
                        myDataRowForUpdate["QuantityCalculated"] = DBNull.Value;
                        myDataRowForUpdate["FixedWeight"] = DBNull.Value;
                        myDataRowForUpdate["VariableWeight"] = DBNull.Value;
                        myDataRowForUpdate["UserIdleQuantity"] = DBNull.Value;
                        myDataRowForUpdate["AssignedIdleQuantity"] = DBNull.Value;


                    }
                    else
                    {
                        // DQI receives DQBasic and DQCalc from each CalculateDQInfo call below.
                        DQInfo DQI = new DQInfo();

                        //IDLE QTY CHECKS:
                        #region IdleFlow - activity business rul checks.
                        //IDLE QTY CHECKS:
                        if (oNewDriverInfo.IdleFlowMethod == -1 || 							//NA
                            oNewDriverInfo.IdleFlowMethod == 0 ||							//OFF		
                            (oNewDriverInfo.IdleFlowMethod == (int)ECAPDriverIdleFD.eCAPDriverIdleFD_Ignore && oExistDriverInfo.IdleFlowMethod != (int)ECAPDriverIdleFD.eCAPDriverIdleFD_Ignore) ||
                            (oNewDriverInfo.IdleFlowMethod == (int)ECAPDriverIdleFD.eCAPDriverIdleFD_COA_Cap && oExistDriverInfo.IdleFlowMethod != (int)ECAPDriverIdleFD.eCAPDriverIdleFD_COA_Cap) ||
                            (oNewDriverInfo.IdleFlowMethod == (int)ECAPDriverIdleFD.eCAPDriverIdleFD_OUA_Cap && oExistDriverInfo.IdleFlowMethod != (int)ECAPDriverIdleFD.eCAPDriverIdleFD_OUA_Cap))
                        {
                            // Reached when the new driver has idle flow not applicable (-1) or off
                            // (0), or switches to Ignore, COA cap or OUA cap from a different
                            // method; a user idle quantity entered under the old rules is then
                            // cleared along with the assigned one.
                            if (myDataRow["UserIdleQuantity"] != DBNull.Value)
                            {
                                myDataRowForUpdate["AssignedIdleQuantity"] = DBNull.Value;
                                myDataRowForUpdate["UserIdleQuantity"] = DBNull.Value;
                            }
                        }
                        #endregion
                        #region Fixedflow - driver business rul checks.
                        //FIXED QTY/WTED QTY
                        if (oNewDriverInfo.UseFixedQuantities > 0)
                        {
                            // Fixed quantities stay, but without weighting the fixed weight is not
                            // used, so it is cleared.
                            if (oNewDriverInfo.UseWeightedQuantities < 1)
                            {
                                myDataRowForUpdate["FixedWeight"] = DBNull.Value;
                            }
                        }
                        else
                        {
                            // Fixed quantities are off, so any stored fixed quantity or weight is
                            // cleared; the DBNull checks only skip columns that are already empty.
                            if (myDataRow["FixedQuantity"] != DBNull.Value)
                            {
                                myDataRowForUpdate["FixedQuantity"] = DBNull.Value;
                            }
                            if (myDataRow["FixedWeight"] != DBNull.Value)
                            {
                                myDataRowForUpdate["FixedWeight"] = DBNull.Value;
                            }
                        }
                        #endregion
                        #region Variableflow - driver business rul checks.
                        //VARIABLE QTY/WTED QTY
                        if (oNewDriverInfo.UseVariableQuantities == 1)
                        {
                            // Same rule as for fixed quantities: unweighted variable quantities
                            // keep no variable weight.
                            if (oNewDriverInfo.UseWeightedQuantities < 1)
                            {
                                myDataRowForUpdate["VariableWeight"] = DBNull.Value;
                            }
                        }
                        else
                        {
                            // Variable quantities are off, so any stored variable quantity or
                            // weight is cleared.
                            if (myDataRow["VariableQuantity"] != DBNull.Value)
                            {
                                myDataRowForUpdate["VariableQuantity"] = DBNull.Value;
                            }
                            if (myDataRow["VariableWeight"] != DBNull.Value)
                            {
                                myDataRowForUpdate["VariableWeight"] = DBNull.Value;
                            }
                        }
                        #endregion
                        #region ActivityDriver quantity calculation.
                        //driver specific qty calc.
                        //when you change Activity driver quantity to Account driver quantity for 
                        //which the quantity defined so far has fixed. then you must calculate total calculated 
                        //by using fixed qty and TDQ since resources in driver's source account is defined 
                        //by the user in percentages before the Acct driver is selected. 
                        if (oNewDriverInfo.ImplementationType == EDriverType.ConstantDriver)
                        {
                            // A constant driver gives every destination a fixed quantity of one,
                            // basic and calculated alike.
                            myDataRowForUpdate["FixedQuantity"] = 1d;
                            myDataRowForUpdate["QuantityBasic"] = 1d;
                            myDataRowForUpdate["QuantityCalculated"] = 1d;
                        }
                        else if (oNewDriverInfo.ImplementationType == EDriverType.ActivityDriver)
                        {
                            // The row's calculated quantity before the change, with 0 passed as
                            // the fallback; zero means the destination received nothing.
                            double oldQtyCalc = GetNullablePropValue(myDataRow["QuantityCalculated"], 0);

                            //iterating thro each qty def record being updated, get the value of TDQ from TDQValuesRS
                            //for the corresponding period,scenario,source.		
                            CalculateDQInfo(ref oModelInfo, ref oNewDriverInfo, myDataRow, ref DQI);

                            myDataRowForUpdate["QuantityBasic"] = DQI.DQBasic;
                            myDataRowForUpdate["QuantityCalculated"] = DQI.DQCalc;
                            // A row that had no calculated quantity keeps TDQCalc at 0 instead of
                            // becoming a share of the source total.
                            if (oldQtyCalc == 0)
                            {
                                myDataRowForUpdate["QuantityCalculated"] = 0d;
                            }
                            else
                            {
                                // rsTDQ was loaded from coll, which holds this row's source; its
                                // rows carry the account Id and the total aliased as TDQ, so
                                // filtering on Id picks this row's source.
                                myDataView = new DataView(rsTDQ.Tables[0]);
                                object sourceid = myDataRow["SourceId"];
                                myDataView.RowFilter = "Id =" + Convert.ToString(sourceid, CultureInfo.InvariantCulture);

                                // No TDQ row for the source leaves TDQCalc at 0.
                                if (myDataView.Count > 0)
                                {
                                    DQTDR = myDataView[0].Row; //TDQ DataRow

                                    if (Convert.ToDouble(DQTDR["TDQ"], System.Globalization.CultureInfo.InvariantCulture) != 0)
                                    {
                                        // Expresses the calculated quantity as a percentage of the
                                        // source's total: DQCalc 25 against TDQ 200 gives 25 * 100
                                        // / 200 = 12.5. The zero check above skips the division
                                        // and leaves 0.
                                        TDQCalc = DQI.DQCalc * 100 / Convert.ToDouble(DQTDR["TDQ"]);
                                    }
                                }
                            }

                            //if fixed qty is being used, calculate TDQCalc & use it for qty calc
                            if (oExistDriverInfo.UseFixedQuantities == 1)
                            {
                                // When the old driver used fixed quantities, the percentage
                                // becomes the row's fixed quantity, so the recalculation below
                                // starts from it.
                                myDataRowForUpdate["FixedQuantity"] = TDQCalc;
                            }
                            myDataRowForUpdate["QuantityBasic"] = TDQCalc;
                            myDataRowForUpdate["QuantityCalculated"] = TDQCalc;
                        }
                        #endregion
                        // Recomputes from the update row itself, after all the clearing above, so
                        // the stored QuantityBasic and QuantityCalculated follow the new flags and
                        // the values now in the row; for activity drivers this replaces the
                        // TDQCalc values written just above.
                        CalculateDQInfo(ref oModelInfo, ref oNewDriverInfo, myDataRowForUpdate, ref DQI);

                        myDataRowForUpdate["QuantityBasic"] = DQI.DQBasic;
                        myDataRowForUpdate["QuantityCalculated"] = DQI.DQCalc;
                    }
                }
                // rsTDQ is only created on the activity path, so only that path disposes it.
                if (oNewDriverInfo.ImplementationType == EDriverType.ActivityDriver && rsTDQ != null)
                {
                    rsTDQ.Dispose();
                }
            }
            catch (Exception e)
            {
                // Reports the error with the class and method names; if the call returns, the
                // method goes on to return true.
                Global.CtxRaiseError(e, "BusTierHelpers", "OnDriverQtyUnique");
            }
            return bIsUpdateNeeded;
        }
        #endregion
        #region CalculateDQInfo
        /// <summary>
        /// Fills oDQInfo from one quantity row according to the driver's flags. DQBasic is the
        /// fixed quantity plus the variable quantity scaled by GetTDQ for the row's DestinationId;
        /// DQCalc is the same with each part multiplied by its weight when weighting is on.
        /// Quantities are read with fallback 0 and weights with fallback 1. Example with all three
        /// flags at 1: fixed 10, weight 2, variable 0.5, weight 3, destination TDQ 40 give DQBasic
        /// = 10 + 0.5 * 40 = 30 and DQCalc = 10 * 2 + 0.5 * 3 * 40 = 80. Each flag must equal
        /// exactly 1 to count.
        /// </summary>
        private void CalculateDQInfo(ref ModelInfo oModelInfo, ref DriverInfo oDriverInfo, DataRow DR, ref DQInfo oDQInfo)
        {
            if (oDriverInfo.UseFixedQuantities == 1) // fixed percent
            {
                oDQInfo.DQBasic = GetNullablePropValue(DR["FixedQuantity"], 0);

                if (oDriverInfo.UseVariableQuantities == 1) // variable and fixed percent
                {
                    // GetTDQ is called afresh for the row's DestinationId at each use in this
                    // method.
                    oDQInfo.DQBasic += GetNullablePropValue(DR["VariableQuantity"], 0) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                    if (oDriverInfo.UseWeightedQuantities == 1)
                    {
                        oDQInfo.DQCalc = GetNullablePropValue(DR["FixedQuantity"], 0) * GetNullablePropValue(DR["FixedWeight"], 1) + GetNullablePropValue(DR["VariableQuantity"], 0) * GetNullablePropValue(DR["VariableWeight"], 1) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                    }
                    else
                    {
                        oDQInfo.DQCalc = GetNullablePropValue(DR["FixedQuantity"], 0) + GetNullablePropValue(DR["VariableQuantity"], 0) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                    }
                }
                else
                {// only fixed percent
                    if (oDriverInfo.UseWeightedQuantities == 1)
                    {
                        // quantity * weighting value
                        oDQInfo.DQCalc = GetNullablePropValue(DR["FixedQuantity"], 0) * GetNullablePropValue(DR["FixedWeight"], 1);
                    }
                    else
                    {
                        // Unweighted and fixed only: the calculated quantity equals the basic one,
                        // the fixed quantity.
                        oDQInfo.DQCalc = oDQInfo.DQBasic;
                    }
                }
            }
            else if (oDriverInfo.UseVariableQuantities == 1) // variable percent only
            {
                // Variable only: the basic quantity is the variable share times the destination
                // TDQ; e.g. 0.25 of a TDQ of 80 gives 20.
                oDQInfo.DQBasic = GetNullablePropValue(DR["VariableQuantity"], 0) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                if (oDriverInfo.UseWeightedQuantities == 1)
                {
                    // quantity * weighting value * destTDQ											
                    oDQInfo.DQCalc = GetNullablePropValue(DR["VariableQuantity"], 0) * GetNullablePropValue(DR["VariableWeight"], 1) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                }
                else
                {
                    // quantity * dest TDQ 
                    oDQInfo.DQCalc = GetNullablePropValue(DR["VariableQuantity"], 0) * GetTDQ(ref oModelInfo, Convert.ToInt32(DR["DestinationId"], CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            else // no quantity
            {
                // Neither fixed nor variable quantities are used, so both are zero and GetTDQ is
                // not called.
                oDQInfo.DQBasic = 0;
                oDQInfo.DQCalc = 0;
            }
        }
        #endregion
        #region GetTDQs
        /// <summary>
        /// Reads the total driver quantity of each account in acctsByPs from Fact_Account, as rows
        /// of Id and TDQ. OnDriverQtyUnique filters these rows on Id by a quantity row's SourceId
        /// and reads the TDQ column, so the Id column and the alias must stay as they are. Returns
        /// null if the query fails and CtxRaiseError returns.
        /// </summary>
        private DataSet GetTDQs(int nModelId, CItemsByPeriodScenario acctsByPs)
        {
            DataSet rsTDQValues = null;

            try
            {
                ETables[] arrTables = new ETables[] { ETables.Fact_Account };
                string[] arrColumns = new string[] { "Id", "TotalDriverQuantity" };
                // Index 1 of arrColumns, TotalDriverQuantity, is paired with the default 0.0 at
                // the same index of arrDflts.
                int[] arrColsToSSynConvert = new int[] { 1 };
                object[] arrDflts = new object[] { 0.0 };

                QG.FormSelectStmt(arrTables, arrColumns, nModelId);
                QG.AddIsNullConditionToColumns(arrColsToSSynConvert, arrDflts);
                // Column 1 is renamed TDQ, the name OnDriverQtyUnique reads.
                QG.AddColumnAliases("1=TDQ");

                // Restricts the accounts by Id to those in the collection built from the rows'
                // period, scenario and source.
                QG.WherePhrase.SubClauses.Add(acctsByPs.GenerateQGWhereClause(EProperty.Id));

                string strSQL = QG.GenerateQuery();
                DIDataAdapter da = null;
                rsTDQValues = qE.RunSQLReturnDS_RW(strSQL, ref da);
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "GetTDQs");
            }
            return rsTDQValues;
        }
        #endregion
        #region OnBOCDriverTypeChange
        /// <summary>
        /// Retags the rows in rsOneForUpdate when a driver moves to or from the input driver type:
        /// type 11 when it becomes an input driver, 5 when it stops being one. Any other change,
        /// input to input included, leaves the rows untouched and returns false; a move across
        /// returns true even if every row already had the new type.
        /// </summary>
        private bool OnBOCDriverTypeChange(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo,
                                                ref DataSet rsOne, ref DataSet rsOneForUpdate)
        {
            int newDriverType = -1;
            // The view is over rsOneForUpdate, so Type changes land in the rows that will be
            // written.
            DataView myDataView = new DataView(rsOneForUpdate.Tables[0]);
            DataRow DR_Update;
            bool bIsUpdateNeeded = false;

            if ((oNewDriverInfo.ImplementationType == EDriverType.InputDriver) &&
                (oExistDriverInfo.ImplementationType != EDriverType.InputDriver))
            {
                newDriverType = 11; //DestinationId=HDim_OutputSourceId where DriverDefinitionId = DriverDefinitionId
                // The filter keeps only rows not yet of the new type.
                myDataView.RowFilter = "Type <> " + newDriverType;
            }
            else if ((oNewDriverInfo.ImplementationType != EDriverType.InputDriver) &&
                     (oExistDriverInfo.ImplementationType == EDriverType.InputDriver))
            {
                newDriverType = 5; //DestinationId=SourceId where AcctDriverDefinitionId = DriverDefinitionId
                myDataView.RowFilter = "Type <> " + newDriverType;
            }

            if (newDriverType != -1)
            {
                //set type for all records for the driver to new driver type
                for (int i = myDataView.Count - 1; i >= 0; i--)
                {
                    // Iterates backward because setting Type to the new value makes the row fail
                    // the RowFilter and drop out of the live view; going from the end keeps the
                    // indices still to visit valid.
                    DR_Update = myDataView[i].Row;
                    DR_Update["Type"] = (short)newDriverType;
                }
                bIsUpdateNeeded = true;
            }
            return bIsUpdateNeeded;
        }

        #endregion
        #region GetDriverDefinitions
        /// <summary>
        /// Returns driver definition rows (id, types, quantity flags, alternate value, idle flow
        /// settings) for the model, read-write with the adapter in da. Account and AccountDriver
        /// callers get the definitions used by account nAcctId plus any listed in Parameters, which
        /// must then hold DBParameter objects. Driver callers get the ids in Parameters, given as
        /// ints or integer strings, or every definition when Parameters is empty. Any other context
        /// returns null with da null. Parameters must not be null.
        /// </summary>
        private DataSet GetDriverDefinitions(ref ModelInfo oModelInfo, EItemType eCallerContext, ArrayList Parameters, int nAcctId, out DIDataAdapter da)
        {
            DataSet rsGetDD = null;
            DBParameter param;
            ArrayList parameterList = new ArrayList();
            da = null;
            string strSQL = "";

            try
            {
                string strDrvrDefs = "";

                // For account callers this first builds a query of the distinct driver definition
                // ids on the account's rows; it is not run by itself but embedded in the
                // definition query below.
                if (eCallerContext == EItemType.Account || eCallerContext == EItemType.AccountDriver)
                {
                    ETables[] arrTables2 = new[] { ETables.HDim_Account };
                    EProperty[] arrCols2 = new EProperty[] { EProperty.DriverDefinitionId };
                    QG.FormSelectStmt(arrTables2, arrCols2, oModelInfo.ModelId);
                    QG.Distinct = true;
                    QG.WherePhrase.AddCompareCondition(arrTables2[0], EProperty.Id, nAcctId, false, CompareOperator.eEQUALS);
                    QG.WherePhrase.AddCompareCondition(arrTables2[0], EProperty.OORecordIndicator, CompareOperator.eEQUALS);
                    QG.WherePhrase.AddCompareCondition(arrTables2[0], EProperty.ResourceLevel, CompareOperator.eEQUALS);

                    // PeriodId and ScenarioId go into parameterList, which is passed only when the
                    // definition query runs.
                    param = new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId);
                    parameterList.Add(param);
                    param = new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId);
                    parameterList.Add(param);

                    strDrvrDefs = QG.GenerateQuery();
                }
                if (eCallerContext == EItemType.Driver ||
                    eCallerContext == EItemType.Account ||
                    eCallerContext == EItemType.AccountDriver)
                {
                    ETables[] arrTables1 = new ETables[] { ETables.Model_DriverDefinition };
                    EProperty[] arrCols1 = new EProperty[] { EProperty.Id, EProperty.Type,EProperty.ImplementationType, EProperty.FixedQuantityFlag, EProperty.VariableQuantityFlag,
                        EProperty.WeightedQuantityFlag, EProperty.UseAlternateValueIndicator,EProperty.AlternateValue, EProperty.IdleFlowMethod,EProperty.IdleFlowPercent, EProperty.IdleFlow};

                    QG.FormSelectStmt(arrTables1, arrCols1, oModelInfo.ModelId);
                    // A non-empty string means an account caller; definitions are matched against
                    // the account's ids.
                    if (strDrvrDefs.Length > 0)
                    {
                        QG.WherePhrase.AddCompareCondition(arrTables1[0], EProperty.Id, strDrvrDefs, true, CompareOperator.eEQUALS);
                        if (Parameters.Count > 0)
                        {
                            // With extra ids the two Id conditions are joined by OR, so a
                            // definition qualifies by being on the account or by being listed.
                            QG.WherePhrase.Relationship = WhereClauseRelationship.eOR;
                            QG.WherePhrase.AddCompareCondition(arrTables1[0], EProperty.Id, CompareOperator.eEQUALS);
                            foreach (object param1 in Parameters)
                            {
                                // The cast throws if an element is not a DBParameter.
                                parameterList.Add((DBParameter)param1);
                            }
                        }
                        strSQL = QG.GenerateQuery();
                        rsGetDD = qE.RunSQLReturnDS_RW(strSQL, ref da, (DBParameter[])parameterList.ToArray(typeof(DBParameter)));
                    }
                    else if (Parameters.Count > 0)
                    {
                        ArrayList IntParametersList = new ArrayList();
                        foreach (object param1 in Parameters)
                        {
                            // String ids are parsed as invariant integers; other elements are kept
                            // as they are and must already be ints for the array conversion below.
                            if (param1.GetType() == typeof(string))
                            {
                                IntParametersList.Add(int.Parse((string)param1, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat));
                            }
                            else
                            {
                                IntParametersList.Add(param1);
                            }
                        }
                        if (IntParametersList.Count > 1)
                        {
                            // Several ids use an IN list; a single id goes through a parameter
                            // named Id.
                            QG.WherePhrase.AddINCondition(arrTables1[0], EProperty.Id, (Int32[])IntParametersList.ToArray(typeof(int)));
                            strSQL = QG.GenerateQuery();
                            rsGetDD = qE.RunSQLReturnDS_RW(strSQL, ref da);
                        }
                        else if (IntParametersList.Count == 1)
                        {
                            QG.WherePhrase.AddCompareCondition(arrTables1[0], EProperty.Id, CompareOperator.eEQUALS);
                            strSQL = QG.GenerateQuery();
                            rsGetDD = qE.RunSQLReturnDS_RW(strSQL, ref da, new DBParameter("Id", DbType.Int32, IntParametersList[0]));
                        }
                        else
                        {
                            strSQL = QG.GenerateQuery();
                            rsGetDD = qE.RunSQLReturnDS_RW(strSQL, ref da);
                        }
                    }
                    else
                    {
                        // Driver caller with no ids: every definition in the model.
                        strSQL = QG.GenerateQuery();
                        rsGetDD = qE.RunSQLReturnDS_RW(strSQL, ref da);
                    }
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "GetDriverDefinitions");
            }
            return rsGetDD;
        }
        #endregion
        #region OnAccountDelete
        /// <summary>
        /// Deletes account nAcctId from each account dimension view of the model, for the model's
        /// current period and scenario. For each view it collects the ancestors that would be left
        /// empty, subtracts the account's costs from its ancestors, deletes the account and those
        /// ancestors from HDim_Account, then deletes their Fact_ActivityDriver rows unless an
        /// HDim_Account row with one of those ids remains.
        /// </summary>
        public void OnAccountDelete(ref ModelInfo oModelInfo, int nAcctId)
        {
            try
            {
                ETables[] arrTables = new[] { ETables.AccountDimension };
                EProperty[] arrCols = new EProperty[] { EProperty.Id };
                QG.FormSelectStmt(arrTables, arrCols, oModelInfo.ModelId);
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.AccountType, CompareOperator.eEQUALS);

                string strSQL = QG.GenerateQuery();

                // The dimension views are read with the model's module id as the query parameter.
                _CABMDataSet rsDimViews = qE.RunSQLReturnDS(strSQL, true, new DBParameter("ModuleId", DbType.Int32, oModelInfo.ModuleId));

                ETables[] arrTables1 = new[] { ETables.HDim_Account };
                ETables[] arrTables2 = new[] { ETables.Fact_ActivityDriver };

                if (rsDimViews != null && rsDimViews.RecordCount > 0)
                {
                    int nDimViewId, i;
                    System.Collections.ArrayList cItemIds;
                    for (i = 0; i < rsDimViews.RecordCount; i++)
                    {
                        //  Delete the account's entries from the source account tables
                        rsDimViews.Read();
                        nDimViewId = Convert.ToInt32(rsDimViews.GetCollect("Id"), CultureInfo.InvariantCulture.NumberFormat);
                        // GetAncestorsForDelete returns only the ancestors; the account is added
                        // so that one IN list covers all of them.
                        cItemIds = GetAncestorsForDelete(ref oModelInfo, nDimViewId, nAcctId);
                        cItemIds.Add(nAcctId);

                        // Must run before the delete below, because it reads the account's own row
                        // for the amounts to subtract; once a pass has deleted that row, later
                        // calls find no row and do nothing.
                        PerformRollupOnAccountDelete(ref oModelInfo, nAcctId);

                        QG.FormDeleteStmt(arrTables1[0], oModelInfo.ModelId);
                        QG.WherePhrase.AddINCondition(ETables.None, EProperty.Id, (int[])cItemIds.ToArray(typeof(int)));
                        QG.WherePhrase.AddCompareCondition(ETables.None, EProperty.OORecordIndicator, CompareOperator.eEQUALS);
                        QG.WherePhrase.AddCompareCondition(ETables.None, EProperty.ResourceLevel, CompareOperator.eEQUALS);

                        strSQL = QG.GenerateQuery();

                        qE.RunSQL(strSQL, true, new DBParameter("Periodid", DbType.Int32, oModelInfo.PeriodId), new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));

                        //	Delete the account's entries from the General Ledger table
                        //  Do not delete if the account driver is still in use in the model.

                        ETables[] arrTables3 = new ETables[] { ETables.HDim_Account };
                        // Not run by itself: this select of any HDim_Account row with those ids
                        // becomes the NOT EXISTS test of the next delete.
                        string[] arrColumns3 = new string[] { "*" };
                        QG.FormSelectStmt(arrTables3, arrColumns3, oModelInfo.ModelId);
                        QG.WherePhrase.AddINCondition(arrTables3[0], EProperty.Id, (int[])cItemIds.ToArray(typeof(int)));

                        strSQL = QG.GenerateQuery();

                        QG.FormDeleteStmt(arrTables2[0], oModelInfo.ModelId);
                        QG.WherePhrase.AddINCondition(ETables.None, EProperty.DimViewId, (int[])cItemIds.ToArray(typeof(int)));
                        QG.WherePhrase.AddCompareCondition(ETables.None, EProperty.AccountDriverId, CompareOperator.eEQUALS);
                        // The activity driver rows go only when none of the ids is left in
                        // HDim_Account in any period or scenario after the delete above, so the
                        // two deletes must stay in this order.
                        QG.WherePhrase.AddNOTExistsCondition(strSQL);

                        strSQL = QG.GenerateQuery();

                        qE.RunSQL(strSQL, true, new DBParameter("DimViewId", DbType.Int32, nDimViewId));

                        rsDimViews.MoveNext();
                    }
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "OnAccountDelete");
            }
        }
        #endregion
        #region GetAncestorsForDelete
        // The ancestors of the account in the dimension view nDimViewId that go with it: walking up from the
        // account, each parent that holds no other item in the period/scenario.
        private ArrayList GetAncestorsForDelete(ref ModelInfo oModelInfo, int nDimViewId, int nAcctId)
        {
            ArrayList cItemIds = new ArrayList();
            try
            {
                garretra.abcm.Datatier.BTDBInterfaces.db_IOros.cDimViewHierarchy oHierarchy = new garretra.abcm.Datatier.BTDBInterfaces.db_IOros.cDimViewHierarchy();
                ETables[] arrTables = new ETables[] { ETables.DIMVIEWHIERARCHY, ETables.HDim_Account };
                EProperty[] arrCols = new EProperty[] { EProperty.ITEM_ID };
                int nItemId = nAcctId;
                // Starts at the account; the walk ends when GetParentId returns 0 or less.
                int nParentId = oHierarchy.GetParentId(oModelInfo.ModelId, nDimViewId, nItemId);
                while (nParentId > 0)
                {
                    // the parent's other children in the period/scenario
                    QG.FormSelectStmt(arrTables, arrCols, oModelInfo.ModelId);
                    QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.ITEM_ID, arrTables[1], EProperty.Id, CompareOperator.eEQUALS);
                    QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.DIMVIEW_ID, CompareOperator.eEQUALS);
                    QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.PARENT_ID, CompareOperator.eEQUALS);
                    // Excluding the current item leaves out the child just walked up from, so any
                    // row found is a sibling with data in the period and scenario.
                    QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.ITEM_ID, CompareOperator.NotEqual);
                    QG.WherePhrase.AddCompareCondition(arrTables[1], EProperty.PERIODID, CompareOperator.eEQUALS);
                    QG.WherePhrase.AddCompareCondition(arrTables[1], EProperty.SCENARIOID, CompareOperator.eEQUALS);
                    _CABMDataSet rsChildren = qE.RunSQLReturnDS(QG.GenerateQuery(), true,
                        new DBParameter("DimViewId", DbType.Int32, nDimViewId), new DBParameter("ParentId", DbType.Int32, nParentId),
                        new DBParameter("ItemId", DbType.Int32, nItemId), new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                        new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                    // A sibling keeps this parent in use, so it and everything above it stay.
                    // Example: account 7 under 5 under 2; if 5 has no other child, 5 is added; if
                    // 2 has child 9, the walk stops with just 5.
                    if (rsChildren.RecordCount > 0)
                        break;
                    cItemIds.Add(nParentId);
                    nItemId = nParentId;
                    nParentId = oHierarchy.GetParentId(oModelInfo.ModelId, nDimViewId, nItemId);
                }
                oHierarchy.Dispose();
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "GetAncestorsForDelete");
            }
            return cItemIds;
        }
        #endregion
        #region PerformRollupOnAccountDelete
        // Takes the account's costs out of its ancestors in the period/scenario, the ones UpdateCeCostProps
        // rolls them into. Once the account's row is gone there is nothing left to take out.
        private void PerformRollupOnAccountDelete(ref ModelInfo oModelInfo, int nAcctId)
        {
            try
            {
                garretra.abcm.Datatier.BTDBInterfaces.db_IOros.cDimViewHierarchy oHierarchy = new garretra.abcm.Datatier.BTDBInterfaces.db_IOros.cDimViewHierarchy();
                ArrayList cAncestorIds = (ArrayList)oHierarchy.GetAncestorIds(oModelInfo.ModelId, nAcctId, oModelInfo.PeriodId, oModelInfo.ScenarioId);
                // The hierarchy object is only needed for the ancestor ids, so it is disposed
                // before either early return.
                oHierarchy.Dispose();
                if (cAncestorIds == null || cAncestorIds.Count == 0)
                    return;

                ETables[] arrTables = new ETables[] { ETables.HDim_Account };
                // Both queries below use this same column list, so index i names the same cost
                // column in the account row and in the ancestor rows; indexes 0 to 2 are the keys
                // and 3 onward the costs.
                string[] arrCols = new string[] { "Id", "PeriodId", "ScenarioId", "CostPrimaryEntered", "CostPrimaryAssigned", "CostPrimaryBOC",
                    "CostReceivedBOC", "CostReceivedAssigned", "CostGivenBOC", "AllocatedCost", "AllocatedCostIn" };
                QG.FormSelectStmt(arrTables, arrCols, oModelInfo.ModelId);
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.Id, CompareOperator.eEQUALS);
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.PERIODID, CompareOperator.eEQUALS);
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.SCENARIOID, CompareOperator.eEQUALS);
                _CABMDataSet rsAcct = qE.RunSQLReturnDS(QG.GenerateQuery(), true, new DBParameter("Id", DbType.Int32, nAcctId),
                    new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId), new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                if (rsAcct.RecordCount == 0)
                    return;

                QG.FormSelectStmt(arrTables, arrCols, oModelInfo.ModelId);
                QG.WherePhrase.AddINCondition(arrTables[0], EProperty.Id, (int[])cAncestorIds.ToArray(typeof(int)));
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.PERIODID, CompareOperator.eEQUALS);
                QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.SCENARIOID, CompareOperator.eEQUALS);
                DIDataAdapter da = null;
                // Ancestor rows are read through an adapter so that the edited rows can be written
                // back by CommitDSChangesToDB.
                DataSet rsAncestors = qE.RunSQLReturnDS_RW(QG.GenerateQuery(), ref da,
                    new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId), new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
                foreach (DataRow row in rsAncestors.Tables[0].Rows)
                {
                    for (int i = 3; i < arrCols.Length; i++)
                    {
                        // Only costs the account actually has are subtracted, with 0 as the
                        // fallback for a null ancestor cost. Example: ancestor CostPrimaryEntered
                        // 500 and account 120 give 380; a null ancestor value with account 120
                        // gives -120.
                        if (rsAcct.GetCollect(i) != DBNull.Value)
                            row[i] = GetNullablePropValue(row[i], 0) - Convert.ToDouble(rsAcct.GetCollect(i), CultureInfo.InvariantCulture);
                    }
                }
                // All adjusted ancestor rows are written back together after the loop.
                qE.CommitDSChangesToDB(da, rsAncestors);
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "PerformRollupOnAccountDelete");
            }
        }
        #endregion
        #endregion // Refactoring
    }
}
