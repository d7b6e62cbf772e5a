// Stand-in for COM+ (System.EnterpriseServices), the host that creates and calls the
// data tier's serviced components. Mono's own copy throws NotImplementedException, so this
// small library supplies only what the components use: the base class, the context votes,
// the class attributes and the Shared Property Manager (kept in memory for the process).
// There are no distributed transactions, so a vote changes nothing.
using System;
using System.Collections.Generic;

namespace System.EnterpriseServices
{
	public enum TransactionOption { Disabled, NotSupported, Supported, Required, RequiresNew }
	public enum SynchronizationOption { Disabled, NotSupported, Supported, Required, RequiresNew }
	public enum PropertyLockMode { SetGet, Method }
	public enum PropertyReleaseMode { Standard, Process }

	public abstract class ServicedComponent : ContextBoundObject, IDisposable
	{
		protected internal virtual void Activate() { }
		protected internal virtual void Deactivate() { }
		protected internal virtual void Construct(string s) { }
		protected internal virtual bool CanBePooled() { return false; }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }
	}

	public sealed class ContextUtil
	{
		public static void SetComplete() { }
		public static void SetAbort() { }
		/// <summary>
		/// Always false in this stub, while COM+ gives true when the current context takes part in
		/// a transaction, so any check on it here always takes the non-transactional path.
		/// </summary>
		public static bool IsInTransaction { get { return false; } }
	}

	[Serializable]
	public class ServicedComponentException : SystemException
	{
		public ServicedComponentException() { }
		public ServicedComponentException(string message) : base(message) { }
		public ServicedComponentException(string message, Exception inner) : base(message, inner) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TransactionAttribute : Attribute
	{
		public TransactionAttribute() : this(TransactionOption.Required) { }
		public TransactionAttribute(TransactionOption val) { Value = val; }
		public TransactionOption Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SynchronizationAttribute : Attribute
	{
		public SynchronizationAttribute() : this(SynchronizationOption.Required) { }
		public SynchronizationAttribute(SynchronizationOption val) { Value = val; }
		public SynchronizationOption Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class JustInTimeActivationAttribute : Attribute
	{
		public JustInTimeActivationAttribute() : this(true) { }
		public JustInTimeActivationAttribute(bool val) { Value = val; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class EventTrackingEnabledAttribute : Attribute
	{
		public EventTrackingEnabledAttribute() : this(true) { }
		public EventTrackingEnabledAttribute(bool val) { Value = val; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ComponentAccessControlAttribute : Attribute
	{
		public ComponentAccessControlAttribute() : this(true) { }
		public ComponentAccessControlAttribute(bool val) { Value = val; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class MustRunInClientContextAttribute : Attribute
	{
		public MustRunInClientContextAttribute() : this(true) { }
		public MustRunInClientContextAttribute(bool val) { Value = val; }
		public bool Value { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class DescriptionAttribute : Attribute
	{
		public DescriptionAttribute(string desc) { Description = desc; }
		public string Description { get; private set; }
	}

	public sealed class SharedPropertyGroupManager
	{
		static readonly Dictionary<string, SharedPropertyGroup> groups = new Dictionary<string, SharedPropertyGroup>();

		/// <summary>
		/// The lock and release modes are ignored in this stub, while COM+ writes back an existing
		/// group's modes when fExist is true and honours them. Here every group stays in the static
		/// table until the process ends.
		/// </summary>
		public SharedPropertyGroup CreatePropertyGroup(string name, ref PropertyLockMode dwIsoMode, ref PropertyReleaseMode dwRelMode, out bool fExist)
		{
			lock (groups)
			{
				SharedPropertyGroup group;
				fExist = groups.TryGetValue(name, out group);
				if (!fExist)
					groups[name] = group = new SharedPropertyGroup();
				return group;
			}
		}
	}

	public sealed class SharedPropertyGroup
	{
		readonly Dictionary<string, SharedProperty> properties = new Dictionary<string, SharedProperty>();

		public SharedProperty CreateProperty(string name, out bool fExists)
		{
			lock (properties)
			{
				SharedProperty property;
				fExists = properties.TryGetValue(name, out property);
				if (!fExists)
					properties[name] = property = new SharedProperty();
				return property;
			}
		}
	}

	public sealed class SharedProperty
	{
		public object Value { get; set; }
	}
}
