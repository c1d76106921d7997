/*
 * Exposes per-site MySQL operations behind MySQLRemoteInterface, and derives from
 * MarshalByRefObject so the virtual service component can call it in process or through .NET
 * Remoting. MySQLBackendServer fixes the database name from the site at construction. On each call
 * it derives the account name from the admin and then delegates to MySQLBackendLib.
 */
using System;
using System.Security.Principal;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.Lib.Backend;
using Minonex.Lib.WVH;

namespace Minonex.Services.MySQL.backend
{
	public interface MySQLRemoteInterface{
		void Provision(UserData admin,string homedir);
		void Destroy(UserData admin,string homedir);
		void Start(UserData admin,string homedir);
		void Stop(UserData admin,string homedir);
		void SetPassword(string username,string password);
		EDictionary GetMySQLUser(UserData admin);
		string GetInstallationPath();
	}

	public class MySQLBackendServer : MarshalByRefObject, MySQLRemoteInterface {
		private const string MYSQLROOTUSER = "minonex";

		private SiteData site;
		private string siteDB;

		private UserData admin;
		private string adminName;

		/// <summary>
		/// adminName is set only by this setter, so every method that uses adminName assigns Admin
		/// first. The value then persists between calls.
		/// </summary>
		private UserData Admin{
			set{
				admin = value;
				adminName = MySQLBackendLib.GetDBUserNameFromSiteUserName(admin.UserName);
				}
		}

		public MySQLBackendServer( SiteData site )
		{
			this.site   = site;
			// Convert dots to underscores
			siteDB = MySQLBackendLib.GetDBNameFromSiteName(site.Name);
		}


		public void Provision(UserData admin,string homedir)
		{
			Admin = admin;

			// The database folder is homedir\mysql\<siteDB>. CreateDB replaces any existing
			// database of that name.
			MySQLBackendLib.CreateDB(siteDB,adminName,admin.Password,homedir+"\\mysql\\"+siteDB);
		}

		public void Destroy(UserData admin, string homedir)
		{
			Admin = admin;
			try
			{
				// Failures are logged and not rethrown.
				MySQLBackendLib.RemoveDB(homedir+"\\mysql\\"+siteDB,siteDB,adminName,true);
			}
			catch( Exception e )
			{
				ActionLog.Warn( "Failed to remove database directory: {0}", new string[] { e.Message} );
			}
		}

		public void Start(UserData admin,string homedir)
		{
			Admin = admin;
			MySQLBackendLib.Start(homedir+"\\mysql\\"+siteDB,siteDB,adminName);
		}

		public void Stop(UserData admin,string homedir)
		{
			Admin = admin;
			MySQLBackendLib.Stop(homedir+"\\mysql\\"+siteDB,siteDB,adminName);
		}

		public void SetPassword(string username,string password)
		{
			// The raw site user name is mapped with the same rule as adminName, so the password
			// lands on the account that Provision granted.
			MySQLBackendLib.SetPassword(MySQLBackendLib.GetDBUserNameFromSiteUserName(username),password);
		}

		public EDictionary GetMySQLUser( UserData admin )
		{
			Admin = admin;
			Hashtable values = new Hashtable();

			values.Add("user", adminName);

			return (EDictionary) values;
		}

		public string GetInstallationPath()
		{
			return MySQLBackendLib.GetInstallationPath();
		}
	}
}
