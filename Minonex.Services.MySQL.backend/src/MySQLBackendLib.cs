/*
 * Manages per-site MySQL databases by running the mysql command-line client with a stored root
 * credential and by linking each site's database folder into the server's data directory.
 * MySQLBackendLib holds the static helpers. It reads paths and passwords from the registry,
 * escapes names and values for the --execute argument, and creates, starts, stops and removes
 * databases. MySQLVirtualServiceComponent forwards site lifecycle calls to a MySQLRemoteInterface,
 * which runs in process in appliance mode and through a Remoting TCP proxy otherwise.
 * MySQLServiceComponentInstance starts, stops and checks the Windows service named MySql.
 */
using System;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Minonex.Lib.Backend;
using Minonex.WVH;
using Minonex.WVH.ServicePlugin;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.Lib;
using Minonex.Lib.WVH;
using Microsoft.Win32;

namespace Minonex.Services.MySQL.backend
{
	public class MySQLBackendLib
	{
		/// <summary>
		/// Built when the type is first initialized, which reads the root password from the
		/// registry; Credential rebuilds it only if it is null. The trailing space lets callers
		/// append the next option directly.
		/// </summary>
		static string credential = "-u" + MYSQLROOTUSER + " -p" + GetRootPassword() + " ";
		const string MYSQLROOTUSER = "minonex";

		private MySQLBackendLib(){}


		static string mysql;

		/// <summary>
		/// Resolved once from the registry and cached. Path.Combine adds the client under bin, e.g.
		/// C:\mysql gives C:\mysql\bin\mysql.
		/// </summary>
		static string MySQL{get{
			if(mysql==null){
				mysql = GetInstallationPath();
				mysql = Path.Combine(mysql,"bin\\mysql");
			}
			return mysql;
		}}

		/// <summary>
		/// OpenSubKey returns null when the key is absent, so a missing backend key surfaces here
		/// as an exception rather than a null path.
		/// </summary>
		public static string GetInstallationPath() {
			RegistryKey mysqlKey = Registry.LocalMachine.OpenSubKey( Constants.SDPKEY + "\\serviceComponents\\mysql\\backend", false );
			string path = ( string ) mysqlKey.GetValue( "MysqlPath" );
			mysqlKey.Close();
			return path;
		}

		public static string GetServerFQDN() {
			RegistryKey sdpKey = Registry.LocalMachine.OpenSubKey( Constants.SDPKEY, false );
			string serverFQDN = ( string ) sdpKey.GetValue( "ServerFQDN" );
			sdpKey.Close();
			return serverFQDN;
		}

		static string Credential{get{
			if(credential==null){
				credential = "-u" + MYSQLROOTUSER + " -p" + GetRootPassword() + " ";}
			return credential;
		}}
		static string mysqlDataDir;

		/// <summary>
		/// MysqlPath is joined to data with no separator, so the stored path must end in a
		/// backslash, e.g. C:\mysql\ gives C:\mysql\data. The result is cached after the first
		/// read.
		/// </summary>
		static string MysqlDataDir{get{
			if( mysqlDataDir == null )
			{
				RegistryKey mysqlKey = Registry.LocalMachine.OpenSubKey( Constants.SDPKEY + "\\serviceComponents\\mysql\\backend", false );
				mysqlDataDir = ( string ) mysqlKey.GetValue( "MysqlPath" );

				mysqlDataDir += "data";
				mysqlKey.Close();
			}

			return mysqlDataDir;
		}}

		// Escapes double quotes and the backslashes before them for the command line.
		private static string EscapeQuotes(string value)
		{
			// Each run of backslashes before a quote is doubled and the quote becomes
			// backslash-quote, so a"b becomes a\"b and a\"b becomes a\\\"b. The quote then reaches
			// mysql intact inside a double-quoted argument.
			return Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
		}

		// Escapes a value for use inside a single-quoted MySQL string within the --execute argument.
		private static string Literal(string value)
		{
			// SQL escaping runs first, doubling backslashes and single quotes (O'Brien becomes
			// O''Brien). The command-line escaping then runs on that result, so each layer is
			// undone in the right order. Null passes through unchanged.
			if (value == null) return value;
			return EscapeQuotes(value.Replace("\\", "\\\\").Replace("'", "''"));
		}

