/*
 * Maintains period definitions through fixed stored procedures. Adding a period returns its new
 * ID, while update and delete run their procedures without a result. Each method votes with
 * ContextUtil.SetComplete on success, or with SetAbort on failure, and routes exceptions to
 * Global.CtxRaiseError. AddPeriod and DeleteModelPeriod touch no database and only vote to commit.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using garretra.abcm.Datatier.QG;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.BTDBInterfaces.Helpers;

namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// Summary description for cPeriodUpdate.
	/// </summary>
	[Transaction(TransactionOption.Supported),
	Description("Manage (Add/Update/Delete) Periods"),JustInTimeActivation(true),
	ClassInterface(ClassInterfaceType.None),
	MustRunInClientContext(false), EventTrackingEnabled(true),
	Synchronization(SynchronizationOption.Required),
	ComponentAccessControl(true),
	ProgId("garretra.abcm.Datatier.PeriodUpdate"),Guid("17EC044F-E153-405a-80EF-0DD158F89CE9")]
	public class cPeriodUpdate: ServicedComponent, BusTierInteractions.BTInterfaces.db_IOros.IPeriodUpdate
	{
		private const string MODULE_NAME = "db_IOros:cPeriodUpdate";
		
		private QueryGen queryGen = null;
		private QueryExecutor qE = null;

		public cPeriodUpdate()
		{
			try
			{
				queryGen = new QueryGen();
				qE =QueryExecutor.Instance;
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
		}

		public void AddPeriod (int modelID, int ID,  int state)
		{
			ContextUtil.SetComplete();
		}

		public int AddPeriodDefinition (string periodName, string refNum, 
			int parentPeriodId, int periodLevel, Object dtStartDate,
			Object dtEndDate, string description)
		{
			// Stays 0 unless the procedure call returns, so a caller gets 0 when the add fails and
			// control reaches the return.
			int periodID = 0;
			try
			{
				// periodID takes the integer that RunSPReturnInteger returns; PeriodId is declared
				// as an Output parameter with no starting value. The start and end dates are cast
				// straight to DateTime, so a boxed double, which UpdatePeriod accepts, throws
				// InvalidCastException here and aborts. Each string size is its length, so a null
				// name, refNum or description throws before the call.
				periodID = qE.RunSPReturnInteger("MT_Period_Add", true,
					new DBParameter("PeriodName", DbType.String , periodName.Length, periodName),
					new DBParameter("PeriodRefnum", DbType.String, refNum.Length, refNum),
					new DBParameter("ParentPeriodId", DbType.Int32, parentPeriodId),
					new DBParameter("PeriodLevel", DbType.Int32,periodLevel),
					new DBParameter("PeriodStartDate", DbType.DateTime, (DateTime)dtStartDate),
					new DBParameter("PeriodEndDate", DbType.DateTime, (DateTime)dtEndDate),
					new DBParameter("PeriodDescription", DbType.String, description.Length, description),
					new DBParameter("PeriodId", DbType.Int32, null, ParameterDirection.Output));
				
				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::AddPeriodDefinition()");
			}
			return periodID;
		}

		public void DeleteModelPeriod (int modelID, int periodID)
		{
			ContextUtil.SetComplete();
		}

        /// <summary>
		/// Delete period definition
		/// </summary>
		/// <param name="periodID"></param>
		public void DeletePeriod (int periodID)
		{
			try
			{
				// The delete is keyed on the period ID alone; no model ID is sent.
				qE.RunSP("MT_Period_Delete", true,
					new DBParameter("PeriodId", DbType.Int32, periodID));
				ContextUtil.SetComplete();
        }
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::DeletePeriod()");
			}
		}

		public void UpdatePeriod (int periodID, string periodName, string refNum, int periodLevel,
			Object dtStartDate, Object dtEndDate, string description)
		{
			try
			{
				// Each date may arrive as a DateTime or as an OLE Automation double, where 0.0 is
				// midnight on 30 December 1899 and 1.5 is noon on the next day. Any other type, or
				// null, which fails on GetType, throws and is aborted in the catch.
				DateTime startDate;
				DateTime endDate;

				// Convert startdate to a date time
				if (dtStartDate.GetType() == typeof(double))
					startDate = DateTime.FromOADate((double)dtStartDate);
				else if (dtStartDate.GetType() == typeof(DateTime))
					startDate = (DateTime) dtStartDate;
				else
					throw new Exception ("Invalid type for DateTime!");

				// Convert EndDate to DateTime
				if (dtEndDate.GetType() == typeof(double))
				    endDate  = DateTime.FromOADate((double)dtEndDate);
				else if (dtEndDate.GetType() == typeof(DateTime))
					endDate = (DateTime) dtEndDate;
				else
					throw new Exception ("Invalid type for DateTime!");

				// Sends the converted dates. String sizes come from each string's length, so a
				// null periodName, refNum or description throws before the procedure runs.
				qE.RunSP ("MT_Period_Update", true,
					new DBParameter("PeriodId", DbType.Int32, periodID),
					new DBParameter("PeriodName", DbType.String,periodName.Length, periodName),
					new DBParameter("PeriodRefnum", DbType.String,refNum.Length,refNum),
					new DBParameter("PeriodLevel", DbType.Int32, periodLevel),
					new DBParameter("PeriodStartDate", DbType.DateTime, startDate),
					new DBParameter("PeriodEndDate", DbType.DateTime, endDate),
					new DBParameter("Description", DbType.String, description.Length, description));

				ContextUtil.SetComplete();
			}
			catch(Exception ex)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(ex, MODULE_NAME, "::UpdatePeriod()");
			}
		}

		#region Implementation Methods
		protected override void Construct(string constructionString)
		{
			// if required; this function is called after object has been created.
		}

		protected override void Activate()
		{
			// The object is getting activated
		}

		protected override void Deactivate()
		{
			// The object is getting Deactivated
		}

		protected override bool CanBePooled()
		{
			// The object can be Pooled
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion Implementation Methods
	}
}
