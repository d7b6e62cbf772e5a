/*
 * Writes dimension changes for a model. Adding and deleting call stored procedures whose names
 * Global.FormSPName builds from the model ID and a base name. Updating builds an UPDATE statement
 * instead. BusTierHelpers turns the XML properties into parallel lists of names and values, each
 * value becomes a DBParameter typed by its runtime type, and an Id condition selects the row.
 * Every method votes SetComplete on success and SetAbort before reporting a failure through
 * Global.CtxRaiseError.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Data;
using System.Resources;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using System.Collections;
using ABCTYPESLib;


namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
    [
   Synchronization(SynchronizationOption.Required),
   EventTrackingEnabled(true),
   JustInTimeActivation(true),
   Transaction(TransactionOption.Supported),
   MustRunInClientContext(false),
   ComponentAccessControl (true),
   ClassInterface(ClassInterfaceType.None),
   Guid("058DEFF5-C768-424d-AB5E-A98790EBA865"),
   ProgId("garretra.abcm.Datatier.DimensionUpdate"),
   Description ("Dimension Update")
    ]
    public class cDimensionUpdate : ServicedComponent, IDimensionUpdate
    {

        #region PRIVATE MEMBERS

        /// <summary>
        /// Statement builder used only by UpdateDimension.
        /// </summary>
        private QueryGen QG = null;
        private QueryExecutor qE = null;
        private const string modName = "db_IOros.DimensionUpdate";
        #endregion

        #region Constructors

        public cDimensionUpdate()
        {
            QG = new QueryGen();
            qE = QueryExecutor.Instance;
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

        #region IDimensionUpdate Members

        /// <summary>
        /// Add Dimension
        /// </summary>
        public void AddDimension(int modelID, int dimID, string name, string reference, int icon, string description)
        {
            try
            {
                string spName = Global.FormSPName(modelID,"Dimension_Add");
        
                qE.RunSP(spName, true, new DBParameter("Id", System.Data.DbType.Int32, dimID),
                                   new DBParameter("Name", System.Data.DbType.String, name.Length, name),
                                   new DBParameter("RefNum", System.Data.DbType.String, reference.Length, reference),
                                   new DBParameter("Icon", System.Data.DbType.Int32, icon),
                                   new DBParameter("Description", System.Data.DbType.String, description.Length, description));
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            { ContextUtil.SetAbort(); Global.CtxRaiseError(ex, modName, "::AddDimension()"); }
        }

        /// <summary>
        /// Delete Dimension
        /// </summary>
        public void DeleteDimension(int modelID, int dimID)
        {
            try
            {
                string spName = Global.FormSPName(modelID,"Dimension_DeleteById");
        
                qE.RunSP(spName, true, new DBParameter("dimId", System.Data.DbType.Int32, dimID));
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            { ContextUtil.SetAbort(); Global.CtxRaiseError(ex, modName, "::DeleteDimension()"); }

        }
        /// <summary>
        /// Update the properties of a Dimension.
        /// </summary>
        public void UpdateDimension(int modelID, int dimID, string xmlProps)
        {
            try
            {
                ArrayList queryFields, queryVals, dbParamNames, dbParamValues;

                BusTierHelpers th = new BusTierHelpers();
	            // dbParamNames and dbParamValues are parallel lists: entry i of one belongs with
	            // entry i of the other. The loop below counts by names, so there must be at least
	            // as many values as names.
	            th.GetSQLAndPropValuesFromXML(xmlProps, modelID, out queryFields, out queryVals, out dbParamNames, out dbParamValues);
                //could query for existence of name but would still need to check name unique constraint 
                if ((dbParamNames.Count > 0) && (dbParamValues.Count > 0))
                {
					ArrayList localParams = new ArrayList();
                    DBParameter param;
                    for (int  i = 0;i < dbParamNames.Count ;  i++)
                    {
                        object o = dbParamValues[i];
                        // Types are matched exactly with GetType, so only int, short, string,
                        // double and DateTime get specific DbTypes. Any other value, such as a
                        // long or a decimal, is sent as DbType.Object. A string "North" becomes a
                        // String parameter of size 5.
                        if (o.GetType() == typeof(int))
                        { param = new DBParameter((string)dbParamNames[i],DbType.Int32 , (int)o); }
                        else if (o.GetType() == typeof(System.Int16))
                        { param = new DBParameter((string)dbParamNames[i],DbType.Int16,(short)o); }
                        else if (o.GetType() == typeof(string))
                        { param = new DBParameter((string)dbParamNames[i], DbType.String, ((string)o).Length, (string)o); }
                        else if (o.GetType() == typeof(double))
                        { param = new DBParameter((string)dbParamNames[i], DbType.Double, (double)o); }
                        else if (o.GetType() == typeof(DateTime))
                        { param = new DBParameter((string)dbParamNames[i], DbType.DateTime, (DateTime)o); }
                        else
                        { param = new DBParameter((string)dbParamNames[i], DbType.Object, o); }
                        localParams.Add(param);
                    }
					// The SET column list is built from the same names array as the parameters, so
					// each column lines up with its parameter by name and position.
					QG.FormUpdateStmt(ETables.eTableDim,(string[]) dbParamNames.ToArray(typeof(string)),modelID);
					QG.WherePhrase.AddCompareCondition(default(ETables),"Id",CompareOperator.Equal);
                    // The Id parameter is appended after all the value parameters, matching the
                    // WHERE condition that follows the SET list.
                    param =  new DBParameter("Id",System.Data.DbType.Int32 ,dimID);
                    localParams.Add(param);
                    string qry = QG.GenerateQuery();
                    // RunSQL is used because an update returns no rows to read.
                    this.qE.RunSQL(qry,true,(DBParameter[]) localParams.ToArray(typeof(DBParameter)));
                    QG.Dispose();
                }
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            { ContextUtil.SetAbort(); Global.CtxRaiseError(ex, modName, "::UpdateDimension()"); }
        }


        #endregion

  
    }
}
