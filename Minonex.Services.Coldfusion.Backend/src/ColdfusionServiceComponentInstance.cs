/*
 * Defines the Coldfusion service component instance, whose Start and Stop hooks only write an
 * action-log entry, so starting or stopping it changes no state here.
 */
using Minonex.Lib.Backend;
using Minonex.WVH;
using Minonex.WVH.ServicePlugin;
using Minonex.WVH.ServiceBackendPlugin;

namespace Minonex.Services.Coldfusion.Backend
{
	/// <summary>
	/// Summary for ColdfusionServiceComponentInstance.
	/// </summary>
	public class ColdfusionServiceComponentInstance : ServiceComponentInstance
	{
		public ColdfusionServiceComponentInstance(ServiceComponentInstanceData data) : base(data) {}

		public override void Start()
		{
			ActionLog.Info("ColdfusionServiceComponentInstance::Start called");
		}

		public override void Stop()
		{
			ActionLog.Info("ColdfusionServiceComponentInstance::Stop called");
		}
	}
}
