/*
 * Drives the host with the mysql service against a live MySQL server, then checks the result on
 * disk and through MySQLBackendLib: the database folder, the link into the home folder, the
 * admin's grant and the printed output. Expected database names follow the site name with dots as
 * underscores, for example prov.example.org becomes prov_example_org.
 */
using System;
using System.IO;
using Minonex.Services.MySQL.backend;
using Xunit;

namespace Minonex.Tests
{
	// Against the MySQL installation that tests/run starts with stubs/mysql-install.sh.
	public class MySQLTests
	{
		/// <summary>
		/// The password holds an apostrophe, a backslash and a double quote, so it must survive
		/// every command line it passes through; User is the MySQL user name the component is
		/// expected to give this admin.
		/// </summary>
		const string Admin = "jane.doe@shop.example.org", Password = "it's\\\"x", User = "jane_doe_shop_ex";
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh home folder.
		/// </summary>
		string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		/// <summary>
		/// Arranges the arguments in the order Host.Main reads them, with the actions from index 5
		/// on.
		/// </summary>
		string MySQL(string site, params string[] actions)
		{
			string[] args = new string[5 + actions.Length];
			new string[] { "mysql", site, home, Admin, Password }.CopyTo(args, 0);
			actions.CopyTo(args, 5);
			return Programs.Host(args);
		}

		/// <summary>
		/// The database's own folder in the server's data directory, as opposed to the link under
		/// home.
		/// </summary>
		static string Data(string db)
		{
			return Path.Combine(MySQLBackendLib.GetInstallationPath(), "data", db);
		}

		[Fact]
		public void ProvisionMakesDatabaseLinksItIntoHomeAndGrantsAdmin()
		{
			MySQL("prov.example.org", "provision");

			Assert.Equal(0, Programs.ExitCode);
			// db.opt is reached through the link that provision makes under home/mysql.
			Assert.True(File.Exists(Path.Combine(home, "mysql", "prov_example_org", "db.opt")));
			Assert.True(MySQLBackendLib.VerifyPassword(User, Password));
			Assert.False(MySQLBackendLib.VerifyPassword(User, Password + "x"));
		}

		[Fact]
		public void StopRemovesTheLinkAndStartMakesItAgain()
		{
			string link = Path.Combine(home, "mysql", "stop_example_org");
			// Stop removes only the link; the database files stay behind.
			MySQL("stop.example.org", "provision", "stop");
			Assert.False(Directory.Exists(link));
			Assert.True(Directory.Exists(Data("stop_example_org")));

			// A separate run starts the site again, so the link is remade from the database alone.
			MySQL("stop.example.org", "start");
			Assert.Equal(0, Programs.ExitCode);
			Assert.True(File.Exists(Path.Combine(link, "db.opt")));
		}

		[Fact]
		public void DestroyDropsDatabaseAndAdmin()
		{
			MySQL("gone.example.org", "provision", "destroy");

			Assert.Equal(0, Programs.ExitCode);
			Assert.False(Directory.Exists(Data("gone_example_org")));
			Assert.False(MySQLBackendLib.VerifyPassword(User, Password));
		}

		[Fact]
		public void PasswordUpdateOfMysqlUserIsRefusedByMariaDB()
		{
			// The component's password change edits mysql.user, which MariaDB refuses, so the
			// action prints an error and the exit code is 1.
			Assert.Contains("View 'mysql.user' references invalid table(s)", MySQL("pw.example.org", "provision", "password=new"));
			Assert.Equal(1, Programs.ExitCode);
		}

		[Fact]
		public void ExportAndImportCopyTheDatabaseFiles()
		{
			string folder = Path.Combine(home, "export");
			MySQL("from.example.org", "provision");
			// Creates a table directly so that export has a file of its own to copy.
			MySQLBackendLib.UpdateDB("from_example_org", "create table t (a int)");
			Assert.True(File.Exists(Path.Combine(Data("from_example_org"), "t.frm")));

			// Export puts the database files under a mysql_data subfolder.
			MySQL("from.example.org", "export=" + folder);
			Assert.True(File.Exists(Path.Combine(folder, "mysql_data", "t.frm")));

			// Import copies the files into another site's database.
			MySQL("to.example.org", "import=" + folder);
			Assert.True(File.Exists(Path.Combine(Data("to_example_org"), "t.frm")));
		}

		[Fact]
		public void SvcMethodsGiveUserAndUrl()
		{
			// Each SvcMethod prints its dictionary as key=value lines.
			Assert.EndsWith("> GetMySQLUser\nuser=" + User + "\n> GetMySQLUrl\nurl=" + MySQLBackendLib.GetServerFQDN() + "/phpmyadmin\n",
				MySQL("url.example.org", "GetMySQLUser", "GetMySQLUrl"));
		}

		[Fact]
		public void InstanceGoesToServiceManagerAndVerifyFailsWithoutServiceControl()
		{
			string output = MySQL("svc.example.org", "instance-start", "instance-stop", "verify");

			// Instance start and stop only log through ServiceManager, while verify fails.
			Assert.StartsWith("> instance-start\nINFO Would start service MySql on localhost within 10 s\n"
				+ "> instance-stop\nINFO Would stop service MySql on localhost within 10 s\n> verify\nERROR ", output);
			Assert.Equal(1, Programs.ExitCode);
		}

		[Fact]
		public void StrictCreateDBDropsTheDatabaseWhenTheGrantFails()
		{
			// The grant is expected to fail, and StrictCreateDB must drop the database it has just
			// created.
			Assert.ThrowsAny<Exception>(() => MySQLBackendLib.StrictCreateDB("rollback_db", "no_password", null, Path.Combine(home, "rollback_db")));
			Assert.False(Directory.Exists(Data("rollback_db")));
		}
	}
}