		// Escapes a name for use inside backticks within the --execute argument.
		private static string Name(string value)
		{
			// Backticks are doubled so a name cannot close the quoted identifier; null passes
			// through unchanged.
			if (value == null) return value;
			return EscapeQuotes(value.Replace("`", "``"));
		}

		// Quotes a value as a single command-line argument.
		private static string Argument(string value)
		{
			// Null becomes an empty quoted argument. Trailing backslashes are doubled so they
			// cannot escape the closing quote, e.g. dir\ is emitted as "dir\\".
			if (value == null) value = "";
			string escaped = EscapeQuotes(value);
			escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
			return "\"" + escaped + "\"";
		}

		public static void CreateDB(string dbname,string username,string password, string folder)
		{
			try{
				// Any existing database with this name is dropped first and a failure there is
				// ignored, so this call replaces a database instead of failing on it.
				Util.Run(MySQL,Credential+"--execute=\"drop database `"+Name(dbname)+"`\"",0);
			}catch{}

			StrictCreateDB(dbname,username,password,folder);
		}

		public static void StrictCreateDB(string dbname,string username,string password, string folder)
		{
			// These flags record which steps have finished, so the catch block undoes only those.
			bool db_created=false;
			bool directory_created=false;

			try{
				Util.Run(MySQL,Credential+"--execute=\"create database `"+Name(dbname)+"`\"",0);
				db_created=true;

				string ident = "";
				// With a null or empty password the grants carry no IDENTIFIED BY clause, so they
				// set no password.
				if( null != password && String.Empty != password )
				{
					ident = " IDENTIFIED BY '" + Literal(password) + "'";
				}

				// provide access to db from localhost
				string cmd = Credential + "--execute=\"GRANT ALL ON `" + Name(dbname) + "`.* TO '" + Literal(username) + "'@localhost " + ident + " \"";
				Util.Run(MySQL, cmd, 0);

				// provide access to db through global fqdn
				cmd = Credential + "--execute=\"GRANT ALL ON `" + Name(dbname) + "`.* TO '" + Literal(username) + "'@'" + GetServerFQDN() + "' " + ident + " \"";
				Util.Run(MySQL, cmd, 0);

				// link the database folder into MySQL's data directory
				FileSystemManager.Linkd(folder,MysqlDataDir + "\\" + dbname, false);
				directory_created=true;

			}catch{
				try{
					if(db_created){
						Util.Run(MySQL,Credential+"--execute=\"drop database `"+Name(dbname)+"`\"",0);
					}

					if(directory_created){
						FileSystemManager.DeleteDir(folder);
					}

				}catch{}

				// The original exception is rethrown after rollback. Errors raised during rollback
				// are swallowed so they cannot replace it.
				throw;
			}
		}

