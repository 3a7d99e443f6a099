/*
 * Records the version and platform a save game was written with and compares them to fixed
 * per-platform threshold versions. GetGameVersionValueToSave writes "version-platform".
 * SetCurrentSaveGameValues parses such a string, or takes the running app's values, into two
 * static fields. IsSavedGameFromOlderVersion compares the stored version against the threshold for
 * the stored platform. The fields are process-wide, so SetCurrentSaveGameValues has to run before
 * the comparison.
 */
using System;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	public class GameVersionUtils
	{
		/// <summary>
		/// Threshold versions per platform: saves at or below these versions count as older.
		/// </summary>
		static readonly string SL_UPDATE9_1_VERSION_ANDROID = "1.4.27";
		static readonly string SL_UPDATE9_1_VERSION_IOS = "1.4.6";
		static readonly char SAVE_GAME_VERSION_SEPARATOR = '-';
		
		static readonly string AndroidPlatformName = "android";
		static readonly string IOSPlatformName = "ios";

		static string currentSaveGameVersion = string.Empty;
		static RuntimePlatform currentSaveGamePlatform = RuntimePlatform.IPhonePlayer;
		public static string GetPreviousVersion( RuntimePlatform platform )
		{
			// Every platform other than iPhone, including the editor and desktop, uses the Android
			// threshold.
			if (platform == RuntimePlatform.IPhonePlayer)
			{
				return SL_UPDATE9_1_VERSION_IOS;
			}

			return SL_UPDATE9_1_VERSION_ANDROID;
		}
		
		public static string GetGameVersionValueToSave()
		{
			// Concatenating a string, a char and an enum uses each one's text, so version "1.5.0"
			// on Android gives "1.5.0-Android".
			return Application.version + SAVE_GAME_VERSION_SEPARATOR + Application.platform;
		}

		// can't just store the saveGameVersion string - that would require to convert Settings.latestVersionName into an option which is too coupled
		public static void SetCurrentSaveGameValues( string saveGameVersion = null )
		{
			// null stands for a game from this build, while an empty string leaves both fields
			// unchanged.
			if (saveGameVersion == null)
			{
				currentSaveGameVersion = Application.version;
				currentSaveGamePlatform = Application.platform;
			}
			else if (saveGameVersion.Length > 0)
			{
				var saveGameValues = saveGameVersion.Split( SAVE_GAME_VERSION_SEPARATOR );
				if (saveGameValues == null || saveGameValues.Length == 0)
				{
					SetCurrentSaveGameValues( null );
					return;
				}

				// For example, "1.4.27-Android" yields version "1.4.27" and platform Android, and
				// a string with no separator keeps the running platform.
				currentSaveGameVersion = saveGameValues[ 0 ];
				if (saveGameValues.Length == 1)
				{
					currentSaveGamePlatform = Application.platform;
				}
				else
				{
					try
					{
						// Enum.Parse here is case-sensitive and throws on unknown names; the catch
						// block then falls back to the running platform.
						currentSaveGamePlatform = (RuntimePlatform)Enum.Parse( typeof(RuntimePlatform), saveGameValues[ 1 ] );
					}
					catch (Exception)
					{
						currentSaveGamePlatform = Application.platform;
					}
				}
			}
		}

		public static bool IsSavedGameFromOlderVersion()
		{
			// An empty version, whether never set or set from empty text, counts as older.
			if (currentSaveGameVersion.Length == 0)
			{
				return true;
			}

			// System.Version needs two to four numeric parts and throws for other text. A save
			// "1.4.27" from Android compares equal to the threshold, so it counts as older.
			Version savedVersion = new Version( currentSaveGameVersion );
			Version previousVersion = new Version( GetPreviousVersion( currentSaveGamePlatform ) );

			return savedVersion.CompareTo( previousVersion ) <= 0;
		}

		public static bool IsCurrentVersionValid( string minVersion )
		{
			Version appVersion = new Version(Application.version);
			Version previousVersion = new Version(minVersion);

			// True when the app version is at least minVersion; for example, "1.5" against
			// "1.4.27" gives true because a minor version of 5 beats 4.
			return appVersion.CompareTo(previousVersion) >= 0;

		}
		
		//we need to do convert RuntimePlayer android and ios to match analytic key value requirement
		public static string GetPlatformTokenForAnalytics(RuntimePlatform platform)
		{
			// Android and iPhone map to fixed lowercase tokens, and any other platform uses its
			// enum name unchanged.
			switch(platform)
			{
				case RuntimePlatform.Android:
				{
					return AndroidPlatformName;
				}

				case RuntimePlatform.IPhonePlayer:
				{
					return IOSPlatformName;
				}

				default:
				{
					return platform.ToString();
				}
			}
		}
	}
}
