/*
 * Defines value-type records that carry model ids, attribute and attribute-association data,
 * side-effect flags, driver settings and DQ quantities between BusTierHelpers methods, plus one
 * query helper. Each struct's bool constructor sets every field to InvalidValue, InvalidString or
 * false, and the bool argument itself is never read. Default construction (new ModelInfo() and so
 * on) leaves zeros and nulls instead. Because these are structs, each assignment makes an
 * independent copy, and passing by ref, as UpdateDestAncestors does, lets a callee change the
 * caller's instance. UpdateDestAncestors queries the allocated cost per destination case for one
 * account, period and scenario, then hands each case to UpdateAncestors.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Globalization;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	/// <summary>
	/// Summary description for BusTierHelpers.
	/// </summary>
    internal partial class BusTierHelpers
	{

        /// <summary>
        /// Groups the four ids that locate a model context; the bool constructor and Init both put
        /// every id at InvalidValue, while new ModelInfo() leaves them at 0.
        /// </summary>
        public struct ModelInfo 
        {
            int modelId;
            int moduleId;
            int periodId;
            int scenarioId;

            //constructor
            public ModelInfo(bool initialize) 
            {
                // The chained assignment runs right to left, so all four fields receive the single
                // value of InvalidValue.
                modelId=moduleId=periodId=scenarioId=InvalidValue;
            }

            //init method
            public void Init() 
            {
                // Resets an existing instance in place to the state the bool constructor builds,
                // so a variable can be reused without assigning a new struct.
                modelId = moduleId = periodId = scenarioId = InvalidValue;
            }
            
            public int ModelId 
            {
                get { return modelId; }
                set { modelId = value; }
            }

            public int ModuleId 
            {
                get { return moduleId; }
                set { moduleId = value; }
            }

            public int PeriodId 
            {
                get { return periodId; }
                set { periodId = value; }
            }

            public int ScenarioId 
            {
                get { return scenarioId; }
                set { scenarioId = value; }
            }
        }

        /// <summary>
        /// Carries one attribute's ids plus its name, reference, default value and formula text;
        /// ids start at InvalidValue and strings at InvalidString after construction or Init.
        /// </summary>
        public struct AttributeInfo 
        {
            int id;
            int parentID;
            int periodID;
            int scenarioID;
            string name;
            string reference;
            string defValue;
            string formula;

            //constructor
            public AttributeInfo(bool initialize) 
            {
                id=parentID=periodID=scenarioID=InvalidValue;
                name=reference=InvalidString;
                defValue=formula=InvalidString;
            }

            //init method
            public void Init() 
            {
                id=parentID=periodID=scenarioID=InvalidValue;
                name=reference=InvalidString;
                defValue=formula=InvalidString;
            }

            //Propeties
            public int ID 
            {
                get { return id; }
                set { id = value;}
            }

            public int ParentID 
            {
                get { return parentID; }
                set { parentID = value;}
            }

            public int PeriodID 
            {
                get { return periodID; }
                set { periodID = value;}
            }

            public int ScenarioID 
            {
                get { return scenarioID; }
                set { scenarioID = value;}
            }

            public string Name 
            {
                get { return name; }
                set { name = value;}
            }

            public string Reference 
            {
                get { return reference; }
                set { reference = value;}
            }

            public string DefValue 
            {
                get { return defValue; }
                set { defValue = value;}
            }

            public string Formula 
            {
                get { return formula; }
                set { formula = value;}
            }
        }

        /// <summary>
        /// Links an attribute to an item for one period and scenario, with the stored value typed
        /// as object so a value of any type fits.
        /// </summary>
        public struct AttributeAssociationInfo 
        {
            int attrID;
            int attrType;
            int itemID;
            int itemType;
            int periodID;
            int scenarioId;
            object val;

            public AttributeAssociationInfo(bool initialize) 
            {
                attrID=attrType=itemID=itemType=periodID=scenarioId=InvalidValue;
                // Assigning the int InvalidValue to an object field boxes it, so a later check
                // against it needs Equals or an unboxing cast; == between two object references
                // compares identity, not the number.
                val=InvalidValue;
            }

            public void Init() 
            {
                attrID=attrType=itemID=itemType=periodID=scenarioId=InvalidValue;
                val=InvalidValue;
            }

            public int AttrID 
            {
                get { return attrID; }
                set { attrID = value;}
            }

            public int AttrType 
            {
                get { return attrType; }
                set { attrType= value;}
            }

            public int PeriodId 
            {
                get { return periodID; }
                set { periodID = value;}
            }

            public int ScenarioId 
            {
                get { return scenarioId; }
                set { scenarioId = value;}
            }
            public int ItemID 
            {
                get { return itemID; }
                set { itemID = value;}
            }

            public int ItemType 
            {
                get { return itemType; }
                set { itemType = value;}
            }

            public object Value 
            {
                get { return val;}
                set { val = value;}
            }
        }

        /// <summary>
        /// Holds three separate flags; HasSideEffects is its own field and is not derived from the
        /// other two, so code that sets DefValueChange or FormulaChange must also set it if the
        /// three are meant to agree.
        /// </summary>
        public struct AttributeSideEffects 
        {
            bool hasSideEffects;
            bool defValChange;
            bool formulaChange;

            public AttributeSideEffects(bool initialize) 
            {
                this.hasSideEffects=this.defValChange=this.formulaChange=false;
            }

            public void Init() 
            {
                this.hasSideEffects=this.defValChange=this.formulaChange=false;
            }

            public bool HasSideEffects 
            {
                get { return hasSideEffects; }
                set { hasSideEffects = value;}
            }

            public bool DefValueChange 
            {
                get { return defValChange; }
                set { defValChange = value;}
            }

            public bool FormulaChange 
            {
                get { return formulaChange; }
                set { formulaChange = value;}
            }
        }

        /// <summary>
        /// Same pattern with eleven flags, all false after the bool constructor or Init;
        /// HasSideEffects again is stored, not computed from the change flags.
        /// </summary>
        public struct DriverSideEffects 
        {
            bool m_HasSideEffects;
            bool m_IdChange;
            bool m_ImplTypeChange;
            bool m_QtyTypeChange;
            bool m_UFixQtyChange;
            bool m_UVarQtyChange;
            bool m_UWtQtyChange;
            bool m_UCostAllocChange;
            bool m_FixDQOvrdChange;
            bool m_VarDQOvrdChange;
            bool m_IdleFlowChange;

            public DriverSideEffects(bool initiliaze) 
            {
                // The three chained lines together cover all eleven fields; a new flag field has
                // to be added here and in Init to start false.
                m_FixDQOvrdChange=m_HasSideEffects=m_IdChange=m_IdleFlowChange=false;
                m_ImplTypeChange=m_QtyTypeChange=m_UCostAllocChange=false;
                m_UFixQtyChange=m_UVarQtyChange=m_UWtQtyChange=m_VarDQOvrdChange=false;
            }

            public void Init() 
            {
                m_FixDQOvrdChange=m_HasSideEffects=m_IdChange=m_IdleFlowChange=false;
                m_ImplTypeChange=m_QtyTypeChange=m_UCostAllocChange=false;
                m_UFixQtyChange=m_UVarQtyChange=m_UWtQtyChange=m_VarDQOvrdChange=false;
            }

            public bool HasSideEffects 
            {
                get { return m_HasSideEffects; }
                set { m_HasSideEffects = value;}
            }

            public bool IdChange 
            {
                get { return m_IdChange; }
                set { m_IdChange = value;}
            }

            public bool ImplTypeChange 
            {
                get { return m_ImplTypeChange; }
                set { m_ImplTypeChange = value;}
            }

            public bool QtyTypeChange 
            {
                get { return m_QtyTypeChange; }
                set { m_QtyTypeChange = value;}
            }

            public bool UFixQtyChange 
            {
                get { return m_UFixQtyChange; }
                set { m_UFixQtyChange = value;}
            }

            public bool UVarQtyChange 
            {
                get { return m_UVarQtyChange; }
                set { m_UVarQtyChange = value;}
            }

            public bool UWtQtyChange 
            {
                get { return m_UWtQtyChange; }
                set { m_UWtQtyChange = value;}
            }

            public bool UCostAllocChange 
            {
                get { return m_UCostAllocChange; }
                set { m_UCostAllocChange = value;}
            }

            public bool FixDQOvrdChange 
            {
                get { return m_FixDQOvrdChange; }
                set { m_FixDQOvrdChange = value;}
            }

            public bool VarDQOvrdChange 
            {
                get { return m_VarDQOvrdChange; }
                set { m_VarDQOvrdChange = value;}
            }

            public bool IdleFlowChange 
            {
                get { return m_IdleFlowChange; }
                set { m_IdleFlowChange = value;}
            }
        }

        /// <summary>
        /// Carries one driver's definition: ids, text, two enum types, quantity switches stored as
        /// ints, a sequence number and the two DQ overrides.
        /// </summary>
        public struct DriverInfo 
        {
            int m_Id;
            int m_ParentId;
            string m_Name;
            string m_Description;
            EDriverType m_ImplementationType;
            EDriverQuantityType m_QuantityType;
            string m_Formula;
            int m_UseFixedQuantities;
            int m_UseVariableQuantities;
            int m_UseWeightedQuantities;
            int m_IdleFlowMethod;
            int m_UserEnteredCostAllocation;
            int m_SequenceNo;
            int m_FixedDQOverride;
            int m_VariableDQOverride;						

            public DriverInfo(bool initialize) 
            {
                m_Id = m_ParentId = m_UseFixedQuantities = m_UseVariableQuantities = InvalidValue;
                m_UseWeightedQuantities = m_IdleFlowMethod = m_UserEnteredCostAllocation = InvalidValue;
                m_SequenceNo = m_FixedDQOverride= m_VariableDQOverride = InvalidValue;
                m_Name= m_Description= m_Formula = InvalidString;
                // C# permits casting any int to an enum, so these fields hold InvalidValue even
                // when no named member of the enum has that value.
                m_ImplementationType = (EDriverType)InvalidValue;
                m_QuantityType = (EDriverQuantityType)InvalidValue;
            }

            /// <summary>
            /// Must stay in step with the bool constructor; any field left out here would keep its
            /// previous value when the instance is reused.
            /// </summary>
            public void Init() 
            {
                m_Id = m_ParentId = m_UseFixedQuantities = m_UseVariableQuantities = InvalidValue;
                m_UseWeightedQuantities = m_IdleFlowMethod = m_UserEnteredCostAllocation = InvalidValue;
                m_SequenceNo = m_FixedDQOverride= m_VariableDQOverride = InvalidValue; 
                m_Name= m_Description= m_Formula =InvalidString  ;
                m_ImplementationType = (EDriverType)InvalidValue;
                m_QuantityType = (EDriverQuantityType)InvalidValue;                
            }

            public int Id 
            {
                get { return m_Id; }
                set { m_Id = value;}
            }

            public int ParentId 
            {
                get { return m_ParentId; }
                set { m_ParentId = value;}
            }

            public string Name 
            {
                get { return m_Name; }
                set { m_Name = value;}
            }

            public string Description 
            {
                get { return m_Description; }
                set { m_Description = value;}
            }

            public EDriverType ImplementationType 
            {
                get { return m_ImplementationType; }
                set { m_ImplementationType = value;}
            }

            public EDriverQuantityType QuantityType 
            {
                get { return m_QuantityType; }
                set { m_QuantityType = value;}
            }

            public string Formula 
            {
                get { return m_Formula; }
                set { m_Formula = value;}
            }

            public int UseFixedQuantities 
            {
                get { return m_UseFixedQuantities; }
                set { m_UseFixedQuantities = value;}
            }

            public int UseVariableQuantities 
            {
                get { return m_UseVariableQuantities; }
                set { m_UseVariableQuantities = value;}
            }

            public int UseWeightedQuantities 
            {
                get { return m_UseWeightedQuantities; }
                set { m_UseWeightedQuantities = value;}
            }
            public int IdleFlowMethod 
            {
                get { return m_IdleFlowMethod; }
                set { m_IdleFlowMethod = value;}
            }

            public int UserEnteredCostAllocation 
            {
                get { return m_UserEnteredCostAllocation; }
                set { m_UserEnteredCostAllocation = value;}
            }

            public int SequenceNo 
            {
                get { return m_SequenceNo; }
                set { m_SequenceNo = value;}
            }

            public int FixedDQOverride 
            {
                get { return m_FixedDQOverride; }
                set { m_FixedDQOverride = value;}
            }

            public int VariableDQOverride 
            {
                get { return m_VariableDQOverride; }
                set { m_VariableDQOverride = value;}
            }
        }

        /// <summary>
        /// Four double quantities, private to BusTierHelpers; unlike the other structs it has no
        /// Init, so resetting means assigning a newly constructed DQInfo(true).
        /// </summary>
        private struct DQInfo
        {
            double dQBasic;
            double dQCalc;
            double tDQBasic;
            double tDQCalc;
        
            public DQInfo(bool initialize)
            {
                // The same InvalidValue that the int fields of the other structs use is converted
                // to double here.
                dQBasic = dQCalc = tDQBasic = tDQCalc = InvalidValue;
            }

            public double DQBasic 
            {
                get { return dQBasic; }
                set { dQBasic = value;}
            }

            public double DQCalc 
            {
                get { return dQCalc; }
                set { dQCalc = value;}
            }

            public double TDQBasic 
            {
                get { return tDQBasic; }
                set { tDQBasic = value;}
            }

            public double TDQCalc 
            {
                get { return tDQCalc; }
                set { tDQCalc = value;}
            }
        }

        /// <summary>
        /// Updates the ancestors of the destination cases of an account
        /// </summary>
        private void UpdateDestAncestors(ref ModelInfo oModelInfo,
            ref DriverInfo oNewDriverInfo,int nPeriodId, 
            int nScenarioId, int nAcctId, EProperty eProp, bool bUECostAlloc)
        {
            // Any exception in the query or in the per-case updates goes to CtxRaiseError, which
            // logs it and rethrows it, so the caller still sees the failure.
            try
            {
                /// get the cases with assigned costs for this account, for the period/scenario
                DataSet dsDestCaseCost=null;
                // tables[0] supplies the case id, period and scenario, and tables[1] the rows
                // carrying the account id and allocated cost; the order matters because the
                // mapping strings below refer to these positions.
                ETables[] tables = {ETables.BTTier8OutputCostObject1, ETables.BTTier8OutputCostObject2};
                string[] dataFields = {"Id", "PeriodId", "ScenarioId", "AllocatedCost"};        
                QG.FormSelectStmt(tables, dataFields, oModelInfo.ModelId);
                // The numeric keys in these three strings line up with positions in dataFields and
                // tables: column 3 (AllocatedCost) gets the aggregation and alias and is read from
                // tables[1], while columns 0 to 2 come from tables[0].
                QG.AddColumnAggregations("3=1");
                QG.AddColumnAliases("3=AllocatedCost");
                QG.SetSelectColumnTableMap("0=0;1=0;2=0;3=1");
                // Keeps only the tables[1] rows that belong to the requested account.
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_Tier8Id, nAcctId, false, CompareOperator.Equal);
                // These three conditions join tables[1] to tables[0] on case id, period and
                // scenario, so each cost row is matched only with its own case row.
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_CaseId, tables[0], EProperty.BTTier8Id, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_PeriodId, tables[0], EProperty.BTTier8Output_PeriodId, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_ScenarioId, tables[0], EProperty.BTTier8Output_ScenarioId, CompareOperator.Equal);
                // Fixing period and scenario to the values passed in means the grouping below
                // yields at most one row per case id.
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_PeriodId, nPeriodId, false, CompareOperator.Equal);
                QG.WherePhrase.AddCompareCondition(tables[1], EProperty.BTTier8OutputCOE_ScenarioId, nScenarioId, false, CompareOperator.Equal);
                // Grouping on every non-aggregated column lets the aggregation collapse all of the
                // account's cost rows for a case into one AllocatedCost per case id.
                QG.CreateGroupBy(tables[0], EProperty.BTTier8Output_Id);
                QG.CreateGroupBy(tables[0], EProperty.BTTier8Output_PeriodId);
                QG.CreateGroupBy(tables[0], EProperty.BTTier8Output_ScenarioId);
                string qry = QG.GenerateQuery();
                DIDataAdapter dataAdapter = null;
                dsDestCaseCost = qE.RunSQLReturnDS_RW(qry, ref dataAdapter, new DBParameter[0]);

                // A null result or an empty first table means no case received cost from this
                // account, so the loop is skipped.
                if(dsDestCaseCost != null && dsDestCaseCost.Tables[0].Rows.Count > 0)
                {
                    for(int i = 0; i < dsDestCaseCost.Tables[0].Rows.Count; i++)
                    {
                        // Period and scenario are narrowed to short for UpdateAncestors, and the
                        // row Id is converted with invariant culture; AllocatedCost is passed as
                        // the raw cell object, so a DBNull cell stays DBNull.
                        UpdateAncestors(ref oModelInfo, ref oNewDriverInfo, (short)nPeriodId, 
                            (short)nScenarioId, Convert.ToInt32(dsDestCaseCost.Tables[0].Rows[i]["Id"], 
                            System.Globalization.NumberFormatInfo.InvariantInfo), EProperty.BTDriverList_Formula, 
                            dsDestCaseCost.Tables[0].Rows[i]["AllocatedCost"], bUECostAlloc);
                    }
                }
                dsDestCaseCost.Dispose();
			}
			catch(Exception e)
			{
				Global.CtxRaiseError(e, "BusTierHelpers", "UpdateDestAncestors");
			}
        }
    }
}
