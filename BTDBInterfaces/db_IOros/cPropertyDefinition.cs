/*
 * Reads the property-column map, in which each entry pairs a property Id with a column name and a
 * data type. GetPropertyColumnNameAndType looks up one entry, returns its column name and passes
 * the data type back through a ref argument. GetPropertyDefinitions returns all entries. Both pass
 * -1 to FormSelectStmt, so the modelID argument is not used in either query.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Diagnostics;

using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;

using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
 [
  System.ComponentModel.DesignerCategory("code"),
  Transaction(TransactionOption.Supported),
  MustRunInClientContext(false),
  EventTrackingEnabled(true),
  JustInTimeActivation(true),
  ClassInterface(ClassInterfaceType.None),
  Guid("2E215EBA-46E8-4db7-9E10-07C754227CA9"),
  Synchronization(SynchronizationOption.Required),
  ProgId("garretra.abcm.Datatier.PropertyDefinition"),                                
  ComponentAccessControl(true),
  DebuggerStepThroughAttribute(),
  Description(" Property definitions")
 ]
 public class cPropertyDefinition : ServicedComponent, IPropertyDefinition
 {        
        #region Private Members

        private garretra.abcm.Datatier.QG.QueryGen queryGen = null;
        private QueryExecutor qE = QueryExecutor.Instance;
        private const string MODULE_NAME = "db_IOros:cPropertyDefinition";
        #endregion

        #region Constructor/Destructor
        public cPropertyDefinition()
        {

            try 
            { queryGen = new QueryGen(); qE = QueryExecutor.Instance; }
            catch (Exception ex) { throw new Exception(ex.Message, ex.InnerException); }            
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

        protected override bool CanBePooled()
        {

            return true;
        }


        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Returns "" and leaves dataTypeID at 0 when no entry has the given Id, or when the query
        /// fails and CtxRaiseError returns. If DataType is not an int, decimal or short, the column
        /// name is still returned but dataTypeID stays 0.
        /// </summary>
        public string GetPropertyColumnNameAndType(int modelID, int propertyID,ref int dataTypeID)
        {
            string retValue = "";
            // Reset first so the caller never keeps a value from an earlier call when nothing is
            // found.
            dataTypeID = 0;
            try
            {
                ABCTYPESLib.ETables[] tables; string[] fields; string sql;
                tables = new ABCTYPESLib.ETables[1] { ABCTYPESLib.ETables.eTablePropertyColumnMap };
                // All columns are selected because ColumnName and DataType are read by name below.
                fields = new string[1] { "*" };                
                
                queryGen.FormSelectStmt( tables,fields,-1 ) ; 
                queryGen.WherePhrase.AddCompareCondition(tables[0],"Id", QG.CompareOperator.Equal);
                sql = queryGen.GenerateQuery();

                _CABMDataSet ds = qE.RunSQLReturnDS(sql, true, new DBParameter("Id",System.Data.DbType.Int32, propertyID));
                object dataType;
 
                // RecordCount is checked first so Read is not attempted on an empty result; only
                // the first matching row is used.
                if (ds.RecordCount > 0 && ds.Read())
                {
                   retValue = (string)ds.GetCollect("ColumnName"); 
                   dataType = ds.GetCollect("DataType");
                   // Three runtime types are accepted for DataType. The decimal case truncates any
                   // fraction when casting, so 5.0 becomes 5.
                   if (dataType.GetType() == typeof(int))
                   { dataTypeID =(int) ds.GetCollect("DataType"); }
                   else if (dataType.GetType() == typeof(decimal))
                   { dataTypeID = (int)( (decimal) ds.GetCollect("DataType")); }
                    else if (dataType.GetType() == typeof(short))
                   { dataTypeID = (short)dataType ; }
                }
                // The data set is not returned, so it is terminated before the vote.
                ds.Terminate();

                ContextUtil.SetComplete();

            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::GetPropertyDefinitions()");
            }
            return retValue;
        }


 

        /// <summary>
        /// Returns every row and column of the property-column map, with no condition or ordering.
        /// modelID is not used because -1 is passed in its place. The data set is returned open for
        /// the caller to read.
        /// </summary>
        public _CABMDataSet GetPropertyDefinitions(int modelID)
        {
            _CABMDataSet ds = null;
            
            try
            {
                ABCTYPESLib.ETables[] tables; string[] fields; string sql;

                tables = new ABCTYPESLib.ETables[1] { ABCTYPESLib.ETables.eTablePropertyColumnMap };
                fields = new string[1] { "*" };                

               queryGen.FormSelectStmt( tables,fields,-1 ) ; 
               sql = queryGen.GenerateQuery();

               ds = qE.RunSQLReturnDS(sql,true, new DBParameter[] { } );

               ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::GetPropertyDefinitions()");
            }

            return ds;
        }



 }
} 
