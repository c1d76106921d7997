/*
 * Runs SetGlobalConfig's Main with login, category, name, property, value and type, then reads the
 * stored config back through ProvEngineConn to check the values and their types.
 */
using System;
using System.IO;
using Minonex.Lib.WVH;
using Minonex.PEConnection;
using Xunit;

namespace Minonex.Tests
{
	public class SetGlobalConfigTests
	{
		public SetGlobalConfigTests()
		{
			// Points the config store at a new random folder for each test, so nothing is left
			// over from an earlier test.
			Environment.SetEnvironmentVariable("MINONEX_GLOBALCONFIG", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		}

		[Fact]
		public void SetsEachPropertyWithItsTypeAndKeepsTheOthers()
		{
			// The second call adds ssl to the same config and keeps maxsites.
			Programs.SetGlobalConfig("admin", "secret", "web", "limits", "maxsites", "25", "int");
			Programs.SetGlobalConfig("admin", "secret", "web", "limits", "ssl", "true", "bool");

			EDictionary config = new ProvEngineConn().GetGlobalConfig("limits", "web");
			// The values come back as an int and a bool, not as strings.
			Assert.Equal(25, config["maxsites"]);
			Assert.Equal(true, config["ssl"]);
		}

		[Fact]
		public void RefusesOtherArgumentCountsAndTypesBeforeStoring()
		{
			// A missing type prints only the usage text, and float is rejected, so neither call
			// stores anything and the read that follows throws.
			Assert.StartsWith("SetGlobalConfig ispusername", Programs.SetGlobalConfig("admin", "secret", "web", "limits", "maxsites", "25"));
			Assert.StartsWith("Unsupported value type\nSetGlobalConfig ispusername", Programs.SetGlobalConfig("admin", "secret", "web", "limits", "ratio", "1.5", "float"));
			Assert.ThrowsAny<Exception>(() => new ProvEngineConn().GetGlobalConfig("limits", "web"));
		}
	}
}
