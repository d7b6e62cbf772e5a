/*
 * Recomputes the allocated-cost figures on driver and mapping rows when the user-entered cost
 * allocation on a driver changes. OnUserCostAllocationChange takes one of two paths. For an
 * in-place update it works on a single account, period and scenario. Otherwise it walks every
 * period and scenario pair from the dimension view: it sums incoming mapping costs, calls
 * UpdateAncestors for each driver row, and then overwrites the mapping costs. UpdateAncestors
 * collects an account plus its ancestor ids, then either overwrites their non-null cost column in
 * one statement or loads the rows, subtracts or clears values against the hierarchy, and commits
 * the edited DataSet. Every statement follows the same order: FormSelectStmt or FormUpdateStmt,
 * then WherePhrase conditions and grouping, then GenerateQuery, then a call on qE.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.EnterpriseServices;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;

using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;

using ABCTYPESLib;
using ABCRESHUBLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
    /// <summary>
    /// Summary description for Business tier helpers
    /// </summary>
    internal partial class BusTierHelpers
    {
        /// <summary>
        /// Handles the cost allocation on role departments while saving the people driver.
        /// This is special for role departments.
        /// We need to calculate the following:
        /// a) Root's Retained Alloc cost if user doesn't specify it.
        /// b) Need to adjust any non-root departments Allo + Retained Alloc cost pool
        ///    where now the pool has decreased because of the Driver Total's decrease.
        /// c) Need to update the root's retained alloc costs hierarchy if user does not specify it.
        /// </summary>		
        private bool OnUserCostAllocationChange(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo, ref DriverInfo oExistDriverInfo, ref DriverSideEffects oDriverSEs, EVerbType eOp, EItemType eCallerContext, Int32 nAcctId)
        {
            // Stays false unless the multi-period path finishes. The in-place branch returns true
            // directly, and an exception leaves it false.
            bool bRetVal = false;
            bool bRootSave;
            // Starts as a boxed 0.00 and becomes DBNull when the user's figure is zero or
            // negative. Both mapping updates bind it as the AllocatedCost parameter.
            object oNewUserAllocCost = 0.00;
            // The cost handed to UpdateAncestors. It starts at 0.00, takes oNewUserAllocCost when
            // that is not DBNull, and is reset from each result row whenever the user's figure is
            // zero or negative.
            object oSaveCost = 0.00;
            // Declared outside the try so the finally block can terminate whichever of these
            // result sets were opened before a failure.
            _CABMDataSet rsPeriodScenarios = null, rsDriverAccounts = null, rsCostIn = null;
            try
            {
                string sQuery;
                DataSet dataSet = null, ds = null, dsCostIn = null;
                DataView dv = null;

                System.Data.DataRow TemprowRC;

                // A zero or negative entry counts as no user allocation: roots are not overwritten
                // and DBNull selects the IS NULL filters below. For example, 0 or -5 take this
                // path, while 250 keeps bRootSave true.
                bRootSave = true;
                if (oNewDriverInfo.UserEnteredCostAllocation <= 0)
                {
                    bRootSave = false;
                    oNewUserAllocCost = DBNull.Value;
                }

                // Single-record path. Only an update coming from an expense group or a
                // save-in-place lands here, and it returns before the period and scenario loops
                // run.
                if (eOp == EVerbType.VERB_UPDATE &&
                    (eCallerContext == EItemType.ITEMTYPE_EXPENSE_GROUP ||
                     eCallerContext == EItemType.ITEMTYPE_EXPENSE_SAVE_IN_PLACE))
                {
                    //
                    // Get the driver of this department for the current period and scenario,
                    // update its ancestors' allocated costs, and then update the
                    // allocated cost of the mappings it receives.
                    //

                    ETables[] aTables = { ETables.TABLES_DRIVER };

                    EProperty[] aProps = {
                        EProperty.PROP_MI_ACCOUNTID,EProperty.PROP_MI_PERIODID,
                        EProperty.PROP_MI_SCENARIOID,EProperty.PROP_MI_ALLOCATEDCOST};

                    // Selects this account's driver row for the model's current period and
                    // scenario only.
                    QG.FormSelectStmt(aTables, aProps, oModelInfo.ModelId);
                    this.QG.WherePhrase.AddCompareCondition(
                        aTables[0], EProperty.PROP_MI_ACCOUNTID, nAcctId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(
                        aTables[0], EProperty.PROP_MI_PERIODID, oModelInfo.PeriodId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(
                        aTables[0], EProperty.PROP_MI_SCENARIOID, oModelInfo.ScenarioId, false, CompareOperator.COMPARE_EQUALTO);
                    sQuery = QG.GenerateQuery();

                    _CABMDataSet objRdr = qE.RunSQLReturnDS(sQuery, true);
                    DataSet objDS = objRdr.Dataset;
                    if (objDS != null)
                    {
                        // Only the first matching row is used. Its Id and AllocatedCost go to
                        // UpdateAncestors for the AllocatedCost column, then the same Id goes to
                        // UpdateDestAncestors for the incoming-cost column.
                        if (objDS.Tables[0].Rows.Count > 0)
                        {
                            // PeriodId and ScenarioId are narrowed to short to fit
                            // UpdateAncestors' parameters; UpdateDestAncestors receives them
                            // unconverted.
                            UpdateAncestors(ref oModelInfo, ref oNewDriverInfo,
                                (short)oModelInfo.PeriodId, (short)oModelInfo.ScenarioId,
                                Convert.ToInt32(objDS.Tables[0].Rows[0]["Id"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                EProperty.PROP_MI_ALLOCATEDCOST, objDS.Tables[0].Rows[0]["AllocatedCost"], bRootSave);
                            UpdateDestAncestors(ref oModelInfo, ref oNewDriverInfo,
                                oModelInfo.PeriodId, oModelInfo.ScenarioId, Convert.ToInt32(objDS.Tables[0].Rows[0]["Id"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                EProperty.PROP_MI_ALLOCATEDCOSTIN, bRootSave);
                        }
                        // Terminated only when a DataSet came back. This reader is local to the
                        // branch, so the finally block does not cover it.
                        objRdr.Terminate();
                    }

                    // roll up Driver's AllocatedCost properties.
                    aProps = new EProperty[1] { EProperty.PROP_MI_ALLOCATEDCOST };
                    // Sets AllocatedCost on the mapping rows that this account receives in the
                    // current period and scenario.
                    QG.FormUpdateStmt(ETables.TABLES_MAPPING, aProps, oModelInfo.ModelId);
                    // The reference comparison with DBNull.Value works because DBNull.Value is a
                    // single shared instance. With a user figure, only mappings whose cost is
                    // already non-null are rewritten; otherwise only the mappings already null are
                    // targeted.
                    if (oNewUserAllocCost != System.DBNull.Value)
                    {
                        this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE,
                        EProperty.PROP_MI_ALLOCATEDCOST, oNewUserAllocCost, false, CompareOperator.COMPARE_ISNOTNULL);
                    }
                    else
                    {
                        this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE,
                        EProperty.PROP_MI_ALLOCATEDCOST, oNewUserAllocCost, false, CompareOperator.COMPARE_ISNULL);
                    }
                    this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE,
                        EProperty.PROP_MI_PERIODID, oModelInfo.PeriodId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE,
                        EProperty.PROP_MI_SCENARIOID, oModelInfo.ScenarioId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE,
                        EProperty.PROP_MI_RECEIVERID, nAcctId, false, CompareOperator.COMPARE_EQUALTO);
                    sQuery = QG.GenerateQuery();
                    // The statement's AllocatedCost parameter is bound as a Double carrying
                    // oNewUserAllocCost as it stands, either 0.00 or DBNull.
                    this.qE.RunSQL(sQuery, true, new DBParameter("AllocatedCost", DbType.Double, oNewUserAllocCost));
                    // Returning here still runs the finally block, but the three result sets are
                    // still null, so nothing is terminated there.
                    return true;
                }  // if driver update

                //////////////////////////////////////////////////////////////////////////////
                // Pass 1:: Update ancestors of the cost alloc sub-tree. __MUST__ be done prior to the update of the 
                // current rolled up dept where the user has specified.

                ArrayList arrMappings = new ArrayList();

                ETables[] aTables1 = { ETables.TABLES_DIMVIEW };
                EProperty[] aProps1 = { EProperty.PROP_MI_PERIODID, EProperty.PROP_MI_SCENARIOID };

                // Reads every period and scenario pair from the dimension view; each pair drives
                // one pass of both loops below.
                QG.FormSelectStmt(aTables1, aProps1, oModelInfo.ModelId);
                sQuery = this.QG.GenerateQuery();

                rsPeriodScenarios = this.qE.RunSQLReturnDS(sQuery, true);
                ds = rsPeriodScenarios.Dataset;

                aTables1 = new ETables[1] { ETables.TABLES_DRIVER };

                EProperty[] aProps2 = {
                        EProperty.PROP_MI_ACCOUNTID,EProperty.PROP_MI_PERIODID,
                        EProperty.PROP_MI_SCENARIOID,EProperty.PROP_MI_ALLOCATEDCOST};

                QG.FormSelectStmt(aTables1, aProps2, oModelInfo.ModelId);

                // Starts with the driver rows of this driver definition across every account,
                // period and scenario.
                this.QG.WherePhrase.AddCompareCondition(
                    aTables1[0], EProperty.PROP_MI_DRIVERDEFNID, oNewDriverInfo.Id, false, CompareOperator.COMPARE_EQUALTO);

                // From an expense group the rows are narrowed to the given account in the current
                // period and scenario, so the loops touch a single pair.
                if (eCallerContext == EItemType.ITEMTYPE_EXPENSE_GROUP)
                {
                    QG.WherePhrase.AddCompareCondition(aTables1[0], EProperty.PROP_MI_ACCOUNTID, nAcctId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(
                        aTables1[0], EProperty.PROP_MI_PERIODID, oModelInfo.PeriodId, false, CompareOperator.COMPARE_EQUALTO);
                    this.QG.WherePhrase.AddCompareCondition(
                        aTables1[0], EProperty.PROP_MI_SCENARIOID, oModelInfo.ScenarioId, false, CompareOperator.COMPARE_EQUALTO);
                }

                sQuery = QG.GenerateQuery();

                rsDriverAccounts = qE.RunSQLReturnDS(sQuery, true);
                dataSet = rsDriverAccounts.Dataset;

                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    // Collects the driver row Ids. They become the receiver filter of the
                    // incoming-cost query and the start of the receiver list for the mapping
                    // updates.
                    for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                    {
                        arrMappings.Add(Convert.ToInt32(dataSet.Tables[0].Rows[i]["Id"], System.Globalization.NumberFormatInfo.InvariantInfo));
                    }
                }

                // Allocated cost coming in to each driver through its mappings.
                ETables[] aTables2 = { ETables.TABLES_DRIVER, ETables.TABLES_MAPPING };
                EProperty[] aProps3 = {
                        EProperty.PROP_MI_ACCOUNTID,EProperty.PROP_MI_PERIODID,
                        EProperty.PROP_MI_SCENARIOID,EProperty.PROP_MI_ALLOCATEDCOST};

                QG.FormSelectStmt(aTables2, aProps3, oModelInfo.ModelId);
                // Column map "0=0;1=0;2=0;3=1" takes the first three columns from the driver table
                // and the fourth, AllocatedCost, from the mapping table. The fourth column is
                // renamed AllocatedCostIn and aggregated per group.
                this.QG.SetSelectColumnTableMap("0=0;1=0;2=0;3=1");
                this.QG.AddColumnAliases("3=AllocatedCostIn");
                this.QG.AddColumnAggregations("3=1");
                // Joins each driver to the mappings it sends by matching driver AccountId to
                // mapping SenderId.
                this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_DRIVER, EProperty.PROP_MI_ACCOUNTID,
                    ETables.TABLES_MAPPING, EProperty.PROP_MI_SENDERID, CompareOperator.COMPARE_EQUALTO);
                // When no driver rows were found, the IN filter is skipped, so the query covers
                // mappings received by any account instead of none.
                if (arrMappings.Count > 0)
                {
                    this.QG.WherePhrase.AddINCondition(ETables.TABLES_MAPPING,
                        EProperty.PROP_MI_RECEIVERID, (Int32[])arrMappings.ToArray(typeof(Int32)));
                }
                // Grouping by account, period and scenario yields one AllocatedCostIn figure per
                // driver for each period and scenario.
                this.QG.CreateGroupBy(ETables.TABLES_DRIVER, EProperty.PROP_MI_ACCOUNTID);
                this.QG.CreateGroupBy(ETables.TABLES_DRIVER, EProperty.PROP_MI_PERIODID);
                this.QG.CreateGroupBy(ETables.TABLES_DRIVER, EProperty.PROP_MI_SCENARIOID);
                sQuery = QG.GenerateQuery();

                rsCostIn = qE.RunSQLReturnDS(sQuery, true);
                dsCostIn = rsCostIn.Dataset;

                // Update the AllocatedCost tables with user's specifications.
                if (oNewUserAllocCost != System.DBNull.Value)
                {
                    // A user figure, when present, is the same save cost for every row below;
                    // otherwise oSaveCost is reassigned inside each loop.
                    oSaveCost = oNewUserAllocCost;
                }

                if (ds.Tables[0].Rows.Count > 0)
                {
                    // First loop: for each pair, the incoming-cost rows of that pair push
                    // AllocatedCostIn up the ancestor tree before the AllocatedCost loop runs.
                    foreach (DataRow psRow in ds.Tables[0].Rows)
                    {
                        // A fresh view over the incoming-cost rows is made per pair, so the filter
                        // sees only that pair.
                        dv = new DataView(dsCostIn.Tables[0]);
                        object periodId = psRow["PeriodId"];
                        object scenarioId = psRow["ScenarioId"];
                        // The filter text is built with the invariant culture so the ids carry no
                        // culture-specific formatting. For example, period 3 and scenario 1 give "
                        // PeriodId = 3 AND ScenarioId = 1".
                        dv.RowFilter = " PeriodId = " + Convert.ToString(periodId, System.Globalization.CultureInfo.InvariantCulture) + " AND ScenarioId = " + Convert.ToString(scenarioId, System.Globalization.CultureInfo.InvariantCulture);
                        if (dv.Count > 0)
                        {
                            for (int j = 0; j < dv.Count; j++)
                            {
                                TemprowRC = dv[j].Row;

                                // With no user figure, each row supplies its own summed incoming
                                // cost. A null sum is passed as DBNull, so UpdateAncestors skips
                                // its arithmetic for that row.
                                if (oNewDriverInfo.UserEnteredCostAllocation <= 0)
                                {
                                    if (TemprowRC["AllocatedCostIn"] != DBNull.Value)
                                        oSaveCost = TemprowRC["AllocatedCostIn"];
                                    else
                                        oSaveCost = DBNull.Value;
                                }
                                // bRootSave decides whether UpdateAncestors overwrites the
                                // non-null values directly or subtracts and clears them against
                                // the hierarchy.
                                UpdateAncestors(ref oModelInfo, ref oNewDriverInfo,
                                    Convert.ToInt16(TemprowRC["PeriodId"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    Convert.ToInt16(TemprowRC["ScenarioId"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    Convert.ToInt32(TemprowRC["Id"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    EProperty.PROP_MI_ALLOCATEDCOSTIN, oSaveCost, bRootSave);
                            }
                        }
                    }
                }

                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Second loop over the same pairs: it handles the driver rows' own
                    // AllocatedCost, then rewrites the matching mapping rows.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow psRow = ds.Tables[0].Rows[i];
                        dv = new DataView(dataSet.Tables[0]);
                        object periodId = psRow["PeriodId"];
                        object scenarioId = psRow["ScenarioId"];
                        dv.RowFilter = " PeriodId = " + Convert.ToString(periodId, System.Globalization.CultureInfo.InvariantCulture) + " AND ScenarioId = " + Convert.ToString(scenarioId, System.Globalization.CultureInfo.InvariantCulture);
                        if (dv.Count > 0)
                        {
                            for (int j = 0; j < dv.Count; j++)
                            {
                                TemprowRC = dv[j].Row;

                                // arrMappings keeps growing across pairs and still holds the Ids
                                // gathered earlier. Each mapping update's IN list therefore
                                // contains those Ids plus every row added so far; repeated Ids do
                                // not change which rows match.
                                arrMappings.Add(Convert.ToInt32(TemprowRC["Id"], System.Globalization.NumberFormatInfo.InvariantInfo));

                                // As in the first loop, the row's stored AllocatedCost replaces
                                // the save cost only when the user gave none.
                                if (oNewDriverInfo.UserEnteredCostAllocation <= 0)
                                {
                                    if (TemprowRC["AllocatedCost"] == DBNull.Value)
                                        oSaveCost = DBNull.Value;
                                    else
                                        oSaveCost = TemprowRC["AllocatedCost"];
                                }
                                // For this column, bRootSave again picks direct overwrite or
                                // subtract-and-clear inside UpdateAncestors.
                                UpdateAncestors(ref oModelInfo, ref oNewDriverInfo,
                                    Convert.ToInt16(TemprowRC["PeriodId"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    Convert.ToInt16(TemprowRC["ScenarioId"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    Convert.ToInt32(TemprowRC["Id"], System.Globalization.NumberFormatInfo.InvariantInfo),
                                    EProperty.PROP_MI_ALLOCATEDCOST, oSaveCost, bRootSave);
                            }

                            // update !!!
                            aTables1 = new ETables[1] { ETables.TABLES_MAPPING };
                            aProps3 = new EProperty[1] { EProperty.PROP_MI_ALLOCATEDCOST };

                            // Runs only when this pair had at least one driver row. Mapping rows
                            // received by any collected Id in this pair get oNewUserAllocCost, not
                            // the per-row oSaveCost.
                            QG.FormUpdateStmt(aTables1[0], aProps3, oModelInfo.ModelId);
                            this.QG.WherePhrase.AddINCondition(ETables.TABLES_NONE,
                                EProperty.PROP_MI_RECEIVERID, (Int32[])arrMappings.ToArray(typeof(Int32)));
                            this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE, EProperty.PROP_MI_PERIODID,
                                Convert.ToInt16(psRow["PeriodId"], System.Globalization.NumberFormatInfo.InvariantInfo), false, CompareOperator.COMPARE_EQUALTO);
                            this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE, EProperty.PROP_MI_SCENARIOID,
                                Convert.ToInt16(psRow["ScenarioId"], System.Globalization.NumberFormatInfo.InvariantInfo), false, CompareOperator.COMPARE_EQUALTO);

                            sQuery = QG.GenerateQuery();

                            // The AllocatedCost parameter is bound as a Double, so a DBNull value
                            // clears those mapping costs.
                            this.qE.RunSQL(sQuery, true, new DBParameter("AllocatedCost", DbType.Double, oNewUserAllocCost));
                        }
                    }
                }  // if loop

                // Reached only when every query and update above completed without an exception.
                bRetVal = true;
            } // try
            catch (Exception e)
            {
                // If CtxRaiseError returns, bRetVal is still false and the finally block still
                // runs.
                Global.CtxRaiseError(e, "BusTierHelpers", "OnUserCostAllocationChange");
            }
            finally
            {
                // Each result set opened in the multi-period path is terminated whether or not an
                // exception occurred.
                if (rsPeriodScenarios != null)
                    rsPeriodScenarios.Terminate();
                if (rsDriverAccounts != null)
                    rsDriverAccounts.Terminate();
                if (rsCostIn != null)
                    rsCostIn.Terminate();
            }

            return bRetVal;
        }

        /// <summary>
        /// Considering the tables the dept is destination, this func update the alloc cost
        /// hierarchy up the ancestor tree.
        /// </summary>
        private void UpdateAncestors(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo,
            short nPeriodId, short nScenarioId, int nAcctId, EProperty eProp, object val, bool bUECostAlloc)
        {
            // Callers pass a driver row Id as nAcctId. It is used to fetch ancestors and to find
            // the root row by Id below.
            try
            {
                // Used only for GetAncestorIds; it is disposed at the end of the try block.
                IDimViewHierarchy odm = new cDimViewHierarchy();

                DataSet objDS = null, objDataSet = null, dS = null;
                DIDataAdapter objDA = null;

                ArrayList arrParentIds;
                string strCostColumn = null;
                string sql;
                DataRow nRow = null, row = null, row2 = null;

                // A null value is normalised to DBNull, so the later DBNull comparisons and the
                // update parameter treat it as missing.
                if (val == null)
                    val = DBNull.Value;

                // Only the two cost properties map to a column name. That name is used in the
                // select list, the update statement and the null filters.
                if (eProp == EProperty.PROP_MI_ALLOCATEDCOST)
                {
                    strCostColumn = "AllocatedCost";
                }
                else if (eProp == EProperty.PROP_MI_ALLOCATEDCOSTIN)
                {
                    strCostColumn = "AllocatedCostIn";
                }

                // The account is appended to its ancestor ids, so the set holds the ancestors plus
                // the account itself. For example, ancestors [4, 9] for account 17 give [4, 9,
                // 17], and a null or empty result gives just [17].
                arrParentIds = (ArrayList)odm.GetAncestorIds(oModelInfo.ModelId,
                    nAcctId, nPeriodId, nScenarioId);

                if (arrParentIds != null)
                {
                    if (arrParentIds.Count == 0)
                        arrParentIds = new ArrayList();
                    arrParentIds.Add(nAcctId);
                }
                else
                {
                    arrParentIds = new ArrayList();
                    arrParentIds.Add(nAcctId);
                }

                ETables[] aTables = { ETables.TABLES_DRIVER };

                ArrayList fields = new ArrayList();
                fields.Add("Id");
                fields.Add("PeriodId");
                fields.Add("ScenarioId");
                fields.Add(strCostColumn);

                // The column order Id, PeriodId, ScenarioId, cost makes row[3] the cost column
                // below. The filter is on account only, so rows for every period and scenario of
                // these accounts are returned.
                QG.FormSelectStmt(aTables, fields.ToArray(typeof(string)) as string[], oModelInfo.ModelId);

                this.QG.WherePhrase.AddINCondition(
                    ETables.TABLES_DRIVER, EProperty.PROP_MI_ACCOUNTID, (Int32[])arrParentIds.ToArray(typeof(Int32)));

                sql = this.QG.GenerateQuery();

                // objDA is filled by reference here and later handed, with objDS, to
                // CommitDSChangesToDB.
                objDS = this.qE.RunSQLReturnDS_RW(sql, ref objDA);

                if (objDS != null)
                {
                    if (objDS.Tables[0].Rows.Count > 0)
                    {
                        //
                        // Recall that we are only interested in updating non-root departments if this is role dept save in place.
                        // If this is called because the user is entering the people's driver, then we will do the roots too.
                        //

                        if (bUECostAlloc)
                        {
                            // With a user figure, one statement overwrites the cost column for the
                            // account and its ancestors across every period and scenario. No
                            // DataSet edit is committed in this branch.
                            aTables = new ETables[1] { ETables.TABLES_DRIVER };
                            ArrayList arrData = new ArrayList();
                            arrData.Add(strCostColumn.ToString(System.Globalization.CultureInfo.InvariantCulture));

                            QG.FormUpdateStmt(aTables[0], arrData.ToArray(typeof(string)) as string[], oModelInfo.ModelId);
                            // Null cost entries are excluded, so only accounts that already hold a
                            // cost receive val.
                            this.QG.WherePhrase.AddCompareCondition(ETables.TABLES_NONE, strCostColumn, CompareOperator.COMPARE_ISNOTNULL);
                            this.QG.WherePhrase.AddINCondition(
                                ETables.TABLES_NONE, EProperty.PROP_MI_ACCOUNTID, (Int32[])arrParentIds.ToArray(typeof(Int32)));
                            sql = this.QG.GenerateQuery();

                            // val is bound as a Double parameter named after the cost column, so
                            // DBNull clears the selected entries.
                            this.qE.RunSQL(sql, true, new DBParameter(strCostColumn, DbType.Double, val));
                        }
                        else
                        {

                            //
                            // First we'll do another query to get a full list of the retained costs just in case they only selected
                            // a portion of the hierarchy to save. Then we'll run another query to get a subhierarchy of
                            // the retained costs for the people dept. Then, we'll subtract the non-ancestor retained costs and
                            // adjust the allocated cost hierarchy.
                            //
                            if (eProp == EProperty.PROP_MI_ALLOCATEDCOSTIN)
                            {
                                // Incoming-cost case only. For each sending driver of this account
                                // in this period and scenario whose AllocatedCost is null, it
                                // counts the joined mappings; nRow[0] is that count and nRow[1]
                                // the driver Id.
                                aTables = new ETables[2] { ETables.TABLES_DRIVER, ETables.TABLES_MAPPING };
                                string[] aProps = { "*", "Id" };

                                QG.FormSelectStmt(aTables, aProps, oModelInfo.ModelId);
                                this.QG.AddColumnAggregations("0=2");
                                this.QG.AddColumnAliases("0=NoOfChildren");
                                this.QG.SetSelectColumnTableMap("1=0");
                                this.QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.PROP_MI_ACCOUNTID, aTables[1], EProperty.PROP_MI_SENDERID, CompareOperator.COMPARE_EQUALTO);
                                this.QG.WherePhrase.AddCompareCondition(aTables[1], EProperty.PROP_MI_SENDERID, nAcctId, false, CompareOperator.COMPARE_EQUALTO);
                                this.QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.PROP_MI_ALLOCATEDCOST, CompareOperator.COMPARE_ISNULL);
                                this.QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.PROP_MI_PERIODID, nPeriodId, false, CompareOperator.COMPARE_EQUALTO);
                                this.QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.PROP_MI_SCENARIOID, nScenarioId, false, CompareOperator.COMPARE_EQUALTO);
                                this.QG.CreateGroupBy(aTables[0], EProperty.PROP_MI_ACCOUNTID);
                                sql = this.QG.GenerateQuery();

                                DIDataAdapter objPeopleDA = null;
                                objDataSet = this.qE.RunSQLReturnDS_RW(sql, ref objPeopleDA);  // For people invoice, get all the people members and their retained costs.
                            }

                            // For each member in the ancestor set whose cost column is null, it
                            // counts the rows joined through the hierarchy and returns ParentId.
                            // row2[0] is that count and row2["ParentId"] is the parent to adjust.
                            aTables = new ETables[3] { ETables.TABLES_DRIVER, ETables.TABLES_ACCOUNT, ETables.TABLES_HIERARCHY };
                            string[] aProps1 = { "*", "ParentId" };

                            QG.FormSelectStmt(aTables, aProps1, oModelInfo.ModelId);
                            this.QG.AddColumnAggregations("0=2");
                            this.QG.AddColumnAliases("0=NoOfChildren");
                            this.QG.SetSelectColumnTableMap("1=2");
                            this.QG.WherePhrase.AddCompareCondition(aTables[1], EProperty.PROP_MI_ACCOUNTID, aTables[2], EProperty.PROP_MI_PARENTID, CompareOperator.COMPARE_EQUALTO);
                            this.QG.WherePhrase.AddCompareCondition(aTables[0], EProperty.PROP_MI_ACCOUNTID, aTables[2], EProperty.PROP_MI_MEMBERID, CompareOperator.COMPARE_EQUALTO);
                            this.QG.WherePhrase.AddCompareCondition(aTables[0], strCostColumn, CompareOperator.COMPARE_ISNULL);
                            this.QG.WherePhrase.AddINCondition(aTables[2], EProperty.PROP_MI_MEMBERID, (Int32[])arrParentIds.ToArray(typeof(Int32)));
                            this.QG.CreateGroupBy(aTables[2], EProperty.PROP_MI_MEMBERID);
                            sql = this.QG.GenerateQuery();

                            DIDataAdapter objHierarchyDA = null;
                            dS = this.qE.RunSQLReturnDS_RW(sql, ref objHierarchyDA);  // For people invoice, this is a hierarchy of the retained cost members.


                            if (dS != null)
                            {
                                if (dS.Tables[0].Rows.Count > 0)
                                {
                                    row2 = dS.Tables[0].Rows[0];
                                    if (row2 != null)
                                    {
                                        int intParent = Convert.ToInt32(row2["ParentId"], System.Globalization.NumberFormatInfo.InvariantInfo);
                                    }
                                }

                                // Each hierarchy row's parent is looked up among the loaded driver
                                // rows by Id, and the first match is the row edited.
                                for (int i = 0; i < dS.Tables[0].Rows.Count; i++)
                                {
                                    row2 = dS.Tables[0].Rows[i];
                                    DataView dv2 = new DataView(objDS.Tables[0]);
                                    object parAcct = row2["ParentId"];
                                    dv2.RowFilter = "Id = " + Convert.ToString(parAcct, System.Globalization.CultureInfo.InvariantCulture);
                                    if (dv2.Count > 0)
                                    {
                                        row = dv2[0].Row;

                                        if (eProp == EProperty.PROP_MI_ALLOCATEDCOST)
                                        {
                                            // Allocated-cost case. The row is cleared to DBNull
                                            // when the parent is the account itself, or when it
                                            // has at most one counted row and its cost equals val.
                                            // Equals on boxed values also requires matching types.
                                            if ((Convert.ToInt32(row2["ParentId"], System.Globalization.NumberFormatInfo.InvariantInfo) == nAcctId) ||
                                              ((Convert.ToInt32(row2[0], System.Globalization.NumberFormatInfo.InvariantInfo) <= 1) && row[3].Equals(val)))
                                            {
                                                row[3] = DBNull.Value;
                                            }

                                            // A parent with more than one counted row and both
                                            // values present has val subtracted, e.g. 500 - 120 =
                                            // 380. A row cleared just above is now DBNull and is
                                            // skipped.
                                            if (Convert.ToInt32(row2[0], System.Globalization.NumberFormatInfo.InvariantInfo) > 1 &&
                                                (val != DBNull.Value && val != DBNull.Value && row[3] != DBNull.Value && row[3] != DBNull.Value))
                                            {
                                                row[3] = Convert.ToDouble(row[3], System.Globalization.NumberFormatInfo.InvariantInfo) -
                                                    Convert.ToDouble(val, System.Globalization.NumberFormatInfo.InvariantInfo);
                                            }
                                        }
                                        else if (objDataSet.Tables[0].Rows.Count > 0)  // people driver only
                                        {
                                            // Incoming-cost case with sender rows. Only the first
                                            // sender row is consulted, and parents matching its
                                            // driver Id are the ones adjusted.
                                            nRow = objDataSet.Tables[0].Rows[0];
                                            if ((Convert.ToInt32(nRow[0], System.Globalization.NumberFormatInfo.InvariantInfo) > 0) &&
                                              (Convert.ToInt32(row2["ParentId"], System.Globalization.NumberFormatInfo.InvariantInfo) == Convert.ToInt32(nRow[1], System.Globalization.NumberFormatInfo.InvariantInfo))
                                              && (val != DBNull.Value && val != DBNull.Value && row[3] != DBNull.Value && row[3] != DBNull.Value))
                                            {
                                                row[3] = Convert.ToDouble(row[3], System.Globalization.NumberFormatInfo.InvariantInfo) -
                                                    Convert.ToDouble(val, System.Globalization.NumberFormatInfo.InvariantInfo);
                                            }

                                            // A parent whose ParentId matches that driver Id is
                                            // set to DBNull after the subtraction above.
                                            if (Convert.ToInt32(row2["ParentId"], System.Globalization.NumberFormatInfo.InvariantInfo) == Convert.ToInt32(nRow[1], System.Globalization.NumberFormatInfo.InvariantInfo))
                                            {
                                                row[3] = DBNull.Value;
                                            }

                                        }
                                        else
                                        {
                                            // Remaining case, incoming cost with no sender rows.
                                            // Any parent whose cost equals val is cleared whatever
                                            // its count, and parents with more than one counted
                                            // row then subtract val when both values are present.
                                            if (((Convert.ToInt32(row2[0], System.Globalization.NumberFormatInfo.InvariantInfo) <= 1) && row[3].Equals(val)) ||
                                              ((Convert.ToInt32(row2[0], System.Globalization.NumberFormatInfo.InvariantInfo) > 1) && row[3].Equals(val)))
                                            {
                                                row[3] = DBNull.Value;
                                            }

                                            if ((Convert.ToInt32(row2[0], System.Globalization.NumberFormatInfo.InvariantInfo) > 1) &&
                                              (val != DBNull.Value && row[3] != DBNull.Value))
                                            {
                                                row[3] = Convert.ToDouble(row[3], System.Globalization.NumberFormatInfo.InvariantInfo) -
                                                    Convert.ToDouble(val, System.Globalization.NumberFormatInfo.InvariantInfo);
                                            }

                                        }
                                    }  // if
                                }
                            }

                            // set root value
                            DataView rdv = new DataView(objDS.Tables[0]);
                            // The account's own row, found by Id, has val subtracted when both
                            // values exist; for example, 1000 with val 250 becomes 750.
                            rdv.RowFilter = "Id = " + Convert.ToString(nAcctId, System.Globalization.CultureInfo.InvariantCulture);
                            if (rdv.Count > 0)
                            {
                                row = rdv[0].Row;
                                if ((row[3] != DBNull.Value) && (row[3] != DBNull.Value) &&
                                  (val != DBNull.Value && val != DBNull.Value))
                                {
                                    row[3] = Convert.ToDouble(row[3], System.Globalization.NumberFormatInfo.InvariantInfo)
                                        - Convert.ToDouble(val, System.Globalization.NumberFormatInfo.InvariantInfo);
                                }
                            }

                            // Edits to objDS go back through the adapter from the first query. The
                            // hierarchy and sender DataSets are only read, then disposed.
                            dS.Dispose();
                            qE.CommitDSChangesToDB(objDA, objDS);
                            if (eProp == EProperty.PROP_MI_ALLOCATEDCOSTIN)
                                objDataSet.Dispose();
                        }   // if bUECostAlloc

                        // Reached from both branches; objDS is disposed only when it had rows.
                        if (objDS != null)
                            objDS.Dispose();
                    }
                }

                ((IDisposable)odm).Dispose();
            }
            catch (Exception e)
            {
                // Errors are reported with this method's name. odm is disposed only on the success
                // path.
                Global.CtxRaiseError(e, "BusTierHelpers", "UpdateAncestors");
            }
        } // UpdateAncestors method
    } // BusTierHelpers class
} // namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
