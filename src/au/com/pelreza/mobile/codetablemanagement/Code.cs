/*
 * Serializable record for one entry of a code table, with plain get/set properties over private
 * fields and no checks.
 */
using System;

namespace au.com.pelreza.mobile.codetablemanagement
{
	[Serializable]
	public class Code 
	{
		private int codeId; // int
		private String name; // java.lang.String
		private String value; // java.lang.String
		private String displayLabel; // java.lang.String
		private String guid; // java.lang.String
		private String tag; // java.lang.String

		public int CodeId
		{
			get { return codeId; }
			set { codeId = value; }
		}

		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		public String Value
		{
			get { return value; }
			// The setter's implicit value parameter hides the field of the same name, so this. is
			// required; without it the setter would assign the parameter to itself.
			set { this.value = value; }
		}

		public String DisplayLabel
		{
			get { return displayLabel; }
			set { displayLabel = value; }
		}

		public String Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public String Tag
		{
			get { return tag; }
			set { tag = value; }
		}
	}
}
