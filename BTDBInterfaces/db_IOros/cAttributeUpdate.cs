/*
 * Writes a model's attribute data to the database as a COM+ serviced component: it inserts,
 * updates and deletes attribute definitions, attribute centres, dimensions, dimension members and
 * the associations that tie attributes to model items for a period and scenario. Most operations
 * build SQL with the shared QueryGen field in a fixed order: a Form...Stmt call, then optional
 * WherePhrase conditions, then GenerateQuery. The text then runs on the QueryExecutor singleton
 * with one DBParameter per column; other operations call per-model stored procedures named by
 * Global.FormSPName. Property updates arrive as an XML string that BusTierHelpers splits into
 * column names and values, and a type switch turns those into parameters. Each interface method
 * votes SetComplete when it finishes, and those with a try block vote SetAbort and call
 * Global.CtxRaiseError on any exception.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Collections;
using ABCTYPESLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// COM+ settings for the component. TransactionOption.Supported joins a caller's transaction
	/// when one exists and otherwise runs without one. Just-in-time activation lets COM+ deactivate
	/// the instance once a method votes with SetComplete or SetAbort. Required synchronization
	/// serialises calls into the instance, which matters because every method reuses the same
	/// queryGen builder.
	/// </summary>
	[
        ClassInterface(ClassInterfaceType.None),
        Transaction( TransactionOption.Supported ),
    DebuggerStepThroughAttribute(),
    System.ComponentModel.DesignerCategory("code"),
    Guid("10FD027A-9074-4cba-A83D-CC5B9054A2AD"),
	ProgId("garretra.abcm.Datatier.AttributeUpdate"),
	JustInTimeActivation(true), 
	MustRunInClientContext(false),
	EventTrackingEnabled(true),
	ComponentAccessControl(true),
	Synchronization(SynchronizationOption.Required),
	Description("Attribute Update, Add, Modify Delete")
	]

	public class cAttributeUpdate : ServicedComponent, IAttributeUpdate
	{
		/// <summary>
		/// Module label passed to Global.CtxRaiseError together with a method label such as
		/// "::AddAttribute()" whenever an operation fails, so a report names both the component and
		/// the failing call.
		/// </summary>
		private const string MODULE_NAME = "db_IOros:AttributeUpdate";
		/// <summary>
		/// One statement builder shared by every method of this instance. Each method starts its
		/// statement with a Form...Stmt call, adds any WherePhrase conditions, and only then calls
		/// GenerateQuery, so the built statement lives in this field between those steps.
		/// </summary>
		QueryGen queryGen = null;
		/// <summary>
		/// Executor taken from QueryExecutor.Instance. Every RunSQL and RunSP call in this class
		/// goes through it and passes true as its second argument.
		/// </summary>
		QueryExecutor qE = null;
		/// <summary>
		/// Creates the builder and fetches the executor once, so both live as long as the instance,
		/// through every just-in-time activation and any pooling.
		/// </summary>
		public cAttributeUpdate()
		{
			try
			{
				queryGen = new QueryGen();
				qE       = QueryExecutor.Instance;
			}
			catch(Exception ex)
			{
				// A failure in either step is rethrown as a new Exception built from ex.Message
				// and ex.InnerException, so callers never get a half-built object.
				throw new System.Exception(ex.Message, ex.InnerException);
			}
		}



		#region "IAttributeUpdate Members"

		/// <summary>
		/// Inserts one point-entity row for a plain attribute. The property array fixes the column
		/// order Id, Type, ParentId, RefNum, Name, and the five parameters follow that same order.
		/// name and reference must be non-null because their Length sets each parameter's size; an
		/// empty string gives size 0.
		/// </summary>
		public void AddAttribute(int modelID, int attributeID, int atributeType, string name, string reference, int parentID)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
						EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();

				qE.RunSQL(sSql, true,new DBParameter("Id", DbType.Int32, attributeID),
					new DBParameter("Type", DbType.Int32, atributeType),
					new DBParameter("ParentId", DbType.Int32, parentID),
					new DBParameter("RefNum", DbType.String,reference.Length, reference),
					new DBParameter("Name", DbType.String, name.Length, name)
					);
				// Votes to commit; with just-in-time activation COM+ may deactivate the instance
				// once this call returns.
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				// Votes to abort before reporting, so when the call runs inside a COM+
				// transaction, the insert and any earlier work in that transaction are rolled back
				// together.
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddAttribute()");
			}
		}

		/// <summary>
		/// Links an attribute to a model item for one period and scenario by inserting an
		/// association row with no value column. The seven column names are given as strings, and
		/// each has a parameter of the same name in the same order. For example, associationID 501,
		/// periodID 3, scenarioID 1, attributeID 20, item 900 of type 4 gives one row holding
		/// exactly those seven numbers.
		/// </summary>
		public void AddAttributeAssociation(int modelID, int associationID, int periodID, int scenarioID, 
			int attributeID, int attributeType, int modelItemID, int modelItemType)
		{
			try
			{
				string[] strColNames = {"Id", "PeriodId", "ScenarioId", "ItemId", "ItemType", 
									    "AttributeId", "AttributeType"};
				queryGen.FormInsertStmt(ETables.eAttributeAssociation, strColNames, modelID);
				string sSql = queryGen.GenerateQuery();

				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, associationID),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
					new DBParameter("ItemId", DbType.Int32,modelItemID),
					new DBParameter("ItemType", DbType.Int32,modelItemType),
					new DBParameter("AttributeId", DbType.Int32,attributeID),
					new DBParameter("AttributeType", DbType.Int32, attributeType)
					);
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddAttributeAssociation()");
			}
		}

		/// <summary>
		/// Same insert as AddAttributeAssociation plus a StringValue column, so the link and its
		/// text value arrive in one statement. sValue must be non-null because its Length sizes the
		/// last parameter.
		/// </summary>
		public void AddAttributeAssociationAndStringValue(int modelID, int associationID, int periodID, int scenarioID, 
			int attributeID, int attributeType, int modelItemID, int modelItemType, string sValue)
		{
			try
			{
				string[] strColNames = {"Id", "PeriodId", "ScenarioId", "ItemId", "ItemType", 
										   "AttributeId", "AttributeType", "StringValue"};
				queryGen.FormInsertStmt(ETables.eAttributeAssociation, strColNames, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, associationID),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
					new DBParameter("ItemId", DbType.Int32,modelItemID),
					new DBParameter("ItemType", DbType.Int32,modelItemType),
					new DBParameter("AttributeId", DbType.Int32,attributeID),
					new DBParameter("AttributeType", DbType.Int32, attributeType),
					new DBParameter("StringValue", DbType.String, sValue.Length, sValue)
					);
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddAttributeAssociationAndStringValue()");
			}
		}

		/// <summary>
		/// Inserts an association with a NumericValue, but first checks whether the attribute's
		/// value is calculated by the model rather than entered, and if so stores a marker instead
		/// of the caller's number.
		/// </summary>
		public void AddAttributeAssociationAndNumericValue(int modelID, int associationID, int periodID, int scenarioID, 
			int attributeID, int attributeType, int modelItemID, int modelItemType, double dValue)
		{
			try
			{
                // The helper structures are filled from the arguments. The association info
                // carries period and scenario as well as the model info, and its Value starts as
                // the caller's number.
                BusTierHelpers objHelpers = new BusTierHelpers();
                BusTierHelpers.ModelInfo objModelInfo = new BusTierHelpers.ModelInfo(false);
                BusTierHelpers.AttributeAssociationInfo objAttrAsoc = new BusTierHelpers.AttributeAssociationInfo(false);

                objModelInfo.ModelId = modelID;
                objModelInfo.PeriodId = periodID;
                objModelInfo.ScenarioId = scenarioID;

                objAttrAsoc.AttrID = attributeID;
                objAttrAsoc.AttrType = attributeType;
                objAttrAsoc.ItemID = modelItemID;
                objAttrAsoc.ItemType = modelItemType;
                objAttrAsoc.PeriodId = periodID;
                objAttrAsoc.ScenarioId = scenarioID;
                objAttrAsoc.Value = dValue;

                // Only the ENAttrib_Value_Numeric_Calculated type is checked; any other type
                // stores dValue unchanged without consulting the helper.
                if (objAttrAsoc.AttrType == (int)ENAttribType.ENAttrib_Value_Numeric_Calculated)
                {
                    // When the helper reports the attribute as calculated, the stored number
                    // becomes E_MODEL_CALC_REQUIRED and the model's status is set to
                    // ECALCSTATUS_NEEDSUPDATE. For example, passing 42.5 for such an attribute
                    // writes the marker, not 42.5, and flags the model for recalculation. The
                    // status is set before the insert runs.
                    if (objHelpers.IsAttributeCalculated(ref objModelInfo, ref objAttrAsoc))
                    {
                        dValue = BusTierHelpers.E_MODEL_CALC_REQUIRED;
                        objHelpers.SetCalcStatus(ref objModelInfo, ECalculateStatus.ECALCSTATUS_NEEDSUPDATE);
                    }
                }
				string[] strColNames = {"Id", "PeriodId", "ScenarioId", "ItemId", "ItemType", 
										   "AttributeId", "AttributeType", "NumericValue"};
				queryGen.FormInsertStmt(ETables.eAttributeAssociation, strColNames, modelID);
				string sSql = queryGen.GenerateQuery();


                // dValue here is either the caller's number or the marker chosen above; the other
                // seven values are the arguments as given.
                qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, associationID),
                    new DBParameter("PeriodId", DbType.Int32, periodID),
                    new DBParameter("ScenarioId", DbType.Int32, scenarioID),
                    new DBParameter("ItemId", DbType.Int32, modelItemID),
                    new DBParameter("ItemType", DbType.Int32, modelItemType),
                    new DBParameter("AttributeId", DbType.Int32, attributeID),
                    new DBParameter("AttributeType", DbType.Int32, attributeType),
                    new DBParameter("NumericValue", DbType.Double, dValue)
                    );
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddAttributeAssociationAndNumericValue()");
			}
		}

		/// <summary>
		/// Writes an attribute centre with the same five-column point-entity insert as
		/// AddAttribute. Only the id and the type argument differ from that call, and name and
		/// reference must again be non-null.
		/// </summary>
		public void AddAttributeCenter(int modelID, int attributeCenterID, int attributeCenterType, string name, string reference, int parentID)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
															  EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, attributeCenterID),
					new DBParameter("Type", DbType.Int32, attributeCenterType),
					new DBParameter("ParentId", DbType.Int32, parentID),
					new DBParameter("RefNum", DbType.String, reference.Length, reference),
					new DBParameter("Name", DbType.String, name.Length, name)
					);
								ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddAttributeCenter()");
			}
		}

		/// <summary>
		/// Creates a dimension by calling the model's Dimension_Add stored procedure. Icon is
		/// always sent as 0, and name and reference are sized from their lengths, so neither may be
		/// null.
		/// </summary>
		public int AddDimAttribute(int modelID, int dimAttributeID, int dimAttributeType, string name, string reference, int parentID)
		{
			try
			{
				// Global.FormSPName builds the procedure name from modelID and the base name, so
				// each model calls its own copy of the procedure.
				string spName = Global.FormSPName(modelID, "Dimension_Add");

				qE.RunSP(spName, true, new DBParameter("Id", DbType.Int32, dimAttributeID),
						new DBParameter("Name", DbType.String,name.Length, name),
						new DBParameter("Refnum", DbType.String, reference.Length, reference),
						new DBParameter("Icon", DbType.Int32, 0),
						new DBParameter("Description", DbType.String, 0, "''")
						); 
								ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddDimAttribute()");
			}
			// Returns the id the caller supplied, not a value read back from the procedure. The
			// return sits after the try/catch, so it is reached whenever the catch block finishes
			// without throwing.
			return dimAttributeID;
		}

		/// <summary>
		/// Adds a member to dimension dimensionID through the model's DimMember_Add procedure. The
		/// member id, parent id and dimension id go as integers, and level is always passed as
		/// DBNull.
		/// </summary>
		public void AddDimAttributeMember(int modelID, int dimAttibuteMemberID, int dimAttributeMemberType, string name,string reference, int parentID, int dimensionID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "DimMember_Add");


				qE.RunSP(spName, true, new DBParameter("memberId", DbType.Int32, dimAttibuteMemberID),
					new DBParameter("dimId", DbType.Int32, dimensionID),
					new DBParameter("refnum", DbType.String, reference.Length, reference),
					new DBParameter("parentId", DbType.Int32, parentID),
					new DBParameter("name", DbType.String, name.Length, name),
					new DBParameter("level", DbType.Int32, Convert.DBNull)
					); 
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddDimAttributeMember()");
			}
		}

		/// <summary>
		/// Associates a dimension member with a model item through the DimMemAttrAsoci_Add
		/// procedure. The dimension is named by a string of "Dim" followed by dimID, and the member
		/// id travels in the AttributeId parameter. For example, dimID 12 gives "Dim12", whose
		/// length 5 becomes the parameter size.
		/// </summary>
		public void AddDimAttributeMemberAssociation(int modelID, int unUsed, int periodID, int scenarioID, int dimID, int dimAttributeMemberID, int modelItemID, int modelItemType)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "DimMemAttrAsoci_Add");

				qE.RunSP(spName, true,
							new DBParameter("dimension", DbType.String, ("Dim" + Convert.ToString(dimID, System.Globalization.NumberFormatInfo.InvariantInfo)).Length, 
                            "Dim" + dimID.ToString()),
							new DBParameter("PeriodId", DbType.Int32, periodID),
							new DBParameter("ScenarioId", DbType.Int32, scenarioID),
							new DBParameter("AttributeId", DbType.Int32, dimAttributeMemberID),
							new DBParameter("ModelItemId", DbType.Int32, modelItemID)
						);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddDimAttributeMemberAssociation()");
			}
		}

		/// <summary>
		/// Inserts a numeric attribute's per-period, per-scenario settings: its default value and
		/// its formula, both passed as objects that may be null.
		/// </summary>
		public void AddPeriodicNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, int periodID, int scenarioID, 
			object defaultValue, object formula)
		{
			try
			{
				// dv holds the default value at index 0 and the formula at index 1. A null
				// argument is replaced with DBNull so that column is written as a database null.
				ArrayList dv = new ArrayList();
				if (defaultValue == null)
					dv.Add(Convert.DBNull);
				else
					dv.Add(defaultValue);

				if (formula == null)
					dv.Add(Convert.DBNull);
				else
					dv.Add(formula);

				string[] strColNames = {"Id", "PeriodId", "ScenarioId", "DefaultValue", "Formula"};
				queryGen.FormInsertStmt(ETables.eNumericAttribute, strColNames, modelID);
				string sSql = queryGen.GenerateQuery();


				// Both optional values are sent as DbType.String with no size, whatever their
				// runtime type, and the row is keyed by Id, PeriodId and ScenarioId.
				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, numericAttributeID), 
						  new DBParameter("PeriodId", DbType.Int32, periodID),
						  new DBParameter("ScenarioId", DbType.Int32, scenarioID),
						  new DBParameter("DefaultValue", DbType.String, dv[0]),
						  new DBParameter("Formula", DbType.String, dv[1])
						);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddPeriodicNumericAttribute()");
			}
		}

		/// <summary>
		/// Tag attributes use the same point-entity insert as the other attribute kinds: Id, Type,
		/// ParentId, RefNum and Name in that order, with name and reference non-null.
		/// </summary>
		public void AddTagAttribute(int modelID, int tagAttributeID, int tagAttributeType, string name, string reference, int parentID)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
															  EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, tagAttributeID),
					new DBParameter("Type", DbType.Int32, tagAttributeType),
					new DBParameter("ParentId", DbType.Int32, parentID),
					new DBParameter("RefNum", DbType.String, reference.Length, reference),
					new DBParameter("Name", DbType.String,name.Length, name)
					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddTagAttribute()");
			}
		}

		/// <summary>
		/// Writes the bool attribute's point-entity row with the five common columns, in the same
		/// order and with the same non-null requirement on name and reference as AddAttribute.
		/// </summary>
		public void AddValueBoolAttribute(int modelID, int boolAttributeID, int boolAttributeType, string name, string reference, int parentID, bool defaultValue)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
															  EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, boolAttributeID),
						new DBParameter("Type", DbType.Int32, boolAttributeType),
						new DBParameter("ParentId", DbType.Int32, parentID),
						new DBParameter("RefNum", DbType.String, reference.Length,reference),
						new DBParameter("Name", DbType.String, name.Length, name)
						);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddValueBoolAttribute()");
			}
		}

		/// <summary>
		/// Writes the formula attribute's point-entity row; the statement holds the same five
		/// columns as the other point-entity inserts.
		/// </summary>
		public void AddValueFormulaAttribute(int modelID, int formulaAttributeID, int formulaAttributeType, string name, string reference, int parentID, string formula, string defaultValue)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
															  EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, formulaAttributeID),
						new DBParameter("Type", DbType.Int32, formulaAttributeType),
						new DBParameter("ParentId", DbType.Int32, parentID),
						new DBParameter("RefNum", DbType.String,reference.Length, reference),
						new DBParameter("Name", DbType.String, name.Length, name)


						);

						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddValueFormulaAttribute()");
			}
		}

		/// <summary>
		/// The only point-entity insert with a sixth column: NumericAttribProp_Measure is appended
		/// to the property list and matched by a Measure parameter in last place, so measure, like
		/// name and reference, must be non-null.
		/// </summary>
		public void AddValueNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, string name, string reference, int parentID, string measure, int defaultValue)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,
														  EProperty.PointEntityProp_Type,
														  EProperty.PointEntityProp_ParentID,      
														  EProperty.PointEntityProp_RefNum, 
														  EProperty.PointEntityProp_Name,
														  EProperty.NumericAttribProp_Measure};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();

				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, numericAttributeID),
					new DBParameter("Type", DbType.Int32, numericAttributeType),
					new DBParameter("ParentId", DbType.Int32, parentID),
					new DBParameter("RefNum", DbType.String,reference.Length, reference),
					new DBParameter("Name", DbType.String, name.Length, name),
                    new DBParameter("Measure", DbType.String, measure.Length, measure)
   					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddValueNumericAttribute()");
			}
		}

		/// <summary>
		/// Writes the text attribute's point-entity row with the five common columns in the shared
		/// order.
		/// </summary>
		public void AddValueTextAttribute(int modelID, int textAttributeID, int textAttributeType, string name, string reference, int parentID, string defaultValue)
		{
			try
			{
				EProperty [] properties = new EProperty[] {EProperty.PointEntityProp_ID,       EProperty.PointEntityProp_Type,
															  EProperty.PointEntityProp_ParentID,      EProperty.PointEntityProp_RefNum, EProperty.PointEntityProp_Name};
				queryGen.FormInsertStmt(ETables.ePointEntity, properties, modelID);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("Id", DbType.Int32, textAttributeID),
					new DBParameter("Type", DbType.Int32, textAttributeType),
					new DBParameter("ParentId", DbType.Int32, parentID),
					new DBParameter("RefNum", DbType.String,reference.Length, reference),
					new DBParameter("Name", DbType.String, name.Length, name)
					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddValueTextAttribute()");
			}
		}

		/// <summary>
		/// Deletes every association row whose ItemId, PeriodId and ScenarioId equal the arguments,
		/// whatever attribute it points to. The three WHERE conditions are added in the same order
		/// as the three parameters.
		/// </summary>
		public void DeleteAllAssociations(int modelID, int periodID, int scenarioID, int itemID, int itemType)
		{
			try
			{
				queryGen.FormDeleteStmt(ETables.eAttributeAssociation,modelID);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ItemId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);

				string sSql = queryGen.GenerateQuery();
				qE.RunSQL(sSql, true, new DBParameter("ItemId", DbType.Int32, itemID),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID));

						ContextUtil.SetComplete();							
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteAllAssociations()");
			}
		}

		/// <summary>
		/// Removes an attribute through the model's Attribute_Delete procedure, given only its id.
		/// The kind-specific deletes further down call the same procedure.
		/// </summary>
		public void DeleteAttribute(int modelID, int attributeID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "Attribute_Delete");

				qE.RunSP(spName, true,new DBParameter("AttributeId", DbType.Int32, attributeID));
						ContextUtil.SetComplete();							
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteAttribute()");
			}
		}

		/// <summary>
		/// Deletes the association rows that match attribute, item, period and scenario together.
		/// The condition order AttributeId, ItemId, PeriodId, ScenarioId is mirrored by the
		/// parameter order.
		/// </summary>
		public void DeleteAttributeAssociation(int modelID, int periodID, int scenarioID, int attributeID, int attributeType_unUsed, int modelItemID, int modelItemType_unUsed)
		{
			try
			{
				queryGen.FormDeleteStmt(ETables.eAttributeAssociation, modelID);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_AttributeId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ItemId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);
				string sSql = queryGen.GenerateQuery();


					qE.RunSQL(sSql, true, new DBParameter("AttributeId", DbType.Int32, attributeID),
						new DBParameter("ItemId", DbType.Int32, modelItemID),
						new DBParameter("PeriodId", DbType.Int32, periodID),
						new DBParameter("ScenarioId", DbType.Int32,scenarioID));
						ContextUtil.SetComplete();							
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteAttributeAssociation()");
			}
		}

		/// <summary>
		/// Attribute centres are removed by their own AttrCenter_Delete procedure, whose single
		/// parameter is named itemId.
		/// </summary>
		public void DeleteAttributeCenter(int modelID, int attributeCenterID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "AttrCenter_Delete");

				qE.RunSP(spName, true, new DBParameter("itemId", DbType.Int32, attributeCenterID));
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteAttributeCenter()");
			}
		}

		/// <summary>
		/// Deletes a dimension through Dimension_DeleteById, passing dimAttributeID as the
		/// procedure's dimId.
		/// </summary>
		public void DeleteDimAttribute(int modelID, int dimAttributeID, int unUsedID, int dimID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "Dimension_DeleteById");


				qE.RunSP(spName, true, new DBParameter("dimId", DbType.Int32, dimAttributeID)); 
						ContextUtil.SetComplete();							
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteDimAttribute()");
			}
		}

		/// <summary>
		/// Deletes a member by passing both the member id and its dimensionID to
		/// DimMember_DeleteById.
		/// </summary>
		public void DeleteDimAttributeMember(int modelID, int dimAttributeMemberID, int unUsedID, int dimensionID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "DimMember_DeleteById");

				qE.RunSP(spName, true,
							new DBParameter("dimMemberId", DbType.Int32, dimAttributeMemberID),
							new DBParameter("dimId", DbType.Int32, dimensionID)
						);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteDimAttributeMember()");
			}
		}

		/// <summary>
		/// Clears a dimension-member link rather than deleting a row: it updates the
		/// eDimMemberAttributes row for the item, setting the column named "Dim" plus dimID to
		/// database null.
		/// </summary>
		public void DeleteDimAttributeMemberAssociation(int modelID, int periodID, int scenarioID, int dimID, int modelItemID, int modelItemType)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "DimMemAttrAsoci_Delete");

				// The column name and its value go to FormUpdateStmt as parallel one-element
				// arrays, so the null travels inside the statement builder and only the WHERE
				// values become parameters. For example, dimID 3 yields column "Dim3", written
				// with invariant digits.
				string [] strColNames = new string[1]{""};
				strColNames[0] = "Dim" + dimID.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
				object [] values = new object[1]{Convert.DBNull};

				queryGen.FormUpdateStmt(ETables.eDimMemberAttributes, strColNames, values, modelID);
				// The row is found by PeriodId, ScenarioId and Id, the last taking modelItemID;
				// the three parameters follow that order.
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.PointEntityProp_ID, CompareOperator.Equal);

				string sSql = queryGen.GenerateQuery();

				qE.RunSQL(sSql, true, new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
					new DBParameter("Id", DbType.Int32,modelItemID)
					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteDimAttributeMemberAssociation()");
			}
		}

		/// <summary>
		/// Performs no database work and has no try block; it only votes SetComplete, so the
		/// caller's transaction can still commit.
		/// </summary>
		public void DeleteDimAttributeMemberAssociations(int modelID, int periodID, int scenarioID, int dimID, int dimMemberID)
		{
			//The tblDimMemberAttributes table is already updated from DeleteDimAttributeMemberAssociation() so do nothing here.
			ContextUtil.SetComplete();
		}

		/// <summary>
		/// Tag, bool, formula, numeric and text attribute deletes all call the same
		/// Attribute_Delete procedure as DeleteAttribute, differing only in the argument name and
		/// the error label.
		/// </summary>
		public void DeleteTagAttribute(int modelID, int tagAttributeID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "Attribute_Delete");

				qE.RunSP(spName, true, new DBParameter("AttributeId", DbType.Int32, tagAttributeID));
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteTagAttribute()");
			}
		}

		/// <summary>
		/// Same Attribute_Delete call as DeleteAttribute; the error label names this method.
		/// </summary>
		public void DeleteValueBoolAttribute(int modelID, int boolAttributeID)
		{
			try
			{
					string spName = Global.FormSPName(modelID, "Attribute_Delete");

				qE.RunSP(spName, true , new DBParameter("AttributeId", DbType.Int32, boolAttributeID));
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteValueBoolAttribute()");
			}
		}

		/// <summary>
		/// Same Attribute_Delete call; only the id argument and the error label change.
		/// </summary>
		public void DeleteValueFormulaAttribute(int modelID, int formulaAttributeID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "Attribute_Delete");
				qE.RunSP(spName, true, new DBParameter("AttributeId", DbType.Int32, formulaAttributeID));
						ContextUtil.SetComplete();
				} 
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteValueFormulaAttribute()");
			}
		}

		/// <summary>
		/// Same Attribute_Delete call as the other value-attribute deletes.
		/// </summary>
		public void DeleteValueNumericAttribute(int modelID, int valueNumericAttributeID)
		{

			try
			{
				string spName = Global.FormSPName(modelID, "Attribute_Delete");
				qE.RunSP(spName, true , new DBParameter("AttributeId", DbType.Int32, valueNumericAttributeID));
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteValueNumericAttribute()");
			}
		}

		/// <summary>
		/// Same Attribute_Delete call as the other value-attribute deletes.
		/// </summary>
		public void DeleteValueTextAttribute(int modelID, int valueTextAttributeID)
		{
			try
			{
				string spName = Global.FormSPName(modelID, "Attribute_Delete");
				qE.RunSP(spName, true , new DBParameter("AttributeId", DbType.Int32, valueTextAttributeID));
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeleteValueTextAttribute()");
			}
		}

		/// <summary>
		/// Applies the property changes described in xmlProps to the point-entity row whose Id is
		/// itemID. BusTierHelpers.GetSQLAndPropValuesFromXML splits the XML into property ids and
		/// values plus matching column names and column values. Only the two column lists shape the
		/// UPDATE.
		/// </summary>
		public void UpdateAttribute(int modelID, int itemID, int unUsed1, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
                objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);

				// Nothing is written unless both property lists are non-empty. The method still
				// votes SetComplete, so XML with no properties is a successful no-op.
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();

					// colValues is read at each index of colNames, so it must be at least as long,
					// and each entry must be non-null because GetType is called on it. The runtime
					// type picks the DbType: int, short, string (sized to its length), double and
					// DateTime map directly, and any other type, DBNull included, goes as
					// DbType.Object. For example, columns Name and RefNum holding "Pump" and "P-7"
					// give String parameters of sizes 4 and 3.
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16,(short) iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String,((string) iSqlvalue).Length,(string) iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);

						SQLParameters.Add(dbParameter);
					}

					// The SET list uses the same column names as the parameters built above, and
					// the single Id condition is added by column name. The Id parameter is
					// appended last, so the parameters list the SET columns first and the key
					// last.
					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
					param = new DBParameter("Id", DbType.Int32, itemID);
					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateAttribute()");
			}
		}

		/// <summary>
		/// Replaces the StringValue of the association rows matching period, scenario, attribute
		/// and item. The value parameter comes first, matching the SET clause, and the four key
		/// values follow in condition order. sValue must be non-null for its Length.
		/// </summary>
		public void UpdateAttributeAssociationStringValue(int modelID, int periodID, int scenarioID, int attributeID, int modelItemId, string sValue)
		{
			try
			{
				EProperty [] properties = new EProperty[1]{EProperty.AttributeAssociationProp_StringValue};
				queryGen.FormUpdateStmt(ETables.eAttributeAssociation,properties, modelID);
				queryGen.WherePhrase.AddCompareCondition(default(ETables),EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables),EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_AttributeId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables),EProperty.AttributeAssociationProp_ItemId, CompareOperator.Equal);
				string sSql = queryGen.GenerateQuery();


				qE.RunSQL(sSql, true, new DBParameter("StringValue", DbType.String, sValue.Length, sValue),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
                    new DBParameter("AttributeId", DbType.Int32, attributeID),
                    new DBParameter("ItemId", DbType.Int32, modelItemId)
					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				// Failures are reported under the label ::UpdateAttributeAssociation(), the same
				// label the numeric variant uses.
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateAttributeAssociation()");
			}
		}
		/// <summary>
		/// Numeric counterpart of the string update: writes dValue as a Double into NumericValue of
		/// the rows matching period, scenario, attribute and item, with parameters in the same
		/// order as the conditions.
		/// </summary>
		public void UpdateAttributeAssociationNumericValue(int modelID, int periodID, int scenarioID, int attributeID, int modelItemId, double dValue)
		{
			try
			{
				EProperty [] properties = new EProperty[1]{EProperty.AttributeAssociationProp_NumericValue};
				queryGen.FormUpdateStmt(ETables.eAttributeAssociation,properties, modelID);

				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_AttributeId, CompareOperator.Equal);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ItemId, CompareOperator.Equal);

				string sSql = queryGen.GenerateQuery();

				qE.RunSQL(sSql, true, new DBParameter("NumericValue", DbType.Double, dValue),
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("ScenarioId", DbType.Int32,scenarioID),
                    new DBParameter("AttributeId", DbType.Int32, attributeID),
                    new DBParameter("ItemId", DbType.Int32, modelItemId)
					);
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				// Reported under the same label as the string variant, so the module and method
				// label alone do not distinguish the two.
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateAttributeAssociation()");
			}
		}


		/// <summary>
		/// Same XML-driven update as UpdateAttribute, applied to the point-entity row whose Id is
		/// attributeCenterID, with the same type-to-DbType mapping and the same skip when the XML
		/// yields no properties.
		/// </summary>
		public void UpdateAttributeCenter(int modelID, int attributeCenterID, int unUsed, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);

				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32,(int) iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16,(short) iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String,((string) iSqlvalue).Length,(string) iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();
					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, attributeCenterID);
					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateAttributeCenter()");
			}
		}

		/// <summary>
		/// XML-driven update against the eDimAttributeProps table rather than point entities, keyed
		/// by Id equal to dimAttributeID; the column names must therefore be columns of that table.
		/// </summary>
		public void UpdateDimAttribute(int modelID, int dimAttributeID, int unUsedId, int dimID, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);

				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
		
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					// The column names from the XML become the SET list for eDimAttributeProps,
					// and the Id parameter appended after them supplies the key.
					queryGen.FormUpdateStmt(ETables.eDimAttributeProps, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();
					DBParameter param;
					param = new DBParameter("Id", DbType.Int32, dimAttributeID);
					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateDimAttribute()");
			}
		}

		/// <summary>
		/// XML-driven update against the eDimAttributeMembers table, keyed by Id equal to
		/// dimAttributeMemberID, using the same value-type mapping as the other update methods.
		/// </summary>
		public void UpdateDimAttributeMember(int modelID, int dimAttributeMemberID, int unUsed, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.eDimAttributeMembers, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, dimAttributeMemberID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateDimAttributeMember()");
			}
		}

		/// <summary>
		/// Updates a numeric attribute's settings for one period and scenario from xmlProps. Unlike
		/// the other XML updates, it first passes the new default value and formula to
		/// BusTierHelpers.OnAttributeUpdate, and it treats DBNull values according to the target
		/// column's declared type.
		/// </summary>
		public void UpdatePeriodicNumericAttribute(int modelID, int numericAttributeID, int numericAttributeType, int periodID, int scenarioID, ref string xmlProps)
		{
			try
			{
				BusTierHelpers objHelpers = new BusTierHelpers();
				BusTierHelpers.ModelInfo objModelInfo = new BusTierHelpers.ModelInfo(false);
				BusTierHelpers.AttributeInfo objAttrib = new BusTierHelpers.AttributeInfo(false);
				objModelInfo.ModelId = modelID;
				objModelInfo.PeriodId = periodID;
				objModelInfo.ScenarioId = scenarioID;

				objAttrib.ID = numericAttributeID;
				// Property-definition lookup used only in the DBNull branch below, to learn the
				// declared column type of a property.
				IPropertyDefinition objPropDef = new cPropertyDefinition();
				ArrayList propIds, colNames, propValues, colValues;

				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				// Scans the parsed properties for the default value and the formula and copies
				// them into objAttrib as culture-invariant strings. A default of 1.5 becomes "1.5"
				// whatever the server locale; other property ids are ignored here.
				for (int iCtr = 0; iCtr < propIds.Count; iCtr++)
				{
					if ((EProperty)propIds[iCtr] == EProperty.NumericAttribProp_DefaultValue)
					{
						objAttrib.DefValue = Convert.ToString(propValues[iCtr],
                            System.Globalization.CultureInfo.InvariantCulture);
					}
					else if ((EProperty)propIds[iCtr] == EProperty.NumericAttribProp_Formula)
					{
						objAttrib.Formula = Convert.ToString(propValues[iCtr],
                             System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				// OnAttributeUpdate receives the model, period, scenario and the new default and
				// formula before the table row is changed. It runs whether or not the XML held
				// either property.
				objHelpers.OnAttributeUpdate(ref objModelInfo, ref objAttrib);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						}
						else if (iSqlvalue.GetType() == typeof(short))
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						}
						else if (iSqlvalue.GetType() == typeof(string))
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						}
						else if (iSqlvalue.GetType() == typeof(double))
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						}
						else if (iSqlvalue.GetType() == typeof(DateTime))
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						}
						else if (iSqlvalue.GetType() == typeof(DBNull))
						{
							int iType = 0;

							objPropDef.GetPropertyColumnNameAndType(modelID, (int)propIds[i],
                                ref iType);

							if (iType == (int)ColDataType.colEnum_Double)
							{
								dbParameter = new DBParameter((string)colNames[i], DbType.String, 0, iSqlvalue);
							}
							else
							{
								dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
							}
						}
						else
						{
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
						}
						SQLParameters.Add(dbParameter);
					}

					// Rows of the numeric attribute table are keyed by Id, PeriodId and ScenarioId
					// together, so only the setting for this one period and scenario changes. The
					// three key parameters are appended in that order after the SET values.
					queryGen.FormUpdateStmt(ETables.eNumericAttribute, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.PointEntityProp_ID, CompareOperator.Equal);
					queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_PeriodId, CompareOperator.Equal);
					queryGen.WherePhrase.AddCompareCondition(default(ETables), EProperty.AttributeAssociationProp_ScenarioId, CompareOperator.Equal);
		
					DBParameter param;
					param = new DBParameter("Id", DbType.Int32, numericAttributeID);

					SQLParameters.Add(param);

					param = new DBParameter("PeriodId", DbType.Int32, periodID);

					SQLParameters.Add(param);

					param = new DBParameter("ScenarioId", DbType.Int32, scenarioID);

					SQLParameters.Add(param);

					// The SQL is generated after the key parameters are listed; the conditions
					// already added to the builder, not the parameter list, decide the statement
					// text.
					string sSql = queryGen.GenerateQuery();

					qE.RunSQL(sSql,true,(DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdatePeriodicNumericAttribute()");
			}
		}

		/// <summary>
		/// XML-driven point-entity update keyed by tagAttributeID, following the same steps as
		/// UpdateAttribute.
		/// </summary>
		public void UpdateTagAttribute(int modelID, int tagAttributeID, int unUsed, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, tagAttributeID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateTagAttribute()");
			}
		}

		/// <summary>
		/// XML-driven point-entity update keyed by boolAttributeID. Only the columns parsed from
		/// the XML are written, with the same type mapping as UpdateAttribute.
		/// </summary>
		public void UpdateValueBoolAttribute(int modelID, int boolAttributeID, int parentID, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();
					DBParameter param;

						param = new DBParameter("Id", DbType.Int32, boolAttributeID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateValueBoolAttribute()");
			}
		}

		/// <summary>
		/// XML-driven point-entity update keyed by formulaAttributeID. Column values of any
		/// unlisted type are sent as DbType.Object.
		/// </summary>
		public void UpdateValueFormulaAttribute(int modelID, int formulaAttributeID, int unUsedId, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, formulaAttributeID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateValueFormulaAttribute()");
			}
		}

		/// <summary>
		/// XML-driven point-entity update keyed by numericAttributeID. Unlike
		/// UpdatePeriodicNumericAttribute, it has no column-type lookup for DBNull and makes no
		/// OnAttributeUpdate call.
		/// </summary>
		public void UpdateValueNumericAttribute(int modelID, int numericAttributeID, int unUsed, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);

				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, numericAttributeID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateValueNumericAttribute()");
			}
		}

		/// <summary>
		/// XML-driven point-entity update keyed by textAttributeID; string values are sized to
		/// their own length, as in the other updates.
		/// </summary>
		public void UpdateValueTextAttribute(int modelID, int textAttributeID, int unUsedId, ref string xmlProps)
		{
			try
			{
				ArrayList propIds;
				ArrayList propValues;
				ArrayList colNames = new ArrayList();
				ArrayList colValues;

				BusTierHelpers objHelpers = new BusTierHelpers();
				objHelpers.GetSQLAndPropValuesFromXML(xmlProps, modelID, out propIds, out propValues, out colNames, out colValues);
				if ((propIds.Count > 0) && (propValues.Count > 0))
				{
					ArrayList SQLParameters = new ArrayList();
					for (int i=0; i<colNames.Count; i++)
					{
						object iSqlvalue = colValues[i];
						DBParameter dbParameter;

						if (iSqlvalue.GetType() == typeof(int))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int32, (int)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(short))
							dbParameter = new DBParameter((string)colNames[i], DbType.Int16, (short)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(string))
							dbParameter = new DBParameter((string)colNames[i], DbType.String, ((string)iSqlvalue).Length, (string)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(double))
							dbParameter = new DBParameter((string)colNames[i], DbType.Double, (double)iSqlvalue);
						else if (iSqlvalue.GetType() == typeof(DateTime))
							dbParameter = new DBParameter((string)colNames[i], DbType.DateTime, (DateTime)iSqlvalue);
						else
							dbParameter = new DBParameter((string)colNames[i], DbType.Object, iSqlvalue);
	
						SQLParameters.Add(dbParameter);
					}

					queryGen.FormUpdateStmt(ETables.ePointEntity, (string[]) colNames.ToArray(typeof(string)), modelID);
					queryGen.WherePhrase.AddCompareCondition(default(ETables),"Id", CompareOperator.Equal);
					string sSql = queryGen.GenerateQuery();

					DBParameter param;
						param = new DBParameter("Id", DbType.Int32, textAttributeID);

					SQLParameters.Add(param);

					qE.RunSQL(sSql,true, (DBParameter[]) SQLParameters.ToArray(typeof(DBParameter)));
				}
						ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdateValueTextAttribute()");
			}
		}


		#endregion

		#region "Component Overridden methods"
		/// <summary>
		/// Ignores any COM+ construction string; all setup happens in the constructor.
		/// </summary>
		protected override void Construct(string constructionString)
		{
		}
		/// <summary>
		/// No per-activation setup: the builder and executor created in the constructor are reused
		/// on every activation.
		/// </summary>
		protected override void Activate()
		{
		}
		/// <summary>
		/// Nothing is reset on deactivation, so queryGen keeps whatever state the last operation
		/// left in it until the next Form...Stmt call.
		/// </summary>
		protected override void Deactivate()
		{
		}
		/// <summary>
		/// Returning true lets COM+ keep a deactivated instance for reuse instead of destroying it,
		/// which is why per-instance fields outlive a single call.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}
		/// <summary>
		/// Only forwards to ServicedComponent.Dispose; the class adds no cleanup of its own.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}
		#endregion "Component Overridden methods"
	
	}
}
