/*
 * A lazily created singleton that owns the user settings object.
 */
namespace Evrivik.RCTM.Data
{
	public class Settings
	{
		private UserSettingsData userSettingsData;

		private static Settings instance;

		public static Settings Instance
		{
			get
			{
				if (Settings.instance == null)
				{
					Settings.instance = new Settings();
				}
				return Settings.instance;
			}
		}

		/// <summary>
		/// Null until LoadSettings runs, so callers such as DemoPeepController need it loaded
		/// first.
		/// </summary>
		public UserSettingsData UserSettingsData
		{
			get
			{
				return this.userSettingsData;
			}
		}

		public void LoadSettings()
		{
			this.LoadUserSettings();
		}

		public void SaveSettings(object settingsObject)
		{
			this.UserSettingsData.SaveSettings();
		}

		private void LoadUserSettings()
		{
			// Each load replaces the previous object with a fresh one read from stored
			// preferences.
			this.userSettingsData = new UserSettingsData();
			this.userSettingsData.LoadSettings();
		}
	}
}
