/*
 * Creates, deletes, resets, reads and updates models as a COM+ serviced component. Admin rows go
 * through the AD_Model_Add and AD_Model_Delete stored procedures on the shared QueryExecutor
 * singleton. The structures inside the model database are built, dropped and extended by a
 * short-lived cDDLQueries helper. Ad hoc SQL is built on the one queryGen instance in a fixed
 * order: a Form*Stmt call, then any WherePhrase conditions, then GenerateQuery. DBParameters are
 * passed in the same order as the fields and conditions. Every public method votes SetComplete on
 * success, or SetAbort followed by Global.CtxRaiseError on any exception.
 */
using System;
using System.Text;
using System.EnterpriseServices;
using System.Runtime.InteropServices;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Models;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTInterfaces.DDLInterfaces;
using garretra.abcm.Datatier.QG;

using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_Models
{
    /// <summary>
    /// Under just-in-time activation the object is deactivated once a method votes through
    /// ContextUtil. Because CanBePooled returns true, an instance may go back to the pool and be
    /// reused, so the fields set in the constructor live across many calls. Synchronization
    /// Required makes COM+ serialize calls into an instance, which lets the methods share queryGen.
    /// With Transaction Supported the component joins the caller's transaction if there is one.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [JustInTimeActivation(true)]
    [MustRunInClientContext(false)]
    [EventTrackingEnabled(true)]
    [ProgId("garretra.abcm.Datatier.Models")]
    [Guid("EA241902-59AF-4b90-8DB5-57B2973843DD")]
     [Transaction(TransactionOption.Supported),
    Synchronization(SynchronizationOption.Required),
    ComponentAccessControl(true),
    Description("Model Manager.")]
    public class cModels : ServicedComponent, IModels
    {
        #region Attributes

        /// <summary>
        /// Passed to Global.CtxRaiseError with the method name, so each raised error carries this
        /// module's tag.
        /// </summary>
        private const string MODULE_NAME = "db_Models";
        /// <summary>
        /// A single query builder shared by every method of the instance; each method rebuilds its
        /// statement from scratch before generating SQL.
        /// </summary>
        private QueryGen queryGen = null;
        private QueryExecutor queryExecutor = null;
        /// <summary>
        /// Supplies the localized names of the four default drivers inserted by the Add*Driver
        /// methods.
        /// </summary>
        private ABCRESHUBLib.AbcStringAccessor oRes = new ABCRESHUBLib.AbcStringAccessorClass();

        #endregion //Attributes

        #region Constructors & Destructors
        
        /// <summary>
        /// Runs once per physical instance. With pooling, the same queryGen and executor reference
        /// serve every later activation.
        /// </summary>
        public cModels()
        {
            queryGen = new QueryGen();
            // A process-wide singleton, so every component instance talks to the same executor and
            // database settings.
            queryExecutor = QueryExecutor.Instance;
        }
       
        protected override void Construct(string constructionString)
        {
        }

        protected override void Activate()
        {
        }

        protected override void Deactivate()
        {
        }

        /// <summary>
        /// Returning true lets COM+ keep the deactivated object in its pool instead of destroying
        /// it.
        /// </summary>
        protected override bool CanBePooled()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion //Constructors & Destructors

        #region IModels Members

        /// <summary>
        /// Builds a complete new financial model in three steps. It inserts the admin row and reads
        /// the new id from the ModelId output parameter, then creates the model's structures in the
        /// model database, then inserts the four default drivers. The admin row must come first
        /// because both later steps need its id. A null name or description throws on .Length
        /// inside the try, so the call aborts instead of inserting. modelId stays -1 if the stored
        /// procedure fails before returning it.
        /// </summary>
        public int AddModel(string modelName, string description, Int16 dataBaseID)
        {
            int modelId = -1;
            DDLQueries.cDDLQueries IDDLLogic = null;
            try
            {
                modelId = queryExecutor.RunSPReturnInteger("AD_Model_Add", // name of the SP
                    false,  // the query executor should not do the begin transaction, since we do that here
                    new DBParameter("ModelName", System.Data.DbType.String, modelName.Length, modelName),
                    new DBParameter("ModelType", System.Data.DbType.Int32, 1), // this is always a financial model, so type 1
                    new DBParameter("ModelDesc", System.Data.DbType.String, description.Length, description),
                    new DBParameter("DatabaseId", System.Data.DbType.Int16, dataBaseID),
                    new DBParameter("ModelId", System.Data.DbType.Int32, null, System.Data.ParameterDirection.Output));

                // The helper is created only after the id exists and is disposed right after use,
                // so AddDefaultDrivers runs with no helper alive.
                IDDLLogic = new DDLQueries.cDDLQueries();
                IDDLLogic.CreateModelInModelDatabase(modelId); //this will toggle MDBTransactionCounter which in turn will do the begin transaction on the model database
                IDDLLogic.Dispose();
                
                // Inserts into the drivers table of the model just created, so it has to follow
                // CreateModelInModelDatabase.
                AddDefaultDrivers(modelId);
                
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                // Cleanup runs only for an Access database and only once the admin row has
                // produced a positive id. In every other case the abort alone handles the
                // rollback.
                if (QueryExecutor.Instance.DBType == EDbType.Access && modelId > 0)
                {
                    Exception originalEx = ex;
                    // The drop is best effort: any error from it is swallowed, and the error
                    // passed to CtxRaiseError below is the one that made the add fail.
                    try
                    {
                        // Null when the failure happened before the DDL helper was constructed, so
                        // a fresh helper is made just for the drop.
                        if (IDDLLogic == null)
                        {
                            IDDLLogic = new DDLQueries.cDDLQueries();
                        }
                        IDDLLogic.DropDDLs(modelId);
                        IDDLLogic.Dispose();
                    }
                    catch { 
                        // we don't care how the drop turned out
                    }
                    ex = originalEx;
                }
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::AddModel()");
            }

            return modelId;
        }

        /// <summary>
        /// Adds a model in the Admin tables.
        /// </summary>
        /// <param name="modelType">Type of the model, 2 is processmodel, 1 is financial</param>
        /// <version>3.0.0</version> 
        /// <date>3/17/1999</date> 
        public int AddModelInAdmin(Int16 modelType, string modelName, string description, Int16 dataBaseID)
        {
            int modelId = -1;

            try
            {
                modelId = queryExecutor.RunSPReturnInteger("AD_Model_Add", // name of the SP
                    false,  // the query executor should not do the begin transaction, since we do that here
                    new DBParameter("ModelName", System.Data.DbType.String, modelName.Length, modelName),
                    new DBParameter("ModelType", System.Data.DbType.Int16, modelType),
                    new DBParameter("ModelDesc", System.Data.DbType.String, description.Length, description),
                    new DBParameter("DatabaseId", System.Data.DbType.Int16, dataBaseID),
                    new DBParameter("ModelId", System.Data.DbType.Int32, null, System.Data.ParameterDirection.Output));
                
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::AddModelInAdmin()");
            }

            return modelId;
        }

        /// <summary>
        /// Drops the model's structures in the model database first, then deletes its admin row. If
        /// the drop throws, the admin delete never runs and the transaction is voted to abort. The
        /// method returns 0 whenever CtxRaiseError lets control come back.
        /// </summary>
        public int DeleteModel(int modelID)
        {            
            try
            {
                DDLQueries.cDDLQueries IDDLLogic = new DDLQueries.cDDLQueries();
                IDDLLogic.DropDDLs(modelID);
                IDDLLogic.Dispose();

                // d'oh, we actually need to delete the model *as well*.
                queryExecutor
                    .RunSP("AD_Model_Delete", false, new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
                
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteModel()");
            }

            return 0;
        }

        /// <summary>
        /// Delete's a model in the admin database
        /// </summary>
        /// <param name="modelID">the ID of the model that must be deleted</param>
        /// <version>3.0.0</version> 
        /// <date>9/8/1999</date> 
        public void DeleteModelInAdmin(int modelID)
        {
            try
            {
                queryExecutor
                    .RunSP("AD_Model_Delete", false, new DBParameter("ModelId", System.Data.DbType.Int32, modelID));

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteModelInAdmin()");
            }
        }

        /// <summary>
        /// Delegates report-table creation to the DDL helper inside this component's transaction
        /// vote.
        /// </summary>
        public void GenerateReportTables(int modelID)
        {
            try
            {
                DDLQueries.cDDLQueries IDDLLogic = new DDLQueries.cDDLQueries();
                IDDLLogic.GenerateReportTables(modelID);
                IDDLLogic.Dispose();

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::GenerateReportTables()");
            }
        }

        /// <summary>
        /// Runs two queries. The first reads the model's Options column by Id. The second reads
        /// DefaultModelId, Name and Description from the output row of type 1 whose DefaultModelId
        /// is this model, and adds Options as a constant column. If the model row is missing, the
        /// first, empty result set is returned unchanged.
        /// </summary>
        public _CABMDataSet GetModelInfo(int modelID)
        {
            _CABMDataSet oRS = null;
            string sQuery = "";
            try
            {
                ABCTYPESLib.ETables[] eTables = new ABCTYPESLib.ETables[] { ABCTYPESLib.ETables.eTableModel };
                string[] sOutputFields = new string[] { "Options" };

                queryGen.FormSelectStmt(eTables, sOutputFields, -1);
                // The Id condition binds to the DBParameter named "Id" below.
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropId, CompareOperator.Equal);
                sQuery = queryGen.GenerateQuery();

                oRS = queryExecutor.RunSQLReturnDS(
                    sQuery,
                    false,
                    new DBParameter("Id", System.Data.DbType.Int32, modelID));

                if (oRS.RecordCount > 0)
                {
                    // The loop body ends in break, so it runs at most once, on the first model
                    // row.
                    while (!oRS.adoEOF)
                    {
                        string sValue;
                        if (oRS.IsDBNull(0) == false)
                        {
                            object modelOptionsObj = oRS.GetCollect("Options");

                            // Options is embedded as a SQL string literal, with each apostrophe
                            // doubled so it can't end the literal early. For example, the value
                            // it's becomes 'it''s'.
                            sValue = "'" + Convert.ToString(
                                modelOptionsObj,
                                System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'";
                        }
                        else
                        {
                            // A null Options is sent as the quoted text 'NULL', so callers get the
                            // four characters NULL rather than a database null.
                            sValue = "'NULL'";
                        }

                        // The table array is reused and now points at the output table for the
                        // second query.
                        eTables[0] = ABCTYPESLib.ETables.eTableOutput;
                        sOutputFields = new string[] { "DefaultModelId", "Name", "Description" };
                        int sOutputFieldsLength = sOutputFields.Length;
                        // The three named fields grow to four. Index 3 holds the literal built
                        // above, which the "3=Options" alias then names.
                        sOutputFields = (string[]) Global.Resize(sOutputFields, sOutputFieldsLength + 1);
                        sOutputFields[sOutputFieldsLength] = sValue;

                        queryGen.FormSelectStmt(eTables, sOutputFields, -1);
                        queryGen.AddColumnAliases("3=Options");
                        queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropType, CompareOperator.Equal);
                        queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropDefaultModelId, CompareOperator.Equal);
                        // The first result set is terminated before oRS is replaced by the second
                        // one.
                        oRS.Terminate();
                        sQuery = queryGen.GenerateQuery();
                        // The Type and DefaultModelId parameters follow the order of the two
                        // conditions added above.
                        oRS = queryExecutor.RunSQLReturnDS(
                            sQuery,
                            true,
                            new DBParameter("Type", System.Data.DbType.Int32, 1),
                            new DBParameter("DefaultModelId", System.Data.DbType.Int32, modelID));
                        break;
                    }
                }

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelInfo()");
            }

            return oRS;
        }

        /// <summary>
        /// Selects Id, Guid, Name, Description and DatabaseId for all models with no filter. It
        /// returns whatever GetRows yields after the first successful Read, or null when there are
        /// no rows.
        /// </summary>
        public object GetModels()
        {
            object retObject = null;

            try
            {

                ABCTYPESLib.ETables[] eTables = new ABCTYPESLib.ETables[] { ABCTYPESLib.ETables.eTableModel };
                string[] sOutputFields = new string[] { "Id", "Guid", "Name", "Description", "DatabaseId" };

                queryGen.FormSelectStmt(eTables, sOutputFields, -1);

                 _CABMDataSet oRS = queryExecutor.RunSQLReturnDS(queryGen.GenerateQuery(), false);

                if (oRS.HasRows)
                {
                    // The break limits the loop to a single pass.
                    while (oRS.Read())
                    {// taking only first Model
                        retObject = oRS.GetRows();
                        break;
                    }
                }

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::GetModels()");
            }

            return retObject;
        }

        /// <summary>
        /// Same columns as GetModels, filtered on Type and returned as the raw dataset. The Int16
        /// argument is widened to Int32 for the parameter.
        /// </summary>
        public _CABMDataSet GetModelsByType(Int16 modelType)
        {
            _CABMDataSet retObject = null;

            try
            {
                ABCTYPESLib.ETables[] eTables = new ABCTYPESLib.ETables[] { ABCTYPESLib.ETables.eTableModel };
                string[] sOutputFields = new string[] { "Id", "Guid", "Name", "Description", "DatabaseId" };

                queryGen.FormSelectStmt(eTables, sOutputFields, -1);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropType, CompareOperator.Equal);
                retObject = queryExecutor.RunSQLReturnDS(
                    queryGen.GenerateQuery(),
                    false,
                    new DBParameter("Type", System.Data.DbType.Int32, (int)modelType));

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::GetModelsByType()");
            }

            return retObject;
        }

        /// <summary>
        /// Empties a model without changing its id. It drops the model-database structures,
        /// recreates them and inserts the default drivers again; the admin row is never touched. A
        /// false result from DropDDLs is turned into an exception, so nothing is recreated on a
        /// failed drop.
        /// </summary>
        public void ResetModel(int modelID)
        {
            DDLQueries.cDDLQueries IDDLLogic = null;
            try
            {  
                IDDLLogic = new DDLQueries.cDDLQueries();
                bool operationResult = IDDLLogic.DropDDLs(modelID);
                if (operationResult == false)
                {
                    throw new ServicedComponentException("Failure deleting model");
                }

                IDDLLogic.CreateModelInModelDatabase(modelID); // this will toggle the MDBTransactionCounter to 1
                AddDefaultDrivers(modelID);

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::ResetModel()");
            }
            finally
            {
                // The helper is disposed in finally, so it is released on both the success and the
                // failure path, and only once.
                if (IDDLLogic != null)
                {
                    IDDLLogic.Dispose();
                }
            }
        }

        /// <summary>
        /// Upsert of the default output quantity in the indicator table, keyed by ModelId. It first
        /// checks for an existing row, then runs an UPDATE if one is found or an INSERT if not. The
        /// reader from the check stays open until both statements have run.
        /// </summary>
        public void UpdateDefaultQuantity(int modelID, double defOutputQty)
        {
            _CABMDataReader resultsRS = null;
            try
            {

                ABCTYPESLib.ETables[] eTables = new ABCTYPESLib.ETables[] {ABCTYPESLib.ETables.eTableIndicator};
                // These two fields serve both the SELECT and, in the insert branch, the INSERT
                // column list. The insert parameters follow the same ModelId, DefaultoutputQty
                // order.
                string[] sOutputFields = new string[] {"ModelId", "DefaultoutputQty"};
                queryGen.FormSelectStmt(eTables, sOutputFields, -1);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableIndicator, ABCTYPESLib.EProperty.ePropModelId, CompareOperator.Equal);
                string sPhysQuery = queryGen.GenerateQuery();

                resultsRS = queryExecutor.RunSQLReturnRS(
                    sPhysQuery,
                    true,
                    new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
                
                // Holds a placeholder until the update branch fills in the one column to change.
                string[] sUpdateFields = new string[] {""};
                if(resultsRS.HasRows)
                {
                    sUpdateFields[0] = "DefaultoutputQty";
                    queryGen.FormUpdateStmt(ABCTYPESLib.ETables.eTableIndicator, sUpdateFields, -1);
                    queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropModelId, CompareOperator.Equal);
                    sPhysQuery = queryGen.GenerateQuery();
                    queryExecutor.RunSQL(
                        sPhysQuery,
                        true,
                        new DBParameter("DefaultoutputQty", System.Data.DbType.Double, defOutputQty),
                        new DBParameter("ModelId", System.Data.DbType.Int32, modelID));
                }
                else
                {
                    // The INSERT reuses sOutputFields, so it writes both ModelId and the quantity.
                    queryGen.FormInsertStmt(ABCTYPESLib.ETables.eTableIndicator, sOutputFields, -1);
                    sPhysQuery = queryGen.GenerateQuery();
                    queryExecutor.RunSQL(
                        sPhysQuery,
                        true,
                        new DBParameter("ModelId", System.Data.DbType.Int32, modelID),
                        new DBParameter("DefaultoutputQty", System.Data.DbType.Double, defOutputQty));
                }

                resultsRS.Close();
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                // The reader can still be open if the update or insert threw, so it is closed here
                // as well.
                if (resultsRS != null)
                {
                    resultsRS.Close();
                }
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateDefaultQuantity()");
            }
        }

        /// <summary>
        /// Updates Name, Description and Options on the model row by Id. It then copies Name and
        /// Description onto the model's default output row, the row of type 1 whose DefaultModelId
        /// is this model. Null arguments throw on .Length and abort the whole change. The method
        /// returns 0 whenever CtxRaiseError lets control come back.
        /// </summary>
        public Int16 UpdateModelInfo(int modelID, string name, string description, string options)
        {
            try
            {
                string[] sOutputFields = new string[] {"Name", "Description", "Options"};

                queryGen.FormUpdateStmt(ABCTYPESLib.ETables.eTableModel, sOutputFields, -1);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropId, CompareOperator.Equal);

                queryExecutor.RunSQL(
                    queryGen.GenerateQuery(),
                    false,
                    new DBParameter("Name", System.Data.DbType.String, name.Length, name),
                    new DBParameter("Description", System.Data.DbType.String, description.Length, description),
                    new DBParameter("Options", System.Data.DbType.String, options.Length, options),
                    new DBParameter("Id", System.Data.DbType.Int32, modelID));
            
               
                // Update the default model for output
                sOutputFields[2] = "";
                // With the third field blanked, the output-table update binds only Name and
                // Description, then Type and DefaultModelId for the two conditions.
                queryGen.FormUpdateStmt(ABCTYPESLib.ETables.eTableOutput, sOutputFields, -1);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropType, CompareOperator.Equal);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eTableDefault, ABCTYPESLib.EProperty.ePropDefaultModelId, CompareOperator.Equal);

                queryExecutor.RunSQL(
                    queryGen.GenerateQuery(),
                    true,
                    new DBParameter("Name", System.Data.DbType.String, name.Length, name),
                    new DBParameter("Description", System.Data.DbType.String, description.Length, description),
                    new DBParameter("Type", System.Data.DbType.Int32, 1),
                    new DBParameter("DefaultModelId", System.Data.DbType.Int32, modelID));

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateModelInfo()");
            }

            return 0;
        }

        #endregion //IModels Members

        #region Private Methods

        /// <summary>
        /// Builds one parameterized INSERT into this model's drivers table and runs it four times,
        /// once per default driver, with ids 1 to 4. The values bound by each helper follow the
        /// order of ePropNames: Id, Name, ImplementationType, QuantityType, then the three Use*
        /// flags.
        /// </summary>
        private void AddDefaultDrivers(int modelID)
        {
            string sQuery;
            ABCTYPESLib.EProperty[] ePropNames = new ABCTYPESLib.EProperty[] {
				    ABCTYPESLib.EProperty.ePropId,
				    ABCTYPESLib.EProperty.ePropName,
				    ABCTYPESLib.EProperty.ePropImplementationType,
				    ABCTYPESLib.EProperty.ePropQuantityType,
				    ABCTYPESLib.EProperty.ePropUseFixedQuantities,
				    ABCTYPESLib.EProperty.ePropUseVariableQuantities,
				    ABCTYPESLib.EProperty.ePropUseWeightedQuantities
			};

            queryGen.FormInsertStmt(ABCTYPESLib.ETables.eTableDrivers, ePropNames, modelID);
            sQuery = queryGen.GenerateQuery();

            AddEvenlyAssignedDriver(sQuery);
            AddPercentageDriver(sQuery);
            AddBillOfCostDriver(sQuery);
            AddSalesVolumeDriver(sQuery);
        }

        /// <summary>
        /// Driver 1 uses the fixed-quantity implementation type and the transactional quantity
        /// type, with only fixed quantities enabled (1, 0, 0).
        /// </summary>
        private void AddEvenlyAssignedDriver(string SQL)
        {
            string sName = oRes.GetString(ABCRESHUBLib.ABC_COMMON_STRING_CODE.common_IDS_DORIVER_NAME_1);
            int ImplementationType = (int)ABCTYPESLib.EImplementationType.eFixedQuantityD;
            int QuantityType = (int)ABCTYPESLib.EQuantityType.eTransacional;
            int UseFixedQuantities = 1;
            int UseVariableQuantities = 0;
            int UseWeightedQuantities = 0;

            queryExecutor.RunSQL(
                SQL,
                true,
                new DBParameter("Id", System.Data.DbType.Int32, 1),
                new DBParameter("Name", System.Data.DbType.String, sName.Length, sName),
                new DBParameter("ImplementationType", System.Data.DbType.Int32, ImplementationType),
                new DBParameter("QuantityType", System.Data.DbType.Int32, QuantityType),
                new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, UseFixedQuantities),
                new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, UseVariableQuantities),
                new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, UseWeightedQuantities));
        }

        /// <summary>
        /// Driver 2 uses the percentage implementation type and the transactional quantity type,
        /// with flags 1, 0, 0 like driver 1.
        /// </summary>
        private void AddPercentageDriver(string SQL)
        {
            string sName = oRes.GetString(ABCRESHUBLib.ABC_COMMON_STRING_CODE.common_IDS_DORIVER_NAME_2);
            int ImplementationType = (int)ABCTYPESLib.EImplementationType.ePercentageD;
            int QuantityType = (int)ABCTYPESLib.EQuantityType.eTransacional;
            int UseFixedQuantities = 1;
            int UseVariableQuantities = 0;
            int UseWeightedQuantities = 0;

            queryExecutor.RunSQL(
                SQL,
                true,
                new DBParameter("Id", System.Data.DbType.Int32, 2),
                new DBParameter("Name", System.Data.DbType.String, sName.Length, sName),
                new DBParameter("ImplementationType", System.Data.DbType.Int32, ImplementationType),
                new DBParameter("QuantityType", System.Data.DbType.Int32, QuantityType),
                new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, UseFixedQuantities),
                new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, UseVariableQuantities),
                new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, UseWeightedQuantities));
        }

        /// <summary>
        /// Driver 3 uses the bill-of-cost implementation type and the transactional quantity type,
        /// and is the only default driver with all three quantity flags set to 1.
        /// </summary>
        private void AddBillOfCostDriver(string SQL)
        {
            string sName = oRes.GetString(ABCRESHUBLib.ABC_COMMON_STRING_CODE.common_IDS_DORIVER_NAME_3);
            int ImplementationType = (int)ABCTYPESLib.EImplementationType.eBillOfCostD;
            int QuantityType = (int)ABCTYPESLib.EQuantityType.eTransacional;
            int UseFixedQuantities = 1;
            int UseVariableQuantities = 1;
            int UseWeightedQuantities = 1;

            queryExecutor.RunSQL(
                SQL,
                true,
                new DBParameter("Id", System.Data.DbType.Int32, 3),
                new DBParameter("Name", System.Data.DbType.String, sName.Length, sName),
                new DBParameter("ImplementationType", System.Data.DbType.Int32, ImplementationType),
                new DBParameter("QuantityType", System.Data.DbType.Int32, QuantityType),
                new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, UseFixedQuantities),
                new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, UseVariableQuantities),
                new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, UseWeightedQuantities));
        }

        /// <summary>
        /// Driver 4 uses the sales-mix implementation type and is the only default driver with the
        /// permanent quantity type. It enables variable quantities only (0, 1, 0).
        /// </summary>
        private void AddSalesVolumeDriver(string SQL)
        {

            string sName = oRes.GetString(ABCRESHUBLib.ABC_COMMON_STRING_CODE.common_IDS_DORIVER_NAME_4);
            int ImplementationType = (int)ABCTYPESLib.EImplementationType.eSalesMixD;
            int QuantityType = (int)ABCTYPESLib.EQuantityType.ePermanent;
            int UseFixedQuantities = 0;
            int UseVariableQuantities = 1;
            int UseWeightedQuantities = 0;

            queryExecutor.RunSQL(
                SQL,
                true,
                new DBParameter("Id", System.Data.DbType.Int32, 4),
                new DBParameter("Name", System.Data.DbType.String, sName.Length, sName),
                new DBParameter("ImplementationType", System.Data.DbType.Int32, ImplementationType),
                new DBParameter("QuantityType", System.Data.DbType.Int32, QuantityType),
                new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, UseFixedQuantities),
                new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, UseVariableQuantities),
                new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, UseWeightedQuantities));

        }

        #endregion //Private Methods

    }
}
