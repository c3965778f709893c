namespace Core
{
	/// <summary>
	/// Typed settings over Prefs. Longs are kept as text, since the prefs hold no 64-bit ints; a long not saved yet is stored with its default.
	/// </summary>
	public static class Settings
	{
		public static long Load(string key, long defaultValue)
		{
			long value;
			if (long.TryParse(Prefs.GetString(key), out value)) return value;
			// A key not saved yet keeps its default, so the first launch records the first play time.
			if (!Prefs.HasKey(key)) Prefs.SetString(key, defaultValue.ToString());
			return defaultValue;
		}

		public static bool Load(string key, bool defaultValue)
		{
			return Prefs.GetBool(key, defaultValue);
		}

		public static int Load(string key, int defaultValue)
		{
			return Prefs.GetInt(key, defaultValue);
		}

		public static string Load(string key, string defaultValue)
		{
			return Prefs.GetString(key, defaultValue);
		}

		public static void Save(string key, bool value)
		{
			Prefs.SetBool(key, value);
		}

		public static void Save(string key, int value)
		{
			Prefs.SetInt(key, value);
		}

		public static void Save(string key, string value)
		{
			Prefs.SetString(key, value);
		}
	}
}
