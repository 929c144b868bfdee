/*
 * Satisfies IUserSettings without storing anything: setters discard their values, and getters
 * return fixed results regardless of the key, the supplied default or the encryption flag.
 */
using System;

namespace TempReport.API
{
	public class DummyUserSettingsCl:IUserSettings
	{
		#region UserSettings Members

		public bool getBoolean(string key, bool defaultValue, bool isEncrypted)
		{
			return false;
		}

		public DateTime getDateTime(string key, DateTime defaultValue, bool isEncrypted)
		{
			// Yields DateTime.MinValue rather than defaultValue; getString likewise returns null
			// whatever default is passed.
			return DateTime.MinValue;
		}

		public int getInt(string key, int defaultValue, bool isEncrypted)
		{
			return 0;
		}

		public string getString(string key, string defaultValue, bool isEncrypted)
		{
			return null;
		}

		public void set(string key, bool value, bool isEncrypted)
		{
		}

		public void set(string key, DateTime? value, bool isEncrypted)
		{
		}

		public void set(string key, int value, bool isEncrypted)
		{
		}

		public void set(string key, string value, bool isEncrypted)
		{
		}

		#endregion
	}
}
