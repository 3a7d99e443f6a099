/*
 * Holds one friend's display data (name, level, park value, picture) and fills it in
 * asynchronously from the backend. GetPlayfabUserData fetches a single compressed basic-info
 * record and decodes it into level and park value. LoadProfileImage downloads the picture. Each
 * path raises SocialEventManager.DispatchUserDataRetrieved with this object when it completes, so
 * listeners can get that event more than once per friend. Until a fetch succeeds, the
 * constructor's placeholders stay in place: "Unknown", level 1, park value 0.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using System;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Social
{
    public class FriendInfo
    {
        /// <summary>
        /// Key list sent with the request. The constructor puts exactly one key in it, and the
        /// result lookup reads back that same first key.
        /// </summary>
        private List<string> basicInfoKey = new List<string>();
        public Texture2D profilePicture;

        public string Name { get; set; }
        public int Level { get; set; }
        public float ParkValue { get; set; }

        public SocialNetworkType SocialNetworkOrigin { get; set; }
        public PlayFab.ClientModels.FriendInfo PlayfabInfo { get; set; }

		public string friendID = string.Empty;

        public FriendInfo()
        {
            Name = "Unknown";
            Level = 1;
            ParkValue = 0;
            basicInfoKey.Add(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab);
            SocialNetworkOrigin = SocialNetworkType.GamingNetwork;
        }

        public Texture2D GetProfilePicture()
        {
            return profilePicture;
        }

        /// <summary>
        /// A null friendID falls back to PlayfabInfo.FriendPlayFabId, so PlayfabInfo must be set in
        /// that case. Each failure (request error, undecodable data, or an exception while sending)
        /// calls this again with one fewer try. With the default of 3 that is at most four
        /// attempts; the last is made with 0 and is not retried. An empty result is not retried.
        /// </summary>
        public void GetPlayfabUserData(string friendID = null, int numberOfTries = 3)
        {
            var playfabID = (friendID != null ? friendID : PlayfabInfo.FriendPlayFabId);

			GetUserDataRequest request = new GetUserDataRequest ();
			request.PlayFabId = playfabID;
			request.Keys = basicInfoKey;

			try
			{
				PlayFabClientAPI.GetUserData (request, (result) => 
					{
						if (result.Data == null || result.Data.Count == 0)
							Log("No basic Friend info available");
						else
						{
							try
							{
								Log("Succeeded retrieve Basic player info " + playfabID);

								PlayerBasicInfoSaveData basicInfoFromPlayfab = new PlayerBasicInfoSaveData();
								string playerBasicInfo = result.Data[basicInfoKey[0]].Value.Substring(1); //removing the first char because it will break gzip decompress 

								// Decompress the remaining text, then copy its JSON fields onto
								// the fresh save-data object. A failure in either step lands in
								// the catch below and triggers a retry.
								JsonUtility.FromJsonOverwrite((SaveFileUtils.DecompressSaveFileString(playerBasicInfo)), basicInfoFromPlayfab);

								Level = basicInfoFromPlayfab.playerLevel;
								ParkValue = basicInfoFromPlayfab.parkValue;

								SocialEventManager.DispatchUserDataRetrieved(this);
							}
							catch (Exception e)
							{
								Log("Failed to retrieve Basic player info, invalid format on playfab for playerID: " + playfabID);
                                if (numberOfTries > 0)
                                    GetPlayfabUserData(friendID, --numberOfTries);
							}
						}
					}, 
					(error) => 
					{
						Log("PlayFab: error retrieving GetPlayfabUserData: " + error.ErrorMessage);
						SocialPlatformsUtil.displayPlayfabErrorMessage(error);
                        if (numberOfTries > 0)
                            GetPlayfabUserData(friendID, --numberOfTries);
                    }
				);
			}
			catch(Exception e)
			{
				Log("Playfab exception");
                if (numberOfTries > 0)
                    GetPlayfabUserData(friendID, --numberOfTries);
            }
        }

        public void LoadProfileImage()
        {
            var texLoader = SA.Common.Models.WWWTextureLoader.Create();
            texLoader.OnLoad += OnProfileImageLoaded;
            // Needs PlayfabInfo.FacebookInfo to be set. The texture arrives later in
            // OnProfileImageLoaded.
            texLoader.LoadTexture(GetProfileUrl(PlayfabInfo.FacebookInfo.FacebookId));
        }


        /// <summary>
        /// Builds the Graph API picture address for the given id, asking for the square size.
        /// </summary>
        private string GetProfileUrl(string userID)
        {
            return "https://graph.facebook.com/" + userID + "/picture?type=" + FB_ProfileImageSize.SQUARE.ToString();
        }

        private void OnProfileImageLoaded(Texture2D image)
        {
            this.profilePicture = image;
            SocialEventManager.DispatchUserDataRetrieved(this);
        }

        private void Log(object message)
        {
        }

    }
}
