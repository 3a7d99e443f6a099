/*
 * Links the signed-in PlayFab account to Game Center, Google Play and Facebook, one at a time, and
 * calls back once all three are settled. Three static completion flags are the only link between
 * the polling coroutine and PlayFab's asynchronous callbacks. Each link attempt sets its flag on
 * success, on an unhandled error, on an exception, or when its preconditions fail. When PlayFab
 * reports the credential as claimed by another account, the code logs into that account, unlinks
 * it there, calls SocialPlatformsManager.LoginToPlayfab and retries from its callback. When this
 * account already has a link of that kind, it unlinks first and then retries.
 */
using System;
using System.Collections;
using PlayFab;
using PlayFab.ClientModels;
using SA.Common.Pattern;
using UnityEngine;
using Copper.Utils;

namespace Evrivik.RCTM.Social
{
	public class SocialAccountLinkingManager
	{
		#region private variables
        /// <summary>
        /// Completion flags polled by RunLinkAllSocialAccounts and set from PlayFab callbacks; each
        /// run resets all three before waiting.
        /// </summary>
        private static bool facebookLinkCompleted = false;
        private static bool gamingNetworkLinkCompleted = false;
        private static bool googlePlayNetworkLinkCompleted = false;
        private static bool previousSavingState = false;
        #endregion

        #region public method
        /// <summary>
        /// Starts the sequence on CoroutineRunner and returns at once; onCompletedAction runs later
        /// from the coroutine.
        /// </summary>
        public static void LinkAllSocialAccounts(Action onCompletedAction)
        {
            CoroutineRunner.RunCoroutine(RunLinkAllSocialAccounts(onCompletedAction));
        }

        private static IEnumerator RunLinkAllSocialAccounts(Action onCompletedAction)
        {

            // Each flag starts true when its link will not be tried on this platform or
            // connection, so its wait loop exits on the first check. The Facebook check uses the
            // last known connection state; the Facebook coroutine refreshes that state itself.
            facebookLinkCompleted = !(ConnectionManager.hasInternetConnection && IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive);
            gamingNetworkLinkCompleted = !(Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && IsGamingNetworkConnected());
            googlePlayNetworkLinkCompleted = !(Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected());

            // One instance is reused by all three polling loops, one check every 0.1 s.
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.1f);

            // start with game center
            LinkGameCenterAccountToPlayfab();

            // Waits until a Game Center path sets the flag; if none ever does, the later steps and
            // onCompletedAction do not run.
            while (!gamingNetworkLinkCompleted)
            {
                yield return waitForSecondsInstance;
            }

            // then google play
            StartLinkingGooglePlayToPlayfab();

            // Google Play may finish later from the OAuth token event, so this loop covers that
            // delay as well.
            while (!googlePlayNetworkLinkCompleted)
            {
                yield return waitForSecondsInstance;
            }

            LinkFacebookAccountToPlayfab();

            // Facebook linking runs in its own coroutine with its own connection check, so this
            // wait is usually the longest.
            while (!facebookLinkCompleted)
            {
                yield return waitForSecondsInstance;
            }

            // let manager know to continue with the next process
            onCompletedAction();
        }

        /// <summary>
        /// Runs as a separate coroutine, so the caller, including the retry callbacks below,
        /// returns before the request is sent.
        /// </summary>
        public static void LinkFacebookAccountToPlayfab()
        {
            CoroutineRunner.RunCoroutine(RunLinkFacebookAccountToPlayfab());
        }

        private static IEnumerator RunLinkFacebookAccountToPlayfab()
        {
            // check internet connection
            ConnectionManager.StartCheckForInternetConnection();

            // Polls once a second until ConnectionManager finishes its check.
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);

            while (!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }

            // Checked again here because the connection and the Facebook session may have changed
            // since the run started.
            if (ConnectionManager.hasInternetConnection && IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive)
            {
                var request = new LinkFacebookAccountRequest { AccessToken = SPFacebook.Instance.AccessToken };

                try
                {
                    // On success this also starts friends retrieval through
                    // SocialPlatformsManager.
                    PlayFabClientAPI.LinkFacebookAccount(request, (result) =>
                    {
                        facebookLinkCompleted = true;
                        SocialPlatformsManager.Instance.StartPlayfabFriendsRetrieval();
                    }, (error) =>
                    {
                        // The Facebook token belongs to another PlayFab account: move it over,
                        // then relink through a fresh LinkFacebookAccountToPlayfab. If the move
                        // reports failure, the step is marked done.
                        if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                        {
                            UnlinkFacebookFromPreviousPlayfabAccount(SPFacebook.Instance.AccessToken, () =>
                            {
                                LinkFacebookAccountToPlayfab();
                            }, () =>
                            {
                                facebookLinkCompleted = true;
                            });
                        }
                        else if(error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                        {
                            // This account already has a Facebook link: unlink it, then retry.
                            // Only the unlink success path retries; an unlink error sets the flag
                            // instead.
                            UnLinkFacebookAccountToPlayfab(() =>
                            {
                                LinkFacebookAccountToPlayfab();
                            });
                        }
                        else
                        {
                            facebookLinkCompleted = true;
                        }
                    });
                }
                catch (Exception e)
                {
                    // An exception while sending the request ends the Facebook step rather than
                    // leaving the wait loop running.
                    facebookLinkCompleted = true;
                }
            }
            else
            {
                // Preconditions failed, so there is nothing to link and the step ends.
                facebookLinkCompleted = true;
            }
        }

