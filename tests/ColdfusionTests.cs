/*
 * Runs the host in-process for the coldfusion service and compares its console output and exit
 * code with the exact log lines the component, ColdfusionBackendServer and W3svcConfig print. Each
 * test uses its own site name because the set of installed sites is static and outlives a single
 * run.
 */
using Xunit;

namespace Minonex.Tests
{
	public class ColdfusionTests
	{
		/// <summary>
		/// Prefix of every log line written by the virtual component.
		/// </summary>
		const string Component = "INFO ColdfusionVirtualServiceComponent::";

		[Fact]
		public void ProvisionAddsDefaultDocumentAndDestroyRemovesIt()
		{
			// Within one run, provision adds default.cfm to the shared W3svcConfig list and
			// destroy takes it out again.
			Assert.Equal("> provision\n" + Component + "Provision called\n"
				+ "default documents: index.htm,default.cfm\n" + Component + "Provision complete\n"
				+ "> destroy\n" + Component + "Destroy called\n"
				+ "default documents: index.htm\n" + Component + "Destroy complete\n",
				Programs.Host("coldfusion", "cf1.example.com", "home", "admin", "pw", "provision", "destroy"));
			Assert.Equal(0, Programs.ExitCode);
		}

		[Fact]
		public void FailedInstallLeavesDefaultDocumentsAndFailedUninstallOnlyWarns()
		{
			// The second provision finds the site already installed, and the second destroy finds
			// it gone.
			string output = Programs.Host("coldfusion", "cf2.example.com", "home", "admin", "pw", "provision", "provision", "destroy", "destroy");

			// The failing provision prints no default-document line, so the list was left
			// unchanged, and the next action still runs.
			Assert.Contains("> provision\n" + Component + "Provision called\n"
				+ "ERROR Colfusion provisioning failed : ColdFusion is already installed for cf2.example.com\n> destroy\n", output);
			// An uninstall failure is only a warning, so destroy still removes the document and
			// completes.
			Assert.EndsWith("> destroy\n" + Component + "Destroy called\n"
				+ "WARN Colfusion destroy failed : ColdFusion is not installed for cf2.example.com\n"
				+ "default documents: index.htm\n" + Component + "Destroy complete\n", output);
			Assert.Equal(1, Programs.ExitCode);
		}

		[Fact]
		public void LifecycleStepsAndUpdatedItemsAreLogged()
		{
			// The update value is split on commas, and each item is logged on its own line.
			Assert.Equal("> start\n" + Component + "Start called\n> stop\n" + Component + "Stop called\n"
				+ "> refresh\n" + Component + "Refresh called\n"
				+ "> update=a.cfm,b.cfm\n" + Component + "UpdateItems begin\nINFO a.cfm\nINFO b.cfm\n" + Component + "UpdateItems end\n"
				+ "> instance-start\nINFO ColdfusionServiceComponentInstance::Start called\n"
				+ "> instance-stop\nINFO ColdfusionServiceComponentInstance::Stop called\n",
				Programs.Host("coldfusion", "cf3.example.com", "home", "admin", "pw", "start", "stop", "refresh", "update=a.cfm,b.cfm", "instance-start", "instance-stop"));
		}
	}
}
