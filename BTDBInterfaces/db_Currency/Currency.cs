/*
 * Serves currency reference data as a COM+ serviced component: currency definitions, exchange
 * rates, date-ranged regime items, and a check that a given rate row exists. Each method drives
 * the shared QueryGen field in the same order. FormSelectStmt picks a table and named columns,
 * then an order-by or equality where-conditions are added, GenerateQuery produces the SQL, and
 * QueryExecutor runs it. Success votes SetComplete; any exception votes SetAbort and goes to
 * Global.CtxRaiseError, after which the method returns null or false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Currency;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;


namespace garretra.abcm.Datatier.BTDBInterfaces.db_Currency
{
    [ComponentAccessControl(true)]
    [MustRunInClientContext(false)]
    [EventTrackingEnabled(true)]
    [Transaction(TransactionOption.Supported)]
    [Synchronization(SynchronizationOption.Required)]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("Currency Manager.")]
    [JustInTimeActivation(true)]
    [Guid("406E478C-3408-42f5-8409-18B8572869B5")]
    [ProgId("garretra.abcm.Datatier.Currency")]
    public class Currency : ServicedComponent, ICurrency
    {
        private const string MODULE_NAME = "Currency";
        /// <summary>
        /// Shared by all four query methods. Each call rebuilds its statement starting from
        /// FormSelectStmt, and Synchronization Required keeps concurrent calls off the same
        /// instance.
        /// </summary>
        private QueryGen queryGen = null;
        private QueryExecutor queryExecutor = null;

        /// <summary>
        /// There is no try/catch here, so a failure creating the builder or getting the executor
        /// reaches the caller directly rather than going through CtxRaiseError.
        /// </summary>
        public Currency()
        {
            queryGen = new QueryGen();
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
        /// Lets COM+ pool the instance when pooling is configured; the query builder and executor
        /// fields survive reuse.
        /// </summary>
        protected override bool CanBePooled()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        
        public _CABMDataSet GetCurrencyDefinitions()
        {
            _CABMDataSet ds = null;

            try
            {
                ABCTYPESLib.ETables[] tables = new ABCTYPESLib.ETables[]{ABCTYPESLib.ETables.eCurrency};
                
                // Columns are named by string, while the order-by below still takes an EProperty
                // enum value.
                string[] props =new string[]{"ID",
                                             "Name",
                                             "FullName",
                                             "Code",
                                             "ISONumber",
                                             "SymbolString",
                                             "SubUnits",
                                             "SubCurrencyName",
                                             "StartDate",
                                             "EndDate",
                                             "IsOfficialRegimeCurrency"};
                
                // Rows are returned without filtering and sorted ascending by the order-by column.
                queryGen.FormSelectStmt(tables, props, -1);
                queryGen.CreateOrderBy(OrderByDirection.ascending, ABCTYPESLib.EProperty.epnUserID, ABCTYPESLib.ETables.eCurrency);

                string strQuery = queryGen.GenerateQuery();

                // An empty parameter array is passed because no where-conditions were added, so
                // there is nothing to bind.
                ds = queryExecutor.RunSQLReturnDS(strQuery, true, new DBParameter[]{});

                ContextUtil.SetComplete();
            } 
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetCurrencyDefinitions()");
            }
            return ds;		
        }
        
        
        public _CABMDataSet GetCurrencyRates()
        {
            _CABMDataSet ds = null;
            
            try
            {
                ABCTYPESLib.ETables[] tables = new ABCTYPESLib.ETables[]{ABCTYPESLib.ETables.eCyRate};
                
                string[] props =new string[]{"CyFrom",
                                             "CyTo",
                                             "PeriodId",
                                             "ScenarioId",
                                             "Origin",
                                             "Rate"};
    
                queryGen.FormSelectStmt(tables, props, -1);
                queryGen.CreateOrderBy(OrderByDirection.ascending, ABCTYPESLib.EProperty.eCrID, ABCTYPESLib.ETables.eCyRate);


                string strQuery = queryGen.GenerateQuery();
                
                // As with the definitions, no where-conditions were added, so every rate row comes
                // back and no parameters are needed.
                ds = queryExecutor.RunSQLReturnDS(strQuery, true, new DBParameter[]{});

                ContextUtil.SetComplete();
            } 
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetCurrencyRates()");
            }
            return ds;			
        }
        
        
        public _CABMDataSet GetDateRangeRegimes()
        {
            _CABMDataSet ds = null;

            try
            {
                ABCTYPESLib.ETables[] tables = new ABCTYPESLib.ETables[]{ABCTYPESLib.ETables.eCyRegimeItem};
                
                string[] props =new string[]{"RegimeCurrCode",
                                             "MemberCurrCode",
                                             "StartDate",
                                             "EndDate",
                                             "Rate"};
                
                queryGen.FormSelectStmt(tables, props, -1);
                queryGen.CreateOrderBy(OrderByDirection.ascending, ABCTYPESLib.EProperty.eCyrID, ABCTYPESLib.ETables.eCyRegimeItem);


                string strQuery = queryGen.GenerateQuery();
                
                // Same unfiltered pattern: every regime item row comes back, sorted, with no
                // parameters bound.
                ds = queryExecutor.RunSQLReturnDS(strQuery, true, new DBParameter[]{});

                ContextUtil.SetComplete();
            } 
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetCurrencyRegimes()");
            }
            return ds;		
        }

        
        /// <summary>
        /// A rate exists when at least one row matches all four values. For example, codes "USD" to
        /// "EUR" with period 3 and scenario 1 return true only if a row holds that exact
        /// combination.
        /// </summary>
        public bool RateExists(string strCodeFrom, string strCodeTo, int nPeriodId, int nScenarioId)
        {
            _CABMDataReader rs = null;
            bool exists = false;
            
            try
            {
                ABCTYPESLib.ETables[] tables = new ABCTYPESLib.ETables[]{ABCTYPESLib.ETables.eCyRate};
                
                string[] props =new string[]{"CyFrom",
                                             "CyTo",
                                             "PeriodId",
                                             "ScenarioId"};
                
                queryGen.FormSelectStmt(tables, props, -1);

                //Where-Phrase conditions
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eCyRate, "CyFrom", CompareOperator.EQ);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eCyRate, "CyTo", CompareOperator.EQ);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eCyRate, "PeriodId", CompareOperator.EQ);
                queryGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eCyRate, "ScenarioId", CompareOperator.EQ);

                string strQuery = queryGen.GenerateQuery();

                // String parameters are sized by their value's length, so a null code throws
                // before the query runs and lands in the catch.
                rs = queryExecutor.RunSQLReturnRS(strQuery, true, new DBParameter("CyFrom", DbType.String, strCodeFrom.Length, strCodeFrom),
                                                      new DBParameter("CyTo", DbType.String, strCodeTo.Length, strCodeTo),
                                                      new DBParameter("PeriodId", DbType.Int32, nPeriodId),
                                                      new DBParameter("ScenarioId", DbType.Int32, nScenarioId));
                // Only the HasRows flag is kept, so it must be read before the reader is closed on
                // the next lines.
                exists = rs.HasRows;
                if (rs != null)
                    rs.Close();

                ContextUtil.SetComplete();
            } 
            catch (Exception e)
            {
                // Also closes the reader on the error path, so a failure after the query ran does
                // not leave the reader open.
                if (rs != null)
                    rs.Close();
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RateExists()");
            }
            return exists;	
        }
    }
}
