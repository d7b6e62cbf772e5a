/*
 * Exposes operational-role data as a COM+ serviced component that reads the role list, lists a
 * role's users, and adds or removes user memberships. The role list comes from generated SQL;
 * every other call runs a named stored procedure through the shared QueryExecutor singleton. Each
 * public method follows the same pattern: run one database call, vote SetComplete on success, or
 * vote SetAbort and pass the exception to Global.CtxRaiseError on failure. Methods share no
 * per-call state, so they can be called in any order.
 */
using System;

using System.EnterpriseServices;
using System.Runtime.InteropServices;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;

using System.Data;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_Admin
{
    /// <summary>
    /// Transaction Supported enlists the component in the caller's COM+ transaction when one
    /// exists, so SetAbort in any method dooms that whole transaction; JIT activation with
    /// SetComplete lets COM+ deactivate the object after each call.
    /// </summary>
    [ComponentAccessControl(true)]
    [EventTrackingEnabled(true)]
    [Synchronization(SynchronizationOption.Required)]
    [Transaction(TransactionOption.Supported)]
    [MustRunInClientContext(false)]
    [Description("Admin Operational Role Manager.")]
    [JustInTimeActivation(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B957D406-A92C-4451-A5A4-0FFE3ADC337D")]
    [ProgId("garretra.abcm.Datatier.OpRoleManager")]
    public class cOpRoleManager : ServicedComponent, IOpRoleManager
    {
        /// <summary>
        /// Both fields are set here, and every method's database call goes through the same
        /// QueryExecutor.Instance object.
        /// </summary>
        public cOpRoleManager() 
        {
            oQGen = new QueryGen();
            queryExecutor = QueryExecutor.Instance;
        }

        #region CONSTANTS
        const string MODULE_NAME = "OpRoleManager";
        #endregion
        #region ClassData
        private QueryGen oQGen = null;

        private QueryExecutor queryExecutor = null;
        #endregion ClassData


        /// <summary>
        /// Returns every column of every row in the operational-role table; the generated SQL has
        /// no placeholders, so an empty parameter array is passed.
        /// </summary>
        public _CABMDataSet GetOperationalRoles()
        {
            _CABMDataSet oDataSet = null;

            try
            {
                string strSQL;

                // A fresh QueryGen is built for this call rather than the oQGen field.
                QueryGen oQG = new QueryGen();
                oQG.FormSelectStmt(new ABCTYPESLib.ETables[] { 
                    ABCTYPESLib.ETables.kADOpRoleTable }, 
                    new string[] { "*" }, -1);
                strSQL = oQG.GenerateQuery();

                oDataSet = queryExecutor.RunSQLReturnDS(strSQL, false, new DBParameter[] { });

                // SetComplete marks the work consistent and done, letting a surrounding
                // transaction commit and the JIT-activated object be released.
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                // SetAbort votes to roll back any enclosing transaction before the error is
                // reported.
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetOperationalRoles()");
            }

            // Stays null when the query failed and CtxRaiseError returns instead of throwing.
            return oDataSet;
        }

        // Get users for Operational Role
        public _CABMDataSet GetUsersForOperationalRole(int nOpRole)
        {
            _CABMDataSet oDataSet = null;
            try
            {
                // The role id is bound as a typed Int32 parameter, not concatenated into SQL text.
                oDataSet = queryExecutor.RunSPReturnDS(
                    "AD_OpRoleUsers_Get",
                    false,
                    new DBParameter("OpRoleId", DbType.Int32, nOpRole));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetUSersForOperationalRole()");
            }
            return oDataSet;
        }

        public void AddUserToOpRole(int nOpRole, int nUserId)
        {
            try
            {
                // Each membership change is one stored procedure call, so adding and removing
                // users depends only on what the procedures do with the id pair.
                queryExecutor.RunSP(
                    "AD_UserToOpRole_Add",
                    false,
                    new DBParameter("OpRoleId", DbType.Int32, nOpRole),
                    new DBParameter("UserId", DbType.Int32, nUserId));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::AddUserToOpRole()");
            }        
        }

        public void RemoveUserFromOpRole(int nOpRole, int nUserId)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_UserFromOpRole_Delete",
                    false,
                    new DBParameter("OpRoleId", DbType.Int32, nOpRole),
                    new DBParameter("UserId", DbType.Int32, nUserId));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RemoveUserFromOpRole()");
            }        
        }

        public void RemoveAllUsersFromOpRole(int nOpRole)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_UsersFromOpRole_DeleteAll",
                    false,
                    new DBParameter("RoleId", DbType.Int32, nOpRole));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RemoveAllUsersFromOpRole()");
            }        
        }


        #region Overrides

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
        /// Returning true tells COM+ this instance may be returned to an object pool after
        /// deactivation instead of being destroyed.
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
    }
}