        /// <summary>
        /// Runs synchronously up to the request and takes the Game Center player ID from
        /// UM_GameServiceManager.
        /// </summary>
        public static void LinkGameCenterAccountToPlayfab()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && IsGamingNetworkConnected())
            {
                LinkGameCenterAccountRequest request = new LinkGameCenterAccountRequest
                {
                    GameCenterId = UM_GameServiceManager.Instance.Player.PlayerId
                };

                try
                {
                    PlayFabClientAPI.LinkGameCenterAccount(request, (result) =>
                    {
                        gamingNetworkLinkCompleted = true;
                    }, (error) =>
                    {
                        // Same recovery as for Facebook: take the ID from the account that claimed
                        // it, relink on success, and end the step on failure.
                        if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                        {
                            string playerID = UM_GameServiceManager.Instance.Player.PlayerId;
                            UnlinkGamecenterFromPreviousPlayfabAccount(playerID, () =>
                            {
                                LinkGameCenterAccountToPlayfab();
                            }, () =>
                            {
                                gamingNetworkLinkCompleted = true;
                            });
                        }
                        else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                        {
                            UnLinkGameCenterAccountToPlayfab(() =>
                            {
                                LinkGameCenterAccountToPlayfab();
                            });
                        }
                        else
                        {
                            gamingNetworkLinkCompleted = true;
                        }
                    });
                }
                catch (Exception e)
                {
                    gamingNetworkLinkCompleted = true;
                }
            }
            else
            {
                // Not iOS, or not connected, so the Game Center step ends immediately.
                gamingNetworkLinkCompleted = true;
            }
        }

        /// <summary>
        /// Uses the cached OAuth token when present; otherwise it asks GooglePlayManager to load
        /// one and links from OnGoogleOAuthTokenLoaded.
        /// </summary>
        public static void StartLinkingGooglePlayToPlayfab()
        {
            if (Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected())
            {
                if (string.IsNullOrEmpty(GooglePlayManager.Instance.loadedAuthToken))
                {
                    // Subscribing before LoadToken means a token delivered during that call is
                    // still handled.
                    GooglePlayManager.ActionOAuthTokenLoaded += OnGoogleOAuthTokenLoaded;
                    GooglePlayManager.Instance.LoadToken();
                }
                else
                {
                    LinkGoogleAccountToPlayfab(GooglePlayManager.Instance.loadedAuthToken);
                }
            }
            else
            {
                googlePlayNetworkLinkCompleted = true;
            }
        }

        /// <summary>
        /// Preconditions are checked again because this also runs later from the token event and
        /// from retries.
        /// </summary>
        public static void LinkGoogleAccountToPlayfab(string accessToken)
        {
            if (Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected())
            {
                var request = new LinkGoogleAccountRequest { AccessToken = accessToken };
                try
                {
                    // The trailing null is the custom data argument of the PlayFab call.
                    PlayFabClientAPI.LinkGoogleAccount(request, result =>
                    {
                        googlePlayNetworkLinkCompleted = true;
                    }, error =>
                    {
                        if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                        {
                            UnlinkGoogleFromPreviousPlayfabAccount(accessToken, () =>
                            {
                                LinkGoogleAccountToPlayfab(accessToken);
                            }, () =>
                            {
                                googlePlayNetworkLinkCompleted = true;
                            });
                        }
                        else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
                        {
                            UnLinkGoogleAccountToPlayfab(() =>
                            {
                                LinkGoogleAccountToPlayfab(accessToken);
                            });
                        }
                        else
                        {
                            googlePlayNetworkLinkCompleted = true;
                        }
                    }, null);
                }
                catch (Exception e)
                {

                    googlePlayNetworkLinkCompleted = true;
                }
            }
            else
            {
                googlePlayNetworkLinkCompleted = true;
            }
        }

        /// <summary>
        /// Removes itself first, so each token load triggers one link attempt even if the event
        /// fires again.
        /// </summary>
        private static void OnGoogleOAuthTokenLoaded(string token)
        {
            GooglePlayManager.ActionOAuthTokenLoaded -= OnGoogleOAuthTokenLoaded;
            LinkGoogleAccountToPlayfab(token);
        }
        #endregion

        #region Unlink Methods
        /// <summary>
        /// Logs into the PlayFab account that owns the Facebook token, unlinks Facebook there, then
        /// calls LoginToPlayfab with the success callback. On a login error or exception it still
        /// attempts the unlink and passes the failure callback instead.
        /// </summary>
        public static void UnlinkFacebookFromPreviousPlayfabAccount(string accessToken, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
        {
            var request = new LoginWithFacebookRequest { AccessToken = accessToken };

            try
            {
                PlayFabClientAPI.LoginWithFacebook(request, (result) =>
                {
                    UnLinkFacebookAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
                    });
                }, (error) =>
                {
                    UnLinkFacebookAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                    });
                });
            }
            catch (Exception e)
            {
                UnLinkFacebookAccountToPlayfab(() =>
                {
                    SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                });
            }
        }

        /// <summary>
        /// Same three steps with the Game Center player ID: log in with it, unlink, then
        /// LoginToPlayfab with the success or failure callback.
        /// </summary>
        public static void UnlinkGamecenterFromPreviousPlayfabAccount(string playerID, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
        {
            var request = new LoginWithGameCenterRequest { PlayerId = playerID };

            try
            {
                PlayFabClientAPI.LoginWithGameCenter(request, (result) =>
                {
                    UnLinkGameCenterAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
                    });
                }, (error) =>
                {
                    UnLinkGameCenterAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                    });
                });
            }
            catch (Exception e)
            {
                UnLinkGameCenterAccountToPlayfab(() =>
                {
                    SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                });
            }
        }

        /// <summary>
        /// Same three steps with the Google access token.
        /// </summary>
        public static void UnlinkGoogleFromPreviousPlayfabAccount(string accessToken, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
        {
            var request = new LoginWithGoogleAccountRequest { AccessToken = accessToken };

            try
            {
                PlayFabClientAPI.LoginWithGoogleAccount(request, (result) =>
                {
                    UnLinkGoogleAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
                    });
                }, (error) =>
                {
                    UnLinkGoogleAccountToPlayfab(() =>
                    {
                        SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                    });

                });
            }
            catch (Exception e)
            {
                UnLinkGoogleAccountToPlayfab(() =>
                {
                    SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
                });
            }
        }

        /// <summary>
        /// Unlinks Facebook from the current PlayFab session. When the preconditions fail or the
        /// request throws, no callback runs and no flag is set.
        /// </summary>
        public static void UnLinkFacebookAccountToPlayfab(Action unlinkActionSuccess = null)
        {
            if (IsPlayfabConnected() && SPFacebook.Instance != null && SocialPlatformsManager.Instance.IsFacebookConnectionActive)
            {
                try
                {
                    var request = new UnlinkFacebookAccountRequest();
                    PlayFabClientAPI.UnlinkFacebookAccount(request, (result) =>
                    {
                        if (unlinkActionSuccess != null)
                        {
                            unlinkActionSuccess();
                        }
                    }, (error) =>
                    {
                        // An unlink error ends the Facebook step and reports the Facebook status
                        // change as not started.
                        facebookLinkCompleted = true;
                        SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
                    });
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Game Center unlink follows the same pattern; an unlink error ends the Game Center step.
        /// </summary>
        public static void UnLinkGameCenterAccountToPlayfab(Action unlinkActionSuccess = null)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && UM_GameServiceManager.Instance != null && IsGamingNetworkConnected())
            {
                try
                {
                    var request = new UnlinkGameCenterAccountRequest();
                    PlayFabClientAPI.UnlinkGameCenterAccount(request, (result) =>
                    {
                        if (unlinkActionSuccess != null)
                        {
                            unlinkActionSuccess();
                        }
                    }, (error) =>
                    {
                        gamingNetworkLinkCompleted = true;
                    });
                }
                catch (Exception e)
                {
                }
            }
        }

        public static void UnLinkGoogleAccountToPlayfab(Action unlinkActionSuccess = null)
        {
            // The Google unlink is gated on UM_GameServiceManager as well as on platform and
            // connection; an unlink error ends the Google step.
            if (Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && UM_GameServiceManager.Instance != null && IsGamingNetworkConnected())
            {
                try
                {
                    var request = new UnlinkGoogleAccountRequest();
                    PlayFabClientAPI.UnlinkGoogleAccount(request, (result) =>
                    {
                        if (unlinkActionSuccess != null)
                        {
                            unlinkActionSuccess();
                        }
                    }, (error) =>
                    {
                        googlePlayNetworkLinkCompleted = true;
                    });
                }
                catch (Exception e)
                {
                }
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// Both helpers forward to SocialPlatformsManager, so link and unlink conditions read the
        /// same connection state.
        /// </summary>
        private static bool IsPlayfabConnected()
        {
            return SocialPlatformsManager.Instance.IsPlayfabConnected();
        }

        private static bool IsGamingNetworkConnected()
        {
            return SocialPlatformsManager.Instance.IsGamingNetworkConnected();
        }
        #endregion
    }
}
