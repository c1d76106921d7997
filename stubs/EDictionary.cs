// Stands in for the platform's EDictionary: a serializable table of named values.
using System;
using System.Collections;

namespace Minonex.Lib.WVH
{
	[Serializable]
	public class EDictionary : IEnumerable
	{
		private Hashtable table;

		public EDictionary() : this(new Hashtable()) {}

		private EDictionary(Hashtable table)
		{
			this.table = table;
		}

		public object this[string key]
		{
			get { return table[key]; }
			set { table[key] = value; }
		}

		public static explicit operator EDictionary(Hashtable table)
		{
			return new EDictionary(table);
		}

		public IEnumerator GetEnumerator()
		{
			return table.GetEnumerator();
		}
	}
}
