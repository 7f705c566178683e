/*
 * Holds one stored key/value setting with its row id.
 */
namespace ZalraVan.Core.MT
{
	public class SettingsEntry
	{
		public SettingsEntry ()
		{
		}

		public int SettingsId {
			get;
			set;
		}

		public string Key {
			get;
			set;
		}

		public string Value {
			get;
			set;
		}

	}
}
