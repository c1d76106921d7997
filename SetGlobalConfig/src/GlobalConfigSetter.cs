/*
 * Command-line tool that sets one property of a global config entry through the provisioning
 * engine connection. It checks for seven arguments and converts the value text to the requested
 * type. It then logs in as administrator, fetches the config dictionary by name and category, sets
 * the property, and sends the whole dictionary back.
 */
using System;
using Minonex;
using Minonex.PEConnection;
using WvhLib=Minonex.Lib.WVH;

namespace SetGlobalConfig
{
	class GlobalConfigSetter
	{
		static void PrintUsage()
		{
			Console.WriteLine("SetGlobalConfig ispusername password category name property value type");
			Console.WriteLine("Where");
			Console.WriteLine("ispusername = ISP Administrator login name");
			Console.WriteLine("password = ISP Administrator password");
			Console.WriteLine("category = Category of the global config");
			Console.WriteLine("name = Name of the global config");
			Console.WriteLine("property = Name of the property");
			Console.WriteLine("value = Value of the property");
			Console.WriteLine("type = Type of the property. It can be bool/int/long/string. For bool specify true/false as the value");
		}
		[STAThread]
		static void Main(string[] args)
		{
			// Any other argument count prints usage and exits before connecting.
			if(args.Length != 7)
			{
				PrintUsage();
				return;
			}
			string ispusername = args[0];
			string password = args[1];
			string category = args[2];
			string name = args[3];
			string property = args[4];
			string type = args[6];
			// The value stays a string unless the type case converts it; unparsable text makes
			// Convert throw, and nothing here catches that.
			object value = args[5];
			switch(type)
			{
				case "bool":
					value = Convert.ToBoolean(value);
					break;
				case "int":
					value = Convert.ToInt32(value);
					break;
				case "long":
					value = Convert.ToInt64(value);
					break;
				case "string":
					break;
				default:
					Console.WriteLine("Unsupported value type");
					PrintUsage();
					return;
			}
			////////////////////////////////////////////////////////////////////
			// Connect to Provisioning Engine
			ProvEngineConn pConn = new ProvEngineConn();
			pConn.SetLoginInfo(ispusername, password, Minonex.WVH.LoginRole.Administrator);
			WvhLib.EDictionary config;
			try
			{
				config = pConn.GetGlobalConfig(name, category);
			}
			catch
			{
				// Any failure of the fetch, not just a missing entry, leads here, so the saved
				// dictionary then holds only this one property.
				config = new WvhLib.EDictionary();
			}
			// Adds the property or overwrites its earlier value.
			config[property] = value;
			pConn.SetGlobalConfig(name, category, config);
		}
	}
}
