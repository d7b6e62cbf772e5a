/*
 * Manages organizational roles through a COM+ serviced component: creating, renaming and deleting
 * roles, listing roles and their users, and changing user memberships. Most methods run one named
 * stored procedure through the QueryExecutor singleton; listing roles and the duplicate check in
 * AddOrgRole use SQL built by the shared oQGen field. Each method votes SetComplete on success, or
 * SetAbort and then Global.CtxRaiseError on any exception, so a failure rolls back an enclosing
 * COM+ transaction. AddOrgRole is the only method with a branch: it looks up the name first and
 * creates the role only when the lookup gives no positive id.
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
    [ComponentAccessControl(true)]
    [EventTrackingEnabled(true)]
    [Synchronization(SynchronizationOption.Required)]
    [Transaction(TransactionOption.Supported)]
    [MustRunInClientContext(false)]
    [Description("Admin Organzational Role Manager.")]
    [JustInTimeActivation(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0580F022-BDEE-485e-8E26-81940254F084")]
    [ProgId("garretra.abcm.Datatier.OrgRoleManager")]

    public class cOrgRoleManager : ServicedComponent, IOrgRoleManager
    {
        /// <summary>
        /// oQGen is kept for the object's life and reused by AddOrgRole and GetOrganizationRoles,
        /// each of which forms a new statement on it before generating SQL.
        /// </summary>
        public cOrgRoleManager() 
        {
            oQGen = new QueryGen();
            queryExecutor = QueryExecutor.Instance;
        }

        #region CONSTANTS
        const string MODULE_NAME = "OrgRoleManager";
        #endregion
        #region ClassData
        private QueryGen oQGen = null;

        private QueryExecutor queryExecutor = null;
        #endregion ClassData

        /// <summary>
        /// Returns -1 when a role with this name already has a positive id, otherwise the integer
        /// returned by the add procedure; for example, an existing role with id 7 makes the lookup
        /// yield 7 and the method return -1 without inserting.
        /// </summary>
        public int AddOrgRole(string strName)
        {
            int nRetValue = 0;

            try
            {
                int nValue = 0;

                string strSQL;

                // Selects only the role id column, filtered by name equality in the where phrase
                // built next.
                oQGen.FormSelectStmt(
                    new ABCTYPESLib.ETables[] { 
                        ABCTYPESLib.ETables.kADOrgRoleTable }, 
                    new ABCTYPESLib.EProperty[] {
                        ABCTYPESLib.EProperty.kADOrgRoleID }, -1);
                oQGen.WherePhrase.AddCompareCondition(
                    ABCTYPESLib.ETables.kADOrgRoleTable, 
                    ABCTYPESLib.EProperty.kADOrgRoleName, 
                    CompareOperator.EQ);
                oQGen.WherePhrase.AddCaseFunctionToWhereColumns("0=1");

                strSQL = oQGen.GenerateQuery();

                // Convert.ToInt32 turns a null result, as for a name with no match, into 0, which
                // sends control to the insert branch.
                nValue = Convert.ToInt32(queryExecutor.RunSQLReturnObject(
                    strSQL, 
                    false, 
                    new DBParameter("Name", DbType.String, strName.Length, strName)));

                if (nValue > 0)
                {
                    nRetValue = -1;
                }
                else
                {
                    // RoleId is declared as an output parameter with no input value, and the
                    // method returns the integer that RunSPReturnInteger gives back.
                    nRetValue = queryExecutor.RunSPReturnInteger(
                        "AD_OrganizationRole_Add",
                        false,
                        new DBParameter("Name", DbType.String, strName),
                        new DBParameter("RoleId", DbType.Int32, null, ParameterDirection.Output));
                }

                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::AddOrgRole()");
            }

            // Remains 0 if an exception occurred and CtxRaiseError returned.
            return nRetValue;
        }

        public void DeleteOrgRole(int nOrgRole)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_OrgRole_Delete",
                    false,
                    new DBParameter("OrgRoleId", DbType.Int32, nOrgRole));

                ContextUtil.SetComplete();
            }
            catch(Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::DeleteOrgRole()");
            }
        }

        /// <summary>
        /// Unlike AddOrgRole, no existing-name lookup runs before the rename procedure.
        /// </summary>
        public void RenameOrgRole(int nOrgRole, string strNewName)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_OrgRole_Rename",
                    false,
                    new DBParameter("OrgRoleId", DbType.Int32, nOrgRole),
                    new DBParameter("Name", DbType.String, strNewName));

                ContextUtil.SetComplete();
            }
            catch(Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RenameOrgRole()");
            }
        }

        public void AddUserToOrgRole(int nOrgRole, int nUserId)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_UserToOrgRole_Add",
                    false,
                    new DBParameter("OrgRoleId", DbType.Int32, nOrgRole),
                    new DBParameter("UserId", DbType.Int32, nUserId));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::AddUserToOrgRole()");
            }        
        }       

        public void RemoveUserFromOrgRole(int nOrgRole, int nUserId)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_UserFromOrgRole_Delete",
                    false,
                    new DBParameter("OrgRoleId", DbType.Int32, nOrgRole),
                    new DBParameter("UserId", DbType.Int32, nUserId));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RemoveUserFromOrgRole()");
            }        
        }

        /// <summary>
        /// All memberships for the role are removed in a single procedure call.
        /// </summary>
        public void RemoveAllUsersFromOrgRole(int nOrgRole)
        {
            try
            {
                queryExecutor.RunSP(
                    "AD_UsersFromOrgRole_DeleteAll",
                    false,
                    new DBParameter("UserId", DbType.Int32, nOrgRole));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::RemoveAllUsersFromOrgRole()");
            }        
        }

        /// <summary>
        /// Reads every column of every organizational role using the shared oQGen; the query
        /// carries no parameters.
        /// </summary>
        public _CABMDataSet GetOrganizationRoles()
        {
            _CABMDataSet oDataSet = null;

            try
            {
                string strSQL;

                oQGen.FormSelectStmt(new ABCTYPESLib.ETables[] { 
                    ABCTYPESLib.ETables.kADOrgRoleTable }, 
                    new string[] { "*" }, -1);
                strSQL = oQGen.GenerateQuery();

                oDataSet = queryExecutor.RunSQLReturnDS(strSQL, false, new DBParameter[] { });

                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetOrganizationRoles()");
            }

            return oDataSet;
        }
       
        /// <summary>
        /// Returns null if the procedure call fails and CtxRaiseError does not throw.
        /// </summary>
        public _CABMDataSet GetUsersForOrganizationRole(int nOrgRole)
        {
            _CABMDataSet oDataSet = null;

            try
            {
                oDataSet = queryExecutor.RunSPReturnDS(
                    "AD_OrgRoleUsers_Get",
                    false,
                    new DBParameter("OrgRoleId", DbType.Int32, nOrgRole));

                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetUsersForOrganizationRole()");
            }

            return oDataSet;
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
        /// Allows COM+ to return the deactivated instance to an object pool; Activate and
        /// Deactivate do nothing, so a pooled instance keeps its oQGen and QueryExecutor
        /// references.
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
