// Stands in for the w3svc plug-in's UpdateW3svcConfig function: it keeps one site's list of
// default documents and prints it after each change.
using System;
using System.Collections.Generic;

namespace Minonex.Services.W3svc
{
	public class W3svcConfig
	{
		private List<string> defaultDocuments = new List<string> { "index.htm" };

		// "Add" appends value when it is absent, "Del" removes it.
		public int UpdateW3svcConfig(string value, string operation)
		{
			if(operation == "Add" && !defaultDocuments.Contains(value))
			{
				defaultDocuments.Add(value);
			}
			else if(operation == "Del")
			{
				defaultDocuments.Remove(value);
			}
			Console.WriteLine("default documents: " + String.Join(",", defaultDocuments));
			return 0;
		}
	}
}
