/*
 * Reads dimension and dimension-level data for a model through a COM+ serviced component. Each
 * public method builds a SELECT on the shared queryGen, runs it through qE and returns either the
 * resulting _CABMDataSet or a flag taken from its row count. Every query follows the same order:
 * FormSelectStmt first, then ordering or WHERE conditions, then GenerateQuery. Each method votes
 * SetComplete on success. On failure it votes SetAbort and passes the exception to
 * Global.CtxRaiseError with the module name and a method label.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Data;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using ABCTYPESLib ;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
    /// <summary>
    /// Just-in-time activation with Supported transactions lets the component join a caller's
    /// transaction when one exists and run without one otherwise. Synchronization Required
    /// serializes calls into the object.
    /// </summary>
    [
     EventTrackingEnabled(true),
     Transaction(TransactionOption.Supported),
     ClassInterface(ClassInterfaceType.None),
     MustRunInClientContext(false),
     JustInTimeActivation(true),
     Synchronization(SynchronizationOption.Required),
     System.ComponentModel.DesignerCategory("code"),
     Description("Dimension levels for each dimension in dimension hierarchy"),
     ComponentAccessControl(true),
     DebuggerStepThroughAttribute(),
     Guid("D8B3879F-47A4-4f2d-8327-AC4BF51855CB"),
     ProgId("garretra.abcm.Datatier.DimLevel")
    ]
    public class cDimLevel : ServicedComponent, IDimLevel
    {
        #region Private Members

        /// <summary>
        /// Query builder shared by every method; it carries the statement under construction across
        /// the FormSelectStmt, condition and GenerateQuery calls.
        /// </summary>
        private garretra.abcm.Datatier.QG.QueryGen queryGen = null;
        /// <summary>
        /// Executor obtained from QueryExecutor.Instance; the constructor reads Instance again.
        /// </summary>
        private QueryExecutor qE = QueryExecutor.Instance;
        // The module name used when raising exceptions:
        private const string MODULE_NAME = "db_IOros:DimLevel";

        #endregion

        #region Constructor/Destructor
        public cDimLevel()
        {

            // A failure here is rethrown as a plain Exception that carries only the original
            // message and inner exception, so the original exception's type is not passed on.
            try
            { queryGen = new QueryGen(); qE = QueryExecutor.Instance; }
            catch (Exception ex) { throw new Exception(ex.Message, ex.InnerException); }            
        }

        /// <summary>
        /// These COM+ lifecycle hooks are empty: nothing is set up or cleared per activation, so
        /// queryGen and qE stay with the object across activations.
        /// </summary>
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
        /// Returning true allows COM+ to keep the deactivated object for reuse, together with its
        /// queryGen, when pooling is configured.
        /// </summary>
        protected override bool CanBePooled()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region IDimLevel Members

        /// <summary>
        /// Returns Id, Name, RefNum, Icon and Description from the dimension table, sorted by name
        /// ascending. A dimensionID greater than 0 narrows the result to that dimension, while 0 or
        /// a negative value returns every dimension. For example, dimensionID 7 adds an equality
        /// condition on Id with the parameter bound to 7.
        /// </summary>
        public _CABMDataSet GetDetails(int modelID, int  dimensionID)
        {
            // Stays null if the query fails; the method then returns null unless CtxRaiseError
            // throws.
            _CABMDataSet ds = null;
 
            try
            {
                ABCTYPESLib.ETables[] tables; string[] fields; string sql;
                              
                tables = new ABCTYPESLib.ETables[1] {ABCTYPESLib.ETables.eTableDim};
                fields = new string[5] { "Id", "Name", "RefNum", "Icon", "Description" };

                // Form Select statement.
                queryGen.FormSelectStmt( tables,fields,modelID ) ; 
                queryGen.CreateOrderBy(QG.OrderByDirection.OrderAsc,ABCTYPESLib.EProperty.ePropName,tables[0]);
                sql = "";
                if (dimensionID>0)
                {
                    // fields[0] is "Id", so the condition is on the Id column, and the parameter
                    // named "Id" supplies its value.
                    queryGen.WherePhrase.AddCompareCondition(tables[0],fields[0] ,QG.CompareOperator.Equal);
                    sql = queryGen.GenerateQuery();
                    ds = qE.RunSQLReturnDS(sql, true, new DBParameter("Id",System.Data.DbType.Int32,dimensionID) );
                }
                else
                {
                   sql = queryGen.GenerateQuery();
                   // An empty parameter array is passed because no condition was added on this
                   // branch.
                   ds = qE.RunSQLReturnDS(sql,true, new DBParameter[] { } );
                }
                // Under just-in-time activation this vote lets COM+ deactivate the object when the
                // call returns.
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::GetDetails()");
            }

            return ds;
        }

        /// <summary>
        /// Returns the dimension id, level and name of each row in the dimension-structure table.
        /// Name is added as the first sort key and level as the second, both ascending. No
        /// parameters are needed because no condition is added.
        /// </summary>
        public _CABMDataSet GetLevels(int modelID)
        {
            _CABMDataSet ds = null;
 
            try
            {
                ABCTYPESLib.ETables[] tables; ABCTYPESLib.EProperty[] fields; string sql;
 
                tables = new ABCTYPESLib.ETables[1] {ABCTYPESLib.ETables.eTableDimStruct};
                fields = new ABCTYPESLib.EProperty[3]{ ABCTYPESLib.EProperty.eDimensionId, ABCTYPESLib.EProperty.eDimLevel, ABCTYPESLib.EProperty.ePropName} ;
                    
                // Form Select statment.
                queryGen.FormSelectStmt( tables,fields,modelID ) ; 
                // fields[2] is ePropName and fields[1] is eDimLevel.
                queryGen.CreateOrderBy(QG.OrderByDirection.OrderAsc,fields[2],tables[0]);
                queryGen.CreateOrderBy(QG.OrderByDirection.OrderAsc,fields[1],tables[0]);

                sql = queryGen.GenerateQuery();

                ds = qE.RunSQLReturnDS(sql,true, new DBParameter[] { } );
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::GetLevels()");
            }
            return ds;
        }

        /// <summary>
        /// Check if a dimension is used by any measurement.
        /// </summary>
        /// <param name="modelID">the ID of the model to check</param>
        /// <param name="dimensionID">The dimension ID to check whether in use.</param>
        /// <param name="level">The level of the dimension to check if it is in use.</param>
        public bool IsInUse(int modelID, int dimensionID, int level)
        {
            bool retval = false;

            try
            {
                ABCTYPESLib.ETables[] tables; ABCTYPESLib.EProperty[] fields; string sql; _CABMDataSet ds;
 
                tables = new ABCTYPESLib.ETables[1] {ABCTYPESLib.ETables.eTableUnit} ;
                fields = new ABCTYPESLib.EProperty[1] { ABCTYPESLib.EProperty.eCommonID };                
                       
                // Form Select statement.
                queryGen.FormSelectStmt(tables,fields,modelID) ; 
                queryGen.WherePhrase.AddCompareCondition(tables[0],ABCTYPESLib.EProperty.eDimensionId,QG.CompareOperator.Equal);
                queryGen.WherePhrase.AddCompareCondition(tables[0],ABCTYPESLib.EProperty.eDimLevel,QG.CompareOperator.Equal);
                queryGen.Top =1;
                sql = queryGen.GenerateQuery();

                // The parameters follow the order of the two conditions above: dimension first,
                // then level.
                ds = qE.RunSQLReturnDS(sql, true, new DBParameter("DimensionId",System.Data.DbType.Int32,dimensionID),
                                  new DBParameter("LevelId",System.Data.DbType.Int32,level));
                if (ds.RecordCount > 0) {retval = true; }
                // The data set is only needed for its count and is not returned, so it is
                // terminated here.
                ds.Terminate();
               ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::IsInUse()");
            }
            // false means either that no row matched or that the query failed and CtxRaiseError
            // returned.
            return retval;
        }

        #endregion
    }
}
