/*
 * Reads driver records and related lookup metadata for a model and returns them as data sets or,
 * in GetDrivers, as an XML tree of driver definitions. Every query method drives the one shared
 * m_queryGen through the same order of calls: FormSelectStmt, then optional column aliases and
 * where conditions, then CreateOrderBy, then GenerateQuery. It then runs the resulting text on the
 * executor obtained in the constructor. Each method votes to COM+ with SetComplete on success or
 * SetAbort in its catch, and reports failures through Global.CtxRaiseError with modName and its
 * own name. GetRoot and GetChildren build the same filtered query and differ in the ParentId value
 * they bind and in GetChildren's shorter column list.
 */
using System;
using ABCTYPESLib;
using ABCRESHUBLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Data;
using System.Xml;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
    /// <summary>
    /// COM+ settings: with JustInTimeActivation the instance is deactivated once a method sets the
    /// done bit through SetComplete or SetAbort. SynchronizationOption.Required stops two calls
    /// from running on one instance at once, which keeps the shared m_queryGen from being driven by
    /// overlapping queries. TransactionOption.Supported joins a caller's transaction only when one
    /// exists.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),
        ComponentAccessControl(true),
        SynchronizationAttribute(SynchronizationOption.Required),
        MustRunInClientContext(false),
        EventTrackingEnabled(true),
        Transaction(TransactionOption.Supported),
        JustInTimeActivation(true),
        ProgId("garretra.abcm.Datatier.Driver"),
        Description("Driver"),
        Guid("4CA573F8-851C-4c5e-8AF5-36D65EEC540E")]

    public class cDriver : ServicedComponent, IDriver
    {
        #region Constructor
        /// <summary>
        /// Both helpers are set up once per instance and reused by every query method. A failure
        /// here is rethrown as a plain Exception carrying the original message and the original's
        /// inner exception.
        /// </summary>
        public cDriver()
        {
            try
            {
                m_queryGen = new QueryGen();
                qE = QueryExecutor.Instance;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }   
        #endregion

        #region IDriver Members
        /// <summary>
        /// Returns the top-level drivers by binding ParentId to 0, the same value GetDrivers treats
        /// as top level. ds stays null when anything in the try fails and CtxRaiseError returns
        /// instead of throwing.
        /// </summary>
        public _CABMDataSet GetRoot(int nModelId)
        {
            string strQuery;
            _CABMDataSet ds = null;

            try
            {
                ETables[] eTable = new ETables[] { ETables.AbcDriversTable };
                // The position of each entry matters: the where condition and the ordering pick
                // columns by index from this array, so eProp[1] and eProp[3] must stay where they
                // are.
                EProperty[] eProp = new EProperty[] { EProperty.AbcCommonColAutoId, EProperty.AbcNameColumn,
                                                      EProperty.AbcArchTreeParentIdCol, EProperty.AbcArchTreeKeyCol,
                                                      EProperty.AbcDriverQuantityTypeld, EProperty.AbcGen30ByteDescCol,
                                                      EProperty.UserData, EProperty.AbcDriverFixedQuantityEnabled,
                                                      EProperty.AbcDriverVariableQuantityEnabled,
                                                      EProperty.AbcDriverWeightedQuantityEnabled, EProperty.AbcDriverFormula,
                                                      EProperty.AbcDriverIdleFlowM, EProperty.AbcDriverTree,
                                                      EProperty.AbcDriverFixedReplacement, EProperty.AbcDriverVariableReplacement,
                                                      EProperty.AbcDriverUECostEnabled };

                m_queryGen.FormSelectStmt(eTable, eProp, nModelId);

                m_queryGen.AddColumnAliases("5=DriverQuantityType;6=Description");

                // A single Is comparison on eProp[1]; the only value supplied for it at run time
                // is the ParentId parameter bound below.
                m_queryGen.WherePhrase.AddCompareCondition(eTable[0], eProp[1], CompareOperator.Is);

                // Rows come back in ascending order of eProp[3], which every driver query here
                // uses.
                m_queryGen.CreateOrderBy(OrderByDirection.Ascending, eProp[3], eTable[0]);

                strQuery = m_queryGen.GenerateQuery();

                // call db layer function to execute this query
                ds = qE.RunSQLReturnDS(strQuery, true, new DBParameter("ParentId", DbType.Int32, 0));

                // Votes the work consistent and done, so COM+ can deactivate the instance after
                // the call returns.
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                // Aborting first means any transaction joined through TransactionOption.Supported
                // is not committed by this call.
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, modName, "GetRoot");
            }

            return ds;
        }

        /// <summary>
        /// Same query as GetRoot, but ParentId is bound to nParentId, so passing 0 gives the same
        /// rows as GetRoot over the shorter column list.
        /// </summary>
        public _CABMDataSet GetChildren(int nModelId, int nParentId, int nParentTypeId)
        {
            _CABMDataSet ds = null;

            try
            {
                string strQuery;
                ETables[] eTable = new ETables[] { ETables.AbcDriversTable };

                // Keeps GetRoot's first seven columns in the same order, so eProp[1] and eProp[3]
                // still name the filter and sort columns, and adds only the formula.
                EProperty[] eProp = new EProperty[] { EProperty.AbcCommonColAutoId, EProperty.AbcNameColumn,
                                                      EProperty.AbcArchTreeParentIdCol, EProperty.AbcArchTreeKeyCol,
                                                      EProperty.AbcDriverQuantityTypeld, EProperty.AbcGen30ByteDescCol,
                                                      EProperty.UserData, EProperty.AbcDriverFormula };
                m_queryGen.FormSelectStmt(eTable, eProp, nModelId);

                m_queryGen.AddColumnAliases("5=DriverQuantityType;6=Description");

                m_queryGen.WherePhrase.AddCompareCondition(eTable[0], eProp[1], CompareOperator.Is);

                m_queryGen.CreateOrderBy(OrderByDirection.Ascending, eProp[3], eTable[0]);

                strQuery = m_queryGen.GenerateQuery();

                // call db layer function to execute this query
                ds = qE.RunSQLReturnDS(strQuery, true, new DBParameter("ParentId", DbType.Int32, (object)nParentId));

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, modName, "GetChildren");
            }

            return ds;
        }

        /// <summary>
        /// Builds the whole driver list as an XML string: a fixed DRIVERS entry first, then one
        /// definition element per row, nested under its parent where possible. An empty string is
        /// returned when the query or the XML building fails.
        /// </summary>
        public string GetDrivers(int nModelId)
        {
            string strXML = "";

            _CABMDataReader rs = null;

            try
            {
                string strQuery;
                ETables[] eTable = new ETables[] { ETables.AbcDriversTable };

                EProperty[] eProp = new EProperty[] { EProperty.AbcCommonColAutoId, EProperty.AbcNameColumn,
                                                      EProperty.AbcArchTreeParentIdCol, EProperty.AbcArchTreeKeyCol,
                                                      EProperty.AbcDriverQuantityTypeld, EProperty.AbcGen30ByteDescCol,
                                                      EProperty.UserData, EProperty.AbcDriverFixedQuantityEnabled,
                                                      EProperty.AbcDriverVariableQuantityEnabled,
                                                      EProperty.AbcDriverWeightedQuantityEnabled, EProperty.AbcDriverFormula,
                                                      EProperty.AbcDriverIdleFlowM, EProperty.AbcDriverTree,
                                                      EProperty.AbcDriverFixedReplacement, EProperty.AbcDriverVariableReplacement,
                                                      EProperty.AbcDriverUECostEnabled };

                m_queryGen.FormSelectStmt(eTable, eProp, nModelId);

                m_queryGen.AddColumnAliases("3=DriverName;4=ImplementationType;5=DriverQuantityType;6=Description");

                m_queryGen.CreateOrderBy(OrderByDirection.Ascending, eProp[3], eTable[0]);

                strQuery = m_queryGen.GenerateQuery();

                
                // call db layer function to execute this query
                rs = qE.RunSQLReturnRS(strQuery, true, new DBParameter[0]);

                // The vote is cast before the XML is built. If building then throws, the SetAbort
                // in the catch still overrides it.
                ContextUtil.SetComplete();

                XmlDocument dom = new XmlDocument();
                XmlElement dfnEl, dfnsEl, parentEl;
                int type, parentId;
                XmlNodeList parentNodeList;

                parentEl = dom.CreateElement(AbcXmlTags.ABCXML_DRIVER_DEFINITION_TAG);

                // The definitions element is the document root, and its OuterXml is the returned
                // string.
                dfnsEl = dom.CreateElement(AbcXmlTags.ABCXML_DRIVER_DEFINITIONS_TAG);
                dom.AppendChild(dfnsEl);

                // add 'drivers' dummy node
                dfnEl = dom.CreateElement(AbcXmlTags.ABCXML_DRIVER_DEFINITION_TAG);

                // The placeholder entry uses item id 0 and type Driver, so its unique-quantities
                // and driver-type attributes are "0", the same values the loop writes for Driver
                // rows. Rows whose parent id is 0 are added beside this entry, not under it.
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_ITEM_ID_ATTR,            "0"); // '0' Implies document node
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_API_DRIVER_NAME_ATTR,    "DRIVERS");
                type = (int) EDriverQuantityType.Driver;
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_TYPE_ID_ATTR,            type.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_UNIQUE_DRIVER_QUANTITIES_ATTR, "0");  // 'UniqueDriverQuantities'
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_TYPE_ATTR,             "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_PARENT_ID_ATTR,          "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_FIXED_DQ_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_VARIABLE_DQ_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_WEIGHTED_DQ_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_FORMULA_ATTR, "");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_IDLE_FLOW_METHOD_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_SEQNUM_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_REPLACE_FIXED_DQ_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_REPLACE_VARIABLE_DQ_ATTR, "0");
                dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_UE_COST_ATTR, "0");

                dfnsEl.AppendChild(dfnEl);

                // The reader is read by position, so the ordinals below follow eProp's order: 0
                // item id, 1 parent id, 2 type id, 3 name, 4 quantity type, 5 unique quantities, 7
                // to 15 the flag, formula and replacement columns.
                while (rs.Read())
                {
                    dfnEl = dom.CreateElement(AbcXmlTags.ABCXML_DRIVER_DEFINITION_TAG);
                    // Invariant culture keeps values independent of the thread's culture, so a
                    // double 1.5 is written as "1.5" and never as "1,5".
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_ITEM_ID_ATTR,            Convert.ToString(rs.GetValue(0), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_API_DRIVER_NAME_ATTR,    Convert.ToString(rs.GetValue(3), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_TYPE_ID_ATTR,            Convert.ToString(rs.GetValue(2), System.Globalization.CultureInfo.InvariantCulture));

                    // Converting column 4 throws on a non-numeric value, and the catch then closes
                    // the reader and aborts.
                    type = Convert.ToInt32(rs.GetValue(4), System.Globalization.NumberFormatInfo.InvariantInfo);

                    // Only non-Driver quantity types carry their own unique-quantities value and
                    // driver type. A Driver row gets "0" for both, matching the placeholder entry.
                    if ((EDriverQuantityType) type != EDriverQuantityType.Driver)
                    {
                        dfnEl.SetAttribute(AbcXmlTags.ABCXML_UNIQUE_DRIVER_QUANTITIES_ATTR, Convert.ToString(rs.GetValue(5), System.Globalization.CultureInfo.InvariantCulture)); // 'UniqueDriverQuantities'
                        dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_TYPE_ATTR,             type.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    }
                    else
                    {
                        dfnEl.SetAttribute(AbcXmlTags.ABCXML_UNIQUE_DRIVER_QUANTITIES_ATTR, "0");
                        dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_TYPE_ATTR,             "0");
                    }

                    parentId = Convert.ToInt32(rs.GetValue(1), System.Globalization.NumberFormatInfo.InvariantInfo);

                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_PARENT_ID_ATTR,          parentId.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_FIXED_DQ_ATTR, Convert.ToString(rs.GetValue(7), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_VARIABLE_DQ_ATTR, Convert.ToString(rs.GetValue(8), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_WEIGHTED_DQ_ATTR, Convert.ToString(rs.GetValue(9), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_FORMULA_ATTR, Convert.ToString(rs.GetValue(10), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_IDLE_FLOW_METHOD_ATTR, Convert.ToString(rs.GetValue(11), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_DRIVER_SEQNUM_ATTR, Convert.ToString(rs.GetValue(12), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_REPLACE_FIXED_DQ_ATTR, Convert.ToString(rs.GetValue(13), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_REPLACE_VARIABLE_DQ_ATTR, Convert.ToString(rs.GetValue(14), System.Globalization.CultureInfo.InvariantCulture));
                    dfnEl.SetAttribute(AbcXmlTags.ABCXML_ENABLE_UE_COST_ATTR, Convert.ToString(rs.GetValue(15), System.Globalization.CultureInfo.InvariantCulture));

                    // Parent id 0 means top level, so the element goes straight under the root.
                    if (parentId == 0)
                    {
                        dfnsEl.AppendChild(dfnEl);
                    }
                    else
                    {
                        // The child:: axis only searches the root's direct children. With rows id
                        // 5 (parent 0), id 9 (parent 5) and id 12 (parent 9), element 9 nests
                        // under 5, but 12 finds no top-level 9 and goes to the root. The same
                        // happens to a row that comes before its parent in eProp[3] order.
                        parentNodeList = dom.DocumentElement.SelectNodes("child::" + AbcXmlTags.ABCXML_DRIVER_DEFINITION_TAG + "[attribute::" + AbcXmlTags.ABCXML_ITEM_ID_ATTR + " = '" + parentId.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "']");

                        if (parentNodeList.Count > 0)
                        {
                            parentNodeList.Item(0).AppendChild(dfnEl);
                        }
                        else
                        {
                            // Any parent that is missing or nested deeper makes the row fall back
                            // to top level instead of being dropped.
                            dfnsEl.AppendChild(dfnEl);
                        }
                    }
                }

                // rs is never null here because it was assigned before the loop. The reader is
                // closed before the string is taken.
                if (rs != null)
                    rs.Close();

                strXML = dfnsEl.OuterXml;
            }
            catch (Exception ex)
            {
                // The reader is closed on failure too, whether the error came from the query, the
                // loop or the XML building.
                if (rs != null)
                    rs.Close();

                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, modName, "GetDrivers");
            }

            return strXML;
        }

        /// <summary>
        /// Lists rows of the common-column table ordered by the name column, leaving out the two
        /// names filtered below.
        /// </summary>
        public _CABMDataSet GetDriverImplTypeMetaData(int nModelId, int nPropId)
        {
            string strQuery;
            _CABMDataSet ds = null;

            try
            {
                ETables[] eTable = new ETables[] { ETables.AbcCommonColTable };
                EProperty[] eProp = new EProperty[] { EProperty.AbcCommonColAutoId, EProperty.AbcCommonColName,
                                                      EProperty.UserData };

                m_queryGen.FormSelectStmt(eTable, eProp, nModelId);

                m_queryGen.AddColumnAliases("2=Description");

                // Both IsNot conditions apply together, so rows named "Percentages" or "Evenly
                // Assigned" are excluded and all other rows remain.
                m_queryGen.WherePhrase.AddCompareCondition(eTable[0], eProp[1], "Percentages", false, CompareOperator.IsNot);
                m_queryGen.WherePhrase.AddCompareCondition(eTable[0], eProp[1], "Evenly Assigned", false, CompareOperator.IsNot);

                m_queryGen.CreateOrderBy(OrderByDirection.Ascending, eProp[1], eTable[0]);

                strQuery = m_queryGen.GenerateQuery();


                // call db layer function to execute this query
                ds = qE.RunSQLReturnDS(strQuery, true);

                // Same completion vote as the other methods. This method and the next bind no
                // parameters because their queries have no parameter value to supply.
                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, modName, "GetDriverImplTypeMetaData");
            }

            return ds;
        }

        /// <summary>
        /// Uses the same columns and ordering as GetDriverImplTypeMetaData, but without the alias
        /// or the name exclusions, so every row of the common-column table is returned.
        /// </summary>
        public _CABMDataSet GetDriverQuantityTypeMetaData(int nModelId, int nPropId)
        {
            string strQuery;
            _CABMDataSet ds = null;

            try
            {
                ETables[] eTable = new ETables[] { ETables.AbcCommonColTable };
                EProperty[] eProp = new EProperty[] { EProperty.AbcCommonColAutoId, EProperty.AbcCommonColName,
                                                      EProperty.UserData };

                m_queryGen.FormSelectStmt(eTable, eProp, nModelId);

                m_queryGen.CreateOrderBy(OrderByDirection.Ascending, eProp[1], eTable[0]);

                strQuery = m_queryGen.GenerateQuery();


                // call db layer function to execute this query
                ds = qE.RunSQLReturnDS(strQuery, true);

                ContextUtil.SetComplete();
            }
            catch (Exception ex)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(ex, modName, "GetDriverQuantityTypeMetaData");
            }

            return ds;
        }

        #endregion

        #region ServicedComponent Members

        /// <summary>
        /// The COM+ lifecycle hooks add no work of their own. Under JIT activation, Activate and
        /// Deactivate run around calls that end with SetComplete or SetAbort.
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
		/// Reports the instance to COM+ as poolable. The constructor-created helpers then stay with
		/// the instance for as long as it lives.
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

        #region Members
        /// <summary>
        /// Module name passed to Global.CtxRaiseError with each method's name when reporting an
        /// error.
        /// </summary>
        private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.Driver";
        /// <summary>
        /// Shared by all query methods and set in the constructor. Each method restarts its use
        /// with FormSelectStmt before adding its own conditions.
        /// </summary>
        private QueryGen m_queryGen = null;
	    private QueryExecutor qE = null;
        #endregion
    }
}
