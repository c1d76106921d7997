using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tests share the console and the MySQL installation.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minonex.Tests
{
	// Runs a program's Main in this process, as its start command does, and returns what it printed.
	static class Programs
	{
		public static int ExitCode;

		static string Capture(Action run)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				run();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString().Replace(Environment.NewLine, "\n");
		}

		public static string Host(params string[] args)
		{
			return Capture(() => ExitCode = MinonexHost.Host.Main(args));
		}

		public static string SetGlobalConfig(params string[] args)
		{
			MethodInfo main = Assembly.Load("SetGlobalConfig").GetType("SetGlobalConfig.GlobalConfigSetter")
				.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			return Capture(() => main.Invoke(null, new object[] { args }));
		}
	}
}
