// Stands in for the platform's helper library on a Windows web server: running programs, linking
// folders (linkd), the registry and the service control manager, here under Mono on Linux.
// Paths written with backslashes are taken with slashes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Minonex.Lib.Backend;

namespace Minonex.Lib
{
	public class Util
	{
		// Runs file with a Windows command line and waits; throws with the program's standard
		// error when it exits with another code than exitCode.
		public static void Run(string file, string arguments, int exitCode)
		{
			file = file.Replace('\\', '/');
			ProcessStartInfo info = new ProcessStartInfo(file);
			// Mono splits Arguments like a shell: each argument goes single-quoted.
			foreach(string argument in SplitCommandLine(arguments))
			{
				info.Arguments += " '" + argument.Replace("'", "'\\''") + "'";
			}
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			using(Process process = Process.Start(info))
			{
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if(process.ExitCode != exitCode)
				{
					throw new Exception(file + " exited with " + process.ExitCode + ": " + error.Trim());
				}
			}
		}

		// Splits a command line as Windows does: backslashes are literal unless they stand before
		// a quote, where 2n of them give n and the quote opens or closes quoting, and 2n+1 give n
		// and a literal quote; spaces outside quotes separate.
		private static List<string> SplitCommandLine(string line)
		{
			List<string> arguments = new List<string>();
			StringBuilder argument = new StringBuilder();
			bool quoted = false, started = false;
			for(int i = 0; i < line.Length; i++)
			{
				int backslashes = 0;
				while(i < line.Length && line[i] == '\\')
				{
					backslashes++;
					i++;
				}
				if(i < line.Length && line[i] == '"')
				{
					argument.Append('\\', backslashes / 2);
					if(backslashes % 2 == 1)
					{
						argument.Append('"');
					}
					else
					{
						quoted = !quoted;
					}
					started = true;
					continue;
				}
				argument.Append('\\', backslashes);
				started |= backslashes > 0;
				if(i == line.Length)
				{
					break;
				}
				if(!quoted && (line[i] == ' ' || line[i] == '\t'))
				{
					if(started)
					{
						arguments.Add(argument.ToString());
						argument.Length = 0;
						started = false;
					}
					continue;
				}
				argument.Append(line[i]);
				started = true;
			}
			if(started)
			{
				arguments.Add(argument.ToString());
			}
			return arguments;
		}
	}

	public class FileSystemManager
	{
		[DllImport("libc", SetLastError = true)]
		private static extern int symlink(string target, string link);

		[DllImport("libc", SetLastError = true)]
		private static extern int unlink(string path);

		// Like linkd: makes source a link to the folder destination, or with delete removes the
		// link at source, never its target.
		public static void Linkd(string source, string destination, bool delete)
		{
			source = source.Replace('\\', '/');
			int result;
			if(delete)
			{
				result = unlink(source);
			}
			else
			{
				Directory.CreateDirectory(Path.GetDirectoryName(source));
				result = symlink(destination.Replace('\\', '/'), source);
			}
			if(result != 0)
			{
				throw new IOException("linkd " + source + " failed: errno " + Marshal.GetLastWin32Error());
			}
		}

		public static void DeleteDir(string path)
		{
			Directory.Delete(path.Replace('\\', '/'), true);
		}
	}

	public class RegistryManager
	{
		// Null where the key or the value is missing.
		public static string GetValue(RegistryKey root, string subKey, string name)
		{
			using(RegistryKey key = root.OpenSubKey(subKey))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? null : value.ToString();
			}
		}
	}

	public class ServiceManager
	{
		// No service control manager is here: these only log what they would do.
		public static void StartSCMService(string machine, string service, int timeoutSeconds)
		{
			ActionLog.Info("Would start service {0} on {1} within {2} s", new string[] { service, machine, timeoutSeconds.ToString() });
		}

		public static void StopSCMService(string machine, string service, int timeoutSeconds)
		{
			ActionLog.Info("Would stop service {0} on {1} within {2} s", new string[] { service, machine, timeoutSeconds.ToString() });
		}
	}
}
