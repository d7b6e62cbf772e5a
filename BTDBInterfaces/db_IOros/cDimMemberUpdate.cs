/*
 * Writes dimension members to a model's database. Adding and deleting go through model-specific
 * stored procedures, field edits are turned from an XML property list into a generated UPDATE
 * statement, and name/refnum changes use their own procedure. Each public method runs in a COM+
 * context. It votes to commit with SetComplete when every step succeeds, and to abort with
 * SetAbort when any step throws, after which the error goes to Global.CtxRaiseError. Add and
 * delete also call BusTierHelpers: after the insert for add, before the delete procedure for
 * delete. Only UpdateDimMember uses the QueryGen field; all methods share the QueryExecutor
 * instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using ABCRESHUBLib;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
    /// <summary>
    /// Manage (add/update/delete) Dimension member hierarchy.
    /// </summary>
    [Guid("69C784A6-E167-4d5e-ACD2-BE36E369CE62")]
    [ProgId("garretra.abcm.Datatier.DimMemberUpdate")]
    [ComponentAccessControl(true)]
    [EventTrackingEnabled(true), Synchronization(SynchronizationOption.Required), Transaction(TransactionOption.Supported)]
    [JustInTimeActivation(true), MustRunInClientContext(false), ClassInterface(ClassInterfaceType.None)]
    [Description("Manage (add/update/delete) Dimension member hierarchy.")]
    [System.ComponentModel.DesignerCategory("code")]
    [DebuggerStepThrough()]
    public class cDimMemberUpdate : ServicedComponent, IDimMemberUpdate
    {
        /// <summary>
        /// Tag passed with the method name to Global.CtxRaiseError, so a raised error names the
        /// component it came from.
        /// </summary>
        private const string MODULE_NAME = "db_IOros:cDimMemberUpdate";

        /// <summary>
        /// Statement builder owned by this instance; only UpdateDimMember uses it.
        /// </summary>
        private QueryGen queryGen = null;
        /// <summary>
        /// Taken from QueryExecutor.Instance rather than created for each object.
        /// </summary>
        private QueryExecutor qE = null;

        public cDimMemberUpdate()
        {
            // A failure here is rethrown with the same message and the original's inner exception,
            // so the component cannot be constructed without both helpers.
            try
            {
                queryGen = new QueryGen();
                qE = QueryExecutor.Instance;
            }
            catch (Exception x)
            {
                throw new Exception(x.Message, x.InnerException);
            }
        }

        #region "IDimMemberUpdate members"

		/// <summary>
		/// Add a member to the DimMember, DimMemberHierarcy, and DimMemberHierarchyRef tables
		/// </summary>
		/// <param name="modelID">Model ID</param>
		/// <param name="ID">New ID</param>
		/// <param name="dimID">Dimension the member belongs to</param>
		/// <param name="parentID">Member's parent ID</param>
		/// <param name="name">Member's name</param>
		/// <param name="refNum">Member's reference number</param>
		/// <param name="level">The member's level</param>
        public void AddDimMember(int modelID, int ID, int dimID, int parentID, string name, string refNum, int level)
        {
            try
            {
                // The procedure name is formed from modelID, so each model's own DimMember_Add
                // procedure is called.
                string queryString = Global.FormSPName(modelID, "DimMember_Add");

				// Text parameters are sized to the exact string length. A null refNum or name
				// throws at .Length before the procedure runs and ends in the catch, which votes
				// to abort.
				qE.RunSP(queryString, true, 
                         new DBParameter("memberId", System.Data.DbType.Int32, ID), 
						 new DBParameter("dimId", System.Data.DbType.Int32, dimID), 
						 new DBParameter("refnum", System.Data.DbType.String, refNum.Length, refNum), 
						 new DBParameter("parentId", System.Data.DbType.Int32, parentID), 
						 new DBParameter("name", System.Data.DbType.String, name.Length, name), 
						 new DBParameter("level", System.Data.DbType.Int32, level) );

                //if this is not the top node make sure the parent is not marked as a leaf. 
                if(parentID > 0)
                {
                    // Reached only after the insert succeeded. A parentID of 0 or less marks a top
                    // node, so this step is skipped for it.
                    BusTierHelpers btH = new BusTierHelpers();
                    btH.OnDimMemberAdd(modelID, dimID, parentID);
                }

                ContextUtil.SetComplete();
            }
            catch(Exception x)
            {
                // Votes to abort; when the caller supplied a transaction, the insert above is
                // rolled back with it.
                ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::AddDimMember()");            
            }
        }

		/// <summary>
		/// Delete a member from the DimMember, DimMemberHierarcy, and DimMemberHierarchyRef tables
		/// </summary>
		/// <param name="modelID">Model ID</param>
		/// <param name="dimensionID">Dimension the member belongs to</param>
		/// <param name="ID">Member's ID</param>
        public void DeleteDimMember(int modelID, int dimensionID, int ID)
        {
            try
            {
                // Called before the delete procedure, so it runs while the member row still
                // exists; if it throws, the procedure is never run.
                BusTierHelpers btH = new BusTierHelpers();
                btH.OnDimMemberDelete(modelID, dimensionID, ID);

                string queryString = Global.FormSPName(modelID, "DimMember_DeleteById");

				qE.RunSP(queryString, true,
					     new DBParameter("dimMemberId", System.Data.DbType.Int32, ID),
						 new DBParameter("dimId", System.Data.DbType.Int32, dimensionID) );

                ContextUtil.SetComplete();
            }
            catch (Exception x)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::DeleteDimMember()");   
            }
        }

		/// <summary>
		/// Update fields in the underlying DimMember table for a member.
		/// </summary>
		/// <param name="modelID">Model ID</param>
		/// <param name="ID">Member's ID</param>
		/// <param name="xmlProps">List of properties to be updated (Fields/Values)</param>
        public void UpdateDimMember(int modelID, int ID, string xmlProps)
        {
            try
            {
                // These initial lists are replaced by the out arguments of the next call.
                ArrayList propIDs = new ArrayList();
                ArrayList propValues = new ArrayList();
                ArrayList colValues;
                ArrayList colNames;
                BusTierHelpers btH = new BusTierHelpers();
                // Splits xmlProps into property ids/values and column names/values. colNames and
                // colValues are read below as parallel lists, index by index.
                btH.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIDs, out propValues, out colNames, out colValues);

                //Update the Dim
                if ((colValues.Count > 0) && (colNames.Count > 0))
                {
                    ArrayList parameters = new ArrayList();
                    DBParameter param;
                    int i;
                    object val;
                    for ( i = 0; i < colNames.Count; i += 1)
                    {
                        // A null value throws at GetType and ends in the catch.
                        val = colValues[i];
                        // The runtime type picks the DbType. Example: colNames {"Name","Level"}
                        // with colValues {"Cost pool", (short)2} gives a String parameter of size
                        // 9, then an Int16 parameter. Any type not listed falls to DbType.Object.
                        if (val.GetType() == typeof(System.Int32))
                        {
                            param = new DBParameter((string) colNames[i], System.Data.DbType.Int32, (int) val);
                        }
                        else if (val.GetType() == typeof(System.Int16))
                        {
                            param = new DBParameter((string) colNames[i], System.Data.DbType.Int16, (short) val);
                        }

                        else if (val.GetType() == typeof(System.String))
                        {
                            param = new DBParameter((string) colNames[i], System.Data.DbType.String, ((string)val).Length, (string) val);
                        }
                        else if (val.GetType() == typeof(System.Double))
                        {
                            param = new DBParameter((string) colNames[i], System.Data.DbType.Double, (double) val);
                        }
                        else if (val.GetType() == typeof(System.DateTime))
                        {
                            param = new DBParameter((string)colNames[i], System.Data.DbType.DateTime, (DateTime)val);
                        }
                        else
                            param = new DBParameter((string) colNames[i], System.Data.DbType.Object, val);

                        parameters.Add(param);
                    }

                    // Builds an UPDATE on this model's DimMember table for exactly the parsed
                    // columns; the Id condition limits it to one member.
                    queryGen.FormUpdateStmt(ETables.etDimMember, (string[]) colNames.ToArray(typeof(string)), modelID);
                    queryGen.WherePhrase.AddCompareCondition(default(ETables), "Id", CompareOperator.Equal);
                    // Appended after every column parameter, matching the order in which the SET
                    // columns and then the WHERE condition were given to queryGen.
                    param = new DBParameter("Id", System.Data.DbType.Int32, ID);
                    parameters.Add(param);

                    string strSQL = queryGen.GenerateQuery();
                    qE.RunSQL(strSQL, true, (DBParameter[]) parameters.ToArray(typeof(DBParameter)));
                }

                ContextUtil.SetComplete();
            }
            catch (Exception x)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::UpdateDimMember()");            
            }
        }

		/// <summary>
		/// Updates the name or reference number for a member.
		/// </summary>
		/// <param name="modelID">Model ID</param>
		/// <param name="ID">Member's ID</param>
		/// <param name="name">Member's name</param>
		/// <param name="refNum">Member's reference number.</param>
        public void UpdateDimMemberNameRefnum(int modelID, int ID, string name, string refNum)
        {
            try
            {
                // Unlike UpdateDimMember, this always writes both fields, so neither name nor
                // refNum may be null.
                string queryString = Global.FormSPName(modelID, "DimMember_UpdateNameRefnum");

				qE.RunSP(queryString, true,
						 new DBParameter("Id", System.Data.DbType.Int32, ID), 
						 new DBParameter("Name", System.Data.DbType.String, name.Length, name), 
						 new DBParameter("refNum", System.Data.DbType.String, refNum.Length, refNum) );

                ContextUtil.SetComplete();
            }
            catch (Exception x)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(x, MODULE_NAME, "::UpdateDimMemberNameRefNum()");            
            }
        }

		#endregion

		#region IServicedComponent Methods
		/// <summary>
		/// No construction string is read. These lifecycle hooks add nothing to the base behavior.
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
		/// Returning true allows COM+ to pool the instance when it is deactivated. With
		/// just-in-time activation, that happens once a method votes with SetComplete or SetAbort.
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
