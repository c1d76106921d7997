/*
 * Declares the Coldfusion service component, which passes its component data to the base class and
 * keeps a protected field typed as the Coldfusion remoting interface.
 */
using Minonex.Common.Exceptions;
using Minonex.Lib.Backend;
using Minonex.Services.Coldfusion;
using Minonex.WVH;
using Minonex.WVH.ServicePlugin;
using Minonex.WVH.ServiceBackendPlugin;

namespace Minonex.Services.Coldfusion.Backend
{
	/// <summary>
	/// Summary description for ColdfusionServiceComponent.
	/// </summary>
	public class ColdfusionServiceComponent : ServiceComponent
	{	
		protected ColdfusionRemotingInterface m_RemoteObject;

		public ColdfusionServiceComponent(ServiceComponentData scdata,
			IService service) : base(scdata) 
		{
		}
	}
}
