// The hosting platform's part for the service plug-ins, and no more: it makes a service's
// components for one site, fills their [Import] fields by name and runs the actions given.
using System;
using System.Collections;
using System.Reflection;
using Minonex.Lib.WVH;
using Minonex.Services.Coldfusion.Backend;
using Minonex.Services.MySQL.backend;
using Minonex.Services.W3svc;
using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.WVH.ServicePlugin;

namespace MinonexHost
{
	/// <summary>
	/// Every action runs against one virtual service component built for one site, and the Host
	/// object itself supplies the functions that the component imports by name.
	/// </summary>
	public class Host
	{
		/// <summary>
		/// Returned by homedir; taken as given from args[2] with no check that the folder exists.
		/// </summary>
		private string home;
		private UserData admin;

		// What the platform offers a plug-in under the names "homedir" and "GetMainAdminData".
		public string homedir()
		{
			return home;
		}

		/// <summary>
		/// Ignores ouid, so every site gets the same admin from args[3] and args[4].
		/// </summary>
		public UserData GetMainAdminData(string ouid)
		{
			return admin;
		}

		public static int Main(string[] args)
		{
			// Needs a service, a site, a home folder, an admin name, a password and at least one
			// action; a usage error exits with 2, which is kept apart from the 1 for failed
			// actions.
			if(args.Length < 6)
			{
				Console.WriteLine("MinonexHost coldfusion|mysql SITE HOMEDIR ADMIN PASSWORD ACTION...");
				return 2;
			}
			Host host = new Host();
			host.home = args[2];
			host.admin = new UserData { UserName = args[3], Password = args[4] };
			// The site name serves as both its Name and its OUID.
			SiteData site = new SiteData { Name = args[1], OUID = args[1] };
			ServiceComponentInstanceData instanceData = new ServiceComponentInstanceData { ServerName = "localhost" };
			VirtualServiceComponentData vscData = new VirtualServiceComponentData { ServerName = "localhost" };
			ServiceComponent component;
			ServiceComponentInstance instance;
			VirtualServiceComponent vsc;
			switch(args[0])
			{
				case "coldfusion":
					component = new ColdfusionServiceComponent(new ServiceComponentData(), null);
					instance = new ColdfusionServiceComponentInstance(instanceData);
					vsc = new ColdfusionVirtualServiceComponent(vscData, null, site);
					break;
				case "mysql":
					component = new MySQLServiceComponent(new ServiceComponentData(), null);
					instance = new MySQLServiceComponentInstance(instanceData);
					vsc = new MySQLVirtualServiceComponent(vscData, null, site);
					break;
				default:
					Console.WriteLine("Unknown service " + args[0]);
					return 2;
			}

			// One W3svcConfig lives for the whole run, so a default document added by provision is
			// still in the list when a later destroy in the same run removes it.
			W3svcConfig w3svc = new W3svcConfig();
			// CreateDelegate with throwOnBindFailure false returns null when no method of that
			// name and signature exists, so each Import field is bound to the Host method first,
			// else to the W3svcConfig one. For example, "homedir" binds to Host.homedir and
			// "UpdateW3svcConfig" to w3svc; a name neither offers leaves the field null.
			foreach(FieldInfo field in vsc.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				ImportAttribute import = (ImportAttribute) Attribute.GetCustomAttribute(field, typeof(ImportAttribute));
				if(import != null)
				{
					field.SetValue(vsc, Delegate.CreateDelegate(field.FieldType, host, import.Name, false, false)
						?? Delegate.CreateDelegate(field.FieldType, w3svc, import.Name, false, false));
				}
			}

			int failed = 0;
			// Actions run in argument order, and one that fails does not stop the later ones.
			for(int i = 5; i < args.Length; i++)
			{
				string action = args[i];
				// The value is the text after the first '='. With no '=', IndexOf gives -1 and
				// value becomes the whole action, so "update=a.cfm,b.cfm" gives "a.cfm,b.cfm" but
				// a bare "update" gives "update".
				string value = action.Substring(action.IndexOf('=') + 1);
				Console.WriteLine("> " + action);
				try
				{
					switch(action.Split('=')[0])
					{
						case "provision": vsc.Provision(); break;
						case "destroy": vsc.Destroy(); break;
						case "start": vsc.Start(); break;
						case "stop": vsc.Stop(); break;
						case "refresh": vsc.Refresh(); break;
						case "update": vsc.Update(value.Split(',')); break;
						// Always changes the password of the admin named in args[3].
						case "password": vsc.ChangeMainAdminPassword(host.admin.UserName, value); break;
						case "export": vsc.Export(value); break;
						case "import": vsc.Import(value); break;
						case "instance-start": instance.Start(); break;
						case "instance-stop": instance.Stop(); break;
						case "verify": instance.VerifyAccessible(); break;
						default:
							// Looks up a public method whose name is the whole action text, '='
							// part included. It must carry SvcMethodAttribute, is invoked with no
							// arguments, and each entry of the EDictionary it returns is printed
							// as key=value.
							MethodInfo method = vsc.GetType().GetMethod(action);
							if(method == null || !method.IsDefined(typeof(SvcMethodAttribute), false))
							{
								throw new Exception("Unknown action " + action);
							}
							foreach(DictionaryEntry entry in (EDictionary) method.Invoke(vsc, null))
							{
								Console.WriteLine(entry.Key + "=" + entry.Value);
							}
							break;
					}
				}
				catch(Exception e)
				{
					// Invoke wraps what the method throws in a TargetInvocationException, so the
					// inner exception's message is the one printed.
					Console.WriteLine("ERROR " + (e is TargetInvocationException ? e.InnerException : e).Message);
					failed++;
				}
			}
			// 0 only when every action succeeded.
			return failed == 0 ? 0 : 1;
		}
	}
}
