// Stands in for the platform's file back end on the web server.
using System;
using System.IO;

namespace MinonexBackendLib
{
	public interface ServiceBackendInterface {}

	public class MinonexServiceBackend : MarshalByRefObject, ServiceBackendInterface
	{
		// Copies every file and folder under source into target, leaving out the files named in
		// excludeFiles.
		public void RecursiveDirectoryCopy(string source, string target, string[] excludeFiles)
		{
			source = source.Replace('\\', '/');
			target = target.Replace('\\', '/');
			if(!Directory.Exists(source))
			{
				throw new DirectoryNotFoundException("No folder " + source);
			}
			Directory.CreateDirectory(target);
			foreach(string file in Directory.GetFiles(source))
			{
				if(Array.IndexOf(excludeFiles, Path.GetFileName(file)) < 0)
				{
					File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
				}
			}
			foreach(string folder in Directory.GetDirectories(source))
			{
				RecursiveDirectoryCopy(folder, Path.Combine(target, Path.GetFileName(folder)), excludeFiles);
			}
		}
	}
}
