/*
 * Holds user settings: two social authentication flags stored in PlayerPrefsX under fixed keys,
 * plus getters that return constant values. LoadSettings reads the flags, defaulting to false when
 * a key is absent, and SaveSettings writes them back under the same keys.
 */
using Evrivik.RCTM.Utils;
using System;

namespace Evrivik.RCTM.Data
{
	[Serializable]
	public class UserSettingsData
	{
		private const string BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY = "FacebookAuthenticated";

		private const string BOOL_SOCIAL_GAMINGNETWORK_AUTHENTICATED_LAST_SESSION_KEY = "GamingNetworksAuthenticatedLastSession";

		private const int LEVEL_WIDTH_DEFAULT_VALUE = 64;

		private const int ZOOM_IN_SETTING_DEFAULT_VALUE = 16;

		private const int ZOOM_OUT_SETTING_DEFAULT_VALUE = 40;

		private const bool SHADOW_SETTING_DEFAULT_VALUE = true;

		private const bool SOCIAL_CONNECTION_DEFAULT_VALUE = false;

		public bool facebookAuthenticated;

		public bool gamingNetworkAuthenticatedLastSession;

		public void SaveSettings()
		{
			PlayerPrefsX.SetBool("FacebookAuthenticated", this.facebookAuthenticated);
			PlayerPrefsX.SetBool("GamingNetworksAuthenticatedLastSession", this.gamingNetworkAuthenticatedLastSession);
		}

		public void LoadSettings()
		{
			this.facebookAuthenticated = PlayerPrefsX.GetBool("FacebookAuthenticated", false);
			this.gamingNetworkAuthenticatedLastSession = PlayerPrefsX.GetBool("GamingNetworksAuthenticatedLastSession", false);
		}

		/// <summary>
		/// This getter and the ones below return fixed values, not stored preferences: the server
		/// database is on and local saves are off.
		/// </summary>
		public bool ShouldUseDbFromServer()
		{
			return true;
		}

		public bool ShouldUseLocalSaves()
		{
			return false;
		}

		public int GetZoomInSetting()
		{
			return ZOOM_IN_SETTING_DEFAULT_VALUE;
		}

		public int GetZoomOutSetting()
		{
			return ZOOM_OUT_SETTING_DEFAULT_VALUE;
		}

		/// <summary>
		/// The 64 returned here gives DemoPeepController a spawn half-range of 32 times its world
		/// scale.
		/// </summary>
		public int GetLevelWidth()
		{
			return LEVEL_WIDTH_DEFAULT_VALUE;
		}

		public bool AreShadowsOn()
		{
			return true;
		}
	}
}
