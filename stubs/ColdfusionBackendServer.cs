// Stands in for ColdFusion on the web server: it keeps, for the process, the set of sites that
// it is installed for.
using System;
using System.Collections.Generic;

namespace Minonex.Services.Coldfusion
{
	public interface ColdfusionRemotingInterface
	{
		void InstallColdfusion(string site);
		void UninstallColdfusion(string site);
	}

	public class ColdfusionBackendServer : MarshalByRefObject, ColdfusionRemotingInterface
	{
		private static HashSet<string> sites = new HashSet<string>();

		public void InstallColdfusion(string site)
		{
			if(!sites.Add(site))
			{
				throw new Exception("ColdFusion is already installed for " + site);
			}
		}

		public void UninstallColdfusion(string site)
		{
			if(!sites.Remove(site))
			{
				throw new Exception("ColdFusion is not installed for " + site);
			}
		}
	}
}
