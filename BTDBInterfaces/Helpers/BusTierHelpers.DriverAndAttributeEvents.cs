/*
 * Handles the database updates that follow when a dimension member, a driver or a numeric
 * attribute changes, and fills info structures from sentinels or from an XML property list. Every
 * query follows the same pattern. A Form…Stmt call starts it, WherePhrase and related calls add
 * conditions, and GenerateQuery turns it into text before RunSQL or a RunSQLReturn… call binds
 * named DBParameters. A generated string can be nested as a subquery before the next Form call
 * starts another statement. InvalidValue and InvalidString mark fields that were not given.
 * OnDriverUpdate fills those from the stored row, and OnAttributeUpdate returns early on them.
 * Exceptions are passed to Global.CtxRaiseError and do not leave these methods directly, except in
 * GetSQLAndPropValuesFromXML, which has no catch.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Globalization;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;
using ABCRESHUBLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
    internal partial class BusTierHelpers
    {
        #region Dim member/Driver handling.

        /// <summary>
        /// When a dimension member is being deleted, all the dimension views that this member is a part of,
        /// whereever this Member is the terminal member, as well as for all of its children, needs to be cleaned.
        /// To clean the Dim View items booted, for all the child termial members the immediate parent is made the
        /// terminal member
        /// </summary>
        /// <param name="modelID">Model Id</param>
        /// <param name="dimID">Dim Id</param>
        /// <param name="dimMemberID">Dim Member Id that is being deleted</param>
        public void OnDimMemberDelete(int modelID, int dimID, int dimMemberID)
        {
            string stSQL = "";
            _CABMDataSet DS = null;
            _CABMDataSet DS1 = null;
            DIDataAdapter DA = null;

            try
            {
                DS1 = null;
                //Create an array list to store the ids of the dim Member items that needs to be deleted from the database.
                ArrayList aCollectIDs2Delete = new ArrayList();
                // Stays 0 unless the count query below reads NoOfColumns as exactly 1. At 0, the
                // whole per-view clean-up is skipped and only the first query has run.
                int parentTermID = 0;
                //======================Get the parent id of the terminal member
                ETables[] tables = { ETables.CTables_DIMMEMBER };

                EProperty[] properties = { EProperty.CProp_ParentId };

                //1. Get the parent id for the terminal member
                QG.FormSelectStmt(tables, properties, modelID);
                //1.a Form where clause for deleted member
                QG.WherePhrase.AddCompareCondition(tables[0], EProperty.CProp_Id,
                    CompareOperator.OpEqual);
                // This statement is kept only as text. It is not run by itself; it is nested into
                // the next statement as the value that ParentId is compared with, so its Id
                // condition is bound by the Id parameter of the next run.
                stSQL = QG.GenerateQuery();

                // The same column list is reused for the per-view count of view items below.
                string[] columnNames = new string[] { "ParentId", "*" };
                QG.FormSelectStmt(tables, columnNames, modelID);
                //Create where and group by clause to form the base query
                QG.AddColumnAggregations("1=2");
                QG.AddColumnAliases("1=NoOfColumns");
                // Compares ParentId with the nested statement, selecting the deleted member's
                // siblings (rows sharing its parent) and grouping them by ParentId.
                QG.WherePhrase.AddCompareCondition(tables[0], "ParentId", stSQL, true, CompareOperator.OpEqual);
                QG.CreateGroupBy(tables[0], properties[0]);
                stSQL = QG.GenerateQuery();

                // Only one parameter is bound, the deleted member's Id, which feeds the nested
                // statement.
                DS = qE.RunSQLReturnDS(stSQL, true, new DBParameter("Id", DbType.Int32, dimMemberID));

                if (DS.Read())
                {
                    // The count is accepted as either int or decimal. Any other type, a value
                    // other than 1, or no row at all leaves parentTermID at 0.
                    object v = DS.GetCollect("NoOfColumns");
                    if (v.GetType() == typeof(int))
                    {
                        if ((int)v == 1)
                            parentTermID = (int)DS.GetCollect("ParentId");
                    }
                    else if (v.GetType() == typeof(decimal))
                    {
                        if ((decimal)v == (decimal)1)
                            parentTermID = (int)(decimal)DS.GetCollect("ParentId");
                    }
                }

                // Terminated before DS is reassigned to the view list, so the first result set is
                // released first.
                DS.Terminate();

                // GetTerminalDimViewsInOrder(modelID, dimID) supplies one row per dimension view,
                // and each view is processed independently, with its own load, commit and item
                // delete.
                if (parentTermID > 0)//It always will be atleast ROOT item.
                {

                    //======================Get the DIM VIEWS where this DIM MEMBER is a Terminal Member

                    DS = GetTerminalDimViewsInOrder(modelID, dimID);

                    while (DS.Read())
                    {
                        // Reset per view. bFoundChild decides whether this view's edited view
                        // items are written back.
                        int dimMemToBeReplaced = 0;
                        int parentId = 0;
                        int dimViewID = 0;
                        bool bFoundChild = false;

                        dimViewID = System.Convert.ToInt32(DS.GetCollect("DimViewId"),
                            NumberFormatInfo.InvariantInfo);
                        System.Convert.ToInt32(DS.GetCollect("ModuleId"),
                            NumberFormatInfo.InvariantInfo);

                        //======================Delete the DeletedMember entries from DIM MEMBER TABLE
                        //1. Form select query for that Dim View
                        string[] viewItemColumns = new string[] { "DimViewId", "ItemId", "ParentId",
							"TerminalDimMemberId" };

                        // From here on the same tables array addresses the view-item table, and it
                        // keeps that value for every later view.
                        tables[0] = ETables.CTables_DIMVIEWITEM;

                        QG.FormSelectStmt(tables, viewItemColumns, modelID);
                        // The terminal member bound below is parentTermID, the deleted member's
                        // parent, not dimMemberID itself.
                        QG.WherePhrase.AddCompareCondition(tables[0], "TerminalDimMemberId", CompareOperator.OpEqual);
                        QG.WherePhrase.AddCompareCondition(tables[0], "DimViewId", CompareOperator.OpEqual);

                        stSQL = QG.GenerateQuery();

                        // Loads an editable DataSet and fills DA by ref, so that
                        // CommitDSChangesToDB can later write row deletions and ParentId edits
                        // back through the same adapter.
                        DataSet dsDimViewItems = qE.RunSQLReturnDS_RW(stSQL, ref DA,
                            new DBParameter("TerminalDimMemberId", DbType.Int32, parentTermID),
                            new DBParameter("DimViewId", DbType.Int32, dimViewID));

                        // Second use of the "ParentId", "*" column list: counts view items per
                        // ParentId inside one view.
                        QG.FormSelectStmt(tables, columnNames, modelID);

                        QG.AddColumnAggregations("1=2");

                        QG.AddColumnAliases("1=NoOfChildren");

                        QG.WherePhrase.AddCompareCondition(tables[0], "DimViewId", CompareOperator.OpEqual);
                        // ParentId is bound to 0 below, so rows with ParentId 0 are left out of
                        // the grouping.
                        QG.WherePhrase.AddCompareCondition(tables[0], "ParentId", CompareOperator.OpNotEqual);
                        QG.CreateGroupBy(tables[0], EProperty.CProp_ParentId);
                        // Keeps only parents with exactly one child row in this view.
                        QG.HavingPhrase.AddCompareCondition(ETables.CTables_Undefined,
                            "Count(*)", 1, false, CompareOperator.OpEqual);

                        // Kept as text and used as the derived table named DIM in the outer
                        // select.
                        stSQL = QG.GenerateQuery();
                        ETables[] joinTables = new ETables[2] { ETables.CTables_ITEM, ETables.CTables_DIMVIEWITEM };
                        properties[0] = EProperty.CProp_Id;

                        // The outer select returns item Ids from the item table joined with the
                        // view-item table and the DIM subquery.
                        QG.FormSelectStmt(joinTables, properties, modelID);
                        QG.SetSelectColumnTableMap("0=0");
                        QG.AddFromClauseSubQuery(stSQL, "DIM");
                        // Joins a view item to DIM where its ItemId is one of the single-child
                        // parents found by the subquery.
                        QG.WherePhrase.AddCompareCondition(joinTables[1], EProperty.CProp_ItemId,
                            ETables.CTables_DIM, EProperty.CProp_ParentId, CompareOperator.OpEqual);
                        QG.WherePhrase.AddCompareCondition(joinTables[0], EProperty.CProp_Id,
                            joinTables[1], EProperty.CProp_ItemId, CompareOperator.OpEqual);

                        // Type is bound to the dimension-member item type, so only member items
                        // are returned.
                        QG.WherePhrase.AddCompareCondition(joinTables[0],
                            EProperty.CProp_Type, CompareOperator.OpEqual);
                        QG.WherePhrase.AddCompareCondition(joinTables[1],
                            EProperty.CProp_TerminalDimMemberId, CompareOperator.OpEqual);

                        stSQL = QG.GenerateQuery();


                        // Parameters are bound by name across both levels: DimViewId and ParentId
                        // feed the nested subquery, while Type and TerminalDimMemberId feed the
                        // outer conditions. The result is the Ids of this view's member items,
                        // with terminal member parentTermID, that have exactly one child.
                        DS1 = qE.RunSQLReturnDS(stSQL, true,
                            new DBParameter("DimViewId", DbType.Int32, dimViewID),
                            new DBParameter("ParentId", DbType.Int32, 0),
                            new DBParameter("Type", DbType.Int32, EItemType.CItemType_DimMember),
                            new DBParameter("TerminalDimMemberId", DbType.Int32, parentTermID)
                        );

                        while (DS1.Read())
                        {
                            dimMemToBeReplaced = Convert.ToInt32(DS1.GetCollect("Id"),
                                 NumberFormatInfo.InvariantInfo);
                            // Every returned Id is deleted from the item table later, whether or
                            // not a matching view-item row is found in the loaded set.
                            aCollectIDs2Delete.Add(dimMemToBeReplaced);

                            //Goto the child of the deleted Item i.e the member which has
                            //to be deleted and its parent has to be updated.
                            DataView tempView = new DataView(dsDimViewItems.Tables[0]);
                            tempView.RowFilter = "ItemId = " + dimMemToBeReplaced.ToString(
                                CultureInfo.InvariantCulture);

                            // When the item is not among the loaded rows, nothing is re-parented
                            // for it.
                            if (tempView.Count > 0)
                            {
                                DataRowView dr = tempView[0];
                                DataRow dr1 = dr.Row;
                                // The removed item's own parent is read before the row is deleted,
                                // because its child is attached to that parent next.
                                parentId = Convert.ToInt32(dr1["ParentId"],
                                    NumberFormatInfo.InvariantInfo);
                                // Delete only marks the row. Nothing reaches the database until
                                // CommitDSChangesToDB runs.
                                dr1.Delete(); //Delete the dimViewItem from the dimension.
                                tempView.Dispose();

                                tempView = new DataView(dsDimViewItems.Tables[0]);
                                // Finds the child of the removed item. Only the first match is
                                // re-parented.
                                tempView.RowFilter = "ParentId = " + dimMemToBeReplaced.ToString(
                                    CultureInfo.InvariantCulture);

                                if (tempView.Count > 0)
                                {
                                    dr = tempView[0];
                                    dr1 = dr.Row;
                                    // Example: rows (ItemId 20, ParentId 10) and (ItemId 30,
                                    // ParentId 20), where 20 has a single child. Row 20 is deleted
                                    // and row 30 gets ParentId 10, so 30 now hangs directly under
                                    // 10.
                                    dr1["ParentId"] = parentId;
                                    bFoundChild = true;
                                }
                            }

                            DS1.MoveNext();
                        }

                        // Changes are committed only when at least one child was re-parented. Row
                        // deletions without any re-parenting stay in the disposed DataSet.
                        if (bFoundChild)
                        {
                            qE.CommitDSChangesToDB(DA, dsDimViewItems);
                        }

                        dsDimViewItems.Dispose();

                        if (DS1 != null)
                            DS1.Terminate();

                        // Removes the collected member items of this view from the item table in
                        // one statement with an IN list.
                        if (aCollectIDs2Delete.Count > 0)
                        {
                            QG.FormDeleteStmt(joinTables[0], modelID);
                            //1a. Form where clause for  DimMember Id.
                            QG.WherePhrase.AddINCondition(0, "Id", (int[])aCollectIDs2Delete.ToArray(
                                typeof(int)));
                            stSQL = QG.GenerateQuery();
                            qE.RunSQL(stSQL, true);
                        }

                        // Cleared so that Ids collected for one view are not deleted again for the
                        // next view.
                        aCollectIDs2Delete.Clear();
                        DS.MoveNext();
                    }

                    DS.Terminate();
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "::OnDimMemberDelete()");
            }
        }

        /// <summary>
        /// Depending on the value of the 'changed' property in the Driver Info class object, this section
        /// will decide what other drivers are affected by this update/insert, and these other Drivers are 
        /// updates approprately. 
        /// Using the result of this method, subsequent code will call the adapter class to cascade the
        /// appropriate changes.
        /// For every driver which should be updated, if the attribute id is -2 then it has to be deleted
        /// (this is acheive in the prog. flow in above procedure).
        /// For all other drivers use the CDriver attribute Id to update the driver info
        /// </summary>
        /// <param name="oNewDriverInfo">DriverInfo 'updated' row.</param>
        public void OnDriverUpdate(ref ModelInfo oModelInfo, ref DriverInfo oNewDriverInfo,
            ref DriverInfo oExistDriverInfo, ref DriverSideEffects oDriverSEs)
        {
            try
            {
                // Only the updated driver is requested, so at most its one row is examined.
                ArrayList aDriverIds4Mod = new ArrayList();
                aDriverIds4Mod.Add(oNewDriverInfo.Id);


                DIDataAdapter daDriver;
                // daDriver is returned by GetDriverDefinitions so that the edited row can be
                // committed through it below.
                DataSet dsDBDrivers = GetDriverDefinitions(ref oModelInfo,
                    EItemType.CItemType_Driver, aDriverIds4Mod, -1, out daDriver);

                if (dsDBDrivers != null && dsDBDrivers.Tables[0].Rows.Count > 0)
                {
                    DataRow drDBDriver = dsDBDrivers.Tables[0].Rows[0];

                    // Guards against the returned first row being a different driver. Without a
                    // match, nothing is updated and PerformDriverChange is not called.
                    if (Convert.ToInt32(drDBDriver["Id"], NumberFormatInfo.InvariantInfo) == oNewDriverInfo.Id)
                    {
                        // Loads the stored state into oExistDriverInfo. FixedDQOverride and
                        // VariableDQOverride are not loaded on this path.
                        oExistDriverInfo.Id = Convert.ToInt32(drDBDriver["Id"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.ImplementationType = (EDriverType)
                            Convert.ToInt32(drDBDriver["ImplementationType"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.QuantityType = (EDriverQuantityType)
                            Convert.ToInt32(drDBDriver["QuantityType"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.UseFixedQuantities = Convert.ToInt16(drDBDriver["UseFixedQuantities"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.UseVariableQuantities = Convert.ToInt16(drDBDriver["UseVariableQuantities"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.UseWeightedQuantities = Convert.ToInt16(drDBDriver["UseWeightedQuantities"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.IdleFlowMethod = Convert.ToInt16(drDBDriver["IdleFlowMethod"],
                            NumberFormatInfo.InvariantInfo);
                        oExistDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(
                             drDBDriver["UserEnteredCostAllocation"], NumberFormatInfo.InvariantInfo);

                        // Fields the caller left as InvalidValue take the stored value. Example: a
                        // client sends only ImplementationType = value driver, with every other
                        // field InvalidValue. After this merge, the new and existing infos differ
                        // only in implementation type.
                        if (oNewDriverInfo.ImplementationType == (EDriverType)InvalidValue)
                            oNewDriverInfo.ImplementationType = (EDriverType)
                                Convert.ToInt32(drDBDriver["ImplementationType"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.QuantityType == (EDriverQuantityType)InvalidValue)
                            oNewDriverInfo.QuantityType = (EDriverQuantityType)
                                Convert.ToInt32(drDBDriver["QuantityType"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.UseFixedQuantities == InvalidValue)
                            oNewDriverInfo.UseFixedQuantities = Convert.ToInt16(drDBDriver["UseFixedQuantities"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.UseVariableQuantities == InvalidValue)
                            oNewDriverInfo.UseVariableQuantities = Convert.ToInt16(drDBDriver["UseVariableQuantities"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.UseWeightedQuantities == InvalidValue)
                            oNewDriverInfo.UseWeightedQuantities = Convert.ToInt16(drDBDriver["UseWeightedQuantities"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.IdleFlowMethod == InvalidValue)
                            oNewDriverInfo.IdleFlowMethod = Convert.ToInt16(drDBDriver["IdleFlowMethod"],
                                NumberFormatInfo.InvariantInfo);
                        if (oNewDriverInfo.UserEnteredCostAllocation == InvalidValue)
                            oNewDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(
                                drDBDriver["UserEnteredCostAllocation"], NumberFormatInfo.InvariantInfo);

                        //Determine driver side-effects
                        AreThereAnyDriverSideEffects(ref oNewDriverInfo, ref oExistDriverInfo, ref oDriverSEs);

                        // AreThereAnyDriverSideEffects has filled oDriverSEs from the merged new
                        // info and the stored one. The driver row is edited and committed only
                        // when ImplTypeChange is set; otherwise only PerformDriverChange runs.
                        if (oDriverSEs.ImplTypeChange)
                        {
                            //Collect UseFixedQuantities updates to commit later...
                            if (oDriverSEs.UFixQtyChange)
                                drDBDriver["UseFixedQuantities"] = (short)oNewDriverInfo.UseFixedQuantities;

                            //The client can send UseVarQuantity to be set
                            if (oNewDriverInfo.ImplementationType == EDriverType.CDriverType_ValueDriver
                                || oNewDriverInfo.ImplementationType == EDriverType.CDriverType_CombinationDriver
                                || oNewDriverInfo.ImplementationType ==
                                                    EDriverType.CDriverType_MultiValuedDriver)
                            {
                                //Collect UseVarQuantity updates to commit later...
                                if (oDriverSEs.UVarQtyChange)
                                    drDBDriver["UseVariableQuantities"] = ((short)oNewDriverInfo.UseVariableQuantities);
                            }

                            //The client can send UseWtdQuantity to be set
                            if (oNewDriverInfo.ImplementationType ==
                                EDriverType.CDriverType_CombinationDriver
                                || oNewDriverInfo.ImplementationType ==
                                EDriverType.CDriverType_SchemeDriver)
                            {
                                //Collect UseWeightedQuantities updates to commit later...
                                if (oDriverSEs.UWtQtyChange)
                                    drDBDriver["UseWeightedQuantities"] = ((short)oNewDriverInfo.UseWeightedQuantities);
                            }

                            //Change bool flags as needed based on changed driverInfo row
                            if (oNewDriverInfo.ImplementationType == EDriverType.CDriverType_Driver
                                || oNewDriverInfo.ImplementationType == EDriverType.CDriverType_Expression)
                            {
                                // Plain and expression drivers force both variable and weighted
                                // flags to 0. The row already holds the stored values, so a column
                                // is written only when its old value differs from the forced one.
                                if ((short)oExistDriverInfo.UseVariableQuantities == 1)
                                    drDBDriver["UseVariableQuantities"] = ((short)0);

                                if ((short)oExistDriverInfo.UseWeightedQuantities == 1)
                                    drDBDriver["UseWeightedQuantities"] = ((short)0);

                                //We assume that the client is acting reasonably..hence, the above is
                                //fine. But we need to ensure overall consistency with our Info struct
                                //so we satisfy any other code paths that are not preceded by the client
                                oNewDriverInfo.UseVariableQuantities = 0;
                                // These type-forced values are applied after the client-sent ones
                                // above, so they win when the two disagree.
                                oNewDriverInfo.UseWeightedQuantities = 0;
                            }
                            else if (oNewDriverInfo.ImplementationType == EDriverType.CDriverType_ValueDriver)
                            {
                                // Value drivers keep a client-sent variable flag but always have
                                // the weighted flag at 0.
                                if ((short)oExistDriverInfo.UseWeightedQuantities == 1)
                                    drDBDriver["UseWeightedQuantities"] = ((short)0);

                                oNewDriverInfo.UseWeightedQuantities = 0;
                            }
                            else if (oNewDriverInfo.ImplementationType == EDriverType.CDriverType_SchemeDriver)
                            {
                                // Scheme drivers take both variable and weighted flags from the
                                // client when the matching side-effect flag is set.
                                if (oDriverSEs.UVarQtyChange)
                                    drDBDriver["UseVariableQuantities"] = ((short)oNewDriverInfo.UseVariableQuantities);
                            }
                            else if (oNewDriverInfo.ImplementationType == EDriverType.CDriverType_MultiValuedDriver)
                            {
                                // Multi-valued drivers always end with weighted quantities at 1.
                                if ((short)oExistDriverInfo.UseWeightedQuantities == 0)
                                    drDBDriver["UseWeightedQuantities"] = ((short)1);
                                oNewDriverInfo.UseWeightedQuantities = 1;
                            }
                            else if (oNewDriverInfo.ImplementationType ==
                                EDriverType.CDriverType_StatisticalDriver)
                            {
                                // Statistical drivers always end with variable at 1 and weighted
                                // at 0, whatever the client sent.
                                if ((short)oExistDriverInfo.UseVariableQuantities == 0)
                                    drDBDriver["UseVariableQuantities"] = ((short)1);

                                //Strictly-speaking, weighted quantities are only allowed to be set on 
                                //a combination driver. However, previous UI code permitted, perhaps
                                //erroneously, the user to set UseWtdQuantity even for driver types
                                //that do not support the feature. Subsequently, this parameter 
                                //was unconditionally sent to the bus tier for updated drivers i.e. 
                                //when changing driver types. The bus tier dutifully used the value
                                //provided by blindly placing it in both the model and the potential
                                //attribute repository to then render the driver in a logically 
                                //inconsistent state. Moreover, without an ImportStats data event issued from
                                //the UI, subsequent client workflow was rendered logically inconsistent as
                                //well without any associated error/help message. This could result in
                                //spurious errors, hangs or crashes from the solver. Negative effects
                                //were further propagate by the significant query reuse made by this
                                //procedure.

                                if ((short)oExistDriverInfo.UseWeightedQuantities == 1)
                                    drDBDriver["UseWeightedQuantities"] = ((short)0);

                                oNewDriverInfo.UseVariableQuantities = 1;
                                oNewDriverInfo.UseWeightedQuantities = 0;
                            }

                            //Check and Reset driver formula if a Combination driver is being updated
                            if (oNewDriverInfo.ImplementationType != EDriverType.CDriverType_CombinationDriver)
                            {
                                // Leaving the combination type clears the stored Formula; changes
                                // between other types leave it as it is.
                                if (oExistDriverInfo.ImplementationType ==
                                    EDriverType.CDriverType_CombinationDriver)
                                {
                                    drDBDriver["Formula"] = System.DBNull.Value;
                                }
                            }

                            //Update the Driver entry of this Driver Id now....
                            qE.CommitDSChangesToDB(daDriver, dsDBDrivers);
                        }

                        // Runs for every matching driver, changed type or not, with the merged new
                        // info, the side effects, the Update verb and module -1.
                        PerformDriverChange(ref oModelInfo, ref oNewDriverInfo, ref oExistDriverInfo,
                            ref oDriverSEs, EVerbType.CVerbType_Update,
                            EItemType.CItemType_Driver, -1);
                    }
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "OnDriverUpdate");
            }
        }

        /// <summary>
        /// Delete the Driver and update Module's Defualt driver if the deleted driver was the Module's
        /// Default driver
        /// </summary>
        /// <param name="oModelInfo">ModelInfo structure properly initialized.</param>
        /// <param name="oExistDriverInfo">DriverInfo structure of the driver to be deleted, properly initialized.</param>
        public void OnDriverDelete(ref ModelInfo oModelInfo, ref DriverInfo oExistDriverInfo)
        {
            // Set per module in the loop. A module whose default driver row cannot be loaded is
            // added to the list whose items lose the deleted driver.
            bool bDelDriver = false;

            // A single new-info structure is reused for every module; each module with a loaded
            // row overwrites all the fields read below.
            DriverInfo oNewDriverInfo = new DriverInfo(true);
            DriverSideEffects oDriverSEs;
            Hashtable vDriverIds = new Hashtable();
            ArrayList ArrNoDriverModuleIds = new ArrayList();
            ArrayList ArrDriverIds = new ArrayList();
            DataSet dsDBDrivers = null;
            DataView dvDBDriver = null;

            try
            {
                InitDriverInfo(ref oNewDriverInfo);

                // GetDefaultDriversFromModelOptions returns true whenever it returns at all, so
                // the checks on ArrDriverIds below decide whether any driver rows are fetched.
                if (GetDefaultDriversFromModelOptions(ref oModelInfo, ref vDriverIds,
                    ref ArrNoDriverModuleIds, ref ArrDriverIds, oExistDriverInfo.Id))
                {
                    // Non-empty only when at least one module has a positive default driver id in
                    // the model options.
                    if (ArrDriverIds != null && ArrDriverIds.Count > 0)
                    {
                        // The deleted driver is added so that one fetch returns both its row and
                        // the module default drivers. The list then mixes id strings from the
                        // options with this int.
                        ArrDriverIds.Add(oExistDriverInfo.Id);
                        DIDataAdapter daDriver;
                        dsDBDrivers = GetDriverDefinitions(ref oModelInfo,
                            EItemType.CItemType_Driver,
                            ArrDriverIds, -1, out daDriver);

                        if (dsDBDrivers != null && dsDBDrivers.Tables[0].Rows.Count > 0)
                        {
                            dvDBDriver = new DataView();
                            dvDBDriver.Table = dsDBDrivers.Tables[0];
                            // The view first isolates the deleted driver to load oExistDriverInfo,
                            // and later is refiltered per module default.
                            dvDBDriver.RowFilter = "Id = " + oExistDriverInfo.Id;
                            if (dvDBDriver.Count > 0)
                            {
                                DataRow drDBDriver = dvDBDriver[0].Row;
                                oExistDriverInfo.ImplementationType = (EDriverType)
                                    Convert.ToInt32(drDBDriver["ImplementationType"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.QuantityType = (EDriverQuantityType)
                                    Convert.ToInt32(drDBDriver["QuantityType"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.UseFixedQuantities = Convert.ToInt16(
                                    drDBDriver["UseFixedQuantities"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.UseVariableQuantities = Convert.ToInt16(
                                    drDBDriver["UseVariableQuantities"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.UseWeightedQuantities = Convert.ToInt16(
                                    drDBDriver["UseWeightedQuantities"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.FixedDQOverride = Convert.ToInt16(
                                    drDBDriver["FixedDQOverride"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.VariableDQOverride = Convert.ToInt16(
                                    drDBDriver["VariableDQOverride"],
                                    NumberFormatInfo.InvariantInfo);
                                oExistDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(
                                     drDBDriver["UserEnteredCostAllocation"],
                                     NumberFormatInfo.InvariantInfo);
                                dvDBDriver.RowStateFilter = DataViewRowState.OriginalRows;
                            }

                            // Looks up Hashtable keys 0 to Count-1, so only modules whose ids fall
                            // in that range are visited.
                            for (int i = 0; i < vDriverIds.Count; ++i)
                            {
                                bDelDriver = false;

                                //Check whether the driver in the Module Setting belonging to the drive
                                //being deleted or not
                                if (String.Compare(
                                    (string)vDriverIds[i], EDriverType.CDriverType_Undefined.ToString(
                                    CultureInfo.InvariantCulture), true) != 0)
                                {
                                    dvDBDriver.RowFilter = "Id = " + vDriverIds[i];

                                    // The module index is carried in oModelInfo as well as passed
                                    // as the last argument of PerformDriverChange.
                                    oModelInfo.ModuleId = i;
                                    double dDriverId;
                                    // Parsed through double; on failure dDriverId stays 0, which
                                    // becomes Id 0.
                                    double.TryParse((string)vDriverIds[i], NumberStyles.Integer,
                                        NumberFormatInfo.InvariantInfo, out dDriverId);
                                    oNewDriverInfo.Id = (int)dDriverId;

                                    if (dvDBDriver.Count > 0)
                                    {
                                        DataRow drDBDriver = dvDBDriver[0].Row;
                                        // A fresh side-effect structure per module, so flags from
                                        // one module cannot carry over to the next.
                                        oDriverSEs = new DriverSideEffects(true);

                                        oNewDriverInfo.ImplementationType = (EDriverType)
                                            Convert.ToInt32(drDBDriver["ImplementationType"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.QuantityType = (EDriverQuantityType)
                                            Convert.ToInt32(drDBDriver["QuantityType"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.UseFixedQuantities = Convert.ToInt16(
                                            drDBDriver["UseFixedQuantities"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.UseVariableQuantities = Convert.ToInt16(
                                            drDBDriver["UseVariableQuantities"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.UseWeightedQuantities = Convert.ToInt16(
                                            drDBDriver["UseWeightedQuantities"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.FixedDQOverride = Convert.ToInt16(
                                            drDBDriver["FixedDQOverride"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.VariableDQOverride = Convert.ToInt16(
                                            drDBDriver["VariableDQOverride"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.UserEnteredCostAllocation = Convert.ToInt16(
                                            drDBDriver["UserEnteredCostAllocation"],
                                            NumberFormatInfo.InvariantInfo);
                                        oNewDriverInfo.IdleFlowMethod = Convert.ToInt16(
                                            drDBDriver["IdleFlowMethod"],
                                            NumberFormatInfo.InvariantInfo);
                                        dvDBDriver.RowStateFilter = DataViewRowState.OriginalRows;

                                        // Compares the module's default driver, as the new info,
                                        // with the deleted driver, as the existing info.
                                        AreThereAnyDriverSideEffects(ref oNewDriverInfo,
                                            ref oExistDriverInfo, ref oDriverSEs);

                                        // Uses the Delete verb and the module index, unlike
                                        // OnDriverUpdate, which passes -1.
                                        PerformDriverChange(ref oModelInfo, ref oNewDriverInfo,
                                            ref oExistDriverInfo, ref oDriverSEs,
                                            EVerbType.CVerbType_Delete,
                                            EItemType.CItemType_Driver, i);
                                    }
                                    else
                                    {
                                        // The module's default driver row was not among the
                                        // fetched rows, so its items get no driver instead.
                                        bDelDriver = true;
                                    }
                                }

                                if (bDelDriver)
                                {
                                    if (ArrNoDriverModuleIds == null) ArrNoDriverModuleIds = new ArrayList();
                                    ArrNoDriverModuleIds.Add(i);
                                }
                            } //For closed
                        }
                        else
                        {
                            // No driver rows came back, so the final update is skipped entirely.
                            ArrNoDriverModuleIds = null;
                        }
                    }
                }

                //Remove driver defaults from the modules who had no defaults but had the
                //deleted driver as the default in the model options setting
                if (ArrNoDriverModuleIds != null && ArrNoDriverModuleIds.Count > 0)
                {
                    ETables[] tables = { ETables.CTables_ITEM };
                    EProperty[] properties = { EProperty.CProp_DriverId };

                    // Example: module 0 has default 5, module 1 has default 7, and driver 7 is
                    // deleted. Module 0 goes through PerformDriverChange with driver 5. Module 1
                    // was listed as having no default, so its items with DriverId 7 are set to
                    // null here.
                    QG.FormUpdateStmt(tables[0], properties, oModelInfo.ModelId);
                    QG.WherePhrase.AddCompareCondition(0,
                        EProperty.CProp_DriverId, oExistDriverInfo.Id, false, CompareOperator.OpEqual);
                    QG.WherePhrase.AddINCondition(0,
                        EProperty.CProp_ModuleId, (int[])ArrNoDriverModuleIds.ToArray(typeof(int)));
                    string stSQL = QG.GenerateQuery();
                    // DBNull is bound as the new DriverId, which writes NULL.
                    qE.RunSQL(stSQL, true, new DBParameter("DriverId", DbType.Int32, System.DBNull.Value));
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "OnDriverDelete");
            }
        }

        /// <summary>
        /// Reads the Module elements of the model's Options XML and fills three outputs: module id
        /// to default driver id text (or the Undefined text), the positive default driver ids, and
        /// the modules that have no usable default.
        /// </summary>
        private bool GetDefaultDriversFromModelOptions(ref ModelInfo oModelInfo,
            ref Hashtable vDriverIds, ref ArrayList ArrNoDriverModuleIds,
            ref ArrayList ArrDriverIds, int nExistDriverId)
        {
            bool bRet = true;

            try
            {
                string modelOptions = "";
                string[] columns = new string[] { "Options" };
                ETables[] tablesA = new ETables[] { ETables.CTables_MODELOPTION };

                // The model id is passed as -1 here; the model is selected by the Id condition on
                // the model-option table instead.
                QG.FormSelectStmt(tablesA, columns, -1);
                QG.WherePhrase.AddCompareCondition(tablesA[0], EProperty.CProp_Id, CompareOperator.OpEqual);
                string stSQL = QG.GenerateQuery();

                _CABMDataSet DSD = qE.RunSQLReturnDS(stSQL, false,
                    new DBParameter("Id", DbType.Int32, oModelInfo.ModelId));

                // Only the first row is read, and a NULL Options value leaves modelOptions empty.
                if (DSD != null && DSD.RecordCount > 0)
                {
                    DSD.Read();
                    if (DSD.GetCollect("Options") != DBNull.Value)
                        modelOptions = ((string)DSD.GetCollect("Options"));
                }
                if (DSD != null)
                    DSD.Terminate();

                // Empty or missing options fill nothing, so the caller fetches no drivers and
                // updates no items.
                if (modelOptions.Length > 0)
                {
                    XmlDocument root = new XmlDocument();
                    // With no resolver, LoadXml resolves no external DTDs or entities referenced
                    // by the stored text.
                    root.XmlResolver = null;
                    root.LoadXml(modelOptions);

                    XmlNodeList nodeCollection = root.SelectNodes("ModelOptions/Modules/Module");
                    if (nodeCollection.Count > 0)
                    {
                        XmlNode node;
                        string moduleIdText;
                        int ix;
                        int ModuleId = 0;
                        for (ix = 0; ix < nodeCollection.Count; ++ix)
                        {
                            bool addModuleId = false;
                            node = nodeCollection.Item(ix);
                            moduleIdText = node.Attributes.GetNamedItem("Id").InnerText;
                            // A missing Id or DefDriverId attribute makes GetNamedItem return
                            // null, and reading InnerText then throws, which ends in the outer
                            // catch.
                            ModuleId = int.Parse(moduleIdText, NumberFormatInfo.InvariantInfo);

                            // Hashtable.Add throws on a second Module with the same Id, which also
                            // ends in the outer catch.
                            vDriverIds.Add(ModuleId,
                                node.Attributes.GetNamedItem("DefDriverId").InnerText);
                            string tempDriverId = (string)vDriverIds[ModuleId];

                            int nDefDriverId = 0;
                            try
                            {
                                // An unparsable default leaves nDefDriverId at 0, which is treated
                                // like having no default.
                                nDefDriverId = int.Parse(tempDriverId, NumberFormatInfo.InvariantInfo);
                            }
                            catch (Exception) { }
                            // Only positive defaults are fetched later. A module keeps its default
                            // only when it differs from the driver being deleted.
                            if (nDefDriverId > 0)
                            {
                                ArrDriverIds.Add(vDriverIds[ModuleId]);
                                if (nExistDriverId != nDefDriverId)
                                {
                                    addModuleId = true;
                                }
                            }

                            // Example: deleting driver 7 with DefDriverId 7 for module 1 marks
                            // module 1 Undefined and lists it, so its items later lose driver 7.
                            if (!addModuleId)
                            {
                                vDriverIds[ModuleId] = EDriverType.CDriverType_Undefined.ToString(
                                    CultureInfo.InvariantCulture);
                                ArrNoDriverModuleIds.Add(ModuleId);
                            }
                        }
                    }
                    else//Add all the modules to the array list. //It is important that the array
                    // list is not initialized before.
                    {
                        // With options present but no Module elements, modules 0 to 3 are all
                        // listed as having no default.
                        for (int i = 0; i < 4; ++i)
                            ArrNoDriverModuleIds.Add(i);
                    }
                }
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "GetDefaultDriversFromModelOptions");
            }

            return bRet;
        }

        #endregion Dim member/Driver handling.

        #region Attribute handling

        /// <summary>
        /// Whether the value of an association with a calculated numeric attribute comes from the attribute's
        /// formula: its periodic row (M<id>_NumericAttribute) in the association's period/scenario has one.
        /// </summary>
        public bool IsAttributeCalculated(ref ModelInfo oModelInfo, ref AttributeAssociationInfo oInfo)
        {
            bool bCalculated = false;
            try
            {
                // Reads the Formula column of the numeric attribute row for the attribute, period
                // and scenario given in oInfo.
                QG.FormSelectStmt(new ETables[] { ETables.eNumericAttribute },
                    new EProperty[] { EProperty.NumericAttribProp_Formula }, oModelInfo.ModelId);
                QG.WherePhrase.AddCompareCondition(ETables.eNumericAttribute, EProperty.PointEntityProp_ID, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(ETables.eNumericAttribute, EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(ETables.eNumericAttribute, EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);

                object oFormula = qE.RunSQLReturnObject(QG.GenerateQuery(), true,
                    new DBParameter("Id", DbType.Int32, oInfo.AttrID),
                    new DBParameter("PeriodId", DbType.Int32, oInfo.PeriodId),
                    new DBParameter("ScenarioId", DbType.Int32, oInfo.ScenarioId));
                // Convert.ToString turns DBNull into an empty string, so NULL, empty or
                // whitespace-only formulas count as not calculated. After an error the method
                // returns false.
                bCalculated = (oFormula != null) && (Convert.ToString(oFormula, CultureInfo.InvariantCulture).Trim().Length > 0);
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "::IsAttributeCalculated()");
            }

            return bCalculated;
        }

        /// <summary>
        /// Sets the calculation status of the model's period/scenario (PeriodScenario.CalcStatus).
        /// </summary>
        public void SetCalcStatus(ref ModelInfo oModelInfo, ECalculateStatus status)
        {
            try
            {
                // No model id is passed here; the model is chosen by the ModelId condition below.
                QG.FormUpdateStmt(ETables.ePeriodScenarios, new string[] { "CalcStatus" });
                QG.WherePhrase.AddCompareCondition(ETables.ePeriodScenarios, EProperty.MODEL_ID, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(ETables.ePeriodScenarios, EProperty.PERIODID, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(ETables.ePeriodScenarios, EProperty.SCENARIOID, CompareOperator.Equal);

                // Example: status NEEDSUPDATE with model 3, period 2 and scenario 1 writes the
                // NEEDSUPDATE value as CalcStatus for that one period/scenario row of model 3.
                qE.RunSQL(QG.GenerateQuery(), true,
                    new DBParameter("CalcStatus", DbType.Int32, (int)status),
                    new DBParameter("ModelId", DbType.Int32, oModelInfo.ModelId),
                    new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                    new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "::SetCalcStatus()");
            }
        }

        /// <summary>
        /// A periodic numeric attribute gets a new default value or formula (InvalidString: unchanged) in the
        /// model's period/scenario: its calculated values there become E_MODEL_CALC_REQUIRED and the
        /// period/scenario needs to be calculated again.
        /// </summary>
        public void OnAttributeUpdate(ref ModelInfo oModelInfo, ref AttributeInfo oInfo)
        {
            // Both fields still hold InvalidString, the state set by InitAttributeInfo, so nothing
            // changed and no values are reset.
            if ((oInfo.DefValue == InvalidString) && (oInfo.Formula == InvalidString))
                return;

            try
            {
                // Resets NumericValue of the attribute's associations, limited to the calculated
                // numeric type and to the model's period and scenario.
                QG.FormUpdateStmt(ETables.eAttributeAssociation,
                    new EProperty[] { EProperty.AttributeAssociationProp_NumericValue }, oModelInfo.ModelId);
                QG.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_AttributeId, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(default(ETables), "AttributeType", CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);

                qE.RunSQL(QG.GenerateQuery(), true,
                    new DBParameter("NumericValue", DbType.Double, E_MODEL_CALC_REQUIRED),
                    new DBParameter("AttributeId", DbType.Int32, oInfo.ID),
                    new DBParameter("AttributeType", DbType.Int32, (int)ENAttribType.ENAttrib_Value_Numeric_Calculated),
                    new DBParameter("PeriodId", DbType.Int32, oModelInfo.PeriodId),
                    new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId));

                // Runs only after the reset has succeeded; if the update throws, the status is
                // left as it was.
                SetCalcStatus(ref oModelInfo, ECalculateStatus.ECALCSTATUS_NEEDSUPDATE);
            }
            catch (Exception e)
            {
                Global.CtxRaiseError(e, "BusTierHelpers", "::OnAttributeUpdate()");
            }
        }

        #endregion Attribute handling

        #region Init Structures

        public void InitAttributeInfo(ref AttributeInfo attrInfo)
        {
            // Every id becomes InvalidValue and every text InvalidString, so a caller sets only
            // the fields it changes and OnAttributeUpdate can tell the rest were not given.
            attrInfo.ID = attrInfo.ParentID = attrInfo.PeriodID = attrInfo.ScenarioID = InvalidValue;
            attrInfo.Name = attrInfo.Reference = InvalidString;
            attrInfo.DefValue = attrInfo.Formula = InvalidString;
        }

        public void InitAttributeAssociationInfo(ref AttributeAssociationInfo attrInfo)
        {
            // The same sentinel for every field, including Value.
            attrInfo.AttrID = InvalidValue;
            attrInfo.AttrType = InvalidValue;
            attrInfo.ItemID = InvalidValue;
            attrInfo.ItemType = InvalidValue;
            attrInfo.PeriodId = InvalidValue;
            attrInfo.ScenarioId = InvalidValue;
            attrInfo.Value = InvalidValue;
        }

        #endregion Init Structures
        #region XML property lists

        /// <summary>
        /// Reads an XML property list (<Prop PropId="..." Value="..."/> elements, AbcXmlTags) and returns
        /// the property ids with their values (numbers as double, other values as string) and, for the
        /// properties that have a column in the property column map, the column names with their values
        /// (typed by the column's data type; an empty value is DBNull).
        /// </summary>
        public void GetSQLAndPropValuesFromXML(string xmlProps, int modelID, out ArrayList propIds,
            out ArrayList propValues, out ArrayList colNames, out ArrayList colValues)
        {
            // All four lists are created before parsing, so a caller gets non-null lists even if
            // parsing throws partway.
            propIds = new ArrayList();
            propValues = new ArrayList();
            colNames = new ArrayList();
            colValues = new ArrayList();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities in the property XML are not loaded.
            doc.XmlResolver = null;
            doc.LoadXml(xmlProps);
            db_IOros.cPropertyDefinition propDef = new db_IOros.cPropertyDefinition();
            foreach (XmlElement prop in doc.GetElementsByTagName(AbcXmlTags.ABCXML_PROPERTY_TAG))
            {
                // A missing or non-integer PropId throws here; this method has no catch, so the
                // exception reaches the caller.
                int propId = int.Parse(prop.GetAttribute(AbcXmlTags.ABCXML_PROPERTY_ID_ATTR), NumberFormatInfo.InvariantInfo);
                // GetAttribute returns an empty string for a missing Value attribute.
                string value = prop.GetAttribute(AbcXmlTags.ABCXML_VALUE_ATTR);
                double number;
                // Example: "12.5" gives 12.5, while "" or "abc" fail the parse and leave number at
                // 0.
                bool isNumber = double.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out number);
                propIds.Add(propId);
                // propIds and propValues stay parallel, one entry per element. colNames and
                // colValues are parallel only among themselves, so their indexes need not match
                // the first pair.
                propValues.Add(isNumber ? (object)number : value);

                int dataType = 0;
                // An empty column name means the property has no column in the map, so it gets no
                // column entry.
                string column = propDef.GetPropertyColumnNameAndType(modelID, propId, ref dataType);
                if (column.Length == 0)
                    continue;
                colNames.Add(column);
                // An empty value maps to DBNull. For a numeric column, any value that failed to
                // parse goes in as 0, while other types keep the raw text.
                if (value.Length == 0)
                    colValues.Add(DBNull.Value);
                else if (dataType == (int)EPropertyDataType.epNumeric)
                    colValues.Add(number);
                else
                    colValues.Add(value);
            }
            // Disposed after the loop; an exception inside the loop skips this call.
            propDef.Dispose();
        }

        #endregion XML property lists
    }
}
