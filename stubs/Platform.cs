// Stands in for the hosting platform's plug-in interface: the data it hands a plug-in, the base
// classes it calls and the attributes it reads. The platform itself is not here; example/ does
// its part.
using System;

namespace Minonex.WVH
{
	public class Constants
	{
		public const string SDPKEY = "SOFTWARE\\Minonex\\Webppliance";

		// One machine: the back ends run in-process.
		public const bool APPLIANCE_MODE = true;
	}

	public enum LoginRole { Administrator }

	public class SiteData
	{
		public string Name;
		public string OUID;
	}

	[Serializable]
	public class UserData
	{
		public string UserName;
		public string Password;
	}

	public class ServiceComponentData {}

	public class VirtualServiceComponentData
	{
		public string ServerName;
	}

	public class ServiceComponentInstanceData
	{
		public string ServerName;
	}

	public interface IService {}

	public interface IVirtualService {}
}

namespace Minonex.WVH.ServicePlugin
{
	public abstract class ServiceComponent
	{
		protected ServiceComponent(ServiceComponentData data) {}
	}

	public abstract class ServiceComponentInstance
	{
		public ServiceComponentInstanceData Data;

		protected ServiceComponentInstance(ServiceComponentInstanceData data)
		{
			Data = data;
		}

		public virtual void Start() {}
		public virtual void Stop() {}
		public virtual void VerifyAccessible() {}
	}

	public abstract class VirtualServiceComponent
	{
		protected VirtualServiceComponent(VirtualServiceComponentData data, IVirtualService vs, SiteData site) {}

		public abstract void Provision();
		public abstract void Destroy();
		public abstract void Start();
		public abstract void Stop();
		public virtual void Refresh() {}
		public virtual void ChangeMainAdminPassword(string username, string password) {}
		public virtual void Export(string datafolderpath) {}
		public virtual void Import(string datafolderpath) {}
		protected virtual void UpdateItems(string[] items) {}

		// The platform's call that hands the changed items of a site to the component.
		public void Update(string[] items)
		{
			UpdateItems(items);
		}
	}

	public enum ExecutionTimeoutType { FiveMinutes, SPSlow, SPTooSlow }

	public class ExecutionTimeoutAttribute : Attribute
	{
		public ExecutionTimeoutAttribute(ExecutionTimeoutType timeout) {}
	}

	public enum UpdateMode { NONE }

	public class SvcMethodAttribute : Attribute
	{
		public SvcMethodAttribute(UpdateMode mode) {}
	}
}

namespace Minonex.WVH.ServiceBackendPlugin
{
	public enum PluginType { Function, Site, Service }

	public delegate int IntProperty();
	public delegate string StringProperty();
	public delegate UserData ConfigGetMainAdminData(string ouid);

	// The platform fills each field that carries it with what it offers under Name.
	public class ImportAttribute : Attribute
	{
		public string Name;

		public ImportAttribute(string name, string service)
		{
			Name = name;
		}

		public ImportAttribute(string name, PluginType type)
		{
			Name = name;
		}

		public ImportAttribute(string name, PluginType type, string service)
		{
			Name = name;
		}
	}
}
