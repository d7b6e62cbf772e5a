/*
 * Looks up the dimensions of a model: it checks names for duplicates, fetches dimensions by name
 * or all at once, and tests whether the basic-properties table references a dimension. Each method
 * starts a statement on the shared queryGen with FormSelectStmt, adds conditions or ordering,
 * calls GenerateQuery and runs the SQL through qE. GetDimensionIdByName is built on
 * GetDimensionByName and reads the first column of its first row. Methods that return a bool or
 * int take it from RecordCount or the row and terminate the data set themselves. Methods that
 * return a data set do not terminate it.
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
    /// Same COM+ settings as the other components here: just-in-time activation, Supported
    /// transactions and serialized calls.
    /// </summary>
    [
     EventTrackingEnabled(true),
     System.ComponentModel.DesignerCategory("code"),
     Transaction(TransactionOption.Supported),
     ClassInterface(ClassInterfaceType.None),
     MustRunInClientContext(false),
     JustInTimeActivation(true),
     Synchronization(SynchronizationOption.Required),
     Description("Dimension display"),
     ComponentAccessControl(true),
     DebuggerStepThroughAttribute(),
     Guid("4CA74A4A-D7CF-4671-8077-510AD0627DF2"),
     ProgId("garretra.abcm.Datatier.Dimension")
    ]
    public class cDimension : ServicedComponent, IDimension
    {

        #region Private Members

        /// <summary>
        /// Shared statement builder; each method starts a new statement on it with FormSelectStmt
        /// before adding conditions.
        /// </summary>
        private garretra.abcm.Datatier.QG.QueryGen queryGen = null;
        private QueryExecutor qE = QueryExecutor.Instance;
	    // The module name used when raising exceptions:
        private const string MODULE_NAME = "db_IOros:Dimension";

        #endregion

        #region Constructor/Destructor
        public cDimension()
        {

            // A construction failure is rethrown with only the original message and inner
            // exception.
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

        /// <summary>
        /// Returning true allows COM+ to reuse the deactivated object, with its queryGen, when
        /// pooling is configured.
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

        #region IDimension Members

        /// <summary>
        /// Check if the name is duplicate for this model.
        /// </summary>
        /// <param name="modelID">the ID of the model to check</param>
        /// <param name="name">Name of the item to check for existence.</param>
        public bool Exists(int modelID, string name)
        {
            bool retval = false;
            
            try
            {
                ABCTYPESLib.ETables[] tables; ABCTYPESLib.EProperty[] fields; string sql;  _CABMDataSet ds; 

                tables = new ABCTYPESLib.ETables[1] { ABCTYPESLib.ETables.eTableDim };
                fields = new ABCTYPESLib.EProperty[1] { ABCTYPESLib.EProperty.eCommonID };                
                
               queryGen.FormSelectStmt( tables,fields,modelID ) ; 

               // The condition compares the Name column of the dimension table for equality, so
               // any existing row with that name counts, whatever its Id.
               queryGen.WherePhrase.AddCompareCondition(tables[0], "Name", QG.CompareOperator.Equal);
               sql = queryGen.GenerateQuery();

               // The String parameter is sized to the name's length, or 0 when name is null; for
               // example "Sales" gives size 5.
               ds = qE.RunSQLReturnDS(sql, true, new DBParameter("Name", System.Data.DbType.String,
                                         (name == null) ? 0 : name.Length, name));
               if (ds.RecordCount > 0) {retval = true; }
               // Only the count was needed, so the data set is terminated before returning.
               ds.Terminate();
 
               ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::Exists()");
            }
            return retval;
        }

        /// <summary>
        /// Returns the Id, Name, RefNum, Icon and Description of dimensions whose Name equals name.
        /// The data set is returned open; GetDimensionIdByName reads it and terminates it.
        /// </summary>
        public _CABMDataSet GetDimensionByName(int modelID, string name)
        {
            _CABMDataSet ds = null;

            try
            {
                ABCTYPESLib.ETables[] tables; string[] fields; string sql; 
                
                tables  = new ABCTYPESLib.ETables[1]{ABCTYPESLib.ETables.eTableDim};
                fields = new string[5] {"Id","Name","RefNum","Icon","Description"} ;
                    
                queryGen.FormSelectStmt( tables,fields,modelID ) ; 
                queryGen.WherePhrase.AddCompareCondition(tables[0], "Name", QG.CompareOperator.Equal);
                sql = queryGen.GenerateQuery();

                ds = qE.RunSQLReturnDS(sql,true, new DBParameter("Name", System.Data.DbType.String, name.Length, name));
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::Exists()");
            }
            
            return ds;
        }

        /// <summary>
        /// Returns the Id of the first dimension named name, or 0 when none matches. It relies on
        /// "Id" being the first field that GetDimensionByName selects, so GetValue(0) is the Id;
        /// reordering that field list would change what this returns.
        /// </summary>
        public int GetDimensionIdByName(int modelID, string name)
        {
            int retVal = 0;
            try
            {
                _CABMDataSet ds;
                ds = GetDimensionByName(modelID, name);
                if (ds.RecordCount == 0) { retVal = 0; }
                else
                {
                    // Read moves onto the first row before GetValue can read it; if several rows
                    // share the name, only the first is used.
                    ds.Read();
                    // Invariant formatting keeps the conversion independent of the current
                    // culture.
                    retVal = Convert.ToInt32(ds.GetValue(0), System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                ds.Terminate();
                // This vote follows the one GetDimensionByName already cast on the same object.
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, MODULE_NAME, "::GetDimensionIdByName()");
            }

            return retVal;
        }


        /// <summary>
        /// Returns the same five columns for every dimension of the model, sorted by name
        /// ascending, with no parameters.
        /// </summary>
        public _CABMDataSet GetDimensions(int modelID)
        {
            _CABMDataSet ds = null;

            try
            {
                ABCTYPESLib.ETables[] tables; string[] fields; string sql; 
                
                tables  = new ABCTYPESLib.ETables[1]{ABCTYPESLib.ETables.eTableDim};
                fields = new string[5] { "Id", "Name", "RefNum", "Icon", "Description" };
                    
                queryGen.FormSelectStmt( tables,fields,modelID) ; 
                queryGen.CreateOrderBy(QG.OrderByDirection.OrderAsc,ABCTYPESLib.EProperty.ePropName,ABCTYPESLib.ETables.eTableDim);
                sql = queryGen.GenerateQuery();

                ds = qE.RunSQLReturnDS(sql,true, new DBParameter[] { } );
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
               ContextUtil.SetAbort();
               Global.CtxRaiseError(ex, MODULE_NAME, "::Exists()");
            }
            
            return ds;
        }
		/// <summary>
		/// Check if the dimension is associated with any metric/measures.
		/// </summary>
		public bool IsInUse (int modelID, int dimensionID)
		{
			bool blnInUse = false;

			try
			{
				ABCTYPESLib.ETables[] tables; ABCTYPESLib.EProperty[] fields; string strQuery;  _CABMDataSet ds; 

				tables = new ABCTYPESLib.ETables[1] { ABCTYPESLib.ETables.eTableBasicProps };
				fields = new ABCTYPESLib.EProperty[1] { ABCTYPESLib.EProperty.eCommonID };                
                
				// Select statement form
				queryGen.FormSelectStmt( tables,fields,modelID ) ; 

				// The ID is formatted with the invariant culture so the column name is plain
				// digits. No parameter is bound because IsNotNull compares against no value.
				queryGen.WherePhrase.AddCompareCondition(tables[0], "Dim" + Convert.ToString(dimensionID, System.Globalization.NumberFormatInfo.InvariantInfo),
                                         QG.CompareOperator.IsNotNull);
				strQuery = queryGen.GenerateQuery();

				ds = qE.RunSQLReturnDS(strQuery, true, new DBParameter[] { } );
				if (ds.RecordCount > 0) { blnInUse = true; }
				// Only the count was needed, so the data set is terminated here.
				ds.Terminate();
 
				ContextUtil.SetComplete();
			}
			catch (Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::IsInUse()");
			}
			// false is also returned when the query fails and CtxRaiseError returns.
			return blnInUse;
		}


        #endregion

 
    }
}
