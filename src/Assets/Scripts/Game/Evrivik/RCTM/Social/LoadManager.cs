using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Sound;

namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// Load manager.
	/// </summary>
	public class LoadManager : MonoBehaviour
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Evrivik.RCTM.Social.LoadManager"/> class.
		/// </summary>
		public LoadManager ()
		{
		}
		#endregion
		/// <summary>
		/// The game's start, what the first scene ("menu") holds: the settings are loaded, the save folders and the sound readied, the
		/// splash is shown and told the initial loading is done. The splash then opens the park through a LoadManager.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		static void StartGame()
		{
			Data.Settings.Instance.LoadSettings();
			GameDataManager.StartGameDataManager();
			SaveManager.SaveManager.StartSaveManager();
			SoundManager.Instance.Initialize();

			ViewManager.Instance.AddView(ViewID.SplashView);
			// The splash view is added first, so it is already present when the initial-loading
			// event goes out.
			EventSystem.Dispatch(GameStateEvent.INITIAL_LOADING_COMPLETED);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void	Start()
		{			
			// The loading overlay goes up before the park opens, so it covers the park's load.
			ViewManager.Instance.AddView(ViewID.InterstitialLoadingView, null);

			ParkManager.OpenPark();
		}
	}
}
