using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.EnterpriseServices;

using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_Currency 
{
	#region Class Documentation
	/// <summary>
	/// The <c>CurrencyUpdate</c> class provides access to functions that update properties of an 
	/// existing currency definition.
	/// <p>
	/// Depending on the currency regime in which the application operates (single or multiple) it 
	/// might also provide access to functions to add or remove currency definitions. This would 
	/// normally be the case in applications that they offer add-ins or support tailor-made solutions.
	/// <p>
	/// In multiple currency model (or solutions that maintain the functionality that this model 
	/// brings forth) it allows the definition of currency rates between any two existing currency
	/// definitions.
	/// </summary>
	#endregion
	[
	Guid("AF8EB21A-BD29-4fb6-92CC-BF1A7BB3A1B5"),
	ClassInterface(ClassInterfaceType.None),
	System.ComponentModel.DesignerCategory("code"),
	DebuggerStepThrough,
	ProgIdAttribute("garretra.abcm.Datatier.CurrencyUpdate"),
	DescriptionAttribute("Currency Manager."),
	TransactionAttribute(TransactionOption.Supported),
	EventTrackingEnabled(true),
	SynchronizationAttribute(SynchronizationOption.Required),
	JustInTimeActivation(true),
	ComponentAccessControl(true),
	MustRunInClientContext(false)
	]
	public class CurrencyUpdate : ServicedComponent, BusTierInteractions.BTInterfaces.db_Currency.ICurrencyUpdate
	{
		#region Variable Declarations
		/// <summary>
		/// Identifies this class in errors raised through Global.CtxRaiseError.
		/// </summary>
		private const string MODULE_NAME							= "CurrencyUpdate";

		/// <summary>
		/// Reused by every method to build its statement, so it carries no state between calls that
		/// matters once a new statement is formed.
		/// </summary>
		private QueryGen queryGen									= null;
		private QueryExecutor queryExecutor							= null;
		#endregion
		
		#region Constructors & Destructors
		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public CurrencyUpdate()
		{
			queryGen						= new QueryGen();
			// The executor is obtained from Instance rather than constructed, so this component
			// does not own or dispose it.
			queryExecutor					= QueryExecutor.Instance;
		}
		#endregion

		#region ServicedComponent Overrides
		/// <summary>
		/// The method is executed as part of the Construct of the COM+ object.
		/// </summary>
		/// <param name="constructionString">constructionString</param>
		protected override void Construct(string constructionString)
		{
		}
		
		/// <summary>
		/// Called before the first use of a COM+ object from its pool.
		/// </summary>
		protected override void Activate()
		{
		}
		
		/// <summary>
		/// Called before the object is returned back to the pool.
		/// </summary>
		protected override void Deactivate()
		{
		}
		
		/// <summary>
		/// CanBePooled
		/// </summary>
		/// <returns></returns>
		protected override bool CanBePooled()
		{
			// Returning true allows COM+ to keep the deactivated object for reuse. Fields set in
			// the constructor, such as queryGen, therefore survive into the next activation.
			return true;
		}
		
		/// <summary>
		/// Disposes of a ServicedComponent.
		/// <p>
		/// This method is called by the ServicedComponent.Dispose().
		/// </summary>
		/// <param name="disposing">boolean to signify disposing</param>
		protected override void Dispose(bool disposing)
		{
			// Forwarding to the base class is what releases the COM+ context resources held by the
			// serviced component.
			base.Dispose(disposing);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a new currency definition.
		/// </summary>
		/// <param name="strName">Name of the currency</param>
		/// <param name="strFullName">Full name of the currency</param>
		/// <param name="strCode">Code of the currency</param>
		/// <param name="nISONumber">International Standards Organisation number</param>
		/// <param name="strSymbol">Currency symbol</param>
		/// <param name="dblSubUnits">Number of subunits in a major unit of the currency</param>
		/// <param name="strSubCurrencyName">Name of the subunit of the currency (if applicable)</param>
		/// <param name="dtStartDate">Start date of active use</param>
		/// <param name="dtEndDate">End date of active use</param>
		/// <param name="fIsOfficialCurrencyRegime">Flag stating whether the currency is included 
		/// in the concept of the official currency regime for that period.</param>
		/// <returns>The id of the new currency definition</returns>
		public int AddCurrencyDefinition(string strName, string strFullName, string strCode, 
										 int nISONumber, string strSymbol, double dblSubUnits, 
										 string strSubCurrencyName, System.Object dtStartDate, 
										 System.Object dtEndDate, bool fIsOfficialCurrencyRegime)
		{
			// -1 is returned only if the stored procedure never assigns a value, that is, when the
			// call fails and Global.CtxRaiseError returns instead of throwing.
			int nNewId										= -1;
			
			try
			{
				#region Process
				// Every string argument is sized from its Length, so a null name, code, symbol or
				// sub-currency name throws here. The catch then votes to abort, so pass an empty
				// string rather than null when there is no value.
				nNewId										= queryExecutor.RunSPReturnInteger("MT_CurrencyDefinition_Add", true, new DBParameter[]
						{
							new DBParameter("DefName", DbType.String, strName.Length, strName),
							new DBParameter("DefFullName", DbType.String, strFullName.Length, strFullName),
							new DBParameter("DefCode", DbType.String, strCode.Length, strCode),
							new DBParameter("DefISONumber", DbType.Int32, nISONumber),
							new DBParameter("DefSymbol", DbType.String, strSymbol.Length, strSymbol),
							new DBParameter("DefSubUnits", DbType.Double, dblSubUnits),
							new DBParameter("DefSubCurrName", DbType.String, strSubCurrencyName.Length, strSubCurrencyName),
							new DBParameter("DefStartDate", DbType.DateTime, dtStartDate),
							new DBParameter("DefEndDate", DbType.DateTime, dtEndDate),
							new DBParameter("DefIsOfficialRegimeCurr", DbType.Int32, fIsOfficialCurrencyRegime),
							new DBParameter("Id", DbType.Int32, null, ParameterDirection.Output)
						});
				#endregion
				
				#region Commit
				// SetComplete votes to commit any COM+ transaction this call joined. With
				// just-in-time activation it also lets the object deactivate when the method
				// returns.
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				// With TransactionOption.Supported this component joins the caller's transaction
				// when there is one, so the abort vote dooms the caller's whole transaction, not
				// just this insert.
				ContextUtil.SetAbort();
				// The module and method names are passed so the reported error identifies where it
				// came from.
				Global.CtxRaiseError(e, MODULE_NAME, "::AddCurrencyDefinition()");
				#endregion
			}
			
			return nNewId;
		}

		/// <summary>
		/// Add a new currency rate for a valid currency pair defined for a given period.
		/// </summary>
		/// <param name="strCodeFrom">Currency definition code for the LHS in the division</param>
		/// <param name="strCodeTo">Currency definition code for the RHS in the division</param> 
		/// <param name="nPeriodId">Period id the rate is defined for</param>
		/// <param name="nScenarioId">the scenario id to which the rate applies to.</param>
		/// <param name="nOrigin">The source of the rate value</param>
		/// <param name="dblRate">Currency Rate value</param>
		public void AddCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, 
									int nScenarioId, short nOrigin, double dblRate)
		{
			try
			{
				#region Process
				// The rate is written through a stored procedure keyed by currency codes rather
				// than ids, so both codes must already exist as definitions.
				queryExecutor.RunSP("MT_CurrencyRate_Add", true, new DBParameter[]
						{
							new DBParameter("CodeFrom", DbType.String, strCodeFrom.Length, strCodeFrom),
							new DBParameter("CodeTo", DbType.String, strCodeTo.Length, strCodeTo),
							new DBParameter("RatePeriodId", DbType.Int32, nPeriodId),
							new DBParameter("RateScenarioId", DbType.Int32, nScenarioId),
							new DBParameter("RateOrigin", DbType.Int16, nOrigin),
							new DBParameter("Rate", DbType.Double, dblRate)
						});
				#endregion
				
				#region Commit
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::AddCurrencyRate()");
				#endregion
			}
		}
		
		/// <summary>
		/// Delete currency definition from the system excluding it from future use.
		/// This function is to be used only in the tailor made version of the product.
		/// </summary>
		/// <param name="nCurrencyId">Id of the currency definition to be deleted</param>
		public void DeleteCurrencyDefinition(int nCurrencyId)
		{
			try
			{
				#region Query Generation
				// The shared queryGen is rebuilt from scratch for each statement. Synchronization
				// is required, so calls on one instance are serialized and never interleave on it.
				queryGen.FormDeleteStmt(ETables.ett_CurrencyDefinition);
				// Matches on the definition id only, so exactly the record with that key is
				// removed.
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyDefinition_DefinitionId);
						
				string sqlString							= queryGen.GenerateQuery();
				#endregion

				#region Process
				// The single Id parameter fills the one comparison condition added above.
				queryExecutor.RunSQL(sqlString, true, new DBParameter[]
						{
							new DBParameter("Id", DbType.Int32, nCurrencyId)
						});
				#endregion
				
				#region Commit
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::DeleteCurrencyDefinition()");
				#endregion
			}
		}

		/// <summary>
		/// Flag a currency pair defined for a  given period FOR TAILOR-MADE REMOVE.
		/// </summary>
		/// <param name="strCodeFrom">Currency Code of the LHS in the division</param>
		/// <param name="strCodeTo">Currency Code of the RHS in the division</param> 
		/// <param name="nPeriodId">period in which the rate is set</param>
		/// <param name="nScenarioId">scenario associated with the rate</param>
		public void DeleteCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, 
									   int nScenarioId)
		{
			try
			{
				#region Query Generation
				// All four conditions are needed to narrow the delete to one rate. Dropping any of
				// them would remove the rate for every period, scenario or counter-currency that
				// shares the rest.
				queryGen.FormDeleteStmt(ETables.ett_CurrencyRate);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_CurrencyFromCode);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_CurrencyToCode);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_PeriodId);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_ScenarioId);
						
				string sqlString							= queryGen.GenerateQuery();
				#endregion

				#region Process
				// The codes are passed under the names CyFrom and CyTo, unlike the CodeFrom and
				// CodeTo names used by the add procedure, because these feed the generated where
				// clause.
				queryExecutor.RunSQL(sqlString, true, new DBParameter[]
						{
							new DBParameter("CyFrom", DbType.String, strCodeFrom.Length, strCodeFrom),
							new DBParameter("CyTo", DbType.String, strCodeTo.Length, strCodeTo),
							new DBParameter("PeriodId", DbType.Int32, nPeriodId),
							new DBParameter("ScenarioId", DbType.Int32, nScenarioId)
						});
				#endregion
				
				#region Commit
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::DeleteCurrencyRate()");
				#endregion
			}
		}

		/// <summary>
		/// Updates the definition of a currency.
		/// </summary>
		/// <param name="nDefinitionId">The unique identifier of the definition record to update</param>
		/// <param name="strName">Name of the currency</param>
		/// <param name="strFullName">Full name of the currency</param>
		/// <param name="strCode">Code of the currency</param>
		/// <param name="nISONumber">International Standards Organisation number</param>
		/// <param name="strSymbol">Currency symbol</param>
		/// <param name="dblSubUnits">Number of subunits in a major unit of the currency</param>
		/// <param name="strSubCurrencyName">Name of the subunit of the currency (if applicable)</param>
		/// <param name="dtStartDate">Start of period</param>
		/// <param name="dtEndDate">End of period</param>
		/// <param name="fIsOfficialCurrencyRegime">Flag stating whether the currency is included 
		/// in the concept of the official currency regime for that period.</param>
		public void UpdateCurrencyDefinition(int nDefinitionId, string strName, string strFullName, 
								string strCode, int nISONumber, string strSymbol, double dblSubUnits, 
								string strSubCurrencyName, object dtStartDate, object dtEndDate, 
								bool fIsOfficialCurrencyRegime)
		{
			try
			{
				#region Query Generation
				// All ten definition columns are overwritten on every call. A caller changing one
				// field must still pass the current values of the others.
				queryGen.FormUpdateStmt(ETables.ett_CurrencyDefinition, 
										new string[]{"Name",
									 				 "FullName",
									 				 "Code",
									 				 "ISONumber",
									 				 "SymbolString",
									 				 "SubUnits",
									 				 "SubCurrencyName",
									 				 "StartDate",
									 				 "EndDate",
									 				 "IsOfficialRegimeCurrency"});
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyDefinition_DefinitionId);
						
				string sqlString							= queryGen.GenerateQuery();
				#endregion

				#region Process
				// The parameters follow the order of the SET columns above and then the single
				// where condition. Keep that order if the column list changes, so each placeholder
				// gets its matching value.
				queryExecutor.RunSQL(sqlString, true, new DBParameter[]
						{
							new DBParameter("Name", DbType.String, strName.Length, strName),
							new DBParameter("FullName", DbType.String, strFullName.Length, strFullName),
							new DBParameter("Code", DbType.String, strCode.Length, strCode),
							new DBParameter("ISONumber", DbType.Int32, nISONumber),
							new DBParameter("SymbolString", DbType.String, strSymbol.Length, strSymbol),
							new DBParameter("SubUnits", DbType.Double, dblSubUnits),
							new DBParameter("SubCurrencyName", DbType.String, strSubCurrencyName.Length, strSubCurrencyName),
							new DBParameter("StartDate", DbType.DateTime, dtStartDate),
							new DBParameter("EndDate", DbType.DateTime, dtEndDate),
							new DBParameter("IsOfficialRegimeCurrency", DbType.Int32, fIsOfficialCurrencyRegime),
							new DBParameter("Id", DbType.Int32, nDefinitionId)
						});
				#endregion
				
				#region Commit
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::UpdateCurrencyDefinition()");
				#endregion
			}
		}

		/// <summary>
		/// Update a currency rate for a valid currency pair defined for a given period.
		/// </summary>
		/// <param name="strCodeFrom">Currency definition code for the LHS in the division</param>
		/// <param name="strCodeTo">Currency definition code for the RHS in the division</param> 
		/// <param name="nPeriodId">Period id the rate is defined for</param>
		/// <param name="nScenarioId">the scenario to which the rate applies given the currencies,
		/// dates and period.</param>
		/// <param name="nOrigin">The source of the rate value</param>
		/// <param name="dblRate">Currency Rate value</param>
		public void UpdateCurrencyRate(string strCodeFrom, string strCodeTo, int nPeriodId, 
									   int nScenarioId, short nOrigin, double dblRate)
		{
			try
			{
				#region Query Generation
				// Only Origin and Rate are rewritten. The currency pair, period and scenario
				// identify the row and are never changed here.
				queryGen.FormUpdateStmt(ETables.ett_CurrencyRate, 
										new string[]{"Origin", "Rate"}); 
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_CurrencyFromCode);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_CurrencyToCode);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_PeriodId);
				queryGen.WherePhrase.AddCompareCondition(default(ETables), 
										EProperty.ep_CurrencyRate_ScenarioId);
						
				string sqlString							= queryGen.GenerateQuery();
				#endregion

				#region Process
				// The SET values Origin and Rate come first, then the four keys in the same order
				// the where conditions were added. Reordering either list breaks the pairing of
				// placeholders and values.
				queryExecutor.RunSQL(sqlString, true, new DBParameter[]
						{
							new DBParameter("Origin", DbType.Int16, nOrigin),
							new DBParameter("Rate", DbType.Double, dblRate),
							new DBParameter("CyFrom", DbType.String, strCodeFrom.Length, strCodeFrom),
							new DBParameter("CyTo", DbType.String, strCodeTo.Length, strCodeTo),
							new DBParameter("PeriodId", DbType.Int32, nPeriodId),
							new DBParameter("ScenarioId", DbType.Int32, nScenarioId)
						});
							
				#endregion
				
				#region Commit
				ContextUtil.SetComplete();
				#endregion
			}
			catch(Exception e)
			{
				#region Error
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, MODULE_NAME, "::UpdateCurrencyRate()");
				#endregion
			}
		}
		#endregion
	}
}
