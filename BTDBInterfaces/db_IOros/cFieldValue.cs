using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using Helpers = garretra.abcm.Datatier.BTDBInterfaces.Helpers;
using BT = garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	/// <summary>
	/// FieldValue Database Access Layer
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation(true), EventTrackingEnabled(true), MustRunInClientContext(false), ComponentAccessControl(true), Synchronization(SynchronizationOption.Required), ClassInterface(ClassInterfaceType.None), Description("field values"), ProgId("garretra.abcm.Datatier.cFieldValue"), Guid("9EF1B012-A586-4f5a-A8DB-95D93CC983DB")]
	public class cFieldValue : ServicedComponent, BT.IFieldValue
	{

		#region "Private member attributes"


		private int mvarId;
		private string mvarFieldName;
		private object mvarValue;

		#endregion

		#region "Constructors & Destructors"

		#region Default Constructor
		/// <summary>
		/// Default Constructor
		/// </summary>
		public cFieldValue() : base()
		{
		}

		#endregion

		#endregion

		#region "Public properties"

		/// <summary>
		/// Holds a value of any type, null included; nothing here converts or checks it, so readers
		/// must already know which type to expect.
		/// </summary>
		public object Value
		{
			get
			{
				return mvarValue;
			}
		 set
			{
				mvarValue = value;
			}
		}

		/// <summary>
		/// Stored as given, with no range check, so zero or negative ids pass through unchanged.
		/// </summary>
		public int Id
		{
			get
			{
				return mvarId;
			}
			set
			{
				mvarId = value;
			}
		}

		public string FieldName
		{
			get
			{
				return mvarFieldName;
			}
		 set
			{
				mvarFieldName = value;
			}
		}

		#endregion


		#region "Object pooling method implementation"

		#region Construct
		protected override void Construct(string constructionString)
		{
		}

		#endregion

		#region Activate
		/// <summary>
		/// This method is called after the object is activated. Add code here that you want to run when the object is activated.
		/// </summary>
		protected override void Activate()
		{
		}

		#endregion

		#region Deactivate
		/// <summary>
		/// This method is called before the object is deactivated. Add code here that you want to run when the object is deactivated.
		/// </summary>
		protected override void Deactivate()
		{
		}

		#endregion

		#region CanBePooled
		/// <summary>
		/// This method is called to determine if the object should be pooled and re-used.
		/// Return true in order to have the thing pooled, and false to signal it should be destroyed.
		/// </summary>
		protected override bool CanBePooled()
		{
			// Returning true lets COM+ keep this instance for reuse rather than destroy it after
			// deactivation.
			return true;
		}

		#endregion

		#region Clean up the object when it releases
		protected override void Dispose(bool disposing)
		{
			// Forwarding keeps ServicedComponent's own disposal running.
			base.Dispose(disposing);
		}

		#endregion


		#endregion

	}
}
