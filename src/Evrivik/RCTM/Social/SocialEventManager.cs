/*
 * Static hub for social and login notifications. Each public Action field is a listener slot, and
 * each Dispatch method invokes its slot synchronously on the caller's thread if anything is
 * attached. DispatchPlayerSaveGameLoaded also raises LoadingEvents.PreparingPark through
 * EventSystem.
 */
using System;
using Evrivik.RCTM.Events;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
    public class SocialEventManager
    {
        /// <summary>
        /// Public fields rather than events: assigning with = replaces every listener already
        /// attached, and any code can invoke them directly.
        /// </summary>
        public static Action<bool> OnPlayerSaveGameLoaded;
        public static Action<bool> OnFacebookAuthenticated;
        public static Action<bool> OnFacebookStatusChangeInitiated;
        public static Action<bool> OnPlayfabAuthenticated;
        public static Action<bool> OnGamingCenterAuthenticated;
        public static Action OnFriendsRetrieved;
        public static Action OnLeaderboardRetrieved;
        public static Action<FriendInfo> OnUserDataRetrieved;
        public static Action<Texture2D> OnPlayerProfilePictureLoaded;
        public static Action<string> OnLeaderboardCurrentPlayerDataRetrieved;

        public static void DispatchPlayerSaveGameLoaded(bool success)
        {
            // PreparingPark is dispatched first, whatever the success value and whether or not
            // listeners exist.
            EventSystem.Dispatch(LoadingEvents.PreparingPark);
            // The null check avoids a NullReferenceException when no listener is attached; every
            // Dispatch method below follows the same rule.
            if (OnPlayerSaveGameLoaded != null)
            {
                OnPlayerSaveGameLoaded(success);
            }
        }

        public static void DispatchFacebookAuthenticated(bool success)
        {
            if (OnFacebookAuthenticated != null)
            {
                OnFacebookAuthenticated(success);
            }
        }

        public static void DispatchPlayfabAuthenticated(bool success)
        {
            if (OnPlayfabAuthenticated != null)
            {
                OnPlayfabAuthenticated(success);
            }
        }

        public static void DispatchGamingCenterAuthenticated(bool success)
        {
            if (OnGamingCenterAuthenticated != null)
            {
                OnGamingCenterAuthenticated(success);
            }
        }

        public static void DispatchFriendsRetrieved()
        {
            if (OnFriendsRetrieved != null)
            {
                OnFriendsRetrieved();
            }
        }

        public static void DispatchOnLeaderboardRetrieved()
        {
            if (OnLeaderboardRetrieved != null)
            {
                OnLeaderboardRetrieved();
            }
        }

        public static void DispatchUserDataRetrieved(FriendInfo friendInfo)
        {
            if (OnUserDataRetrieved != null)
            {
                OnUserDataRetrieved(friendInfo);
            }
        }

        public static void DispatchOnLeaderboardCurrentPlayerDataRetrieved(string statisticName)
        {
            if (OnLeaderboardCurrentPlayerDataRetrieved != null)
            {
                OnLeaderboardCurrentPlayerDataRetrieved(statisticName);
            }
        }

        /// <summary>
        /// The account linking code raises this with false when a Facebook unlink fails.
        /// </summary>
        public static void DispatchFacebookStatusChangeInitiated(bool started)
        {
            if (OnFacebookStatusChangeInitiated != null)
            {
                OnFacebookStatusChangeInitiated(started);
            }
        }

        /// <summary>
        /// Raises OnPlayerProfilePictureLoaded; the method name and the field name differ.
        /// </summary>
        public static void DispatchPlayerProfileLoaded(Texture2D profilePicture)
        {
            if (OnPlayerProfilePictureLoaded != null)
            {
                OnPlayerProfilePictureLoaded(profilePicture);
            }
        }
    }
}
