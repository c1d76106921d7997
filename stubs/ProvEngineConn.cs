// Stands in for the connection to the provisioning engine. No engine or sign-in service is here:
// any login is taken, and each global config is kept in a file of its own, in the folder that
// MINONEX_GLOBALCONFIG names (else one in the temp folder), serialized so that its values come
// back with their types.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Minonex.Lib.WVH;
using Minonex.WVH;

namespace Minonex.PEConnection
{
	public class ProvEngineConn
	{
		public void SetLoginInfo(string user, string password, LoginRole role) {}

		// Throws when no config of that name is stored.
		public EDictionary GetGlobalConfig(string name, string category)
		{
			using(FileStream file = File.OpenRead(ConfigFile(name, category)))
			{
				return (EDictionary) new BinaryFormatter().Deserialize(file);
			}
		}

		public void SetGlobalConfig(string name, string category, EDictionary config)
		{
			string path = ConfigFile(name, category);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using(FileStream file = File.Create(path))
			{
				new BinaryFormatter().Serialize(file, config);
			}
		}

		private static string ConfigFile(string name, string category)
		{
			string folder = Environment.GetEnvironmentVariable("MINONEX_GLOBALCONFIG");
			if(folder == null)
			{
				folder = Path.Combine(Path.GetTempPath(), "minonex-globalconfig");
			}
			return Path.Combine(folder, category, name);
		}
	}
}
