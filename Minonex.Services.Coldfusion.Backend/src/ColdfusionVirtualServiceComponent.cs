/*
 * Connects a hosted site to a Coldfusion backend. The constructor picks either an in-process
 * server in appliance mode or a TCP remoting proxy to the component's server. Provision and
 * Destroy then install or uninstall Coldfusion for the site name, and add or remove default.cfm
 * through the optional w3svc UpdateW3svcConfig function. Start, Stop and Refresh only log.
 */
using System;
using Minonex.Common.Exceptions;
using Minonex.Lib.Backend;
using Minonex.Services.Coldfusion;
using Minonex.WVH;
using Minonex.WVH.ServicePlugin;
using Minonex.WVH.ServiceBackendPlugin;

namespace Minonex.Services.Coldfusion.Backend
{
	/// <summary>
	/// Summary for ColdfusionVirtualServiceComponent.
	/// </summary>

	public class ColdfusionVirtualServiceComponent : VirtualServiceComponent
	{
		private ColdfusionVSCConfig config = null;
		/// <summary>
		/// Captured from the site at construction, and used as the key for every remote install and
		/// uninstall call.
		/// </summary>
		private string m_SiteName;

		[Import("Index", "w3svc")]
		private IntProperty Index = null;

		public delegate int UpdateW3svcConfigDelegate(string ConfigValue, string Operation);
	
		/// <summary>
		/// Starts as null; if it is never bound, UpdateW3svcConfigCall silently skips the
		/// default-document update.
		/// </summary>
		[Import("UpdateW3svcConfig", PluginType.Function, "w3svc")]
		private UpdateW3svcConfigDelegate UpdateW3svcConfig = null;

		/// <summary>
		/// The null guard lets Provision and Destroy finish without a w3svc function, and the
		/// delegate's int result is discarded.
		/// </summary>
		private void UpdateW3svcConfigCall(string configValue, string Operation)
		{
			if(UpdateW3svcConfig != null)
			{
				UpdateW3svcConfig(configValue, Operation);
			}
		}

		protected ColdfusionRemotingInterface m_RemoteObject;

		public ColdfusionVirtualServiceComponent(VirtualServiceComponentData vscData,
			IVirtualService vs, SiteData site) : base (vscData, vs, site) 
		{
			m_SiteName = site.Name;

			// In appliance mode the backend runs in this process, so the early return skips
			// building the remoting proxy.
			if(Constants.APPLIANCE_MODE)
			{
				m_RemoteObject = new ColdfusionBackendServer();
				return;
			}

			// Build remote object
			m_RemoteObject = (ColdfusionRemotingInterface)Activator.GetObject(
				typeof(ColdfusionRemotingInterface), "tcp://" + vscData.ServerName + ":19638/Coldfusion");	
		}

		/// <summary>
		/// The attribute gives the whole provisioning step, including the remote install, a
		/// five-minute execution timeout.
		/// </summary>
		[ExecutionTimeoutAttribute(ExecutionTimeoutType.FiveMinutes)]
		public override void Provision()
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::Provision called");			
			
			// Any install failure is rethrown as a new exception that carries only the original
			// message. This stops Provision before default.cfm is added, so the default-document
			// list changes only after a successful install.
			try 
			{
				m_RemoteObject.InstallColdfusion(m_SiteName);
			}
			catch(Exception ex)
			{
				throw new Exception("Colfusion provisioning failed : " + ex.Message);
			}

			// Add "default.cfm" to the w3svc config's defaultdoc string
			UpdateW3svcConfigCall("default.cfm", "Add");
			
			ActionLog.Info("ColdfusionVirtualServiceComponent::Provision complete");			
		}

		[ExecutionTimeoutAttribute(ExecutionTimeoutType.FiveMinutes)]
		public override void Destroy()
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::Destroy called");
			// Unlike Provision, an uninstall failure is only logged as a warning, so default.cfm
			// is still removed and Destroy completes.
			try 
			{
				m_RemoteObject.UninstallColdfusion(m_SiteName);
			}
			catch(Exception ex)
			{
				ActionLog.Warn("Colfusion destroy failed : " + ex.Message);
			}

			// Remove "default.cfm" from the w3svc config's defaultdoc string
			UpdateW3svcConfigCall("default.cfm", "Del");
					
			ActionLog.Info("ColdfusionVirtualServiceComponent::Destroy complete");
		}

		public override void Start()
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::Start called");
		}

		public override void Stop()
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::Stop called");			
		}

		// Nothing to refresh currently
		public override void Refresh()
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::Refresh called");
		}

		/// <summary>
		/// Logs a begin marker, then each item in order, then an end marker; an empty array logs
		/// only the two markers.
		/// </summary>
		protected override void UpdateItems(string [] items)
		{
			ActionLog.Info("ColdfusionVirtualServiceComponent::UpdateItems begin");
			for (int i = 0; i < items.Length; i++)
			{
				ActionLog.Info(items[i]);
			}
			ActionLog.Info("ColdfusionVirtualServiceComponent::UpdateItems end");
		}
	}
}
