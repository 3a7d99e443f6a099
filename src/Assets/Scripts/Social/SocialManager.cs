/*
 * Buffers save data in separate public and private dictionaries and uploads both through
 * SocialPlatformsManager when an internet connection is known. Uploads happen on request through
 * SaveGame, when the app pauses or loses focus, when the object is destroyed, when the park is
 * exited, and on a repeating timer. The timer starts when a ParkEntered event arrives. Each upload
 * copies the buffers and then clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Copper;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Utils;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
    public class SocialManager : MonoBehaviour, IEventObserver {
        public bool shouldSaveGame = false;
        /// <summary>
        /// Key/value packages waiting for upload, filled by PrepareToSaveGame and emptied by
        /// ClearSaveData.
        /// </summary>
        private Dictionary<string, string> playfabPublicData = new Dictionary<string, string>();
        private Dictionary<string, string> playfabPrivateData = new Dictionary<string, string>();
        /// <summary>
        /// The running periodic save coroutine, kept so it can be stopped; null when none is
        /// running.
        /// </summary>
        IEnumerator internetConnectionCheckCoroutine = null;

        public void Awake()
        {
            EventSystem.Register(this, typeof(GameStateEvent));
        }

        public void OnDestroy()
        {
            EventSystem.Unregister(this, typeof(GameStateEvent));
            StopInternetCheckCoroutine();
            // Forces a final save attempt on teardown, using the same path as a pause.
            OnApplicationPause(true);
        }

        private void OnApplicationFocus(bool pauseStatus)
        {
            // Losing focus (false) is handled the same as pausing (true).
            OnApplicationPause(!pauseStatus);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus) {
                if (SocialPlatformsManager.Instance.CanSaveGame()) {
                    SocialPlatformsManager.Instance.SavePlayerBasicInfo ();
                    // Uploads immediately using the last known connection state, without starting
                    // a new connection check, so it can finish before the app is suspended.
                    RunSaveGameDirectly ();
                }
            }
        }

        public void PrepareToSaveGame(StringBuilder userKey, StringBuilder userData, bool IsPrivate = false)
        {
            // Splits userData under userKey into packages of at most MAX_PACKAGE_SIZE, up to
            // MAX_NUM_PACKAGES_SUPPORTED packages, in the private or public buffer.
            SaveFileUtils.AddPackagesToDictionary (
                IsPrivate ? playfabPrivateData : playfabPublicData,
                userKey,
                userData,
                SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED,
                true,
                SocialPlatformsManager.MAX_PACKAGE_SIZE
            );
            shouldSaveGame = true;
        }

        public void ClearSaveData()
        {
            playfabPublicData.Clear();
            playfabPrivateData.Clear();
            shouldSaveGame = false;
        }

        public void SaveGame (Action callbackAction = null) {
            if(callbackAction == null)
                CoroutineRunner.RunCoroutine (RunSaveGame (null));
            else
                CoroutineRunner.RunCoroutine (RunSaveGame (callbackAction));
        }

        IEnumerator RunSaveGame (Action callbackAction = null) {
            // Starts a fresh connection check and polls it once per frame until it finishes.
            ConnectionManager.StartCheckForInternetConnection ("popup__social__retry_connection__message");
            while (ConnectionManager.checkingDone == false) {
                yield return null;
            }
            RunSaveGameDirectly (callbackAction);
        }

        void RunSaveGameDirectly (Action callbackAction = null) {
            // Without a connection nothing is uploaded or cleared, so the buffered data waits for
            // the next attempt.
            if (ConnectionManager.hasInternetConnection) {
                Dictionary<bool, Dictionary<string, string>> dataToSave = new Dictionary<bool, Dictionary<string, string>>();
                // The dictionary keys mark privacy: true for private data, false for public.
                // Copies are uploaded, so the buffers can be cleared at once and refilled while
                // the upload is running.
                dataToSave[true] = new Dictionary<string, string>(playfabPrivateData);
                dataToSave[false] = new Dictionary<string, string>(playfabPublicData);
                SocialPlatformsManager.Instance.UploadInBatches(dataToSave, callbackAction);
                ClearSaveData();
            }
        }

        public void HandleEvent(IComparable gameEvent, System.Object data)
        {
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    case GameStateEvent.ParkEntered:
                        StartInternetCheckCoroutine();
                        break;
                }
            }
        }

        public void ParkExited()
        {
            StopInternetCheckCoroutine();
            OnApplicationPause(true);
        }

        #region Internet Connection Check
        void StartInternetCheckCoroutine()
        {
            // Stopping any earlier coroutine first keeps only one periodic saver running.
            StopInternetCheckCoroutine();
            internetConnectionCheckCoroutine = CheckInternetConnectionAndSave();
            CoroutineRunner.RunCoroutine(internetConnectionCheckCoroutine);
        }

        void StopInternetCheckCoroutine()
        {
            if (internetConnectionCheckCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(internetConnectionCheckCoroutine);
                internetConnectionCheckCoroutine = null;
            }
        }
        #endregion

        IEnumerator CheckInternetConnectionAndSave()
        {
            // The interval is read once, when the coroutine starts. For example, a setting of 5
            // minutes gives a 300-second wait between saves.
            float secondsToWait = SimulationParameters.GetInternetConnectionCheckTimeInMinutes() * 60.0f;
            WaitForSeconds waitForParameterSecondsInstance = new WaitForSeconds(secondsToWait);
            WaitForSeconds waitFor1SecondInstance = new WaitForSeconds(1);
            // While connected, each pass saves and then waits the full interval. Without a
            // connection it goes straight to a new check. In both cases it then polls that check
            // once a second until it finishes before looping.
            while(true)
            {
                if (ConnectionManager.hasInternetConnection)
                {
                    SocialPlatformsManager.Instance.SavePlayerBasicInfo();
                    SaveGame();
                    yield return waitForParameterSecondsInstance;
                }
                ConnectionManager.StartCheckForInternetConnection("popup__social__retry_connection__message");
                while (ConnectionManager.checkingDone == false)
                {
                    yield return waitFor1SecondInstance;
                }
            }
        }
    }
}
