namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	using System;
	using System.Collections;
	using System.Data;
	using ABCTYPESLib;
	using garretra.abcm.Datatier.DAL;
	using garretra.abcm.Datatier.QG;

    using System.Globalization;

	/// <summary>
	/// Summary description for BTHelpers.
	/// </summary>
	internal partial class BusTierHelpers
	{

		/// <summary>
		/// called from Vadid or Commit:
		///				- update Ce dq: QuantityBasic, QuantityCalculated
		///				- update Tdq in least ancestor Acct 
		/// Assumption: vDelata is positive
		/// Note that the table doesn't have Total DQ exported on Add
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="rsCe"></param>
		/// <param name="vDelta"></param>
		/// <param name="vFixedWeight"></param>
		/// <param name="vVariableWeight"></param>
		/// <param name="vDQBasicDelta"></param>
		/// <param name="vDQCalcDelta"></param>
		/// <param name="bCommit"></param>
		private void OnDQFixed(ModelInfo oModelInfo, 
								ref DataSet rsCe,
								ref DataSet rsAC,
								object						vDelta, 
								object						vTDQ, 
								object						vOriginalValue,
								ref object					vDQBasicDelta,
								ref object					vDQCalcDelta,
								ref bool					bCeCommit,
								ref bool					bAcCommit
								)
		{
			DataRow rC=null, rA=null;
			// source account id and ids of Source Account's parents
			ArrayList acctIds = new ArrayList();

			// get row for Ce
			if(rsCe!=null && rsCe.Tables[0].Rows.Count>0)
				rC = rsCe.Tables[0].Rows[0];

			// get all ids to new basic assignments
			// basic item should be only one, but collection will take care
			// of eventual multiple records as well
			if(rsAC!=null && rsAC.Tables[0].Rows.Count>0)
			{
				// Ids are taken from every account row, but only the first row becomes rA.
				foreach(DataRow row in rsAC.Tables[0].Rows)
				{
					acctIds.Add(Convert.ToInt32(row["Id"], NumberFormatInfo.InvariantInfo));
				}
				rA = rsAC.Tables[0].Rows[0];
			}


			vDQBasicDelta = vDelta;
			// The basic delta is vDelta as given, and the calculated delta is scaled by
			// FixedWeight, which counts as 1.0 when null. vDelta 5 with FixedWeight 2 adds 5 to
			// QuantityBasic and 10 to QuantityCalculated.
			vDQCalcDelta = (Double)vDelta * GetNullablePropValue(rC["FixedWeight"], 1.0);
			
			// rC is used without a null check, so rsCe must hold a row. A null quantity counts as
			// 0 before the delta is added.
			rC["QuantityBasic"]			= GetNullablePropValue(rC["QuantityBasic"], 0.0) + (Double)vDQBasicDelta;
			rC["QuantityCalculated"]	= GetNullablePropValue(rC["QuantityCalculated"], 0.0) + (Double)vDQCalcDelta;

			UpdateQueryForDQAndTDQ(oModelInfo, acctIds, rA, (Double)vDQBasicDelta, (Double)vDQCalcDelta, eUpdateTDQBTDQC.eUpdateBoth, null);
			

			// The Ce row was edited in place above; this flag reports that it changed.
			bCeCommit = true;
		}




		/// <summary>
		/// called from Valid or Commit
		///			- update Ce dq: QuantityBasic, QuantityCalculated
		///			- update Tdq in least ancestor Acct 
		///	Assumption: that vDelta is positive
		///	Note: the Cef table doesn't have Total DQ exported on Add
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="rsCe"></param>
		/// <param name="vDelta"></param>
		/// <param name="vFixedWeight"></param>
		/// <param name="vVariableWeight"></param>
		/// <param name="vDQBasicDelta">should come as byref</param>
		/// <param name="vDQCalcDelta">should come as byref</param>
		/// <param name="bCommit">should come as byref</param>
		private void OnDQVariable(ModelInfo oModelInfo, 
			ref DataSet		rsCe,
			ref DataSet		rsAC,
			object			vDelta, 
			object			vTDQ, 
			object			vOriginalValue,
			ref object		vDQBasicDelta,
			ref object		vDQCalcDelta,
			ref bool		bCeCommit,
			ref bool		bAcCommit
			)
		{
			DataRow rC=null, rA=null;
			// source account id and ids of Source Account's parents
			ArrayList acctIds = new ArrayList();

			// get row for Ce
			if(rsCe!=null && rsCe.Tables[0].Rows.Count>0)
				rC = rsCe.Tables[0].Rows[0];

			// get all ids to new basic assignments
			// basic item should be only one, but collection will take care
			// of eventual multiple records as well
			if(rsAC!=null)
			{
				if(rsAC.Tables[0].Rows.Count>0)
					foreach(DataRow row in rsAC.Tables[0].Rows)
					{
						acctIds.Add(Convert.ToInt32(row["Id"], NumberFormatInfo.InvariantInfo));
					}
				rA = rsAC.Tables[0].Rows[0];
			}

			// The basic delta is a share of the source's total driver quantity. vDelta 0.25 with
			// vTDQ 400 gives 100, and VariableWeight 1.5 then gives a calculated delta of 150.
			// Both arguments are cast straight to Double, so they must be boxed doubles and not
			// null.
			vDQBasicDelta = (Double)vDelta * (Double)vTDQ;
			vDQCalcDelta = (Double)vDQBasicDelta * GetNullablePropValue(rC["VariableWeight"], 1.0);
			
			rC["QuantityBasic"]			= GetNullablePropValue(rC["QuantityBasic"], 0.0)		+ (Double)vDQBasicDelta;
			rC["QuantityCalculated"]	= GetNullablePropValue(rC["QuantityCalculated"], 0.0)	+ (Double)vDQCalcDelta;

			UpdateQueryForDQAndTDQ(oModelInfo, acctIds, rA, (Double)vDQBasicDelta, (Double)vDQCalcDelta, eUpdateTDQBTDQC.eUpdateBoth, null);
			

			bCeCommit = true;
		}




		/// <summary>
		/// called from Validate or Commit
		///		- update Ce quantity:Total Driver Quantity Calculated
		///		- update Tdq in least ancestor Account and all of the parent accounts
		///	Assumptions?: the Cef table doesn't have Total DQ exported on Add
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="rsCe"></param>
		/// <param name="vDelta"></param>
		/// <param name="vFixedQuantity"></param>
		/// <param name="vVariableQuantity"></param>
		/// <param name="vDQCalcDelta"></param>
		/// <param name="bCommit"></param>
		private void OnDWFixed(ModelInfo oModelInfo, 
								ref DataSet rsCe,
								ref DataSet rsAC,
								object						vDelta, 
								object						vTDQ, 
								object						vOriginalValue,
								ref object					vDQCalcDelta,
								ref bool					bCeCommit, 
								ref bool					bAcCommit
								)
		{
			DataRow rC=null, rA=null;
			// source account id and ids of Source Account's parents
			ArrayList acctIds = new ArrayList();

			// get row for Ce
			if(rsCe!=null && rsCe.Tables[0].Rows.Count>0)
				rC = rsCe.Tables[0].Rows[0];

			// get all ids to new basic assignments
			// basic item should be only one, but collection will take care
			// of eventual multiple records as well
			if(rsAC!=null)
			{
				if(rsAC.Tables[0].Rows.Count>0)
					foreach(DataRow row in rsAC.Tables[0].Rows)
					{
						acctIds.Add(Convert.ToInt32(row["Id"], NumberFormatInfo.InvariantInfo));
					}
				rA = rsAC.Tables[0].Rows[0];
			}

			// Only the calculated quantity changes. A null FixedQuantity counts as 0, so it adds
			// nothing; vDelta 3 with FixedQuantity 4 adds 12.
			vDQCalcDelta = (Double)vDelta * GetNullablePropValue(rC["FixedQuantity"], 0.0);

			rC["QuantityCalculated"]	= GetNullablePropValue(rC["QuantityCalculated"], 0.0) + (Double)vDQCalcDelta;

			// A basic delta of 0 with eUpdateTDQC touches only the calculated totals. The first
			// account's current TotalDriverQuantityCalculated is passed in, as 0 when null.
			UpdateQueryForDQAndTDQ(oModelInfo, acctIds, rA, 0.0, (Double)vDQCalcDelta, eUpdateTDQBTDQC.eUpdateTDQC, GetNullablePropValue(rA["TotalDriverQuantityCalculated"], 0.0));
			
			bCeCommit = true;
		}




		/// <summary>
		/// Called from Valid or Commit
		///		- update Ce quantity: Total Driver Quantity Calculated
		///		- update Tdq in least ancestor Account and all above
		/// 
		/// Assumption?: that vDelta is positive
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="rsCe"></param>
		/// <param name="vDelta"></param>
		/// <param name="vFixedQuantity"></param>
		/// <param name="vVariableQuantity"></param>
		/// <param name="vDQCalcDelta"></param>
		/// <param name="bCommit"></param>
		private void OnDWVariable(ModelInfo oModelInfo, 
									ref DataSet	 rsCe,
									ref DataSet	 rsAC,
									object						vDelta, 
									object						vTDQ, 
									object						vOriginalValue,
									ref object					vDQCalcDelta, 
									ref bool					bCeCommit, 
									ref bool					bAcCommit
									)
		{
			DataRow rC=null, rA=null;
			// source account id and ids of Source Account's parents
			ArrayList acctIds = new ArrayList();

			// get row for Ce
			if(rsCe!=null && rsCe.Tables[0].Rows.Count>0)
				rC = rsCe.Tables[0].Rows[0];

			// get all ids to new basic assignments
			// basic item should be only one, but collection will take care
			// of eventual multiple records as well
			if(rsAC!=null)
			{
				if(rsAC.Tables[0].Rows.Count>0)
					foreach(DataRow row in rsAC.Tables[0].Rows)
					{
						acctIds.Add(Convert.ToInt32(row["Id"], NumberFormatInfo.InvariantInfo));
					}
				rA = rsAC.Tables[0].Rows[0];
			}



			// Each factor counts as 0 when null, so any missing value gives a zero delta.
			// VariableQuantity 2, vDelta 0.5 and vTDQ 80 give 80.
			vDQCalcDelta = GetNullablePropValue(rC["VariableQuantity"], 0.0) * (GetNullablePropValue(vDelta, 0.0) * GetNullablePropValue(vTDQ, 0.0));

			rC["QuantityCalculated"]	= GetNullablePropValue(rC["QuantityCalculated"], 0.0) + (Double)vDQCalcDelta;

			UpdateQueryForDQAndTDQ(oModelInfo, acctIds, rA, 0, (Double)vDQCalcDelta, eUpdateTDQBTDQC.eUpdateTDQC, GetNullablePropValue(rA["TotalDriverQuantityCalculated"], 0.0));
			
			bCeCommit = true;
		}




		/// <summary>
		/// Sums CefQtyBasic of all assignments that have a given SourceAccount Id
		///		(another words only primary assignments)
		/// Called from ValidateAssignment and CommitAssignment
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="nSourceAcctId"></param>
		/// <returns></returns>
		private Double GetTDQ(ref ModelInfo oModelInfo, int nSourceAcctId)
		{
			// Stays 0 when no row comes back or after an error has been reported.
			Double vTDQ = 0;

			try
			{
				ETables[] arrTables = new ETables[] {ETables.eModelCdf};
				EProperty[] arrProps = new EProperty[] {EProperty.eCustomType_1};

				// form the Select statement
				QG.FormSelectStmt(arrTables, arrProps, oModelInfo.ModelId);
				QG.AddColumnAliases("0=TDQ");
			
				int[] arrIndex = new int[] {0};
				object[] arrValues = new object[] {0.0};
				// A null sum becomes 0.0, so an account with no value reads as 0.
				QG.AddIsNullConditionToColumns(arrIndex, arrValues);
			
				QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.eId,		CompareOperator.eEQ);
				QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.ePeriodId,	CompareOperator.eEQ);
				QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.eScenarioId,CompareOperator.eEQ);

				String strSql = QG.GenerateQuery();

				_CABMDataSet _cds = qE.RunSQLReturnDS(strSql, true,
					new DBParameter("Id",			DbType.Int32, nSourceAcctId),
					new DBParameter("PeriodId",		DbType.Int32, oModelInfo.PeriodId),
					new DBParameter("ScenarioId",	DbType.Int32, oModelInfo.ScenarioId)
						);


				if (_cds != null && _cds.RecordCount > 0)
				{
					_cds.Read();
					vTDQ = Convert.ToDouble(_cds.GetCollect(0), NumberFormatInfo.InvariantInfo);
				}
			}
			catch(Exception e)
			{
				Global.CtxRaiseError(e, "BusTierHelpers", "GetTDQ");
			}

			return vTDQ;
		}



		/// <summary>
		/// Called from ValidateAssignment and CommitAssignment
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <param name="nSourceAcctId"></param>
		/// <returns></returns>
		private Int32 GetAssignmentCount(ref ModelInfo oModelInfo, int nSourceAcctId)
		{
			Int32 retAssignCount = 0;

			try
			{
				ETables[] arrTables = new ETables[] {ETables.eModelCef};
				string[] arrProps = new string[] {"*"};

				// form the Select statement
				QG.FormSelectStmt(arrTables, arrProps, oModelInfo.ModelId);
				// Aggregation code 2 is count, per the note on this line.
				QG.AddColumnAggregations("0=2");	// count AggType.Count
				QG.AddColumnAliases("0=AssignCount");
			
				QG.WherePhrase.AddCompareCondition(ETables.eModelCef, EProperty.eSourceId,		CompareOperator.eEQ);
				QG.WherePhrase.AddCompareCondition(ETables.eModelCef, EProperty.ePeriodId,		CompareOperator.eEQ);
				QG.WherePhrase.AddCompareCondition(ETables.eModelCef, EProperty.eScenarioId,	CompareOperator.eEQ);

				String strSql = QG.GenerateQuery();

				_CABMDataSet _cds = qE.RunSQLReturnDS(strSql, true,
					new DBParameter("SourceId",		DbType.Int32, nSourceAcctId),
					new DBParameter("PeriodId",		DbType.Int32, oModelInfo.PeriodId),
					new DBParameter("ScenarioId",	DbType.Int32, oModelInfo.ScenarioId)
						);


				if (_cds != null && _cds.RecordCount > 0)
				{
					_cds.Read();
					Object oAssignmentCount = _cds.GetCollect(0);
					
					// The count may come back as Int32 or Decimal. Any other type leaves the
					// result 0.
					if(oAssignmentCount.GetType() == typeof(Int32))
						retAssignCount = (Int32)oAssignmentCount;
					else if(oAssignmentCount.GetType() == typeof(Decimal))
						retAssignCount = (int)(Decimal)oAssignmentCount;
				}
			}
			catch(Exception e)
			{
				Global.CtxRaiseError(e, "BusTierHelpers", "GetAssignmentCount");
			}

			return retAssignCount;
		}




		/// <summary>
		/// given an input that may or may not be a normal double (could be DBNull)
		/// will return a normal double
		/// </summary>
		/// <param name="vValue"></param>
		/// <param name="vDefault"></param>
		/// <returns></returns>
		private Double GetNullablePropValue(object vValue, Double vDefault)
		{
			Double vRet;
			// Null and DBNull both give the default. Other values convert with the invariant
			// culture, so text must use '.' as the decimal point.
			if(vValue!=null && vValue!=System.DBNull.Value)
				vRet = Convert.ToDouble(vValue, CultureInfo.InvariantCulture);
			else
				vRet = vDefault;

			return vRet;
		}




		/// <summary>
		/// Get Ce row to update from various HandleEvent methods
		/// Commit with this adapter in Handle Post
		/// </summary>
		/// <param name="oModelInfo"></param>
		/// <returns></returns>
		private DataSet GetCeRow(ref ModelInfo oModelInfo, int nCeId, out garretra.abcm.Datatier.DAL.DIDataAdapter da) 
		{
			DataSet rs = null;
			da = null;

			// declare variables
			ETables[] arrTables;
			String strSql;	// the main select statement

			string[] arrProp;
			Int32[] arrIndex;
			Object[] arrValues;

			// define the database tables in involved in this transaction
			arrTables = new ETables[] {ETables.eModelCef};
			strSql = "";
			arrProp = new String[] {
								   "Id",
								   "PeriodId",
								   "ScenarioId",
								   "Type",
								   "SourceId",
								   "DestinationId",
								   "FixedCost",
								   "VariableCost",
								   "AllocatedCost",
								   "QuantityBasic",
								   "QuantityCalculated",
								   "FixedQuantity",
								   "VariableQuantity",
								   "FixedWeight",
								   "VariableWeight"
								   
									};

			// form the Select statement
			QG.FormSelectStmt(arrTables, arrProp, oModelInfo.ModelId);
			
			// Indexes 6, 7 and 8 are FixedCost, VariableCost and AllocatedCost, by their places in
			// arrProp. A null becomes 0.0, and the aliases below give the columns back their names
			// so rows can still be read by name.
			arrIndex  = new int[] {6, 7, 8};
			arrValues = new Object[] {0.0, 0.0, 0.0};
			QG.AddIsNullConditionToColumns(arrIndex, arrValues);
			
			QG.AddColumnAliases("6=FixedCost;7=VariableCost;8=AllocatedCost");
			QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.eId,			CompareOperator.eEQ);
			QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.ePeriodId,     CompareOperator.eEQ);
			QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.eScenarioId,   CompareOperator.eEQ);
			
			strSql = QG.GenerateQuery();

			// A read-write query; the adapter is returned through da so the caller can commit
			// edits to rs.
			rs = qE.RunSQLReturnDS_RW(strSql, ref da,
				new DBParameter("Id"		, DbType.Int32, nCeId),
				new DBParameter("PeriodId"	, DbType.Int32, oModelInfo.PeriodId),
				new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId)
				);

			return rs;
		}



		private void OnCeCostChange(ref ModelInfo oModelInfo, int nCeId, object vCost, EProperty eProp, EVerbType eOp, EItemType eCaller)
		{
			DataSet rs = null;
			DataRow r = null;

			try
			{
				EItemType		eCeType;
				Double			vCostDelta, vOldCost = 0;
				Int32			nSourceId=0, nDestinationId=0;

				// clean up vCost by replacing Nulls with zero
				vCost = Global.garretra_CDbl(vCost);

				// Get table row to work with
				garretra.abcm.Datatier.DAL.DIDataAdapter da = null;
				rs = GetCeRow(ref oModelInfo, nCeId, out da);
				if(rs!=null && rs.Tables[0].Rows.Count>0)
				{
					r = rs.Tables[0].Rows[0];

					eCeType = (EItemType)Convert.ToInt16(r["Type"], NumberFormatInfo.InvariantInfo);
					// A null SourceId or DestinationId stays 0, which the checks below treat as no
					// account.
					if(r["SourceId"]!=System.DBNull.Value)
						nSourceId = Convert.ToInt32(r["SourceId"], NumberFormatInfo.InvariantInfo);
					if(r["DestinationId"]!=System.DBNull.Value)
						nDestinationId = Convert.ToInt32(r["DestinationId"], NumberFormatInfo.InvariantInfo);


					// Updating Fixed Cost 
					if(eProp == EProperty.eModelCef_D_FixedCost || eProp == EProperty.eModelCef_D_FixedCostInc ||
						eProp == EProperty.eModelCef_FC_FixedCost || eProp == EProperty.eModelCef_PC_FixedCost)
					{
						if(r["FixedCost"]!=System.DBNull.Value)
							vOldCost= Convert.ToDouble(r["FixedCost"], NumberFormatInfo.InvariantInfo);

						
						// A null DestinationId stays 0, and then no account is updated.
						if(nDestinationId>0)
						{
							// Subtract removes the stored cost whatever vCost is, and Add adds
							// vCost whole. Any other verb applies the difference: stored 100 and
							// new 130 give +30.
							switch(eOp)
							{
								case EVerbType.eSubtract:
									vCostDelta = -vOldCost;
									break;
								case EVerbType.eAdd:
									vCostDelta = (Double)vCost;
									break;
								default:
									vCostDelta = (Double)vCost - vOldCost;
									break;
							}

							UpdateCeCostProps(ref oModelInfo, nDestinationId, eCeType, vCostDelta, eProp, eOp);
						}
					}

				
					// Updating Allocated Cost
					if(eProp == EProperty.eModelCef_AC_AllocatedCost)
					{
						// No DBNull check is needed here, because GetCeRow turns a null
						// AllocatedCost into 0.0 in the query.
						vOldCost = Convert.ToDouble(r["AllocatedCost"], NumberFormatInfo.InvariantInfo);
						if(nSourceId>0)
						{
							switch(eOp)
							{
								case EVerbType.eSubtract:
									vCostDelta = -vOldCost;
									break;
								case EVerbType.eAdd:
									vCostDelta = (Double)vCost;
									break;
								default:
									vCostDelta = (Double)vCost - vOldCost;
									break;
							}

							// The same delta leaves the source account as AllocatedCost and enters
							// the destination account as AllocatedCostIn, so the two sides stay
							// balanced.
							UpdateCeCostProps(ref oModelInfo, nSourceId, eCeType, vCostDelta, eProp, eOp);
							UpdateCeCostProps(ref oModelInfo, nDestinationId, eCeType, vCostDelta, EProperty.eModelCaf_AllocatedCostIn, eOp);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Global.CtxRaiseError(ex, "BusTierHelpers", "OnCeCostChange");
			}
		}


		/// <summary>
		/// Side effects of a cost element property: its fixed or allocated cost rolls into the accounts
		/// (OnCeCostChange). An inserted element's row holds its cost already, so the cost is added whole;
		/// a deleted element's cost is taken out. Other properties have none.
		/// </summary>
		public void OnCePropChange(ref ModelInfo oModelInfo, EVerbType verb, EItemType itemType, int id, EProperty prop, object value)
		{
			// Total cost and fixed cost changes both roll up through the fixed cost path.
			if(prop == EProperty.epCostElementTotCost || prop == EProperty.epCostElementFixedCost)
				prop = EProperty.eModelCef_D_FixedCost;
			if(prop != EProperty.eModelCef_D_FixedCost && prop != EProperty.eModelCef_AC_AllocatedCost)
				return;

			EVerbType eOp = verb;
			// Insert is treated as Add and Delete as Subtract. Any other verb passes through and
			// takes the difference branch in OnCeCostChange.
			if(verb == EVerbType.eInsert)
				eOp = EVerbType.eAdd;
			else if(verb == EVerbType.eDelete)
				eOp = EVerbType.eSubtract;
			// On delete this value is never used, because Subtract takes the cost stored in the
			// row.
			if(value == null || value == System.DBNull.Value)
				value = 0.0;
			OnCeCostChange(ref oModelInfo, id, value, prop, eOp, itemType);
		}


		/// <summary>
		/// Side effects of an added or deleted cost element: a deleted one takes its costs out of the accounts,
		/// a new assignment gets the quantities its source's driver uses (OnAssignment).
		/// </summary>
		public void OnCostElement(ref ModelInfo oModelInfo, int id, EVerbType verb, EItemType itemType)
		{
			if(verb == EVerbType.eDelete)
			{
				// Both calls are needed because each branch of OnCeCostChange acts only on its own
				// property.
				OnCePropChange(ref oModelInfo, verb, itemType, id, EProperty.eModelCef_D_FixedCost, null);
				OnCePropChange(ref oModelInfo, verb, itemType, id, EProperty.eModelCef_AC_AllocatedCost, null);
			}
			else if(itemType == EItemType.epAcctToAcctAssign)
				OnAssignment(ref oModelInfo, id, EVerbType.eVerbUpdate);
		}


		/// <summary>
		/// Updates an appropriate cost property in CAF table
		/// </summary>
		/// <param name="oDB"></param>
		/// <param name="nAcctRef"></param>
		/// <param name="eAssignType"></param>
		/// <param name="nCostDelta"></param>
		/// <param name="eProp"></param>
		/// <param name="eOp"></param>
		private void UpdateCeCostProps(ref ModelInfo oModelInfo, int nAcctId, EItemType nCeType, Double nCostDelta, EProperty eProp, EVerbType eOp)
		{
			garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros.IDimViewHierarchy DimViewH = null;
			DataSet rs = null;
			try
			{
				// Get list of acctRef and all its ancestors
				DimViewH = new garretra.abcm.Datatier.BTDBInterfaces.db_IOros.cDimViewHierarchy();
				// The update covers the account itself and every ancestor, so totals up the
				// hierarchy move together.
				ArrayList acctIds = (ArrayList)DimViewH.GetAncestorIds(oModelInfo.ModelId, nAcctId, oModelInfo.PeriodId, oModelInfo.ScenarioId);
				if(acctIds!=null)
				{
					if(acctIds.Count == 0)
						acctIds = new ArrayList();
					acctIds.Add(nAcctId);
				}
				else
				{
					acctIds = new ArrayList();
					acctIds.Add(nAcctId);
				}

				// define the database tables in involved in this transaction
				ETables[] arrTables = new ETables[] {ETables.eModelCaf};
				string[] arrProp = 
				{
					"Id",
					"PeriodId",
					"ScenarioId",
					"CostPrimaryEntered",
					"CostPrimaryAssigned",
					"CostPrimaryBOC",
					"CostReceivedBOC",
					"CostReceivedAssigned",
					"CostGivenBOC",
					"UnitCostEntered",
					"AllocatedCost",
					"AllocatedCostIn"
				};

				// form the Select statement
				QG.FormSelectStmt(arrTables, arrProp, oModelInfo.ModelId);
				
				// ToArray(typeof(int)) needs every element of acctIds to be an int.
				QG.WherePhrase.AddINCondition(arrTables[0], EProperty.eId, acctIds.ToArray(typeof(int)) as int[] );
				QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.ePeriodId,		CompareOperator.eEQ);
				QG.WherePhrase.AddCompareCondition(arrTables[0], EProperty.eScenarioId,	CompareOperator.eEQ);
				
				string strSql = QG.GenerateQuery();
				
				
				garretra.abcm.Datatier.DAL.DIDataAdapter diA = null;
				

				rs = qE.RunSQLReturnDS_RW(strSql, ref diA,
					new DBParameter("PeriodId"	, DbType.Int32, oModelInfo.PeriodId),
					new DBParameter("ScenarioId", DbType.Int32, oModelInfo.ScenarioId)
					);

				int nColPropIndex = 0;

				// Pick the account column from the item type first: 3 is CostPrimaryEntered, 10 is
				// AllocatedCost and 11 is AllocatedCostIn, by their places in arrProp. The type
				// test comes before the property test, so a primary or driver assignment always
				// lands in column 3, even for AllocatedCostIn. Index 0 means no column applies,
				// and nothing is written.
				if(nCeType == EItemType.ePrimaryAssignment || nCeType == EItemType.eCostDriverAssignment)
					nColPropIndex = 3;
				else if(nCeType == EItemType.eAddedCost && eProp == EProperty.eModelCef_AC_AllocatedCost)
					nColPropIndex = 10;
				else if(eProp == EProperty.eModelCaf_AllocatedCostIn)
					nColPropIndex = 11;

				if(nColPropIndex > 0)
				{
					for(int i=0; i<rs.Tables[0].Rows.Count; i++)
					{
						DataRow r = rs.Tables[0].Rows[i];
						object vOldVal = r[nColPropIndex];
						// A null column takes the delta as its value. Otherwise the delta is
						// added: null +25 gives 25, and 100 with -40 gives 60.
						if(vOldVal == System.Convert.DBNull)
							r[nColPropIndex] = nCostDelta;
						else
							r[nColPropIndex] = System.Convert.ToDouble(r[nColPropIndex], NumberFormatInfo.InvariantInfo) + nCostDelta;
					}
				
					// Commit only when a column was changed.
					qE.CommitDSChangesToDB(diA, rs);
				}

			}
			catch(Exception e)
			{
				Global.CtxRaiseError(e, "BusTierHelpers", "UpdateCeCostProps");
			}
			finally
			{
				// rs and the hierarchy object are disposed on every path, including after an
				// error.
				if(rs != null)
					rs.Dispose();
				if(DimViewH != null)
					((IDisposable)DimViewH).Dispose();
			}

		}


		/// <summary>
		/// Update Cef row with new reference ref according to strNameRef(single table update)
		/// </summary>
		/// <param name="nModelId"></param>
		/// <param name="nCef"></param>
		/// <param name="strNameRef"></param>
		/// <param name="strValue"></param>
		public void OnCeNameReferenceChange(int nModelId, int nCeId, string strNameRef, Object strValue)
		{
			ETables[] arrTables;
			String[] arrProps = new string[]{"Id"};

			// The single column updated is strNameRef, and it also names the value parameter.
			arrProps[0] = strNameRef;
			arrTables = new ETables[] { ETables.eModelCef };
			QG.FormUpdateStmt(arrTables[0], arrProps, nModelId);

			QG.WherePhrase.AddCompareCondition(default(ETables), EProperty.eId,		CompareOperator.eEQ);
			string Sql = QG.GenerateQuery();

			qE.RunSQL(Sql, true, 
				new DBParameter(strNameRef,	DbType.String, Convert.ToString(strValue, CultureInfo.InvariantCulture).Length, strValue),
				new DBParameter("Id"		, DbType.Int32, nCeId)
				);
		}


		/// <summary>
		/// Update Cef row with new reference ref according to strNameRef(multiple table update)
		/// </summary>
		/// <param name="nModelId"></param>
		/// <param name="nCef"></param>
		/// <param name="strNameRef"></param>
		/// <param name="strValue"></param>
		public void OnCeNameReferenceChange2(int nModelId, int nCeId, string strName, Object strNameValue, string strRef, Object strRefValue)
		{
			ETables[] arrTables;
			String[] arrProps = new string[]{"Name", "Refnum"};

			arrTables = new ETables[] { ETables.eModelCef };
			QG.FormUpdateStmt(arrTables[0], arrProps, nModelId);

			QG.WherePhrase.AddCompareCondition(default(ETables), EProperty.eId,		CompareOperator.eEQ);
			string Sql = QG.GenerateQuery();

			qE.RunSQL(Sql, true, 
				new DBParameter(strName,	DbType.String, Convert.ToString(strNameValue, CultureInfo.InvariantCulture).Length, strNameValue),
				new DBParameter(strRef,		DbType.String, Convert.ToString(strRefValue, CultureInfo.InvariantCulture).Length, strRefValue),
				new DBParameter("Id"		, DbType.Int32, nCeId)
				);
		}


	}
}
