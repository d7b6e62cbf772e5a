/*
 * Reads property categories and properties for a COM+ serviced component by building SQL with a
 * per-instance QueryGen and running it through the shared QueryExecutor instance. Each query
 * method calls FormSelectStmt to start a statement, then adds conditions and orderings. Some
 * methods first generate an inner query and embed it as an EXISTS condition in a second statement.
 * The generated text and named DBParameter values go to RunSQLReturnDS, and the method votes
 * SetComplete on success or SetAbort on failure. On failure the exception goes to
 * Global.CtxRaiseError, and the results variable stays null. Because queryGen holds the statement
 * being built between calls, the Synchronization(Required) attribute matters: it makes COM+ run
 * calls on an instance one at a time.
 */
using System ;
using System.Data ;
using System.EnterpriseServices ;
using System.Runtime.InteropServices ;
using ABCTYPESLib;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_Property;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_Property
{

	/// <summary>
	/// Properties and attributes manager.
	/// </summary>
	
	[ComponentAccessControl(true),
	MustRunInClientContext(false),
	EventTrackingEnabled(true),
	Transaction(TransactionOption.Supported),
	JustInTimeActivation(),
	Synchronization(SynchronizationOption.Required),
	Description("Properties and Attributes Manager.")]
	[ProgId("garretra.abcm.Datatier.Property")]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("4B6F82D9-A197-47f0-ACB1-2A7CC2A8B4AD")]
	public class Property : System.EnterpriseServices.ServicedComponent ,IProperty
	{
		/// <summary>
		/// Passed with the method name to Global.CtxRaiseError so that a raised error carries the
		/// module and the method where it happened.
		/// </summary>
		const string MODULE_NAME = "db_PropAttr";
		#region Instance Variables

		/// <summary>
		/// Builder state shared by every query method; each method begins its statements with
		/// FormSelectStmt and reads the result with GenerateQuery before building the next one.
		/// </summary>
		QueryGen queryGen  = null;
		QueryExecutor queryExecutor = null;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor. Initialises the data tier components.
		/// </summary>
		public Property( )
		{
			queryGen = new QueryGen( );
			// The executor comes from the static Instance property rather than a new object, while
			// each component gets its own QueryGen.
			queryExecutor = QueryExecutor.Instance ;
		}

		#endregion
		#region PUBLIC METHODS



		/// <summary>
		/// Gets all categories.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetAllCategories( )
		{
			// Stays null if any step below throws, so the caller receives null when the error path
			// returns.
			_CABMDataSet results = null;

			try
			{
				// Selects the four category columns in this order: Id, Name, Description,
				// DisplayOrder.
				queryGen.FormSelectStmt( new ETables[] {ETables.ePropertyCategories}
										,new EProperty[] {EProperty.ePropertyCategory_Id,EProperty.ePropertyCategory_Name,EProperty.ePropertyCategory_Description,EProperty.ePropertyCategory_DisplayOrder} ,-1 );

				// Aliases refer to columns by their position in the select list, so index 0 (Id)
				// becomes ItemId, 1 (Name) becomes ItemName and 2 (Description) becomes
				// ItemDescription, while DisplayOrder at index 3 keeps its own name; reordering
				// the columns above changes which column gets each alias.
				queryGen.AddColumnAliases( "0=ItemId;1=ItemName;2=ItemDescription" );

				// Rows come back ordered by category Id, not by the DisplayOrder column that is
				// also selected.
				queryGen.CreateOrderBy( OrderByDirection.Ascending ,EProperty.ePropertyCategory_Id ,ETables.ePropertyCategories );
						
				string query = queryGen.GenerateQuery( );

				// No DBParameter values are passed because no condition in this statement binds a
				// value.
				results = queryExecutor.RunSQLReturnDS( query,true );
				// Votes that the work finished consistently, so COM+ can commit any enclosing
				// transaction and, with just-in-time activation, deactivate the object.
				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				// Votes to abort before the error is raised, so an enclosing transaction will not
				// commit.
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetAllCategories()" );
			}
			return results;
		}


		
		/// <summary>
		/// Gets all category property relations.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetAllCategoryPropertyRelations( int nModelId )
		{
			_CABMDataSet results = null;
			
			string getBelongingTermsInnerQuery = "";  
			string getAllTheTermsQuery = "";

			try
			{
				#region Belonging terms String
				// Inner query: property rows whose category id matches the outer query's category
				// Id, which correlates it with the outer statement, and whose IsEnabled equals a
				// bound parameter.
				queryGen.FormSelectStmt( new ETables[]{ ETables.eProperty} ,new string[] {"*"} );
				queryGen.WherePhrase.AddCompareCondition(  ETables.ePropertyCategory, EProperty.ePropertyCategory_Id, ETables.eProperty, EProperty.eProperty_PropertyCategoryId , CompareOperator.Equal );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsEnabled,CompareOperator.Equal  );
				// The inner text is saved now because the next FormSelectStmt starts building the
				// outer statement.
				getBelongingTermsInnerQuery = queryGen.GenerateQuery( );
				#endregion
				
				// If generation yields an empty string, the outer query is never built and the
				// empty getAllTheTermsQuery is still passed to RunSQLReturnDS.
				if( getBelongingTermsInnerQuery.Length > 0 )
				{
					//query for getting the Category and Properties relationship
					#region RelationShip String
				
					queryGen.FormSelectStmt(new ETables[]{ETables.ePropertyCategoryProperty,ETables.ePropertyCategory} ,
											new EProperty[]{EProperty.ePropertyCategoryProperty_PropertyCategoryId,EProperty.eProperty_PropertyCategoryId} );
					// Joins the category-property link table to the category table on the
					// property's category id matching the category Id.
					queryGen.CreateJoin( JoinType.InnerJoin , ETables.ePropertyCategoryProperty,ETables.ePropertyCategory , EProperty.eProperty_PropertyCategoryId ,EProperty.ePropertyCategory_Id );

					queryGen.WherePhrase.Relationship = WhereClauseRelationship.AndEqual;
					// Top-level condition: the link row's category id equals a bound parameter,
					// joined to the sub-clauses by AndEqual.
					queryGen.WherePhrase.AddCompareCondition(  ETables.ePropertyCategoryProperty,EProperty.ePropertyCategoryProperty_PropertyCategoryId,CompareOperator.Equal );

					WhereClauseCollection whrCollection = queryGen.WherePhrase.SubClauses;
					WhereClause tempWhrClause2 = new WhereClause( );	
				
					// The sub-clause requires a visibility match and the existence of at least one
					// enabled property for the category.
					tempWhrClause2.AddCompareCondition(ETables.ePropertyCategory,EProperty.ePropertyCategory_Visibility , CompareOperator.Equal );
					tempWhrClause2.AddExistsCondition( getBelongingTermsInnerQuery );
					// This clause sets no relationship of its own; the top-level AndEqual decides
					// how it combines with the category id comparison.
					tempWhrClause2.Relationship = WhereClauseRelationship.NoRelationShip;
					whrCollection.Add( tempWhrClause2 );


					queryGen.CreateOrderBy(OrderByDirection.Ascending,EProperty.ePropertyCategoryProperty_PropertyCategoryId , ETables.ePropertyCategoryProperty   );
					queryGen.CreateOrderBy(OrderByDirection.Ascending,EProperty.ePropertyCategory_DisplayName,ETables.ePropertyCategory );
					// The text is run below with three parameters: a fixed PropertyCategoryId, and
					// IsPublic and IsEnabled both set to EBoolean.eTrue cast to int.
					getAllTheTermsQuery = queryGen.GenerateQuery( );
					
					#endregion
				}

				//Get All the Categories for the property IS Visible and "AND" with Enabled
				results = queryExecutor.RunSQLReturnDS( getAllTheTermsQuery , true ,new DBParameter("PropertyCategoryId",DbType.Int32, 6 ) ,new DBParameter("IsPublic",DbType.Int32,( int )EBoolean.eTrue ), new DBParameter("IsEnabled",DbType.Int32, (int )EBoolean.eTrue ) );
				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetAllCategoryPropertyRelations()" );
			}
			return results;
		}



		/// <summary>
		/// Get all the properties.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetAllProperties( int nModelId )
		{
			_CABMDataSet results = null;
			
			string getBelongingTermsInnerQuery = "";  
			string getAllTheTermsQuery = "";

			try
			{
				#region Belonging Terms 
				
				// Same correlated inner query as in GetAllCategoryPropertyRelations: enabled
				// properties belonging to the outer category row.
				queryGen.FormSelectStmt( new ETables[]{ ETables.eProperty} ,new string[] {"*"} );
				queryGen.WherePhrase.AddCompareCondition(  ETables.ePropertyCategory, EProperty.ePropertyCategory_Id, ETables.eProperty, EProperty.eProperty_PropertyCategoryId , CompareOperator.Equal );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsEnabled,CompareOperator.Equal  );

				getBelongingTermsInnerQuery = queryGen.GenerateQuery( );
				
				#endregion

				if( getBelongingTermsInnerQuery.Length > 0 )
				{
					
					//query for getting the Properties
					#region All Terms
					{
						// Columns are listed by name as strings, so a column renamed in the table
						// must also be renamed here.
						queryGen.FormSelectStmt( new ETables[]{ ETables.ePropertyCategory}  ,new string[]{ "Id" ,"DataType",
																								   "DisplayName", "CompactDisplayName", "APIName", "ColumnName",
																								   "OrosEquivalent", "IsViewOnly", "IsLookup","Description",
																								   "DefaultColumnType","IsPublic" } );
					
						queryGen.WherePhrase.Relationship = WhereClauseRelationship.AndEqual;
						// Category visibility is compared with the IsPublic parameter, and the
						// EXISTS sub-clause is then added alongside it under AndEqual.
						queryGen.WherePhrase.AddCompareCondition(  ETables.ePropertyCategory,EProperty.ePropertyCategory_Visibility,CompareOperator.Equal );

						WhereClauseCollection whrCollection = queryGen.WherePhrase.SubClauses;
						WhereClause tempWhrClause2 = new WhereClause( );	
						tempWhrClause2.AddExistsCondition( getBelongingTermsInnerQuery );
						whrCollection.Add( tempWhrClause2 );
						
						queryGen.CreateOrderBy(OrderByDirection.Ascending,EProperty.ePropertyCategory_DisplayName,ETables.ePropertyCategory );

						// Executed below with IsPublic and IsEnabled both set to EBoolean.eTrue;
						// the result is ordered by category DisplayName.
						getAllTheTermsQuery = queryGen.GenerateQuery( );
					}

					#endregion
				}

				//Get All the Properties are Visible and "AND" with Enabled
				results = queryExecutor.RunSQLReturnDS( getAllTheTermsQuery, true ,new DBParameter("IsPublic",DbType.Int32,( int )EBoolean.eTrue ), new DBParameter("IsEnabled",DbType.Int32, (int )EBoolean.eTrue ) );
				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetAllProperties()" );
			}
			return results;
		}



		/// <summary>
		/// Gets all Visible properties.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetAllVisibleProperties( int nModelId )
		{
			_CABMDataSet results = null;

			string getBelongingTermsInnerQuery = "";  
			string getAllTheTermsQuery = "";

			try
			{
				#region Belonging Terms 

				// Selecting only the category id is enough, because EXISTS tests only whether a
				// row exists; IsPublic is added as a third condition here.
				queryGen.FormSelectStmt( new ETables[]{ ETables.eProperty } ,new EProperty[] { EProperty.eProperty_PropertyCategoryId } );
				queryGen.WherePhrase.AddCompareCondition(  ETables.ePropertyCategory, EProperty.ePropertyCategory_Id, ETables.eProperty, EProperty.eProperty_PropertyCategoryId , CompareOperator.Equal );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsEnabled,CompareOperator.Equal  );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsPublic,CompareOperator.Equal  );

				getBelongingTermsInnerQuery = queryGen.GenerateQuery( );
				
				#endregion
				
				if( getBelongingTermsInnerQuery.Length > 0 )
				{
					//query for getting the Properties
					#region All Terms
					{
						queryGen.FormSelectStmt( new ETables[]{ ETables.ePropertyCategory}  ,new string[]{ "Id" ,"DataType" ,
																								   "DisplayName", "CompactDisplayName", "Description"} );
					
						// The EXISTS condition goes straight onto the top-level where phrase, with
						// no sub-clause and no relationship setting, so it is the only filter on
						// the outer query.
						queryGen.WherePhrase.AddExistsCondition( getBelongingTermsInnerQuery );
						queryGen.CreateOrderBy(OrderByDirection.Ascending,EProperty.ePropertyCategory_DisplayName,ETables.ePropertyCategory );

						getAllTheTermsQuery = queryGen.GenerateQuery( );
					}

					#endregion
				}

				// Two parameters, IsEnabled and IsVisible, both set to EBoolean.eTrue; they are
				// passed in the order the inner query's conditions were added.
				results = queryExecutor.RunSQLReturnDS( getAllTheTermsQuery, true ,new DBParameter("IsEnabled",DbType.Int32, (int )EBoolean.eTrue ), new DBParameter("IsVisible",DbType.Int32, (int )EBoolean.eTrue )  );


				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetAllVisibleProperties()" );
			}
			return results;
		}
      
		
		/// <summary>
		/// Gets the attributes hierarchy.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetAttributesHierarchy( int nModelId )
		{
			return null;
		}
		
		
		
		/// <summary>
		/// Gets the categories and properties.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetCategoriesAndProperties( )
		{
			return null;
		}


		
		/// <summary>
		/// Gets an item property relation.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetItemPropertyRelation( int nModelId )
		{
			_CABMDataSet results = null;
			string getBelongingTermsInnerQuery = "";  

			try
			{
				#region Belonging terms String

				// One flat query with no outer statement: five link columns from enabled rows,
				// ordered by item type and then property category id, run directly below.
				queryGen.FormSelectStmt( new ETables[]{ ETables.eProperty } ,new string[] {"ItemTypeId","PropertyId","IsVisible","IsSettable","IsPeriodic"} );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsEnabled,CompareOperator.Equal  );

				queryGen.CreateOrderBy(OrderByDirection.Ascending , EProperty.eItemProperty_ItemTypeId ,ETables.eProperty);
				queryGen.CreateOrderBy(OrderByDirection.Ascending , EProperty.eProperty_PropertyCategoryId	    ,ETables.eProperty );

				getBelongingTermsInnerQuery = queryGen.GenerateQuery( );

				#endregion
				
				results = queryExecutor.RunSQLReturnDS( getBelongingTermsInnerQuery, true, new DBParameter("IsEnabled",DbType.Int32, (int )EBoolean.eTrue ) );

				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetItemPropertyRelation()" );
			}
			return results;
		}
		
		
		
		/// <summary>
		/// Gets the properties for category.
		/// </summary>
		/// <returns>_CABMDataSet.</returns>
		public _CABMDataSet GetPropertiesForCategory( int nCategoryID )
		{
			return null;
		}

		
		/// <summary>
		/// Get Account Properties for Search
		/// </summary>
		/// <param name="nModelID"></param>
		/// <returns></returns>
		public _CABMDataSet GetAccountPropertiesForSearch( int nModelID )
		{

			_CABMDataSet results = null;

			string strQuery = "";

			try
			{
				// Starts with the same enabled-row query as GetItemPropertyRelation, then narrows
				// it by item type through a sub-clause.
				queryGen.FormSelectStmt( new ETables[]{ ETables.eProperty} ,new string[] {"ItemTypeId","PropertyId","IsVisible","IsSettable","IsPeriodic"} );
				queryGen.WherePhrase.AddCompareCondition(  ETables.eProperty,EProperty.eProperty_IsEnabled,CompareOperator.Equal  );
				
				queryGen.CreateOrderBy(OrderByDirection.Ascending , EProperty.eItemProperty_ItemTypeId ,ETables.eProperty);
				queryGen.CreateOrderBy(OrderByDirection.Ascending , EProperty.eProperty_PropertyCategoryId	          ,ETables.eProperty );

				WhereClauseCollection whrCollection = queryGen.WherePhrase.SubClauses;
				WhereClause itemTypeClause = new WhereClause( );
				// Three ItemTypeId comparisons are added, and the clause's Relationship is changed
				// between additions, from AndEqual to Or; the setting in effect when each
				// comparison is added is left to WhereClause.
				itemTypeClause.AddCompareCondition( ETables.eProperty ,EProperty.eItemProperty_ItemTypeId ,CompareOperator.Equal );
				itemTypeClause.Relationship = WhereClauseRelationship.AndEqual;
				itemTypeClause.AddCompareCondition( ETables.eProperty ,EProperty.eItemProperty_ItemTypeId ,CompareOperator.Equal );
				itemTypeClause.Relationship = WhereClauseRelationship.Or;
				itemTypeClause.AddCompareCondition( ETables.eProperty ,EProperty.eItemProperty_ItemTypeId ,CompareOperator.Equal );
				whrCollection.Add( itemTypeClause );

				strQuery = queryGen.GenerateQuery();

				// Four parameters, in the order their conditions were added: IsEnabled as
				// EBoolean.eTrue, then three ItemTypeId values for the three comparisons in
				// itemTypeClause.
				results = queryExecutor.RunSQLReturnDS( strQuery, true, new DBParameter("IsEnabled",DbType.Int32, (int )EBoolean.eTrue ) , 
					                                                    new DBParameter("ItemTypeId",DbType.Int32 ,3 ) ,
																		new DBParameter("ItemTypeId",DbType.Int32 ,13 ),
																		new DBParameter("ItemTypeId",DbType.Int32 ,2 ) );

				ContextUtil.SetComplete( );
			}
			catch( Exception error )
			{
				ContextUtil.SetAbort( );

				Global.CtxRaiseError( error ,MODULE_NAME ,"::GetAccountPropertiesForSearch()" );
			}
			
			return results;
		}

		#endregion
		#region Object Construction and Deconstruction

		/// <summary>
		/// Override of Construct; the construction string is not used.
		/// </summary>
		/// <param name="constructionString"></param>
		protected override void Construct ( string constructionString ) 
		{
		
		}

		/// <summary>
		/// Override of Activate.
		/// </summary>
		protected override void Activate ( ) 
		{
		}

		// Override the OnDeactivate function
		protected override void Deactivate ( ) 
		{
		
		}

		// Override the CanBePooled function to set the IsPoolable..
		// To true
		protected override bool CanBePooled ( ) 
		{
			// Returning true lets COM+ put the deactivated instance back into an object pool, if
			// pooling is enabled, instead of destroying it; the QueryGen built in the constructor
			// then stays with the instance.
			return true;
		}

		// Override the Dispose Method to free up up the resources.
		protected override void Dispose ( bool disposing ) 
		{
			// Passes disposal to ServicedComponent so that its own cleanup runs.
			base.Dispose ( disposing );
		}

		#endregion
	}
}
