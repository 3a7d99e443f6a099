/*
 * Popup asking the player to connect Facebook; both the accept and close paths end in CloseView.
 * Accepting toggles the connection only when it is not already connected and logs an "Accept"
 * answer, while closing logs "No" only if the player is still unconnected.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.Social;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
	public class ConnectToFacebookPopupView : BaseView
	{
		public ConnectToFacebookPopupView() {

		}

        public override void TransitionIn(ViewTransitionComplete onInComplete) {

            // The back button is routed to UI_CloseView, so it counts as declining.
            OnBackButtonPressed = new InputSystem.BackButtonPressedHandler(UI_CloseView);

            base.TransitionIn(onInComplete);
        }

		public void UI_ConnectToFacebook() {
			SocialPlatformsManager socialPlataformManager = SocialPlatformsManager.Instance;
			
			// Guarding the toggle keeps an already connected account from being switched off by
			// pressing accept.
			if (!socialPlataformManager.IsFacebookConnected()) {
				socialPlataformManager.ToggleFacebookConnectionStatus();

                AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptFacebookEventName,
                    new Dictionary<string, object> {
                        { "fBConnectAnswer", "Accept" }
                    });
			}

            CloseView();
		}
		
		public void UI_CloseView() {
            if (!SocialPlatformsManager.Instance.IsFacebookConnected()) {
                AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptFacebookEventName,
                    new Dictionary<string, object> {
                        { "fBConnectAnswer", "No" }
                    });
            }

            CloseView();
        }

        private void CloseView() {
            // Memory is cleaned before the view is removed by its fixed ViewID.
            MemoryCleaner.CleanMemory();

            ViewManager.Instance.RemoveView((int)ViewID.ConnectToFacebookPopupView);
        }
	}
}
