/*
 * Serializable record for one named code table, identified by an id and a Guid, that holds its
 * entries as Code objects.
 */
using System;
using System.Collections.Generic;

namespace au.com.pelreza.mobile.codetablemanagement
{
	[Serializable]
	public class CodeTables 
	{
		private int codeTablesId; // int
		private String guid; // java.lang.String
		private String name; // java.lang.String
		private List<Code> codes; // java.util.List

		public int CodeTablesId
		{
			get { return codeTablesId; }
			set { codeTablesId = value; }
		}

		public String Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Null until set, since nothing here creates the list.
		/// </summary>
		public List<Code> Codes
		{
			get { return codes; }
			set { codes = value; }
		}
	}
}