		public static bool VerifyPassword(string username,string password)
		{
			try
			{
				// Logs in as the given user instead of the root credential and runs exit. Both
				// values are quoted as separate arguments, and any exception turns into false.
				string cmd = " -u" + Argument(username) + " -p" + Argument(password) + " -e exit";
				Util.Run(MySQL,cmd,0);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static void RemoveDB(string sourceDir,string dbname,string username, bool deleteUser)
		{
			try{
				// Stop is attempted first and its failure is ignored, so the account and the
				// database are still removed when stopping fails.
				MySQLBackendLib.Stop(sourceDir,dbname,username);
			}catch{
			}

			if(deleteUser)
			{
				// Deleting rows from mysql.user directly needs FLUSH PRIVILEGES so the server
				// reloads its grant tables. This removes the user for every host.
				Util.Run(MySQL,Credential+"--execute=\"use mysql;Delete from user where user='"+Literal(username)+"';Flush PRIVILEGES",0);
			}

			Util.Run(MySQL,Credential+"--execute=\"drop database if exists `"+Name(dbname)+"`",0);
		}

		public static void Start(string sourceDir,string dbname,string username)
		{
			// The site folder is linked into the data directory under the database name. The grant
			// then restores the localhost access that Stop revokes.
			FileSystemManager.Linkd(sourceDir,MysqlDataDir + "\\" + dbname, false);

			Util.Run(MySQL,Credential+"--execute=\"grant all on `"+Name(dbname)+"`.* to '"+Literal(username)+"'@localhost",0);

		}

		public static void Stop(string sourceDir,string dbname,string username)
		{
			// When the source folder is missing nothing is done, so neither the link call nor the
			// revoke runs.
			if(Directory.Exists(sourceDir)){
				FileSystemManager.Linkd(sourceDir,null,true);

				Util.Run(MySQL,Credential+"--execute=\"revoke all on `"+Name(dbname)+"`.* from '"+Literal(username)+"'@localhost",0);
			}
		}

		public static void SetPassword(string admin, string password)
		{
			// Sets the hashed password on every mysql.user row whose user matches, for any host,
			// then flushes so the change applies at once.
			Util.Run(MySQL,Credential+"--execute=\"use mysql;Update user set Password=password('"+Literal(password)+"') where user='"+Literal(admin)+"';Flush PRIVILEGES"
				,0);
		}

		private static string GetRootPassword()
		{
			return RegistryManager.GetValue(Registry.LocalMachine,"SOFTWARE\\Minonex\\Webppliance\\serviceComponents\\mysql\\backend","MysqlMinonexPassword");
		}

		public static string GetDBNameFromSiteName(string site)
		{
			// Dots become underscores, e.g. a.b.c gives a_b_c. Export and Import build the data
			// folder name with the same rule.
			return site.Replace('.','_');
		}

		public static string GetDBUserNameFromSiteUserName(string username)
		{
			// Replaces @, . and - with underscores and keeps at most 16 characters, e.g.
			// team.lead-admin.one becomes team_lead_admin_. Different site names can therefore map
			// to the same account.
			username = username.Replace('@','_');
			username = username.Replace('.','_');
			username = username.Replace('-','_');
			if( username.Length > 16 )
			{
				username = username.Substring(0, 16);
			}
			return username;
		}

		public static void UpdateDB(string dbname,string sql)
		{
			// sql is appended unescaped after the use statement, so the caller must supply text
			// that is already valid inside the double-quoted argument.
			Util.Run(MySQL,Credential+"--execute=\"use `"+Name(dbname)+"`;"+sql+"\"",0);
		}
	}

	public class MySQLServiceComponent : ServiceComponent
	{
		public MySQLServiceComponent(ServiceComponentData data,IService service):base(data)
		{
		}
	}

	public class MySQLVirtualServiceComponent : VirtualServiceComponent {
		private const string c_mysql_data			= "mysql_data";

		private SiteData site;
		internal MySQLVSCConfig config				= null;
		/// <summary>
		/// Either the in-process MySQLBackendServer or a Remoting proxy; every lifecycle call goes
		/// through it.
		/// </summary>
		private MySQLRemoteInterface server;

		// local only
		private MinonexBackendLib.MinonexServiceBackend m_BackendLibRemoteObject;

		[Import("homedir", PluginType.Site)]
		private StringProperty	HomeDirectory		= null;

		[Import("GetMainAdminData", PluginType.Service, "ConfigManager")]
		private ConfigGetMainAdminData GetMainAdminData = null;

		public MySQLVirtualServiceComponent(VirtualServiceComponentData vscData,IVirtualService vs, SiteData site) : base(vscData,vs,site)
		{
			this.site = site;
			// In appliance mode the backend runs in this process. Otherwise proxies are created
			// for the named server on port 19638, with MySQL and MinonexServiceBackend as object
			// URIs.
			if ( Constants.APPLIANCE_MODE )
			{
				server = new MySQLBackendServer(site);

				m_BackendLibRemoteObject = new MinonexBackendLib.MinonexServiceBackend();
			}
			else
			{
				try
				{
					server = ( MySQLRemoteInterface ) Activator.GetObject( typeof( MySQLRemoteInterface ), "tcp://" + vscData.ServerName + ":19638/MySQL" );

					m_BackendLibRemoteObject = ( MinonexBackendLib.MinonexServiceBackend ) Activator.GetObject( typeof( MinonexBackendLib.ServiceBackendInterface ), "tcp://" + vscData.ServerName + ":19638/MinonexServiceBackend" );
				}
				catch( Exception e )
				{
					throw new Exception( "Can't create proxy for MySQL Remote Object", e );
				}
			}
		}

		[ExecutionTimeout(ExecutionTimeoutType.SPSlow)]
		public override void Provision()
		{
			ActionLog.Info("Provisioning MySQL for Organization "+site.Name,new string[0]);
			server.Provision(GetMainAdminData(site.OUID),HomeDirectory());
		}

		[ExecutionTimeout(ExecutionTimeoutType.SPTooSlow)]
		public override void Destroy()
		{
			ActionLog.Info("Removing MySQL for Organization "+site.Name,new string[0]);
			try{
				// Failures are logged as warnings and not rethrown, so removing the site
				// continues.
				server.Destroy(GetMainAdminData(site.OUID),HomeDirectory());
			}catch(Exception e){
				ActionLog.Warn("mysql destroy failed : "+e.Message,new string[0]);
			}
		}


		public override void Start()
		{
			ActionLog.Info("Starting MySQL for Organization "+site.Name,new string[0]);
			server.Start(GetMainAdminData(site.OUID),HomeDirectory());

		}
		public override void Stop()
		{
			ActionLog.Info("Stopping MySQL for Organization "+site.Name,new string[0]);
			server.Stop(GetMainAdminData(site.OUID),HomeDirectory());

		}

		public override void ChangeMainAdminPassword(string username, string password){
			server.SetPassword(username,password);
		}


		[ExecutionTimeout(ExecutionTimeoutType.SPTooSlow)]
		public override void Export(string datafolderpath) {
			ActionLog.Info("MySQLVirtualServiceComponent :: Export called", new string[0]);
			try
			{
				string mysqlPath = server.GetInstallationPath();
				string[] excludeFiles = new string[0];

				// The source is the site's folder under the MySQL data directory, named by the
				// same dot-to-underscore rule as the database. It is copied into mysql_data under
				// the export folder.
				string databaseDataFolder = string.Format( @"{0}\data\{1}", mysqlPath, site.Name.Replace('.', '_') );
				string dataFolder = string.Format( @"{0}\{1}", datafolderpath, c_mysql_data );

				m_BackendLibRemoteObject.RecursiveDirectoryCopy(
					databaseDataFolder,
					dataFolder,
					excludeFiles
					);
			}
			catch( Exception e )
			{
				// Copy errors are only logged, so Export returns normally even when no database
				// files were copied.
				ActionLog.Warn( "Unable to export file system data. Error: ", new string[] { e.Message } );
			}
		}

		[ExecutionTimeout(ExecutionTimeoutType.SPTooSlow)]
		public override void Import(string datafolderpath) {
			ActionLog.Info("MySQLVirtualServiceComponent :: Import called", new string[0]);
			try
			{
				string mysqlPath = server.GetInstallationPath();
				string[] excludeFiles = new string[0];

				string dataFolder = string.Format( @"{0}\{1}", datafolderpath, c_mysql_data );
				// Copies in the opposite direction from Export, from mysql_data back into the data
				// directory, and errors are likewise only logged.
				string databaseDataFolder = string.Format( @"{0}\data\{1}", mysqlPath, site.Name.Replace('.', '_') );

				m_BackendLibRemoteObject.RecursiveDirectoryCopy(
					dataFolder,
					databaseDataFolder,
					excludeFiles
					);
			}
			catch( Exception e )
			{
				ActionLog.Warn( "Unable to export file system data. Error: ", new string[] { e.Message } );
			}
		}

		[SvcMethod(UpdateMode.NONE)]
		public EDictionary GetMySQLUser( )
		{
			return server.GetMySQLUser( GetMainAdminData( site.OUID ) );
		}

		[SvcMethod(UpdateMode.NONE)]
		public EDictionary GetMySQLUrl( )
		{
			Hashtable values = new Hashtable();
			// Built from the ServerFQDN registry value with no scheme, e.g. host h gives
			// h/phpmyadmin.
			string url = RegistryManager.GetValue(Registry.LocalMachine, Minonex.WVH.Constants.SDPKEY, "ServerFQDN") + "/phpmyadmin";

			values.Add("url", url);
			return (EDictionary) values;
		}
	}

	public class MySQLServiceComponentInstance : ServiceComponentInstance
	{
		public MySQLServiceComponentInstance(ServiceComponentInstanceData data):base(data)
		{
		}


		public override void Start()
		{
			ServiceManager.StartSCMService(Data.ServerName,"MySql",10);
		}

		public override void Stop()
		{
			ServiceManager.StopSCMService(Data.ServerName,"MySql",10);
		}

		public override void VerifyAccessible()
		{
			// Throws unless the status is exactly Running, so a service that is starting or paused
			// also counts as not accessible. The using block disposes the controller.
			using(ServiceController sc = new ServiceController("MySql",Data.ServerName))
			{
				if(sc.Status != ServiceControllerStatus.Running)
					throw new Exception("MySQL service is not running");
			}
		}
	}
}
