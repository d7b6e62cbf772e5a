/*
 * Adds, renames and deletes the levels of one dimension in a model by calling stored procedures.
 * Each public method builds the procedure name with Global.FormSPName from the model id and a base
 * name. It runs the procedure through the shared QueryExecutor, then votes SetComplete so COM+ can
 * finish the call. On any exception it votes SetAbort and passes the error to Global.CtxRaiseError
 * with this module's name.
 */
using System;
using System.EnterpriseServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Adds, deletes and updates dimension Levels. 
	/// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [Transaction(TransactionOption.Supported)]
    [Description("Manage (Add/Update/Delete) dimension Levels.")]
    [ComponentAccessControl(true)]
    [SynchronizationAttribute(SynchronizationOption.Required)]
    [JustInTimeActivation(true)]
    [EventTrackingEnabled(true)]
    [MustRunInClientContext(false)]

    [System.Runtime.InteropServices.GuidAttribute("CBA7823C-EA3D-477e-A118-CB2E43DD5645")]
    [System.Runtime.InteropServices.ProgIdAttribute("garretra.abcm.Datatier.DimLevelUpdate")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class cDimLevelUpdate : ServicedComponent, IDimLevelUpdate
    {
        #region DECLARATIONS

        /// <summary>
        /// Passed to Global.CtxRaiseError together with the method name, so reported errors show
        /// which component and method failed.
        /// </summary>
        const string MODULE_NAME = "db_IOros:cDimLevelUpdate";
        
        // variables for serviced component access
        QueryGen queryGen = null; // query generator
        QueryExecutor qE = null;  // query return command
        #endregion 
	
		#region Constructor
		/// <summary>
		/// Builds the query generator and takes the QueryExecutor singleton, which is the object
		/// every method runs its procedure through.
		/// </summary>
		public cDimLevelUpdate():base()
		{
            try
            {
                //get an instance to the query generator and executer
                queryGen = new QueryGen();
                qE = QueryExecutor.Instance;
                
            }
			catch(Exception e){
                // Only the message and inner exception are carried into the new exception.
                throw new System.Exception(e.Message,e.InnerException);
            }
		}
		#endregion
            
        #region AddLevel
        /// <summary>
        /// The level name is sent with a size equal to its own length. A null Name throws while the
        /// parameters are built, before the procedure runs, and so takes the SetAbort path.
        /// </summary>
        public void AddLevel(int modelID, int dimensionID, string Name)
        {
            try
            {
                string spName = Global.FormSPName(modelID, "DimLevel_Add");
                // The alterDimMember flag is always sent as 1 from here.
                this.qE.RunSP(spName, true, new DBParameter("dimId", System.Data.DbType.Int32, dimensionID), new DBParameter("dimLevelName", System.Data.DbType.String, Name.Length, Name), new DBParameter("alterDimMember", System.Data.DbType.Int32, 1));
                // Votes that the work is done and consistent, so a transaction the caller brought
                // in may commit.
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                // Votes against any transaction this call joined; under
                // TransactionOption.Supported there is one only if the caller brought it.
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::AddLevel()");
            }
        }
		#endregion

        #region DeleteLevel

		/// <summary>
		/// The level is named by its number within the dimension, not by its name.
		/// </summary>
		public void DeleteLevel(int modelID, int dimensionID, int level)
		{
			try
			{
                string spName = Global.FormSPName(modelID, "DimLevel_Delete");
                this.qE.RunSP(spName, true, new DBParameter("dimId", System.Data.DbType.Int32, dimensionID), new DBParameter("dimLevel", System.Data.DbType.Int32, level));
                ContextUtil.SetComplete();
            }
			catch (Exception e)
			{
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::DeleteLevel()");
            }
		}
		#endregion

		#region UpdateLevel
        
		/// <summary>
		/// Renames the level given by dimension and level number. As in AddLevel, a null Name fails
		/// before the procedure is called.
		/// </summary>
		public void UpdateLevel(int modelID, int dimensionID, int level, string Name)
		{
			try
			{
                string spName = Global.FormSPName(modelID, "DimLevel_Update");
                this.qE.RunSP(spName, true, new DBParameter("dimId", System.Data.DbType.Int32, dimensionID), new DBParameter("dimLevel", System.Data.DbType.Int32, level), new DBParameter("dimLevelName", System.Data.DbType.String, Name.Length, Name));
                ContextUtil.SetComplete();
            }
			catch (Exception e)
			{
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::UpdateLevel()");
            }
		}
		#endregion      

        #region Implementation of abstract methods in ServicedComponent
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
        /// Reports to COM+ that an instance may be returned to a pool rather than destroyed.
        /// </summary>
        protected override bool CanBePooled()
        {
           return true;
        }
        #endregion

		#region Dispose

		/// <summary>
		/// Object is going away, so we clean up.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Call Dispose on your base class.
			base.Dispose(disposing);
		}
		#endregion
    }

}
