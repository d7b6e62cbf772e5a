/*
 * A COM+ serviced component that inserts, updates, deletes and looks up rows of the drivers table
 * for one model, covering both drivers and driver centers. Each method builds its SQL through the
 * shared QueryGen and runs it on the QueryExecutor singleton with named DBParameter values. On
 * success it votes with ContextUtil.SetComplete. On any exception it votes SetAbort and passes the
 * exception to Global.CtxRaiseError. UpdateDriver and DeleteDriver first fill BusTierHelpers model
 * and driver structures and call the helper's OnDriverUpdate or OnDriverDelete before their own
 * SQL runs. Each statement is rebuilt from a Form...Stmt call and then generated, so no statement
 * carries over from one method call to the next.
 */
using System;
using System.EnterpriseServices;
using System.Collections;
using System.Runtime.InteropServices;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;
using ABCRESHUBLib;
using Global = garretra.abcm.Datatier.BTDBInterfaces.Helpers.Global;
using System.Globalization;
using BusTierHelpers = garretra.abcm.Datatier.BTDBInterfaces.Helpers.BusTierHelpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Serviced component that adds, finds, updates and deletes drivers and driver centers.
	/// </summary>
	/// 
	[Serializable()]
	[ComponentAccessControl(true)]
	[EventTrackingEnabled(true)]
	[MustRunInClientContext(false)]
	[JustInTimeActivation(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("garretra.abcm.Datatier.DriverUpdate")]
	[Transaction(TransactionOption.Supported)]
	[Description("Driver Update")]
	[Synchronization(SynchronizationOption.Required)]
	[Guid("31D9238E-34D0-4408-A4BE-5E6B1E46C7E6")]
	public class cDriverUpdate : ServicedComponent, IDisposable, garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros.IDriverUpdate
	{
		#region Class Constants

		/// <summary>
		/// Passed to Global.CtxRaiseError by every catch block in the class as the module name,
		/// together with the method name.
		/// </summary>
		private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.DriverUpdate";

		#endregion

		#region Class Variables

		/// <summary>
		/// Shared by every method except IsDriverUsed, which builds its own QueryGen. Each method
		/// starts with a FormSelectStmt, FormInsertStmt, FormUpdateStmt or FormDeleteStmt call,
		/// then adds its where conditions and generates the SQL.
		/// </summary>
		QueryGen m_queryGen = null;
		/// <summary>
		/// Taken once from QueryExecutor.Instance in the constructor and used for every statement
		/// this object runs.
		/// </summary>
		QueryExecutor qE = null;

		#endregion

		#region Constructor

		public cDriverUpdate()
		{
			m_queryGen = new QueryGen();
			qE = QueryExecutor.Instance;
		}

		#endregion

		#region Interface Implementation

		#region IDriverUpdate Members

		/// <summary>
		/// Finds the driver in the model whose type equals iItemType and whose name equals
		/// DriverName. On a match it returns the Id and sets the two ref arguments from the
		/// ImplementationType and QuantityType columns. With no match it returns 0 and sets them to
		/// 0 and -1.
		/// </summary>
		public int FindExistingIdByName(int lModelId, int iItemType, string DriverName, ref int ExistingDriverType, ref int ExistingQuantityType)
		{
			_CABMDataReader RS = null; 
			int existingId = 0;
			try
			{

				//Returns the original DriverId if there is a match, otherwise returns 0 
				ETables[] m_Tables = new ETables[] { ETables.ABC_DRIVERS};
				EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.DRIVERSIMPLEMENTATIONTYPE, EProperty.DRIVERSQUANTITYTYPE };
				m_queryGen.FormSelectStmt(m_Tables,m_Properties,lModelId);
				// These two equality conditions are filled by the "Type" and "Name" parameters
				// passed to RunSQLReturnRS below.
				m_queryGen.WherePhrase.AddCompareCondition(m_Tables[0],ABCTYPESLib.EProperty.DRIVERSTYPE,CompareOperator.Equal); 
				m_queryGen.WherePhrase.AddCompareCondition(m_Tables[0],EProperty.NAME,CompareOperator.Equal); 
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");
				string sql = m_queryGen.GenerateQuery();
                // iItemType is cast to EItemType and sent as an Int32 parameter.
                RS = qE.RunSQLReturnRS(sql, true, new DBParameter("Type", System.Data.DbType.Int32, (EItemType)iItemType)
                    , new DBParameter("Name", System.Data.DbType.String, DriverName));
				// Only the first returned row is read, so if several drivers share the type and
				// name, the values come from whichever row the reader yields first.
				if (RS.HasRows)
				{
					RS.Read();
					existingId = Convert.ToInt32(RS.GetCollectByName("Id"), NumberFormatInfo.InvariantInfo); 
					ExistingDriverType = Convert.ToInt32( RS.GetCollectByName("ImplementationType"), NumberFormatInfo.InvariantInfo); 
					ExistingQuantityType = Convert.ToInt32(RS.GetCollectByName("QuantityType"), NumberFormatInfo.InvariantInfo); 
				}
				else
				{
					existingId = 0;
					ExistingDriverType = 0;
					ExistingQuantityType = -1;
				}

				if (RS != null)
				{
					RS.Close(); 
				}
				ContextUtil.SetComplete(); 
				return existingId;
			}
			catch(Exception e)
			{
				// The reader is closed on the error path too. If CtxRaiseError returns, the method
				// returns existingId, which is still 0 unless the failure came after the Id was
				// read.
				ContextUtil.SetAbort(); 
				
				if (RS != null)
				{
					RS.Close(); 
				}
				Global.CtxRaiseError(e, modName, "FindExistingIdByName"); 
				return existingId;
			}
		}

		/// <summary>
		/// Inserts a driver with six columns: Id, Name, ParentId, ImplementationType, QuantityType
		/// and Description. The parameter sizes come from the string lengths, so a null strItemName
		/// or strDescription throws at .Length and goes to the catch block.
		/// </summary>
		public void AddDriver(int nModelId, int nDriverId, int nParentId, string strItemName, string strDescription, int nImplId, int nQuantityId)
		{
			try
			{
				// A zero argument means "not given". For example, nImplId 0 is stored as
				// eDTActivity and nQuantityId 0 is stored as eDQTVariable, while any non-zero
				// value is stored unchanged.
				if(nImplId == 0 )
					nImplId = (int) ABCTYPESLib.EDriverType.eDTActivity;
				if( nQuantityId == 0 )
					nQuantityId = (int)ABCTYPESLib.EDriverQuantityType.eDQTVariable;

				EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.NAME 
					, EProperty.DRIVERSPARENTID, EProperty.DRIVERSIMPLEMENTATIONTYPE, EProperty.DRIVERSQUANTITYTYPE, EProperty.DRIVERSDESCRIPTION
                                           };

				m_queryGen.FormInsertStmt(ETables.ABC_DRIVERS, m_Properties,nModelId);
				string sql = m_queryGen.GenerateQuery();

                qE.RunSQL(sql, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)
                    , new DBParameter("Name", System.Data.DbType.String, strItemName.Length, strItemName)
                    , new DBParameter("ParentId", System.Data.DbType.Int32, nParentId)
                    , new DBParameter("ImplementationType", System.Data.DbType.Int32, nImplId)
                    , new DBParameter("QuantityType", System.Data.DbType.Int32, nQuantityId)
                    , new DBParameter("Description", System.Data.DbType.String, strDescription.Length, strDescription));

				ContextUtil.SetComplete(); 

			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "AddDriver"); 
			}
		}

		/// <summary>
		/// Inserts a driver with fifteen columns. Id, ParentId and Name come from the arguments,
		/// and the rest come from vFieldValues, an array of cFieldValue entries keyed by EProperty
		/// codes. Any column with no matching entry keeps the default set below.
		/// </summary>
		public void AddDriver2(int nModelId, int nDriverId, int nParentId, string strDriverName, object vFieldValues)
		{
			try
			{
				//the vFieldValues is an array with a bunch of fields in it, 

				string strSQL = "";
				int ePrimeDriverType = 0;
				int eQuantityType = 0;
				// The defaults are UseFixedQuantities 1 and SequenceNo 1, with every other integer
				// 0 and both strings empty.
				int nUseFixedQuantities = 1;
				int nUseVariableQuantities = 0;
				int nUseWeightedQuantities = 0;
				int nIdleFlowMethod = 0;

				string sDescription = "";
				string sFormula = "";
				int nSequenceNo = 1;
				int nFixedDQOverride = 0;
				int nVariableDQOverride = 0;
				int nUserEnteredCostAllocation = 0;

				EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.DRIVERSPARENTID
					, EProperty.NAME, EProperty.DRIVERSDESCRIPTION, EProperty.DRIVERSIMPLEMENTATIONTYPE, EProperty.DRIVERSQUANTITYTYPE
					, EProperty.DFRMLAFORMULA, EProperty.DRIVERSUSEFIXEDQUANITTIES
					, EProperty.DRIVERSUSEVARIABLEQUANTITIES, EProperty.DRIVERSUSEWEIGHTEDQUANTITIES
					, EProperty.DRIVERSIDLEFLOWMETHOD, EProperty.DRIVERSSEQUENCENO, EProperty.DRIVERSFIXEDQTYOVERRIDE
					, EProperty.DRIVERSVARIABLEQTYOVERRIDE, EProperty.DRIVERSUSERENTEREDCOSTALLOCATION
										};

				m_queryGen.FormInsertStmt(ETables.ABC_DRIVERS, m_Properties,nModelId);
				strSQL = m_queryGen.GenerateQuery();



				// vFieldValues must be an Array whose elements are cFieldValue. Any other type
				// throws InvalidCastException, which is handled by the catch block.
				Array arrFieldValues = (Array) (vFieldValues); 
				int i;
				int cntParams = arrFieldValues.Length; 
				for (i = 0; i < cntParams; i++)
				{
					cFieldValue fVal = (cFieldValue) arrFieldValues.GetValue(i);					 
					// An entry with a null Value is skipped and leaves the earlier value in place,
					// and entries with unlisted Ids are ignored. When two entries share an Id, the
					// later non-null one wins. For example, {SEQUENCENO, 3} followed by
					// {SEQUENCENO, null} leaves nSequenceNo at 3.
					if (fVal.Id == (int)EProperty.DRIVERSIMPLEMENTATIONTYPE & !(fVal.Value == null))
					{
						// Integer values are unboxed with (int), so each must be boxed as an int.
						// A boxed double or short throws here.
						ePrimeDriverType = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSQUANTITYTYPE & !(fVal.Value == null))
					{
						eQuantityType = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSUSEFIXEDQUANITTIES & !(fVal.Value == null))
					{
						nUseFixedQuantities = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSUSEVARIABLEQUANTITIES & !(fVal.Value == null))
					{
						nUseVariableQuantities = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSUSEWEIGHTEDQUANTITIES & !(fVal.Value == null))
					{
						nUseWeightedQuantities = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSIDLEFLOWMETHOD & !(fVal.Value == null))
					{
						nIdleFlowMethod = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSSEQUENCENO & !(fVal.Value == null))
					{
						nSequenceNo = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSFIXEDQTYOVERRIDE & !(fVal.Value == null))
					{
						nFixedDQOverride = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSVARIABLEQTYOVERRIDE & !(fVal.Value == null))
					{
						nVariableDQOverride = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DRIVERSUSERENTEREDCOSTALLOCATION & !(fVal.Value == null))
					{
						nUserEnteredCostAllocation = (int)fVal.Value;
					}
					else if (fVal.Id == (int)EProperty.DFRMLAFORMULA & !(fVal.Value == null))
					{
						// The formula and the description are turned into strings with
						// Global.garretra_CStr rather than by a cast.
						sFormula = Global.garretra_CStr(fVal.Value);
					}
					else if (fVal.Id == (int)EProperty.DRIVERSDESCRIPTION & !(fVal.Value == null))
					{
						sDescription = Global.garretra_CStr(fVal.Value);
					}
				}

                // The parameters are listed in the same order as the property array given to
                // FormInsertStmt above.
                qE.RunSQL(strSQL, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)
                    , new DBParameter("ParentId", System.Data.DbType.Int32, nParentId)
                    , new DBParameter("Name", System.Data.DbType.String, strDriverName.Length, strDriverName)
                    , new DBParameter("Description", System.Data.DbType.String, sDescription.Length, sDescription)
                    , new DBParameter("ImplementationType", System.Data.DbType.Int32, ePrimeDriverType)
                    , new DBParameter("QuantityType", System.Data.DbType.Int32, eQuantityType)
                    , new DBParameter("Formula", System.Data.DbType.String, sFormula.Length, sFormula)
                    , new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, nUseFixedQuantities)
                    , new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, nUseVariableQuantities)
                    , new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, nUseWeightedQuantities)
                    , new DBParameter("IdleFlowMethod", System.Data.DbType.Int32, nIdleFlowMethod)
                    , new DBParameter("SequenceNo", System.Data.DbType.Int32, nSequenceNo)
                    , new DBParameter("FixedDQOverride", System.Data.DbType.Int32, nFixedDQOverride)
                    , new DBParameter("VariableDQOverride", System.Data.DbType.Int32, nVariableDQOverride)
                    , new DBParameter("UserEnteredCostAllocation", System.Data.DbType.Int32, nUserEnteredCostAllocation));
				ContextUtil.SetComplete(); 
			}

			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "AddDriver2"); 
			}
		}

		/// <summary>
		/// Performs the same fifteen-column insert as AddDriver2, but takes each column as an
		/// argument and applies no defaults. Every value is written exactly as passed, and a null
		/// strDriverName, strDescription or strFormula throws at .Length.
		/// </summary>
		public void AddDriver3(	int nModelId, int nDriverId, int nParentId, string strDriverName, string strDescription, int nImplementationType, int nQuantityType, string strFormula, int nUseFixedQuantities, int nUseVariableQuantities, int nUseWeightedQuantities, int nIdleFlowMethod, int nSequenceNumber, int nFixedDQOverride, int nVariableDQOverride, int nUserEnteredCostAllocation)
		{
			try
			{
                string strSQL;
				/*Create insert parameters for our prepared statement*/
                EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.DRIVERSPARENTID
					, EProperty.NAME, EProperty.DRIVERSDESCRIPTION, EProperty.DRIVERSIMPLEMENTATIONTYPE, EProperty.DRIVERSQUANTITYTYPE
					, EProperty.DFRMLAFORMULA, EProperty.DRIVERSUSEFIXEDQUANITTIES
					, EProperty.DRIVERSUSEVARIABLEQUANTITIES, EProperty.DRIVERSUSEWEIGHTEDQUANTITIES
					, EProperty.DRIVERSIDLEFLOWMETHOD, EProperty.DRIVERSSEQUENCENO, EProperty.DRIVERSFIXEDQTYOVERRIDE
					, EProperty.DRIVERSVARIABLEQTYOVERRIDE, EProperty.DRIVERSUSERENTEREDCOSTALLOCATION
										};



				m_queryGen.FormInsertStmt(ETables.ABC_DRIVERS, m_Properties,nModelId);
				strSQL = m_queryGen.GenerateQuery();

                qE.RunSQL(strSQL, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)
                    , new DBParameter("ParentId", System.Data.DbType.Int32, nParentId)
                    , new DBParameter("Name", System.Data.DbType.String, strDriverName.Length, strDriverName)
                    , new DBParameter("Description", System.Data.DbType.String, strDescription.Length, strDescription)
                    , new DBParameter("ImplementationType", System.Data.DbType.Int32, nImplementationType)
                    , new DBParameter("QuantityType", System.Data.DbType.Int32, nQuantityType)
                    , new DBParameter("Formula", System.Data.DbType.String, strFormula.Length, strFormula)
                    , new DBParameter("UseFixedQuantities", System.Data.DbType.Int32, nUseFixedQuantities)
                    , new DBParameter("UseVariableQuantities", System.Data.DbType.Int32, nUseVariableQuantities)
                    , new DBParameter("UseWeightedQuantities", System.Data.DbType.Int32, nUseWeightedQuantities)
                    , new DBParameter("IdleFlowMethod", System.Data.DbType.Int32, nIdleFlowMethod)
                    , new DBParameter("SequenceNo", System.Data.DbType.Int32, nSequenceNumber)
                    , new DBParameter("FixedDQOverride", System.Data.DbType.Int32, nFixedDQOverride)
                    , new DBParameter("VariableDQOverride", System.Data.DbType.Int32, nVariableDQOverride)
                    , new DBParameter("UserEnteredCostAllocation", System.Data.DbType.Int32, nUserEnteredCostAllocation));

				ContextUtil.SetComplete(); 

			}

			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "AddDriver3"); 
			}
		}

		/// <summary>
		/// Updates a driver from an XML property list. GetSQLAndPropValuesFromXML splits xmlProps
		/// into property ids with numeric values (propList and propNumber) and column names with
		/// values (propFields and propValues). The numeric values for driver settings are copied
		/// into m_DrvInfo and passed to OnDriverUpdate. Then one UPDATE sets every column in
		/// propFields on the row whose Id is nDriverId.
		/// </summary>
		public void UpdateDriver(int nModelId, int nDriverId, int eExistingDriverType, int eExistingQuantityType, ref string xmlProps)
		{           
            BusTierHelpers.ModelInfo m_ModelInfo = new BusTierHelpers.ModelInfo( );     
			BusTierHelpers.DriverSideEffects m_DrvTaskSE = new BusTierHelpers.DriverSideEffects();
			BusTierHelpers.DriverInfo m_DrvInfo = new BusTierHelpers.DriverInfo(); 
			BusTierHelpers.DriverInfo m_ExistingDrvInfo = new BusTierHelpers.DriverInfo();

			ArrayList propList =new ArrayList();
			ArrayList propNumber = new ArrayList();

			try
			{           
                BusTierHelpers m_oBTHelper;
                m_oBTHelper = new BusTierHelpers();
                int i;                
                // All four helper structures are initialized through BusTierHelpers before any
                // field is set, and only ModelId and the driver Id are then filled in directly.
                m_oBTHelper.InitModelInfo(ref m_ModelInfo);
                m_oBTHelper.InitDriverInfo(ref m_DrvInfo);
                m_oBTHelper.InitDriverInfo(ref m_ExistingDrvInfo);
                m_oBTHelper.InitDriverSEs(ref m_DrvTaskSE );
				m_ModelInfo.ModelId = nModelId;
				m_DrvInfo.Id = nDriverId; 

				ArrayList propFields;
				ArrayList propValues;
				
				m_oBTHelper.GetSQLAndPropValuesFromXML( xmlProps, nModelId, out propList, out propNumber, 
					out propFields, out propValues);            

				// When the XML yields no properties, neither OnDriverUpdate nor any SQL runs, but
				// the method still votes SetComplete.
				if(propList.Count > 0)
				{
					for (i=0; i<propList.Count; i++)
					{
						// propNumber holds boxed doubles, so each entry is unboxed as double and
						// then truncated to int. For example, 2.0 becomes 2. Property ids other
						// than the seven listed here are not copied into m_DrvInfo.
						if((int)propList[i] == (int)EProperty.DRIVERSIMPLEMENTATIONTYPE)
							m_DrvInfo.ImplementationType = (EDriverType) ((int)(double)propNumber[i] );
						else if((int)propList[i] == (int)EProperty.DRIVERSQUANTITYTYPE)
						{
							m_DrvInfo.QuantityType = (EDriverQuantityType) ((int)(double)propNumber[i] );
							// A negative quantity type is replaced by eDQTVariable. For example, a
							// value of -1 from the XML becomes eDQTVariable before it reaches
							// OnDriverUpdate.
							if((int)m_DrvInfo.QuantityType < 0)
								m_DrvInfo.QuantityType = EDriverQuantityType.eDQTVariable;
						}
						else if((int)propList[i] == (int)EProperty.DRIVERSUSEFIXEDQUANITTIES )
							m_DrvInfo.UseFixedQuantities = (int)(double)propNumber[i];
						else if((int)propList[i] == (int)EProperty.DRIVERSUSEVARIABLEQUANTITIES )
							m_DrvInfo.UseVariableQuantities = (int)(double)propNumber[i];
						else if((int)propList[i] == (int)EProperty.DRIVERSUSEWEIGHTEDQUANTITIES )
							m_DrvInfo.UseWeightedQuantities = (int)(double)propNumber[i];
						else if((int)propList[i] == (int)EProperty.DRIVERSUSERENTEREDCOSTALLOCATION )
							m_DrvInfo.UserEnteredCostAllocation = (int)(double)propNumber[i];
						else if((int)propList[i] == (int)EProperty.DRIVERSIDLEFLOWMETHOD )
							m_DrvInfo.IdleFlowMethod = (int)(double)propNumber[i];
					}

					// This runs before the UPDATE statement, so if it throws, the driver row is
					// left unchanged and the transaction vote is abort.
					m_oBTHelper.OnDriverUpdate (ref m_ModelInfo, ref m_DrvInfo, ref m_ExistingDrvInfo, ref m_DrvTaskSE);

                    ArrayList DBParameters = new ArrayList();
                    DBParameter dbParameter = null;
					// Each value's DbType is chosen from its runtime type: Int32, Int16, String
					// sized to its length, Double or DateTime, and any other type is sent as
					// Object. For example, a boxed 2.5 becomes a Double parameter. A null entry
					// throws at GetType.
					for(int pnt = 0; pnt < propFields.Count; pnt++)
					{
						object o = propValues[pnt];

                        if(o.GetType() == typeof(System.Int32))
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.Int32, (System.Int32)o); }
                        else if(o.GetType() == typeof(System.Int16))
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.Int16, (System.Int16)o); }
                        else if(o.GetType() == typeof(string))
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.String, ((string)o).Length, (System.String)o); }
                        else if(o.GetType() == typeof(System.Double))
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.Double, (System.Double)o); }
                        else if (o.GetType() == typeof(System.DateTime))
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.DateTime, (System.DateTime)o); }
                        else
                        { dbParameter = new DBParameter((string)propFields[pnt], System.Data.DbType.Object, o); }
                        DBParameters.Add(dbParameter);
					}
					// The "Id" parameter is added after all the field parameters, matching the
					// WHERE Id condition that FormUpdateStmt and AddCompareCondition place after
					// the SET list.
					if(DBParameters.Count > 0)
					{
						// Here the column list is given as strings taken from the XML, while
						// UpdateDriverCenter passes an EProperty array.
						m_queryGen.FormUpdateStmt(ABCTYPESLib.ETables.ABC_DRIVERS, (string[]) propFields.ToArray(typeof(string)),nModelId);
						m_queryGen.WherePhrase.AddCompareCondition(ETables.eNone, EProperty.ID, CompareOperator.Equal); 
						string sqlStmt = null;
						sqlStmt = m_queryGen.GenerateQuery();
                        dbParameter = new DBParameter("Id", System.Data.DbType.Int32, nDriverId);
                        DBParameters.Add(dbParameter);                        
                        qE.RunSQL(sqlStmt, true, (DBParameter[])DBParameters.ToArray(typeof(DBParameter)));
					}
				}
				ContextUtil.SetComplete();
			}
			catch(Exception e)
			{
				ContextUtil.SetAbort();            
				Global.CtxRaiseError(e, modName, "UpdateDriver");
			}
		}

		/// <summary>
		/// Deletes one driver row by Id. OnDriverDelete is called first with the model and driver
		/// info, and if it throws, the DELETE does not run.
		/// </summary>
		public void DeleteDriver(int nModelId, int nDriverId)
		{
			BusTierHelpers.ModelInfo m_ModelInfo = new BusTierHelpers.ModelInfo( );         
			BusTierHelpers.DriverInfo m_DrvInfo = new BusTierHelpers.DriverInfo();         
			

			try
			{
				BusTierHelpers m_oBTHelper;
				m_oBTHelper = new BusTierHelpers();
				m_oBTHelper.InitModelInfo(ref m_ModelInfo);
				m_oBTHelper.InitDriverInfo(ref m_DrvInfo);
				m_ModelInfo.ModelId = nModelId;
				m_DrvInfo.Id = nDriverId; 
				m_oBTHelper.OnDriverDelete(ref m_ModelInfo, ref m_DrvInfo);
				m_queryGen.FormDeleteStmt(ETables.ABC_DRIVERS, nModelId); 
				m_queryGen.WherePhrase.AddCompareCondition(ETables.eNone, EProperty.ID, CompareOperator.Equal); 
				string sqlStmt = m_queryGen.GenerateQuery(); 

                qE.RunSQL(sqlStmt, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)); 

				ContextUtil.SetComplete(); 


			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "DeleteDriver"); 
			}
		}

		/// <summary>
		/// Inserts a driver center row with Id, Name, Type and ParentId. Unlike AddDriver, it sets
		/// the DRIVERSTYPE column from nDriverTypeId and leaves the implementation and quantity
		/// columns out of the insert.
		/// </summary>
		public void AddDriverCenter(int nModelId, int nDriverId, int nDriverTypeId, int nParentId, string strItemName)
		{
			try
			{
				EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.NAME 
															   , EProperty.DRIVERSTYPE, EProperty.DRIVERSPARENTID  };


				m_queryGen.FormInsertStmt(ETables.ABC_DRIVERS, m_Properties,nModelId);
				string sqlStmt = m_queryGen.GenerateQuery();

                qE.RunSQL(sqlStmt, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)
                    , new DBParameter("Name", System.Data.DbType.String, strItemName.Length, strItemName)
                    , new DBParameter("Type", System.Data.DbType.Int32, nDriverTypeId)
                    , new DBParameter("ParentId", System.Data.DbType.Int32, nParentId)); 

				ContextUtil.SetComplete(); 

			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "AddDriverCenter"); 
			}
		}

		/// <summary>
		/// Rewrites Id, Name, Type and ParentId on the row whose Id is nDriverId. The "Id"
		/// parameter is supplied twice: first for the Id column in the SET list and last for the
		/// WHERE condition.
		/// </summary>
		public void UpdateDriverCenter(int nModelId, int nDriverId, int nDriverTypeId, int nParentId, string strItemName)
		{
			try
			{
				EProperty[] m_Properties = new EProperty[] { EProperty.ID, EProperty.NAME 
															   , EProperty.DRIVERSTYPE, EProperty.DRIVERSPARENTID  };

				m_queryGen.FormUpdateStmt(ETables.ABC_DRIVERS, m_Properties,nModelId);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.eNone, EProperty.ID, CompareOperator.Equal); 
				string sqlStmt = m_queryGen.GenerateQuery();

				// Of all the methods here, only this one turns a null name into an empty string,
				// so a null name is stored as "" instead of failing at .Length.
				if(strItemName == null)
				{
					strItemName = "";
				}

                qE.RunSQL(sqlStmt, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverId)
                    , new DBParameter("Name", System.Data.DbType.String, strItemName.Length, strItemName)
                    , new DBParameter("Type", System.Data.DbType.Int32, nDriverTypeId)
                    , new DBParameter("ParentId", System.Data.DbType.Int32, nParentId)
                    , new DBParameter("Id", System.Data.DbType.Int32, nDriverId));

				ContextUtil.SetComplete(); 

			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "UpdateDriverCenter"); 
			}
		}

		/// <summary>
		/// Deletes the row by Id alone. Unlike DeleteDriver, it makes no OnDriverDelete call first.
		/// </summary>
		public void DeleteDriverCenter(int nModelId, int nDriverCenterId)
		{
			try
			{

				m_queryGen.FormDeleteStmt(ETables.ABC_DRIVERS, nModelId); 
				m_queryGen.WherePhrase.AddCompareCondition(ETables.eNone, EProperty.ID, CompareOperator.Equal); 
				string sqlStmt = m_queryGen.GenerateQuery(); 

                qE.RunSQL(sqlStmt, true, new DBParameter("Id", System.Data.DbType.Int32, nDriverCenterId));

				ContextUtil.SetComplete(); 

			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "DeleteDriverCenter"); 
			}
		}

		/// <summary>
		/// Reports whether any assignment row refers to the driver. A DISTINCT select over
		/// assignments and drivers is run, and the method returns true when the data set has at
		/// least one record.
		/// </summary>
		public bool IsDriverUsed(int lModelId, int lDriverId)
		{
            ETables[] m_Tables = new ETables[] { ETables.ABC_ASSIGNMENTS, ETables.ABC_DRIVERS };
            EProperty[] m_Properties = new EProperty[] { EProperty.ASSIGNSTARGETID, EProperty.ID };
            QueryGen qryGen = null;

			try
			{				
				// A local QueryGen is used here, so m_queryGen is left untouched by this method.
				qryGen = new QueryGen();
				qryGen.FormSelectStmt(m_Tables, m_Properties, lModelId);
				qryGen.Distinct = true;
                qryGen.SetSelectColumnTableMap("0=0;1=0");

				qryGen.WherePhrase.AddCompareCondition(m_Tables[0], EProperty.DRIVERID, m_Tables[1], EProperty.DRIVERSDRRELDRIVERTYPEID, CompareOperator.Equal ); 
				qryGen.WherePhrase.AddCompareCondition(m_Tables[0], EProperty.ASSIGNSOURCEID, CompareOperator.Equal ); 
				qryGen.WherePhrase.AddCompareCondition(m_Tables[0], EProperty.ASSIGNSTARGETID, CompareOperator.Equal );
                string strSqlStmt = qryGen.GenerateQuery();
                // The parameters are DriverId, set to lDriverId, and ModuleId, which is always 0.
                DBParameter[] m_Parameters = new DBParameter[] { new DBParameter("DriverId", System.Data.DbType.Int32, lDriverId) , new DBParameter("ModuleId", System.Data.DbType.Int32, 0) };
                _CABMDataSet rs = qE.RunSQLReturnDS(strSqlStmt, true, m_Parameters);
				// The vote is cast before the result is checked. The method returns false when the
				// data set is null, when it has no records, or when CtxRaiseError returns after an
				// error.
				ContextUtil.SetComplete(); 
				if (rs != null)
				{
					if (rs.RecordCount > 0)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			catch(Exception e)
			{
				ContextUtil.SetAbort(); 
				Global.CtxRaiseError(e, modName, "IsDriverUsed"); 
			}
			return false;
		}
		#endregion

		#endregion

		#region ServicedComponent Overrides

		/// <summary>
		/// The construction string is ignored, and Activate and Deactivate do no work, so no
		/// per-activation state is reset.
		/// </summary>
		protected override void Construct(string constructionString)
		{
		}

		protected override void Activate()
		{ }

		protected override void Deactivate()
		{ }

		/// <summary>
		/// Reports to COM+ that instances may be pooled. A reused instance keeps its m_queryGen and
		/// qE from the constructor.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}

		#region IDisposable Members

		/// <summary>
		/// Adds nothing beyond the ServicedComponent disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
