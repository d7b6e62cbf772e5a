/*
 * Reads dimension members from the model's tables and returns them as datasets or as XML text.
 * Every query goes through one shared QueryGen: FormSelectStmt starts a new statement, and then
 * compare or IN conditions and ordering are added. GenerateQuery produces the SQL, which
 * QueryExecutor runs with parameters given in the same order as the conditions. A successful
 * method votes SetComplete; a failing one votes SetAbort and hands the exception to
 * Global.CtxRaiseError. GetDimMemberByName calls GetById repeatedly to climb from each match to
 * its root, and IsInUse walks down the member tree level by level.
 */
using System;
using System.Collections;
using System.EnterpriseServices;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ABCTYPESLib;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Encapsulates dimension member hierarchy. 
	/// </summary>
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [Transaction(TransactionOption.Supported),]
    [Guid("D5F8BF15-D39B-45dd-9E93-8CC468253E82"), ProgId("garretra.abcm.Datatier.DimMember"), ]
    [ClassInterface(ClassInterfaceType.None)]
    [System.EnterpriseServices.Description("Dimension member hierarchy."),]
    [ComponentAccessControl(true)]
    [SynchronizationAttribute(SynchronizationOption.Required)]
    [JustInTimeActivation(true)]
    [EventTrackingEnabled(true)]
    [MustRunInClientContext(false)]
    public class cDimMember : ServicedComponent, IDimMember
    {
        #region Declarations

        /// <summary>
        /// Passed to Global.CtxRaiseError along with the method name to label reported errors.
        /// </summary>
        const string MODULE_NAME = "db_IOros:DimMember";

        /// <summary>
        /// Shared by every method; each query restarts it with FormSelectStmt, so one method's
        /// conditions must be generated and run before another query is formed on it.
        /// </summary>
        QueryGen queryGen = null; // query generator
        QueryExecutor qE = QueryExecutor.Instance;  // query return command
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public cDimMember()
        {
            try
            {
                //get an instance to the query generator and executer
                queryGen = new QueryGen();
                qE = QueryExecutor.Instance;
                
            }
            catch (Exception e)
            {
                throw new System.Exception(e.Message, e.InnerException);
            }
        }
        #endregion

        #region GetById

        /// <summary>
        /// Returns one member row with columns in the order listed below: Id(0), ParentId(1),
        /// Refnum(2), Name(3), DimId(4), Level(5). GetDimMemberByName depends on this order when it
        /// reads indexes 1 and 3.
        /// </summary>
        public _CABMDataSet GetById(int modelID, int dimMemberID)
        {
            _CABMDataSet rs = null;
            try
            {
                ETables[] tables = { ETables.etblDimMembers };
                EProperty[] properties = { EProperty.epIdProperty,
                                           EProperty.epParentId,
                                           EProperty.epRefnum,
                                           EProperty.epName,
                                           EProperty.epDimId,
                                           EProperty.epLevel };
                queryGen.FormSelectStmt(tables, properties, modelID);
                queryGen.WherePhrase.AddCompareCondition(ETables.etblDimMembers, EProperty.epIdProperty, CompareOperator.coEqual);
                queryGen.CreateOrderBy(OrderByDirection.odAscending, EProperty.epName, ETables.etblDimMembers);
                string sqlStatement = queryGen.GenerateQuery();
                // The single parameter fills the Id compare condition added above.
                rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter("Id", System.Data.DbType.Int32, dimMemberID));
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                // If CtxRaiseError returns instead of throwing, the method returns null.
                Global.CtxRaiseError(e, MODULE_NAME, "::GetById()");
            }
            return rs;
        }

        #endregion

        #region GetChildCount
        
        /// <summary>
        /// Counts the direct children of a member by matching ParentId to dimMemberID. With no
        /// match, or an unexpected value type, the result is 0.
        /// </summary>
        public int GetChildCount(int modelID, int dimMemberID)
        {
            int count = 0;
            try
            {
                ETables[] tables = { ETables.etblDimMembers };
                string[] properties = { "*" };
                queryGen.FormSelectStmt(tables, properties, modelID);
                queryGen.AddColumnAggregations("0=2");
                queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epParentId, CompareOperator.coEqual);
                string sqlStatement = queryGen.GenerateQuery();
                _CABMDataSet rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter("ParentId", System.Data.DbType.Int32, dimMemberID));
                if (rs != null)
                {
                    // The count is read from the first column. A provider may return it as Int32
                    // or as Decimal, so both are converted; any other type leaves count at 0.
                    object countValue = rs.GetCollect(0);
                    if (countValue.GetType() == typeof(System.Int32))
                    {
                        count = (int)countValue;
                    }
                    else if (countValue.GetType() == typeof(System.Decimal))
                    {
                        count = (int)((decimal)countValue);
                    }
                }
                rs.Terminate();
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetChildCount()");
            }
            return count;
        }

        #endregion

        #region GetChildMembers

        /// <summary>
        /// Builds an XML list of the members whose ParentId equals parentID, sorted by name. Each
        /// member is written as one element carrying its id, parent id, level, name, reference
        /// number and dimension id. If the query fails, an empty string is returned once
        /// CtxRaiseError returns.
        /// </summary>
        public string GetChildMembers(int modelID, int dimensionID, int parentID)
        {
            _CABMDataReader reader = null;
            string result = "";
            try
            {
                ETables[] tables = { ETables.etblDimMembers };
                EProperty[] properties = { EProperty.epIdProperty,
                                           EProperty.epDimId,
                                           EProperty.epParentId,
                                           EProperty.epLevel,
                                           EProperty.epName,
                                           EProperty.epRefnum };
                queryGen.FormSelectStmt(tables, properties, modelID);
                queryGen.CreateOrderBy(OrderByDirection.odAscending, EProperty.epName, tables[0]);
                queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epParentId, CompareOperator.coEqual);

                // The dimension filter is added only when parentID is 0 and dimensionID is
                // positive; for any other parent the ParentId match is used alone.
                if (dimensionID > 0 && parentID == 0)
                {
                    queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epDimId, CompareOperator.coEqual);
                    string sqlStatement = queryGen.GenerateQuery();
                    // Parameters follow the order of the conditions: ParentId first, then
                    // DimensionId.
                    reader = qE.RunSQLReturnRS(sqlStatement, true, new DBParameter("ParentId", System.Data.DbType.Int32, parentID),
                                                                   new DBParameter("DimensionId", System.Data.DbType.Int32, dimensionID));
                }
                else
                {
                    string sqlStatement = queryGen.GenerateQuery();
                    reader = qE.RunSQLReturnRS(sqlStatement, true, new DBParameter("ParentId", System.Data.DbType.Int32, parentID));
                }
                // The vote is cast before the rows are read; an exception while writing still
                // reaches the SetAbort in the catch block.
                ContextUtil.SetComplete();
                // construct the results
                System.IO.StringWriter resultWriter = new System.IO.StringWriter();
                XmlTextWriter writer = new XmlTextWriter(resultWriter);
                writer.WriteStartDocument(true);
                // Every child element sits under one dimensions root element. When there are no
                // rows, the result is an XML declaration with an empty root.
                writer.WriteStartElement(AbcXmlTags.ABCXML_DIMENSIONS_TAG);
                while (reader.Read())
                {
                    writer.WriteStartElement(AbcXmlTags.ABCXML_DIM_MEMBER);
                    // Columns are read by index in the select order Id(0), DimId(1), ParentId(2),
                    // Level(3), Name(4), Refnum(5), so the attribute order differs from the column
                    // order. CultureInfo.InvariantCulture keeps numbers free of local formatting.
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_ITEM_ID_ATTR, Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_PARENT_ID_ATTR, Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_LEVEL_ATTR, Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_NAME_ATTR, Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_REFNUM_ATTR, Convert.ToString(reader.GetValue(5), CultureInfo.InvariantCulture));
                    writer.WriteAttributeString(AbcXmlTags.ABCXML_DIM_ID_ATTR, Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                result = resultWriter.ToString();
            }
            catch (Exception e)
            {
                // The reader is closed here too, so a failure part way through the rows does not
                // leave it open.
                if (reader != null)
                {
                    reader.Close();
                }
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetChildMembers()");
            }
            return result;
        }
        #endregion

        #region GetMembers

        /// <summary>
        /// Returns every member whose Level is at most depth, sorted by name. For example, depth 2
        /// returns levels 0, 1 and 2 where such rows exist. A dimensionID of 0 or below leaves out
        /// the dimension filter and returns matching members across all dimensions of the model.
        /// </summary>
        public _CABMDataSet GetMembers(int modelID, int dimensionID, int depth)
        {
            _CABMDataSet rs = null;
            try
            {
                ETables[] tables = { ETables.etblDimMembers };
                EProperty[] properties = { EProperty.epIdProperty,
                                           EProperty.epDimId,
                                           EProperty.epParentId,
                                           EProperty.epLevel,
                                           EProperty.epName,
                                           EProperty.epRefnum };

                queryGen.FormSelectStmt(tables, properties, modelID);
                queryGen.CreateOrderBy(OrderByDirection.odAscending, EProperty.epName, tables[0]);
                queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epLevel, CompareOperator.coLessThanEqual);

                if (dimensionID > 0)
                {
                    queryGen.WherePhrase.AddCompareCondition(tables[0], EProperty.epDimId, CompareOperator.coEqual);
                    string sqlStatement = queryGen.GenerateQuery();

                    // The LevelId value fills the Level less-or-equal condition, and DimensionId
                    // fills the DimId match, in that order.
                    rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter("LevelId", System.Data.DbType.Int32, depth),
                                                               new DBParameter("DimensionId", System.Data.DbType.Int32, dimensionID));
                }
                else
                {
                    string sqlStatement = queryGen.GenerateQuery();
                    rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter("LevelId", System.Data.DbType.Int32, depth));
                }
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetMembers()");
            }
            return rs;
        }

        #endregion

        #region IsInUse

        /// <summary>
        /// Reports whether the member, or any of its descendants, appears in the Cube1 table column
        /// for this dimension. It checks one generation of the tree at a time and stops at the
        /// first hit or when a generation has no children.
        /// </summary>
        public bool IsInUse(int modelID, int dimensionID, int dimMemberID)
        {
            bool result = false;
            try
            {
                // Holds the current generation of member ids. It starts with the member itself and
                // is replaced by the next generation's ids after each miss.
                ArrayList ids = new ArrayList();
                ids.Add(dimMemberID);
                bool doBreak = false;
                ETables[] tables = { ETables.etblCube1 };
                EProperty[] properties = { EProperty.epIdProperty };

                _CABMDataSet rs = null;
                string sqlStatement = "";
                do
                {
                    // Reset on every pass because the child lookup below switches the table to
                    // DimMembers.
                    tables[0] = ETables.etblCube1;
                    queryGen.FormSelectStmt(tables, properties, modelID);        
                    // One row is enough to prove use, so at most one is fetched.
                    queryGen.Top = 1;
                    // The column name is built from the dimension id. For example, dimensionID 3
                    // checks column Dim3 for any id in the list. ToArray(typeof(int)) needs every
                    // element to be an int, which is why decimal ids are converted before they are
                    // added.
                    queryGen.WherePhrase.AddINCondition(tables[0], "Dim" + dimensionID.ToString(NumberFormatInfo.InvariantInfo), ids.ToArray(typeof(int)));
                    sqlStatement = queryGen.GenerateQuery();
                    // No parameters are bound because the IN values go through the generator
                    // rather than as parameters.
                    rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter[0]);
                    if (rs.RecordCount > 0)
                    {
                        result = true;
                        doBreak = true;
                    }
                    else
                    {
                        rs.Terminate();
                        tables[0] = ETables.etblDimMembers;
                        queryGen.FormSelectStmt(tables, properties, modelID);
                        // Fetches the direct children of every id in the current generation at
                        // once. Example: a miss for member 10 with children 11 and 12 makes the
                        // next pass check Cube1 for 11 and 12.
                        queryGen.WherePhrase.AddINCondition(tables[0], EProperty.epParentId, ids.ToArray(typeof(int)));
                        sqlStatement = queryGen.GenerateQuery();
                        rs = qE.RunSQLReturnDS(sqlStatement, true, new DBParameter[0]);
                        if (rs.RecordCount > 0)
                        {
                            ids = new ArrayList();
                            while (rs.Read())
                            {
                                // Ids may come back as int or decimal; a value of any other type
                                // is left out of the next generation.
                                object idValue = rs.GetCollect(0);
                                if (idValue.GetType() == typeof(int))
                                {
                                    ids.Add((int)idValue);
                                }
                                else if (idValue.GetType() == typeof(decimal))
                                {
                                    ids.Add((int)((decimal)idValue));
                                }

                                rs.MoveNext();
                            }
                            rs.Terminate();
                        }
                        else
                        {
                            // No children and no cube reference means nothing under the starting
                            // member is in use, so the result stays false.
                            doBreak = true;
                        }
                    }
                }
                while (!doBreak);
                if (rs != null)
                {
                    rs.Terminate();
                }
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::IsInUse()");
            }
            return result;
        }
        #endregion

        #region GetDimMemberByName

        /// <summary>  Gets the Like Matches on Dimension Members by dimmembername
        /// </summary>
        public string GetDimMemberByName(int modelId, int dimensionId, string dimMemberName, int nNumRows, bool bWildCard)
        {
            _CABMDataSet rs = null;
            _CABMDataSet rsParents = null;
            string result = "";
            string sqlStmt = "";
            
            try
            {
                ETables[] tables = { ETables.etblDimMembers};
                EProperty[] properties = { EProperty.epIdProperty, EProperty.epName};

                queryGen.FormSelectStmt(tables, properties, modelId);
                // Limits how many matching members are returned.
                queryGen.Top = nNumRows;// number of rows to be returned
                queryGen.WherePhrase.AddCompareCondition(ETables.etblDimMembers, EProperty.epDimId, CompareOperator.coEqual);

                // With bWildCard set, the name is compared with a LIKE operator, so any wildcard
                // characters must already be in dimMemberName. Otherwise only an exact match is
                // returned.
                if (bWildCard)// wild cards have been specified
                {
                    queryGen.WherePhrase.AddCompareCondition(ETables.etblDimMembers, EProperty.epName, CompareOperator.coLike);
                    queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");
                    sqlStmt = queryGen.GenerateQuery();
                    // Parameters follow condition order: DimensionId, then Name, sized to the
                    // name's length. A null name throws here and takes the SetAbort path.
                    rs = qE.RunSQLReturnDS(sqlStmt, true, new DBParameter("DimensionId", System.Data.DbType.Int32, dimensionId), new DBParameter("Name", System.Data.DbType.String, dimMemberName.Length, dimMemberName));                
                }
                else// no wild cards, so need to get explicit match
                {
                    queryGen.WherePhrase.AddCompareCondition(ETables.etblDimMembers, EProperty.epName, CompareOperator.coEqual);
                    queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");
                    sqlStmt = queryGen.GenerateQuery();
                    rs = qE.RunSQLReturnDS(sqlStmt, true, new DBParameter("DimensionId", System.Data.DbType.Int32, dimensionId), new DBParameter("Name", System.Data.DbType.String, dimMemberName.Length, dimMemberName));                                
                }

                // the matching output xml doc object
                XmlDocument doc = new XmlDocument();
                XmlElement elem = doc.CreateElement(AbcXmlTags.ABCXML_FIND_TAG);
                doc.AppendChild(elem);
                XmlElement eDimMembers = doc.CreateElement(AbcXmlTags.ABCXML_DIM_MEMBERS_TAG);
                elem.AppendChild(eDimMembers);            

                // handle the result recordset
                while (!rs.adoEOF)
                {
                    string parentInfo = "";

                    object id = rs.GetCollect(0); //ID
                    int memberId = Convert.ToInt32(id, NumberFormatInfo.InvariantInfo);

                    // The outer query has already run, so GetById can reuse the shared query
                    // generator. GetById's columns put ParentId at index 1 and Name at index 3.
                    rsParents = GetById(modelId, memberId);

                    object parentIdValue = rsParents.GetCollect(1); //PARENTID
                    int liParentId = Convert.ToInt32(parentIdValue, NumberFormatInfo.InvariantInfo);

                    object memberNameValue = rsParents.GetCollect(3); //NAME
                    string dimMemName = (string)memberNameValue;

                    // The first entry pairs the member's own parent id with the member's own name.
                    parentInfo = liParentId.ToString(NumberFormatInfo.InvariantInfo);
                    parentInfo += ":";
                    parentInfo += dimMemName;
                    parentInfo += ";";

                    int currParentId = liParentId;
                    // Each later entry pairs an ancestor's parent id with that ancestor's name,
                    // and the loop stops when a parent id of 0 is reached. Example: member East
                    // with parent 4, where member 4 is Region with parent 0, gives
                    // "4:East;0:Region;".
                    while (liParentId != 0)
                    {
                        rsParents.Terminate();
                        rsParents = GetById(modelId,currParentId);
                        // A missing ancestor row ends the walk early, leaving the chain collected
                        // so far.
                        if(!rsParents.adoEOF)
                        {
                            parentIdValue = rsParents.GetCollect(1); //PARENTID
                            liParentId = Convert.ToInt32(parentIdValue, NumberFormatInfo.InvariantInfo);
                            memberNameValue = rsParents.GetCollect(3); //NAME
                            dimMemName = (string)memberNameValue;

                            parentInfo += liParentId.ToString(NumberFormatInfo.InvariantInfo);
                            parentInfo += ":";
                            parentInfo += dimMemName;
                            parentInfo += ";";
                            currParentId = liParentId;
                        }
                        else
                        {
                            break;
                        }
                    }
                    XmlElement eDimMember = doc.CreateElement(AbcXmlTags.ABCXML_DIM_MEMBER_TAG);
                    // Id and name come from the search query, whose columns are Id(0) and Name(1).
                    eDimMember.SetAttribute(AbcXmlTags.ABCXML_ID_ATTR, Convert.ToString(rs.GetCollect(0), CultureInfo.InvariantCulture));
                    eDimMember.SetAttribute(AbcXmlTags.ABCXML_NAME_ATTR, Convert.ToString(rs.GetCollect(1), CultureInfo.InvariantCulture));
                    eDimMember.SetAttribute(AbcXmlTags.ABCXML_MEMBER_PARENTINFO_TAG, parentInfo);
                    eDimMembers.AppendChild(eDimMember);
                    // Each match's parent lookup is terminated before moving on, so only one
                    // GetById dataset stays open at a time.
                    rsParents.Terminate();
                    rs.MoveNext();
                }
                rs.Terminate();
                // OuterXml of the document element gives the find element and its children as a
                // string without a declaration.
                result = doc.DocumentElement.OuterXml;
                ContextUtil.SetComplete();
            }
            catch (Exception e)
            {
                ContextUtil.SetAbort();
                Global.CtxRaiseError(e, MODULE_NAME, "::GetDimMemberByName()");
            }
            return result;
        }
        #endregion



        #region Implementation of abstract methods in ServicedComponent

        /// <summary>
        ///  COM+ will call this method when this object instance is created.
        /// </summary>
        /// <param name="constructionString"></param>
        protected override void Construct(string constructionString)
        {
        }

        /// <summary>
        /// Called when this object instance is activated.
        /// </summary>
        protected override void Activate()
        {
        }

        /// <summary>
        /// Called when this instance is deactivated.
        /// </summary>
        protected override void Deactivate()
        {
        }
        /// <summary>
        /// Tells COM+ whether it may pool this object instance.
        /// </summary>
        /// <returns></returns>
        protected override bool CanBePooled()
        {
           // Reports to COM+ that an instance may be returned to a pool rather than destroyed.
           return true;
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Object is going away, so we clean up.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Call Dispose on your base class.
            base.Dispose(disposing);
        }
        #endregion
    }
}
