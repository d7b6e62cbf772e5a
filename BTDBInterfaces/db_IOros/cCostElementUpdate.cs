/*
 * Reads and writes cost element rows for a model as a COM+ serviced component. Most methods build
 * a statement with the shared QueryGen and run it with named DBParameters through QueryExecutor.
 * On success they vote with ContextUtil.SetComplete. On failure they call SetAbort and pass the
 * exception to Global.CtxRaiseError. Methods that change data also fill a BusTierHelpers.ModelInfo
 * with model, period and scenario and notify the helper, so dependent data follows each change.
 * Each QueryGen statement must start with a Form...Stmt call, then take its where conditions, then
 * GenerateQuery.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Data;
using System.EnterpriseServices;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;

using System.Globalization;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{

	/// <summary>
	/// COM+ settings: just-in-time activation, joining the caller's transaction when one exists
	/// (Supported), and required synchronization. Calls into one instance are therefore serialized
	/// within an activity, so the shared m_queryGen is not built by two calls at once.
	/// </summary>
	[JustInTimeActivation(true), MustRunInClientContext(false),
	EventTrackingEnabled(true), 
	Transaction(TransactionOption.Supported),
	Synchronization(SynchronizationOption.Required),
	ComponentAccessControl(true),
	Description("Cost Element Update"),
	ClassInterface(ClassInterfaceType.None),
	Guid("8CE57318-3141-4cfd-B2E3-7BDF54964860"),
	ProgId("garretra.abcm.Datatier.CostElementUpdate")]
	public class cCostElementUpdate : ServicedComponent, garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros.ICostElementUpdate
	{
		#region Module Level
		/// <summary>
		/// Module label passed to Global.CtxRaiseError by every catch block, alongside the method
		/// name, to say where an error came from.
		/// </summary>
		private const string modName = " garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.CostElementUpdate";

		/// <summary>
		/// One query builder for the whole instance. It is reused by every method and kept across
		/// activations if the instance is pooled, so each method begins a fresh statement with a
		/// Form...Stmt call before adding conditions.
		/// </summary>
		private QueryGen m_queryGen = null;
		/// <summary>
		/// Executor taken from the static QueryExecutor.Instance; every statement and stored
		/// procedure in this class runs through it.
		/// </summary>
		private QueryExecutor qE = null;
		#endregion Module Level

		#region Constructors
		public cCostElementUpdate()
		{
			// Both fields are set here once and then reused by every call; the empty Construct and
			// Activate overrides do not refresh them.
			try 
			{
				m_queryGen = new QueryGen();
				qE = QueryExecutor.Instance;
			}
			catch(Exception ex)
			{
				// The rethrown exception carries the caught exception's message and its inner
				// exception as the new inner exception.
				throw new Exception(ex.Message,ex.InnerException);
			}
		}
		#endregion Constructors

		#region ICostElementUpdate	Members
		/// <summary>
		/// Inserts one direct (epDirect) cost element for the given period and scenario. The cost
		/// goes into the fixed cost column and the variable cost is written as 0.0.
		/// </summary>
		public void AddEnteredCostElement(int nModelId, int nItemId, int nPeriodId,
			int nScenarioId,
			string strItemName, string strItemReference,
			int nSourceId, int nDestinationId, double nCost)
		{
			try
			{
				// ModelInfo is set up by InitModelInfo and then given the model, period and
				// scenario, so the helper call below works on the same slice of data as the
				// insert.
				BusTierHelpers.ModelInfo tModelInfo = new BusTierHelpers.ModelInfo(true);

				BusTierHelpers helper = new BusTierHelpers();
				helper.InitModelInfo(ref tModelInfo);
				tModelInfo.ModelId = nModelId;
				tModelInfo.PeriodId = nPeriodId;
				tModelInfo.ScenarioId = nScenarioId;

				string sqlStmt;
				// The order of these properties must match the order of the DBParameters passed to
				// RunSQL: Id, PeriodId, ScenarioId, DestinationId, Refnum, Name, FixedCost,
				// VariableCost, Type.
				EProperty[] vProps = {EProperty.epItemId, EProperty.epItemPeriodId, 
						EProperty.epItemScenarioId, EProperty.epItemDestinationId, EProperty.epItemReference,
						EProperty.epItemName, EProperty.epItemFixedCost, EProperty.epItemVariableCost,
						EProperty.epItemType};
				m_queryGen.FormInsertStmt(ETables.ttCostElement, vProps, nModelId);
				sqlStmt = m_queryGen.GenerateQuery();
				// strItemReference and strItemName must not be null, because their Length sizes
				// the string parameters; a null value ends up in the catch block and aborts the
				// transaction.
				qE.RunSQL(sqlStmt, true,
					new DBParameter("Id",DbType.Int32, nItemId),
					new DBParameter("PeriodId", DbType.Int32, nPeriodId), 
					new DBParameter("ScenarioId", DbType.Int32, nScenarioId), 
					new DBParameter("DestinationId",DbType.Int32, nDestinationId),
					new DBParameter("Refnum",DbType.String, strItemReference.Length, strItemReference),
					new DBParameter("Name",DbType.String, strItemName.Length, strItemName),
					new DBParameter("FixedCost", DbType.Double, nCost),
					new DBParameter("VariableCost", DbType.Double, 0.0),
					new DBParameter("Type", DbType.Int32, (int)EItemType.epDirect) );

				// For performance only add to cache if cost is greater than zero
				if (nCost > 0.0)
					helper.OnCePropChange(ref tModelInfo, EVerbType.eInsert, EItemType.epDirect, nItemId, EProperty.epCostElementTotCost, nCost);

				// SetComplete is reached only after both the insert and the optional cache update
				// have succeeded.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "AddEnteredCostElement");
			}
		}
	
		/// <summary>
		/// Adds an assignment through a stored procedure chosen by nItemType. Account-to-account
		/// uses Assignment_Add, internal bill uses InternalBill_Add and external bill uses
		/// ExternalBill_Add. The first five parameters differ in name per procedure, and external
		/// bills send nSourceId as externalUnitId.
		/// </summary>
		public void AddAssignment(int nModelId, int nItemId, int nPeriodId, int nScenarioId, int nSourceId, 
			int nDestinationId, int nItemType, object vFixedQuantity, object vVariableQuantity, object vFixedWeight,
			object vVariableWeight)
		{
			try
			{
				BusTierHelpers.ModelInfo tModelInfo = new BusTierHelpers.ModelInfo(true);

				BusTierHelpers helper = new BusTierHelpers();
				helper.InitModelInfo(ref tModelInfo);
				tModelInfo.ModelId = nModelId;
				tModelInfo.PeriodId = nPeriodId;
				tModelInfo.ScenarioId = nScenarioId;
				// If nItemType matches none of the three types, no branch sets a name: sqlStmt
				// stays empty and only the four quantity and weight parameters are passed.
				string sqlStmt = "";
				ArrayList arr = new ArrayList();
				DBParameter oParam;
				
				if (nItemType == (int)EItemType.epAcctToAcctAssign)
				{
					// FormSPName builds the model-specific procedure name from the model id and
					// the base name.
					sqlStmt = Global.FormSPName(nModelId,"Assignment_Add");
					oParam = new DBParameter("itemId",DbType.Int32, nItemId);
					arr.Add(oParam);
					// Period and scenario are declared as Int16 here, while item and account ids
					// are Int32.
					oParam = new DBParameter("period", DbType.Int16, nPeriodId);
					arr.Add(oParam);
					oParam = new DBParameter("scenario", DbType.Int16, nScenarioId);
					arr.Add(oParam);
					oParam = new DBParameter("srcAcctId", DbType.Int32, nSourceId);
					arr.Add(oParam);
					oParam = new DBParameter("destAcctId", DbType.Int32, nDestinationId);
					arr.Add(oParam);
				}
				else if (nItemType == (int)EItemType.epInternalBillAssign)
				{
					sqlStmt = Global.FormSPName(nModelId,"InternalBill_Add");
					oParam = new DBParameter("itemId",DbType.Int32, nItemId); 
					arr.Add(oParam);
					oParam = new DBParameter("periodId", DbType.Int16, nPeriodId);
					arr.Add(oParam);
					oParam = new DBParameter("scenarioId", DbType.Int16, nScenarioId);
					arr.Add(oParam);
					oParam = new DBParameter("srcAcctId", DbType.Int32, nSourceId);
					arr.Add(oParam);
					oParam = new DBParameter("destAcctId", DbType.Int32, nDestinationId);
					arr.Add(oParam);
				}
				else if (nItemType == (int)EItemType.epExternalBillAssign)
				{
					sqlStmt = Global.FormSPName(nModelId,"ExternalBill_Add");
					oParam = new DBParameter("itemId",DbType.Int32, nItemId);
					arr.Add(oParam);
					oParam = new DBParameter("period", DbType.Int16, nPeriodId);
					arr.Add(oParam);
					oParam = new DBParameter("scenario", DbType.Int16, nScenarioId);
					arr.Add(oParam);
					oParam = new DBParameter("externalUnitId", DbType.Int32, nSourceId);
					arr.Add(oParam);
					oParam = new DBParameter("destAcctId", DbType.Int32, nDestinationId);
					arr.Add(oParam);
				}

				// Each of the four optional values becomes DBNull when null. A non-null value must
				// be a boxed double, because the (double) cast unboxes it; a boxed int, for
				// example, throws InvalidCastException and aborts.
				if (vFixedQuantity == null)
				{
					oParam = new DBParameter("fixedQty", DbType.Double, System.Convert.DBNull);
					arr.Add(oParam);
				}
				else
				{
					oParam = new DBParameter("fixedQty", DbType.Double, (double)vFixedQuantity);
					arr.Add(oParam);
				}
				if (vVariableQuantity == null)
				{
					oParam = new DBParameter("variableQty", DbType.Double, System.Convert.DBNull);
					arr.Add(oParam);
				}
				else
				{
					oParam = new DBParameter("variableQty", DbType.Double, (double)vVariableQuantity);
					arr.Add(oParam);
				}
				if (vFixedWeight == null)
				{
					oParam = new DBParameter("fixedWeight", DbType.Double, System.Convert.DBNull);
					arr.Add(oParam);
				}
				else
				{
					oParam = new DBParameter("fixedWeight", DbType.Double, (double)vFixedWeight);
					arr.Add(oParam);
				}
				if (vVariableWeight == null)
				{
					oParam = new DBParameter("variableWeight", DbType.Object, System.Convert.DBNull);
					arr.Add(oParam);
				}
				else
				{
					oParam = new DBParameter("variableWeight", DbType.Double, (double)vVariableWeight);
					arr.Add(oParam);
				}
				// ArrayList.ToArray(typeof(DBParameter)) gives the typed array RunSP expects;
				// parameters are sent in the order they were added.
				qE.RunSP(sqlStmt, true, (DBParameter[])arr.ToArray(typeof(DBParameter)));

				// The helper is told about the insert only after the stored procedure has run,
				// using the item type that was passed in.
				helper.OnCostElement(ref tModelInfo, nItemId, EVerbType.eInsert, (EItemType)nItemType);

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "AddAssignment");
			}
		}
 
		/// <summary>
		/// Same as UpdateCostElement2 with the optional side effects switched on, so every changed
		/// property other than name and reference reaches OnCePropChange.
		/// </summary>
		public void UpdateCostElement(int nModelId, int nItemId, int nPeriodId, int nScenarioId, object vFieldValues)
		{
			UpdateCostElement2(nModelId, nItemId, nPeriodId, nScenarioId, vFieldValues, true);        
		}

		/// <summary>
		/// Applies a set of IFieldValue changes to one cost element row (id, period, scenario) in
		/// three passes. The first maps each property to a column and value. The second fires
		/// helper side effects and name or reference change notices. The third builds typed
		/// parameters and runs a single UPDATE. If no value maps to a column, nothing is written,
		/// but SetComplete is still called.
		/// </summary>
		public void UpdateCostElement2(int nModelId, int nItemId, int nPeriodId, int nScenarioId, 
									   object vFieldValues, bool bNeedOptionalSideEffects)
		{
			try
			{
				int i = 0; 
				int k = 0;

				IFieldValue oFieldValue;

				IPropertyDefinition pdef = new cPropertyDefinition();

				int iDBType=0;
				int iEPId;
				string strColumnName; 
				// vFieldValues must be an array of IFieldValue; any other type fails the cast and
				// goes to the catch block.
				Array vValues = (Array)vFieldValues;

				// Parallel lists, kept index-aligned: arrPropList holds property ids, arrValueList
				// the converted values, arrColumnList the column names, and arrDBTypeList the
				// value whose runtime type later picks the DbType.
				ArrayList arrPropList = new ArrayList();
				ArrayList arrValueList = new ArrayList();
				ArrayList arrColumnList = new ArrayList();
				ArrayList arrDBTypeList = new ArrayList();
				
				object vNewName = null;
				object vNewReference = null;
				
				string sName = "";
				string sReference = "";

	
				k = vValues.Length; 

				BusTierHelpers.ModelInfo tModelInfo = new BusTierHelpers.ModelInfo(true);	
				BusTierHelpers helper = new BusTierHelpers();
				helper.InitModelInfo(ref tModelInfo);
				tModelInfo.ModelId = nModelId;
				tModelInfo.PeriodId = nPeriodId;
				tModelInfo.ScenarioId = nScenarioId;


				for(i = 0; i < k; i++)
				{
					oFieldValue = (IFieldValue)vValues.GetValue(i);
					// A value given directly as epItemFixedCost is ignored. The fixed cost column
					// is written only through epCostElementTotCost or epCostElementFixedCost, both
					// mapped onto epItemFixedCost below. If both are sent, the column appears
					// twice.
					if(!(oFieldValue.Id == (int)EProperty.epItemFixedCost))
					{
						if ((oFieldValue.Id == (int)EProperty.epCostElementTotCost) || 
							(oFieldValue.Id == (int)EProperty.epCostElementFixedCost))
						{
							iEPId = (int)EProperty.epItemFixedCost;
						}
						else
						{
							iEPId = oFieldValue.Id;
						}
							
						// The lookup returns the column name and sets iDBType through the ref
						// argument. An empty name means the property has no column in this table,
						// so the value is dropped without error.
						strColumnName = pdef.GetPropertyColumnNameAndType(nModelId,iEPId,ref iDBType); 
						if(strColumnName != "")
						{
							arrPropList.Add(iEPId);
							if(oFieldValue.Value == null)
							{
								arrColumnList.Add(strColumnName);
								arrValueList.Add(null);
								// A null value is kept as null in arrValueList but as DBNull in
								// arrDBTypeList. The third pass uses this to tell nulls apart and
								// choose the parameter type from the property definition instead.
								arrDBTypeList.Add(System.Convert.DBNull);
							}
							else
							{
								arrColumnList.Add(strColumnName);
								if (iDBType == (int)EPropertyDataType.epNumeric)
								{
									// Numeric values are parsed with the invariant culture, so
									// "12.5" becomes 12.5 whatever the server locale. A value that
									// is not a number throws and aborts.
									arrValueList.Add(System.Convert.ToDouble(oFieldValue.Value,NumberFormatInfo.InvariantInfo));
									arrDBTypeList.Add(System.Convert.ToDouble(oFieldValue.Value,NumberFormatInfo.InvariantInfo));
								}
								else if(iDBType == (int)EPropertyDataType.epString)
								{
									arrValueList.Add(Global.garretra_CStr(oFieldValue.Value));
									arrDBTypeList.Add(Global.garretra_CStr(oFieldValue.Value));
								}
								else
								{
									// For types other than numeric and string, the stored value is
									// a string, but the raw object is kept for typing. A DateTime,
									// for example, is still sent as DbType.DateTime.
									arrValueList.Add(Global.garretra_CStr(oFieldValue.Value));
									arrDBTypeList.Add(oFieldValue.Value);
								}
							}
							
						}
					}
				}

				if(arrColumnList.Count > 0)
				{
					for(i = 0;i < arrPropList.Count; i++)
					{
						bool bSkipSideEffects = false;
						// Name and reference are not sent to OnCePropChange. Their new values,
						// with null turned into DBNull, are collected and reported once after the
						// loop. sName and sReference hold the column labels passed to the helper.
						if ((int)arrPropList[i] == (int)EProperty.epItemName)
						{
							sName = "Name";
							if (arrValueList[i] == null)
								vNewName = System.Convert.DBNull;
							else
								vNewName = System.Convert.ToString(arrValueList[i],CultureInfo.InvariantCulture);
							bSkipSideEffects = true;
						}
						else if ((int)arrPropList[i] == (int)EProperty.epItemReference)
						{
							sReference = "Refnum";
							if (arrValueList[i] == null)
								vNewReference = System.Convert.DBNull;
							else
								vNewReference = System.Convert.ToString(arrValueList[i],CultureInfo.InvariantCulture);
							bSkipSideEffects = true;
						}
						if (bSkipSideEffects == false)
						{
							if (bNeedOptionalSideEffects)
							{
								// arrValueList always has entries at this point because the loop
								// runs over its indexes, so the first call is the one taken.
								if (arrValueList.Count > 0)
								{
									helper.OnCePropChange(ref tModelInfo, EVerbType.eUpdate, EItemType.epCostElement, nItemId, 
										(EProperty)arrPropList[i], arrValueList[i]);
								}
								else
								{
									helper.OnCePropChange(ref tModelInfo, EVerbType.eUpdate, EItemType.epCostElement, nItemId,
										(EProperty)arrPropList[i], null);
								}
							}
						}
					}
					// When both name and reference changed, one OnCeNameReferenceChange2 call
					// reports the pair. Otherwise the single-value call is used for whichever one
					// changed. These notices and the side effects above run before the UPDATE
					// statement itself.
					if (sName.Length > 0 && sReference.Length > 0)
					{
						helper.OnCeNameReferenceChange2(tModelInfo.ModelId, nItemId, sName, vNewName, sReference,
							vNewReference);
					}
					else if (sName.Length > 0)
					{
						helper.OnCeNameReferenceChange(tModelInfo.ModelId, nItemId, sName, vNewName);
					}
					else if (sReference.Length > 0)
					{
						helper.OnCeNameReferenceChange(tModelInfo.ModelId, nItemId, sReference, vNewReference);
					}
					ArrayList vParamArr = new ArrayList();
					DBParameter oParam;
					object vTempValue;
					for(i = 0; i < arrColumnList.Count; i++)
					{
						// The runtime type of the stored value chooses the DbType. For example,
						// 12.5 (a double) becomes DbType.Double, and a string becomes
						// DbType.String sized to its length. Any type not listed falls back to
						// DbType.Object.
						vTempValue = arrDBTypeList[i];
						if (vTempValue != System.DBNull.Value)
						{
							if (vTempValue.GetType() == typeof(Int32))
								oParam = new DBParameter((string)arrColumnList[i], DbType.Int32, (Int32)vTempValue);
							else if (vTempValue.GetType() == typeof(Int16))
								oParam = new DBParameter((string)arrColumnList[i], DbType.Int16, (Int16)vTempValue);
							else if (vTempValue.GetType() == typeof(string))
								oParam = new DBParameter((string)arrColumnList[i], DbType.String, ((string)vTempValue).Length, (string)vTempValue);
							else if (vTempValue.GetType() == typeof(Double))
								oParam = new DBParameter((string)arrColumnList[i], DbType.Double, (double)vTempValue);
							else if (vTempValue.GetType() == typeof(DateTime))
								oParam = new DBParameter((string)arrColumnList[i], DbType.DateTime, (DateTime)vTempValue);
							else
								oParam = new DBParameter((string)arrColumnList[i], DbType.Object, vTempValue);
						}
						else 
						{
							// For a null value there is no runtime type to inspect, so the
							// property type is looked up again: numeric gives Double, string gives
							// String, and anything else gives Int32. The DBNull value itself is
							// sent.
							pdef.GetPropertyColumnNameAndType(nModelId, (int)arrPropList[i], ref iDBType);
							if (iDBType == (int)EPropertyDataType.epNumeric)
							{
								oParam = new DBParameter((string)arrColumnList[i],DbType.Double,vTempValue);
							}
							else if (iDBType == (int)EPropertyDataType.epString)
							{
								oParam = new DBParameter((string)arrColumnList[i],DbType.String,vTempValue);
							}
							else
							{
								oParam = new DBParameter((string)arrColumnList[i],DbType.Int32,vTempValue);
							}
						}
						// Each column parameter is named after its column as returned by the
						// property definition, which ties it to the SET list that FormUpdateStmt
						// builds from the same names.
						vParamArr.Add(oParam);
					}
					ETables[] vTablesArr = {ETables.ttCostElement};

					m_queryGen.FormUpdateStmt(vTablesArr[0], (string[])arrColumnList.ToArray(typeof(string)), nModelId);
					// The key conditions are added in the order id, period, scenario, and the
					// three key parameters are appended after all column parameters in that same
					// order.
					m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemId, CompareOperator.coEqual);
					m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemPeriodId, CompareOperator.coEqual);
					m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemScenarioId, CompareOperator.coEqual);
					oParam = new DBParameter("Id", DbType.Int32, nItemId);
					vParamArr.Add(oParam);
					oParam = new DBParameter("PeriodId", DbType.Int32, nPeriodId);
					vParamArr.Add(oParam);
					oParam = new DBParameter("ScenarioId", DbType.Int32, nScenarioId);
					vParamArr.Add(oParam);				
					string strSql = m_queryGen.GenerateQuery();
					qE.RunSQL(strSql, true, (DBParameter[])vParamArr.ToArray(typeof(DBParameter)));	
				}	
				
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "UpdateCostElement2");
			}
		}

		/// <summary>
		/// Deletes one cost element row identified by id, period and scenario. The helper is
		/// notified first, with eDelete and epCostElement, while the row still exists.
		/// </summary>
		public void DeleteCostElement(int nModelId, int nItemId, int nPeriodId, int nScenarioId)
		{
			try
			{
				BusTierHelpers.ModelInfo tModelInfo = new BusTierHelpers.ModelInfo(true);
				BusTierHelpers helper = new BusTierHelpers();
				helper.InitModelInfo(ref tModelInfo);
				tModelInfo.ModelId = nModelId;
				tModelInfo.PeriodId = nPeriodId;
				tModelInfo.ScenarioId = nScenarioId;

				helper.OnCostElement(ref tModelInfo, nItemId, EVerbType.eDelete, EItemType.epCostElement);

				m_queryGen.FormDeleteStmt(ETables.ttCostElement,nModelId);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemId, CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemPeriodId, CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemScenarioId, CompareOperator.coEqual);
				string strSql = m_queryGen.GenerateQuery();
				// Period and scenario are sent as Int16 here, whereas UpdateCostElement2 sends
				// them as Int32 for the same conditions.
				qE.RunSQL(strSql, true, new DBParameter("Id", DbType.Int32, nItemId), 
					new DBParameter("PeriodId", DbType.Int16, nPeriodId), 
					new DBParameter("ScenarioId", DbType.Int16, nScenarioId) );

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "DeleteCostElement");
			}
		}

		/// <summary>
		/// Returns the id of a cost element with the given source and destination, across all
		/// periods and scenarios. If several rows match, the first one read is used. Returns -1
		/// when nothing matches, and also when an error is caught.
		/// </summary>
		public int GetIdBySrcDestAcct(int lModelId, int lSrcId, int lDestId)
		{
			int nId=-1;
			string strSql;
			_CABMDataSet dbReader = null;

			try
			{
				ETables[] vTablesArr = {ETables.ttCostElement};
				EProperty[] vPropArr = {EProperty.epItemId};
				m_queryGen.FormSelectStmt(vTablesArr, vPropArr, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemSourceId, CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemDestinationId, CompareOperator.coEqual);
				strSql = m_queryGen.GenerateQuery();
				dbReader = qE.RunSQLReturnDS(strSql, true, 
					new DBParameter("SourceId", DbType.Int32, lSrcId), 
					new DBParameter("DestinationId", DbType.Int32, lDestId));

				// RecordCount is checked before Read, so an empty result leaves nId at -1. The
				// data set is terminated on both the success path and the error path.
				if (dbReader.RecordCount > 0 && dbReader.Read())
				{
					nId = System.Convert.ToInt32(dbReader.GetCollect("Id"),NumberFormatInfo.InvariantInfo);
				}
				dbReader.Terminate();

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				if (dbReader != null)
					dbReader.Terminate();
				Global.CtxRaiseError(ex, modName, "GetIdBySrcDestAcct");
			}
			return nId;
		}

		/// <summary>
		/// Looks up an item id by item type and reference, with the case-sensitive compare set on
		/// the where columns. Returns -1 if no row matches; only the first row is used.
		/// </summary>
		public int GetIdByReference(int lModelId, string sReference, int iItemType)
		{
			int nId=-1;
			string strSql;
			_CABMDataSet dbReader = null;
			try
			{
				ETables[] vTablesArr = {ETables.ttCostElement};
				EProperty[] vPropArr = {EProperty.epItemId};
				m_queryGen.FormSelectStmt(vTablesArr, vPropArr, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemType, CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemReference, CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");  //Case Sensitive look up
				strSql = m_queryGen.GenerateQuery();
				dbReader = qE.RunSQLReturnDS(strSql, true,
					new DBParameter("Type", DbType.Int32, iItemType),
					new DBParameter("RefNum", DbType.String, sReference.Length, sReference));

				if (dbReader.RecordCount > 0 && dbReader.Read())
				{
					nId = System.Convert.ToInt32(dbReader.GetCollect("Id"),NumberFormatInfo.InvariantInfo);
				}
				dbReader.Terminate();

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				if (dbReader != null)
					dbReader.Terminate();
				Global.CtxRaiseError(ex, modName, "GetIdByReference");
			}
			return nId;
		}


		/// <summary>
		/// Finds a direct cost element by reference and reports its id, parent (destination), name,
		/// and whether it exists in the requested period and scenario. Returns 0 and clears the
		/// outputs when nothing matches.
		/// </summary>
		public int FindExistingIdByRef(int lModelId, string sReference, int lPeriodId,
			int lScenarioId, ref bool bExistsInThisPeriod, ref int lExistingParentId,
			ref string sExistingName)
		{
		
			int nId=0;

			string strSql = "";
			
			_CABMDataSet dbReader = null;

			try
			{
				ETables[] vTablesArr = {ETables.ttCostElement};
				EProperty[] vPropArr = {EProperty.epItemId,EProperty.epItemDestinationId,
										 EProperty.epItemName, EProperty.epItemPeriodId,
									 		EProperty.epItemScenarioId};
				m_queryGen.FormSelectStmt(vTablesArr, vPropArr, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemType,CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemReference,CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");  //Case Sensitive look up
				strSql = m_queryGen.GenerateQuery();
				// The type filter is always epDirect, whatever kind of item the caller is working
				// with.
				dbReader = qE.RunSQLReturnDS(strSql, true,
					new DBParameter("Type", DbType.Int32, EItemType.epDirect), 
					new DBParameter("RefNum", DbType.String, sReference.Length, sReference));

				if (dbReader.RecordCount > 0)
				{
					int lTryPeriod = 0;
					int lTryScenario = 0;

					// With several matching rows, id, parent and name end up from the last row
					// read. bExistsInThisPeriod is set to true if any row matches the period and
					// scenario, and is never cleared on this path, so a caller's initial value of
					// true survives.
					while(!dbReader.adoEOF)
					{
						nId = System.Convert.ToInt32(dbReader.GetCollect("ID"),NumberFormatInfo.InvariantInfo);
						lTryPeriod = System.Convert.ToInt32(dbReader.GetCollect("PERIODID"),NumberFormatInfo.InvariantInfo);
						lTryScenario = System.Convert.ToInt32(dbReader.GetCollect("SCENARIOID"),NumberFormatInfo.InvariantInfo);
						if ((lTryPeriod == lPeriodId) && (lTryScenario == lScenarioId))
							bExistsInThisPeriod = true;
						lExistingParentId = System.Convert.ToInt32(dbReader.GetCollect("DESTINATIONID"),NumberFormatInfo.InvariantInfo);
						sExistingName = System.Convert.ToString(dbReader.GetCollect("NAME"),CultureInfo.InvariantCulture);
						dbReader.MoveNext();
					}
				}
				else
				{
					nId = 0;
					lExistingParentId = 0;
					sExistingName = "";
					bExistsInThisPeriod = false;
				}

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "FindExistingIdByRef");
			}
			finally
			{
				// The data set is terminated in finally, so it is released both on success and
				// after an error.
				if (dbReader != null)
				{
					dbReader.Terminate();
					dbReader = null;
				}
			}
			return nId;
		}

		/// <summary>
		/// Returns true when no other direct cost element under the same parent (destination) has
		/// this exact name. For example, with item 42 and parent 7, another item 43 named the same
		/// under parent 7 gives false, while item 42's own row is excluded by the not-equal id
		/// condition.
		/// </summary>
		public bool IsNameValidInNameSpace(int lModelId, string sName, int nItemType, int nItemId, int nParentId)
		{
			Exception ex = new Exception("Must be entered cost elements only");
			// Only direct items are accepted; other types are reported through CtxRaiseError
			// before any query is built.
			if(nItemType != (int)EItemType.epDirect)
				Global.CtxRaiseError(ex, modName, "IsNameValidInNameSpace");
			
			// Starts as false, so an error caught below returns false, which reads as "not valid".
			bool bRetValue = false;
			_CABMDataSet dbReader = null;

			try
			{
				ETables[] vTablesArr = {ETables.ttCostElement};
				EProperty[] vPropArr = {EProperty.epItemId};
				m_queryGen.FormSelectStmt(vTablesArr, vPropArr, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemType,CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemDestinationId,CompareOperator.coEqual);		
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemId,CompareOperator.coNotEqual);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemName,CompareOperator.coEqual);
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("3=1");  //Case Sensitive test
				string strSql = m_queryGen.GenerateQuery();
				
				// Parameter order follows the order the four conditions were added: type,
				// destination, id, name.
				dbReader = qE.RunSQLReturnDS(strSql, true,
					new DBParameter("Type", DbType.Int32, 
					(int)EItemType.epDirect), 
					new DBParameter("DestinationId", DbType.Int32, nParentId),
					new DBParameter("Id", DbType.Int32, nItemId),
					new DBParameter("Name", DbType.String, sName.Length, sName));
			
				if (dbReader.RecordCount > 0)
					bRetValue = false;
				else
					bRetValue = true;

				if (dbReader != null)
					dbReader.Terminate();

				ContextUtil.SetComplete();
			}
			catch(Exception ex1)
			{
				ContextUtil.SetAbort();						
				if (dbReader != null)
					dbReader.Terminate();
				Global.CtxRaiseError(ex1, modName, "IsNameValidInNameSpace");
			}
			return bRetValue;
		}

		/// <summary>
		/// Like IsNameValidInNameSpace, but for the reference, and with no parent condition. A
		/// reference must be unique among all direct cost elements of the model, excluding the
		/// item's own id.
		/// </summary>
		public bool IsReferenceValidInNameSpace(int lModelId, string sReference, int nItemType, int nItemId, int nAnything)
		{		
			Exception ex = new Exception("");
			if(nItemType != (int)EItemType.epDirect)
				Global.CtxRaiseError(ex, modName, "IsReferenceValidInNameSpace");
			
			bool bRetValue = false;
			_CABMDataSet dbReader = null;

			try
			{
				ETables[] vTablesArr = {ETables.ttCostElement};
				EProperty[] vPropArr = {EProperty.epItemId};
				DBParameter pdbPm;
				// Each condition is added together with its parameter, which keeps the parameter
				// list in the same order as the where clause.
				ArrayList arrPm = new ArrayList();
				m_queryGen.FormSelectStmt(vTablesArr, vPropArr, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemType,CompareOperator.coEqual);
				pdbPm = new DBParameter("Type",DbType.Int32,(int)EItemType.epDirect);
				arrPm.Add(pdbPm);

				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemReference,CompareOperator.coEqual);		
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");  //Case Sensitive look up
				pdbPm = new DBParameter("Refnum",DbType.String,sReference.Length,sReference);
				arrPm.Add(pdbPm);
				m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemId, CompareOperator.coNotEqual);
				pdbPm = new DBParameter("Id",DbType.Int32,nItemId);
				arrPm.Add(pdbPm);
				string strSql = m_queryGen.GenerateQuery();

				dbReader = qE.RunSQLReturnDS(strSql, true, (DBParameter[])arrPm.ToArray(typeof(DBParameter)));
			
				if (dbReader.RecordCount > 0)
					bRetValue = false;
				else
					bRetValue = true;
				dbReader.Terminate();

				ContextUtil.SetComplete();
			}
			catch(Exception ex1)
			{
				ContextUtil.SetAbort();						
				if (dbReader != null)
					dbReader.Terminate();
				Global.CtxRaiseError(ex1, modName, "IsReferenceValidInNameSpace");
			}
			return bRetValue;
		}

		/// <summary>
		/// Sets quantity and weight values on the assignments that feed one destination account
		/// from a value-type driver. First it finds the matching cost element ids, then it updates
		/// those rows for the given period and scenario.
		/// </summary>
		public void UpdateSharedAssignment(int nModelId, int nPeriodId, int nScenarioId,
			int nDriverId, int nDestAccountId, Object vFieldValues)
		{
			try
			{
				IFieldValue oFieldValue;
				IPropertyDefinition pdef = new cPropertyDefinition();
				int i, nCount;
				int iDBType=0;
				string strColumnName; 
				Array vValues = (Array)vFieldValues;
				nCount = vValues.Length; 
				ArrayList arrValueList = new ArrayList();
				ArrayList arrColumnList = new ArrayList();

				for(i = 0; i < nCount; i++)
				{
					oFieldValue = (IFieldValue)vValues.GetValue(i);
					// Only fixed quantity, variable quantity, fixed weight and variable weight are
					// taken from the field values. Any other property is ignored.
					if(oFieldValue.Id == (int)EProperty.epItemFixedQty || oFieldValue.Id == (int)EProperty.epItemVariableQty
						 || oFieldValue.Id == (int)EProperty.epItemFixedWeight || oFieldValue.Id == (int)EProperty.epItemVariableWeight)
					{
						strColumnName = pdef.GetPropertyColumnNameAndType(nModelId,oFieldValue.Id,ref iDBType); 
						if(strColumnName.Length > 0)
						{
							arrColumnList.Add(strColumnName);
							if(oFieldValue.Value == null)
							{
								arrValueList.Add(Convert.DBNull);
							}
							else
							{
								// Values are kept as text and passed to FormUpdateStmt as part of
								// the statement rather than as parameters. A non-numeric, non-null
								// value must already be a string, because of the cast below.
								string sValue = Global.garretra_CStr(oFieldValue.Value);
								if(iDBType == (int)EPropertyDataType.epNumeric)
								{
									arrValueList.Add(sValue);
								}
								else
								{
									arrValueList.Add((string)oFieldValue.Value);
								}
							}
							
						}
					}
				}

				// If no usable column was found, neither the select nor the update runs.
				if(arrColumnList.Count > 0)
				{
					ETables[] vTablesArr = {ETables.ttCostElement, ETables.ttCostElementToDriver, ETables.ttDriver};

					EProperty[] vIdPropArr = {EProperty.epItemId};

					EProperty[] vJoinFromPropArr = {EProperty.epItemPeriodId, EProperty.epItemScenarioId, EProperty.epItemSourceId };

					EProperty[] vJoinToPropArr = {EProperty.epItemPeriodId,EProperty.epItemScenarioId,EProperty.epItemId};

					m_queryGen.FormSelectStmt(vTablesArr, vIdPropArr, nModelId);
					m_queryGen.SetSelectColumnTableMap("0=0");
					// Cost element rows are joined to the cost-element-to-driver table on period,
					// scenario, and the cost element's source against that table's id. That table
					// is then joined to the driver table by driver id.
					m_queryGen.CreateJoin(JoinType.jtInner,vTablesArr[0],vTablesArr[1],vJoinFromPropArr,vJoinToPropArr);
					m_queryGen.CreateJoin(JoinType.jtInner,vTablesArr[1],vTablesArr[2],EProperty.epItemDriverId,EProperty.epItemId);
					m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemPeriodId, CompareOperator.coEqual);
					m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemScenarioId, CompareOperator.coEqual);
					m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[0],EProperty.epItemDestinationId, CompareOperator.coEqual);
					// The driver must be the given one and must have the value-driver quantity
					// type; assignments through other drivers are left alone.
					m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[2],EProperty.epItemId, CompareOperator.coEqual);
					m_queryGen.WherePhrase.AddCompareCondition(vTablesArr[2],EProperty.epDriverQuantityType, CompareOperator.coEqual);

					string strSql = m_queryGen.GenerateQuery();
					_CABMDataSet dbReader = qE.RunSQLReturnDS(strSql, true,
						new DBParameter("PeriodId", DbType.Int16, nPeriodId),
						 new DBParameter("ScenarioId", DbType.Int16, nScenarioId), 
						new DBParameter("DestinationId", DbType.Int32, nDestAccountId), 
						new DBParameter("Id", DbType.Int32, nDriverId),
						new DBParameter("QuantityType", DbType.Int32, (int)EDriverQuantityType.edqValueDriver));
					// With no matching rows, nothing is updated.
					if (dbReader.RecordCount > 0)
					{
						ArrayList rowidList = new ArrayList();
						while(!dbReader.adoEOF)
						{
							rowidList.Add(System.Convert.ToInt32(dbReader.GetCollect("Id"),NumberFormatInfo.InvariantInfo));
							dbReader.MoveNext();
						}
						m_queryGen.FormUpdateStmt(vTablesArr[0], (string[])arrColumnList.ToArray(typeof(string)), (object[])arrValueList.ToArray(typeof(object)), nModelId);
						m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemPeriodId, CompareOperator.coEqual);
						m_queryGen.WherePhrase.AddCompareCondition(ETables.ttNil,EProperty.epItemScenarioId, CompareOperator.coEqual);
						// The update is limited to the collected ids through an IN condition, plus
						// period and scenario. Only those two get parameters, because the column
						// values are already in the statement.
						m_queryGen.WherePhrase.AddINCondition(ETables.ttNil, vIdPropArr[0], (int[])rowidList.ToArray(typeof(int)));
						strSql = m_queryGen.GenerateQuery();
						qE.RunSQL(strSql, true, 
							new DBParameter("PeriodId", DbType.Int16, nPeriodId), 
							new DBParameter("ScenarioId", DbType.Int16,nScenarioId));
					}
				}	
				
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, modName, "UpdateSharedAssignment");
			}
		}
		#endregion ICostElementUpdate Members

		#region Activation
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
		/// Returning true lets COM+ put the instance back in an object pool when pooling is enabled
		/// for the component. The fields set in the constructor then carry over to the next use.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}
		#endregion Activation

		#region IDisposable Members
		/// <summary>
		/// Nothing of its own to release; disposal is left to ServicedComponent.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			base.Dispose(disposing);
		}
		#endregion //  IDisposable Members
	}
}
