// Stands in for the platform's action log: each entry is one line on standard output.
using System;

namespace Minonex.Lib.Backend
{
	public class ActionLog
	{
		public static void Info(string message)
		{
			Console.WriteLine("INFO " + message);
		}

		public static void Info(string message, string[] args)
		{
			Info(String.Format(message, args));
		}

		public static void Warn(string message)
		{
			Console.WriteLine("WARN " + message);
		}

		public static void Warn(string message, string[] args)
		{
			Warn(String.Format(message, args));
		}
	}
}
