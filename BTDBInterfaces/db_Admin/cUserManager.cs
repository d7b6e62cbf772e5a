/*
 * Provides user administration as a COM+ serviced component: finding a user id from an NT SID,
 * adding and deleting users, checking admin status, and reading user lists, roles and licences.
 * Most methods call a named stored procedure through the shared QueryExecutor. GetUserSIDFromId
 * instead builds SQL with the QueryGen field and then runs it. Each call votes on the COM+
 * context: SetComplete on success, or SetAbort on any exception before the exception goes to
 * Global.CtxRaiseError. If that handler returns, callers get the method's starting value of 0,
 * false or null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Admin;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;


namespace garretra.abcm.Datatier.BTDBInterfaces.db_Admin
{
	/// <summary>
	/// JustInTimeActivation works with the SetComplete and SetAbort calls to let COM+ deactivate
	/// the instance when each method returns. Transaction Supported enlists the instance in a
	/// caller's transaction only when one exists, so SetAbort dooms that transaction.
	/// </summary>
	[ComponentAccessControl(true)]
	[MustRunInClientContext(false)]
	[EventTrackingEnabled(true)]
	[Transaction(TransactionOption.Supported)]
	[Synchronization(SynchronizationOption.Required)]
	[ClassInterface(ClassInterfaceType.None)]
	[Description("Admin User Manager.")]
	[JustInTimeActivation(true)]
	[Guid("3EBC9834-9FC6-4dda-BDB7-D247EF70507B")]
	[ProgId("garretra.abcm.Datatier.UserManager")]
	public class cUserManager : ServicedComponent, IUserManager
	{
		const string MODULE_NAME = "UserManager";
		/// <summary>
		/// Query builder kept for the life of the instance; only GetUserSIDFromId uses it here.
		/// Synchronization Required stops COM+ from running two calls on one instance at once.
		/// </summary>
		QueryGen oQGen = null;
		QueryExecutor queryExecutor = null;

		public cUserManager()
		{
			// Construction failures go to the same error handler as the methods rather than being
			// thrown directly; if that handler returns, the fields stay null.
			try
			{
				oQGen = new QueryGen();								
				queryExecutor = QueryExecutor.Instance;
			}
			catch(Exception e)
			{
				Global.CtxRaiseError(e, MODULE_NAME, "::cUSerManager()");
			}
		}
		
		public int GetUserIdFromSID(string strNTSID)
		{
			int id = 0;
			try
			{
				   // The id comes back through the nUserId output parameter. The SID's length
				   // sizes the input parameter, so a null SID throws inside the try and takes the
				   // abort path.
				   id = this.queryExecutor.RunSPReturnInteger("AD_UserIdForNTUser_Get", false,
				                                       new DBParameter ("NTUserSID",            DbType.String, strNTSID.Length, strNTSID),   
	                                                   new DBParameter ("nUserId",              DbType.Int32, null, ParameterDirection.Output));	
				
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				// Voting abort before calling the handler means any enclosing transaction is
				// already doomed whether or not the handler throws.
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetUserIdFromSID()");								
			}
			return id;
		}
			
		
		public int AddUser (string strNTSID)
		{
			int new_uid = 0;
			try 
			{
				new_uid = this.queryExecutor.RunSPReturnInteger ("AD_User_Add", false,
                    new DBParameter ("ntSid",               DbType.String, strNTSID.Length,   strNTSID),
					new DBParameter ("UserId",               DbType.Int32, null, ParameterDirection.Output)
				);

				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::AddUser()");								
			}
			return new_uid;
		}
		
				
		public bool DeleteUser(int nUserId)
		{
			try
			{
                // Nothing from the procedure is read back, so a delete that matches no row still
                // reaches SetComplete.
                this.queryExecutor.RunSP ("AD_User_Delete", false,
                    new DBParameter("UserId", DbType.Int32, nUserId)
				);

				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::DeleteUser()");								
			}
			// Returns true whenever control gets here, so failures show only through the error
			// handler and not through the result.
			return true;
		}
		
		
		public bool IsAdmin(int nUserId)
		{
			int isAdmin = 0;
			try
			{
				isAdmin = this.queryExecutor.RunSPReturnInteger ("AD_IsUserAdmin", false, 
				    new DBParameter ("UserId", DbType.Int32, nUserId),
					new DBParameter ("RetVal", DbType.Int32, null, ParameterDirection.Output)
				);

				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::IsAdmin()");								
			}
			// Any positive value from the RetVal output counts as admin: 1 or 2 give true, while 0
			// or a negative value gives false.
			return (isAdmin > 0);
		}


        public _CABMDataSet GetUsers()
		{
			_CABMDataSet ds = null;
			try
			{
                // No parameters are bound; the empty array only satisfies the call's signature.
                ds = this.queryExecutor.RunSPReturnDS ("AD_Users_Get", false, new DBParameter[]{ });
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetUsers()");								
			}
			return ds;			
		}
		
        public _CABMDataSet GetUserSIDFromId(int nUserId)
		{
			_CABMDataSet ds = null;
			try
			{
				string sql;

				// Builds a one-column select of the NT SID from the user table, with an equality
				// test on the user id. The value for that test is bound as the Id parameter when
				// the SQL runs.
				ABCTYPESLib.ETables[] oTable = new ABCTYPESLib.ETables[]{ABCTYPESLib.ETables.eUser};
				ABCTYPESLib.EProperty[] oProperty = new ABCTYPESLib.EProperty[]{ABCTYPESLib.EProperty.eNTSid};
				oQGen.FormSelectStmt(oTable, oProperty, -1);  //-1 retrieve all records
				oQGen.WherePhrase.AddCompareCondition(ABCTYPESLib.ETables.eUser, ABCTYPESLib.EProperty.epnUserID, CompareOperator.EQ);
				sql= oQGen.GenerateQuery();

				ds= this.queryExecutor.RunSQLReturnDS(sql, false, new DBParameter("Id", DbType.Int32, nUserId));
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetUserSIDFromId()");								
			}
			return ds;			
		}
		
        public _CABMDataSet GetOperationalRolesForUser(int nUserId)
		{
			_CABMDataSet ds = null;
			try
			{
                ds = this.queryExecutor.RunSPReturnDS ("AD_UserOpRoles_Get", false, new DBParameter ("UserId", DbType.Int32, nUserId));
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetOperationalRolesForUser()");								
			}
			return ds;			
		}
		
        public _CABMDataSet GetOrganizationRolesForUser(int nUserId)
		{
			_CABMDataSet ds = null;
			try
			{
                ds = this.queryExecutor.RunSPReturnDS ("AD_UserOrgRoles_Get", false, new DBParameter ("UserId", DbType.Int32, nUserId));
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetOrganizationRolesForUser()");								
			}
			return ds;			
		}
		
        public _CABMDataSet GetLicenseForUser(int nUserId)
		{
			_CABMDataSet ds = null;
			try
			{
                ds = this.queryExecutor.RunSPReturnDS ("AD_UserLicense_Get", false, new DBParameter ("UserId", DbType.Int32, nUserId));
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetLicenseForUser()");								
			}
			return ds;			
		}
		
		public bool RemoveAllUserOpRoles(int nUserId)
		{
			try
			{
                // Like DeleteUser, this method returns true once control leaves the try/catch,
                // whether or not any rows were removed.
                this.queryExecutor.RunSP ("AD_UserFromOpRoles_DeleteAll", false, new DBParameter ("UserId", DbType.Int32, nUserId));

				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetLicenseForUser()");								
			}
			return true;
		}
		
		
		public bool RemoveAllUserOrgRoles(int nUserId)
		{
			try
			{
                this.queryExecutor.RunSP ("AD_UserFromOrgRoles_DeleteAll", false, new DBParameter ("UserId", DbType.Int32, nUserId));
				
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::RemoveAllUserOrgRoles()");								
			}
			return true;
		}


		public _CABMDataSet GetLicenseForUserByProduct(int nUserId, string strProductGUID)
		{
			_CABMDataSet ds = null;
			try
			{
				// The product GUID string sizes its own parameter, so a null GUID throws inside
				// the try and goes through the abort path.
				ds = this.queryExecutor.RunSPReturnDS ("AD_UserLicenseByProduct_Get", false, 
				    new DBParameter ("UserId",			DbType.Int32,			nUserId),
					new DBParameter ("ProductGUID",		DbType.String, strProductGUID.Length,  strProductGUID)
				);
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{			
				ContextUtil.SetAbort();				
				Global.CtxRaiseError(e, MODULE_NAME, "::GetLicenseForUserByProduct()");								
			}
			return ds;	
		}

		/// <summary>
		/// Construct, Activate and Deactivate do nothing, so the instance keeps no per-activation
		/// state beyond the fields set in the constructor.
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
		/// Allows COM+ to return the instance to an object pool instead of destroying it when
		/// pooling is configured. A reused instance keeps its QueryGen and QueryExecutor.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
