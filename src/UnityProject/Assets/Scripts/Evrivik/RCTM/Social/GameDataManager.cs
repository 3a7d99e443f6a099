/*
 * Reads game-data lists and stores save files under the app's persistent data folder.
 * StartGameDataManager must run first: it fixes savePath, which Load, Save and GetSavePath all
 * combine with. GetListFromDatabase prefers a downloaded JSON database saved through Save when the
 * server reports a newer version. It falls back to the JSON bundled in Resources and closes the
 * game if neither yields a list. Files on disk hold one compressed string written with
 * BinaryFormatter.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Social
{
    public class GameDataManager
    {
        /// <summary>
        /// Version of the bundled JSON database. The downloaded copy is used only when the server's
        /// version is strictly greater.
        /// </summary>
        private const string LOCAL_DATABASE_VERSION = "6.0";

        private const string JSON_FILES_PATH = "JSONFiles/";
        private const string SAVE_FOLDER_PATH = "GameData";

        private static string savePath;

        public GameDataManager()
        {
        }

        static GameDataManager()
        {
        }

        public static void StartGameDataManager ()
        {
            // Only the first call does any work; later calls keep the existing path.
            if (savePath == null)
            {
                savePath = Path.Combine (Application.persistentDataPath, SAVE_FOLDER_PATH);

                if (!Directory.Exists (savePath))
                {
                    try
                    {
                        Directory.CreateDirectory (savePath);
                    }
                    catch
                    {
                        ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:StartGameDataManager");
                    }
                }
            }
        }

        public static List <T> GetListFromDatabase<T> (string targetFileName)
        {
            List<T> enumList = GetListFromJSONDatabaseOnline<T>(targetFileName);

            // The online reader returns null when the server database is disabled, not newer,
            // missing or unparsable, so each of those cases falls through to the bundled file.
            if(enumList == null)
                enumList = GetListFromJSONDatabaseLocal<T>(targetFileName);

            if(enumList == null)
                ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_database_problem"), "GameDataManager:GetListFromDatabase");

            return enumList;
        }

        public static T GetInstanceFromDatabase<T> (string targetFileName)
        {
            var list = GetListFromDatabase<T>(targetFileName);

            if(list != null && list.Count > 0)
                return list[0];

            return default(T);
        }

        /// <summary>
        /// Loads JSONFiles/&lt;name&gt; from Resources. A missing asset or bad JSON is swallowed
        /// and reported as null.
        /// </summary>
        private static List<T> GetListFromJSONDatabaseLocal<T> (string targetFileName)
        {
            try
            {
                TextAsset jsonFile = Resources.Load<TextAsset> (JSON_FILES_PATH + targetFileName);

                T[] items = GetJsonArray<T> (jsonFile.text);
                List<T> enumList = new List<T> ();

                enumList.AddRange (items);

                return enumList;
            }
            catch
            {
            }

            return null;
        }

        private static T[] GetJsonArray<T> (string json)
        {
            // JsonUtility cannot parse a top-level array, so the text is wrapped as an object with
            // an "array" field. For example, "[1,2]" becomes { "array": [1,2]}, which matches
            // Wrapper's field name.
            string newJson = "{ \"array\": " + json + "}";
            Wrapper<T> wrapper = new Wrapper<T> ();

            JsonUtility.FromJsonOverwrite (newJson, wrapper);

            return wrapper.array;
        }

        public static string GetSavePath ()
        {
            return savePath;
        }

        public static string Load(string filename)
        {
            string completeFilename = Path.Combine(savePath, filename);
            string dataString = string.Empty;

            // A missing file leaves dataString empty, and that empty string is still passed to the
            // decompressor.
            if (File.Exists(completeFilename))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // The binder throws for every type it is asked to resolve. Only a plain serialized
                // string, as Save writes, can be read back; anything else raises
                // SerializationException to the caller.
                binaryFormatter.Binder = new StringOnlyBinder();
                FileStream fileStream = File.Open(completeFilename, FileMode.Open);

                dataString = binaryFormatter.Deserialize(fileStream).ToString();
                fileStream.Close();
            }

            return SaveFileUtils.DecompressSaveFileString(dataString);
        }

        private static List<T> GetListFromJSONDatabaseOnline<T>(string targetFileName)
        {
            try
            {
                // Requires user settings to exist and allow the server database, and requires a
                // known server version string.
                if(Data.Settings.Instance.UserSettingsData != null && Data.Settings.Instance.UserSettingsData.ShouldUseDbFromServer() && !string.IsNullOrEmpty(LOCAL_DATABASE_VERSION) &&  !string.IsNullOrEmpty(TitleDataManager.Instance.DatabaseVersion))
                {
                    System.Version local_database_version = new System.Version(LOCAL_DATABASE_VERSION);
                    System.Version current_version = new System.Version(TitleDataManager.Instance.DatabaseVersion);

                    // Example: server "6.1" against local "6.0" compares greater, so the saved
                    // file is loaded; "6.0" is equal and returns null. A version string that
                    // System.Version cannot parse throws and is caught, which also gives null.
                    if (current_version.CompareTo(local_database_version) > 0)
                    {
                        string saveData = Load(targetFileName);

                        if(saveData != null && saveData != string.Empty)
                        {
                            T[] items = GetJsonArray<T>(saveData);
                            List<T> enumList = new List<T>();

                            enumList.AddRange(items);
                            return enumList;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        public static void Save(string jsonString, string saveFilePath, bool alreadyCompressed)
        {
            // Compresses unless the caller already did, so Load's single decompress step always
            // matches.
            string compressedJsonStringToSave = !alreadyCompressed ? SaveFileUtils.CompressSaveFileString(jsonString) : jsonString;

            try
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // File.Create replaces any existing file of that name.
                FileStream fileStream = File.Create(Path.Combine(savePath, saveFilePath));

                binaryFormatter.Serialize(fileStream, compressedJsonStringToSave);
                fileStream.Close();
            }
            catch
            {
                // Any failure creating or writing the file is treated as out of storage and closes
                // the game.
                ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_not_enough_storage"), "GameDataManager:Save");
            }
        }


        [System.Serializable]
        private class Wrapper<T>
        {  
            public T[] array;
        }

        private sealed class StringOnlyBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in save file: " + typeName);
            }
        }
    }
}
