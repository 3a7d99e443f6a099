/*
 * Copies the current sound, language, shadow and seasonal settings onto the toggles each time the
 * view transitions in, and sends toggle changes back to the managers. The isRefreshing flag stops
 * those copies from being applied again as if the player had made them. The back button and the
 * close button both clear the HUD screen.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The settings menu that the HUD's settings button opens (ViewID.SETTINGS_MENU): music and sound on or off, the
    /// language among those the game ships, shadows on or off, the season's decorations off for this session, and close.
    /// Its toggles show the current values when it opens.
    /// </summary>
    public class SettingsView : BaseView
    {
        [SerializeField]
        private Toggle musicToggle;
        [SerializeField]
        private Toggle soundToggle;
        [SerializeField]
        private Toggle englishToggle;
        [SerializeField]
        private Toggle frenchToggle;
        [SerializeField]
        private Toggle shadowsToggle;
        [SerializeField]
        private Toggle seasonalToggle;

        /// <summary>
        /// True while RefreshToggles sets the toggles; every handler checks it and skips acting.
        /// </summary>
        private bool isRefreshing;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // The device back button closes the view the same way the close button does.
            OnBackButtonPressed = UI_CloseView;
            RefreshToggles();
            base.TransitionIn(onInComplete);
        }

        private void RefreshToggles()
        {
            isRefreshing = true;
            musicToggle.isOn = !SoundManager.Instance.IsMusicMuted;
            soundToggle.isOn = !SoundManager.Instance.IsSfxMuted;
            Localization.Language language = Localization.Instance.CurrentLanguage;
            // Any language other than French shows the English toggle as on.
            englishToggle.isOn = language != Localization.Language.French;
            frenchToggle.isOn = language == Localization.Language.French;
            shadowsToggle.isOn = GraphicsSettings.currentQualitySetting == QualitySetting.Normal;
            // On only when a season is set and its effects are not disabled; an off toggle is also
            // made non-interactable, so the player can only turn it off.
            seasonalToggle.isOn = SeasonalManager.Instance.Seasonal != string.Empty && !SeasonalManager.Instance.IsSeasonalFXDisabled;
            seasonalToggle.interactable = seasonalToggle.isOn;
            isRefreshing = false;
        }

        public void UI_MusicToggle(bool isOn)
        {
            if (!isRefreshing)
            {
                SoundManager.Instance.IsMusicMuted = !isOn;
            }
        }

        public void UI_SoundToggle(bool isOn)
        {
            if (!isRefreshing)
            {
                SoundManager.Instance.IsSfxMuted = !isOn;
            }
        }

        public void UI_LanguageToggle(bool isOn)
        {
            // Both language toggles call this handler. Only the toggle being turned on acts, and
            // frenchToggle decides the language.
            if (isOn && !isRefreshing)
            {
                Localization.Language language = frenchToggle.isOn ? Localization.Language.French : Localization.Language.English;
                // ChangeLanguage runs as a coroutine.
                CoroutineRunner.RunCoroutine(Localization.Instance.ChangeLanguage(language));
            }
        }

        public void UI_ShadowsToggle(bool isOn)
        {
            if (!isRefreshing)
            {
                ParkSettingsManager.Instance.SetShadowSettingOn(isOn);
            }
        }

        public void UI_SeasonalToggle(bool isOn)
        {
            if (!isOn && !isRefreshing)
            {
                SeasonalManager.Instance.DisableSeasonalForThisSession();
                // Once off, the toggle is locked, so the season cannot be turned back on from this
                // view during the session.
                seasonalToggle.interactable = false;
            }
        }

        public void UI_CloseView()
        {
            MainHUDView.ClearScreen();
        }
    }
}
