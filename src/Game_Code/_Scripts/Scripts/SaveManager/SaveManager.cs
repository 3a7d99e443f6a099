/*
 * Reads and writes each save file in a folder under the app's persistent data path. Save and
 * ForceSave serialize a SaveData object to JSON, compress it and write the compressed string with
 * BinaryFormatter; Save also hands it to the social platform when SaveToPlayfab is set. Load reads
 * a file back, decompresses it and overwrites a fresh instance, turning to BackupManager when
 * reading throws. The remaining methods list, replace, delete, re-compress and hash every file in
 * the folder, working on the stored compressed strings. savePath is shared static state set only
 * by StartSaveManager, so that method must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using UnityEngine;
using Evrivik.RCTM.Utils;
namespace Evrivik.RCTM.SaveManager
{
    public class SaveManager
    {
        /// <summary>
        /// Null until StartSaveManager runs; every other method combines file names with it.
        /// </summary>
        private static string savePath;

        private static readonly string SAVE_FOLDER_PATH = "SaveFolder";
        private static readonly string MD5SUM_STRING_CONVERSION_PARAMETER = "x2";

        /// <summary>
        /// Gates Save only; ForceSave ignores it.
        /// </summary>
        public static bool isAllowedToSave = false;

        //save files only ever hold a plain string, so any other type is refused
        private sealed class StringOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Throwing for every type means only data that BinaryFormatter can read without
            /// binding a type, such as the plain string SaveJSON writes, will deserialize. Anything
            /// else makes GetJsonFileAsString throw, which Load catches.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
        }

        /// <summary>
        /// Creates the folder when it is missing; if creation fails, the game is closed with the
        /// not-enough-storage message. The backup manager is started after the folder step.
        /// </summary>
        public static void StartSaveManager()
        {
            savePath = Path.Combine(Application.persistentDataPath, SAVE_FOLDER_PATH);

            if (!Directory.Exists(savePath))
            {
                try
                {
                    Directory.CreateDirectory(savePath);
                }
                catch
                {
                    ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:StartSaveManager");
                }
            }

            BackupManager.StartBackupManager();
        }

        /// <summary>
        /// Does nothing while saving is not allowed or the type has no SAVE_PATH. What goes to the
        /// social platform is the compressed string SaveJSON returns, which it returns even after a
        /// failed local write.
        /// </summary>
        public static void Save<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            if (!isAllowedToSave || saveData.SAVE_PATH == null) return;

            var json = UnityEngine.JsonUtility.ToJson(saveData as S);
            var jsonCompressedString = SaveJSON(json, saveData.SAVE_PATH, false);

            if (saveData.SaveToPlayfab)
                SocialPlatformsManager.Instance.SaveGame(new StringBuilder(saveData.SAVE_PATH), new StringBuilder(jsonCompressedString), saveData.IsPrivate, false);
        }

        /// <summary>
        /// Writes locally even while isAllowedToSave is false, and never uploads.
        /// </summary>
        public static void ForceSave<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            if (saveData.SAVE_PATH == null) return;

            var json = UnityEngine.JsonUtility.ToJson(saveData as S);
            SaveJSON(json, saveData.SAVE_PATH, false);
        }

        /// <summary>
        /// Returns null when the file is missing or empty, since GetJsonFileAsString gives an empty
        /// string for a missing file. When reading, decompressing or parsing throws, the backup
        /// path is tried. If no backup is found, the instance is returned as created. If the backup
        /// fails to parse, it is returned after a corrupted-backup event.
        /// </summary>
        public static S Load<T, S>() where S : SaveData<T, S>, new()
        {
            // The fresh instance supplies SAVE_PATH and is the object the JSON overwrites.
            S loadedSave = new S();

            string jsonString;

            try
            {
                jsonString = GetJsonFileAsString(loadedSave.SAVE_PATH, true);

                //if the file is empty
                if (jsonString.Length == 0)
                    return null;

                UnityEngine.JsonUtility.FromJsonOverwrite(jsonString, loadedSave);
            }
            //in case there was an exception, try to recover from backup file
            catch (Exception)
            {
                DebugTools.LogError("SaveManager: Exception reading json for " + loadedSave.SAVE_PATH + "; possibly it's corrupted! Will try to find backup now.");
                bool backupFound = BackupManager.TryGetContentFromBackup<T, S>(savePath, loadedSave);

                if (backupFound)
                {
                    // The same path is read again after the backup call, so recovery depends on
                    // that call having made usable content available there.
                    jsonString = GetJsonFileAsString(loadedSave.SAVE_PATH, true);

                    //if the backup file isn't empty
                    if (jsonString.Length != 0)
                    {
                        try
                        {
                            UnityEngine.JsonUtility.FromJsonOverwrite(jsonString, loadedSave);
                            AnalyticsWrapper.SendCorruptedSaveEvent(loadedSave.SAVE_PATH, AnalyticsConstants.BackupRecoveredEventValue);
                        }
                        catch (Exception)
                        {
                            AnalyticsWrapper.SendCorruptedSaveEvent(loadedSave.SAVE_PATH, AnalyticsConstants.BackupCorruptedEventValue);
                        }
                    }

                    //if the backup file has nothing
                    else
                    {
                        AnalyticsWrapper.SendCorruptedSaveEvent(loadedSave.SAVE_PATH, AnalyticsConstants.NoBackupEventValue);
                        return null;
                    }
                }
            }

            return loadedSave;
        }

        /// <summary>
        /// Unlike Load, this has no empty check and no backup fallback; a read error goes to the
        /// caller.
        /// </summary>
        public static void LoadCoasterData(CoasterSaveData coasterSaveData)
        {
            string jsonString = GetJsonFileAsString(coasterSaveData.SAVE_PATH, true);
            UnityEngine.JsonUtility.FromJsonOverwrite(jsonString, coasterSaveData);
        }

        /// <summary>
        /// A null or empty name returns an empty string without touching the disk; otherwise the
        /// file is read and decompressed.
        /// </summary>
        public static string LoadBySaveDataName(string saveDataName)
        {
            if (saveDataName == null || saveDataName.Length == 0)
                return string.Empty;

            return GetJsonFileAsString(saveDataName, true);
        }

        /// <summary>
        /// Deletes only the local file; a missing file is logged and ignored.
        /// </summary>
        public static void ResetSaveFile<T, S>(SaveData<T, S> saveData) where S : SaveData<T, S>, new()
        {
            string path = Path.Combine(savePath, saveData.SAVE_PATH);
            
            if (!File.Exists(path))
            {
                DebugTools.LogError("SaveManager: Tried to reset a save file that does not exist");
                return;
            }

            File.Delete(path);
        }

        /// <summary>
        /// Removes only the files directly in the folder, not subfolders.
        /// </summary>
        public static void ResetAllSaves()
        {
            DirectoryInfo dir = new DirectoryInfo(savePath);
            foreach (var fileInfo in dir.GetFiles())
            {
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// alreadyCompressed true skips compression for strings that arrive compressed, such as
        /// remote saves. Any write error closes the game with the storage message. The compressed
        /// string is returned either way.
        /// </summary>
        private static string SaveJSON(string jsonString, string saveFilePath, bool alreadyCompressed)
        {
            var compressedStringToSave = alreadyCompressed ? jsonString : SaveFileUtils.CompressSaveFileString(jsonString);

            try
            {
                // The compressed string is written as a serialized object, which
                // GetJsonFileAsString reads back with a BinaryFormatter.
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(Path.Combine(savePath, saveFilePath));
                
                bf.Serialize(file, compressedStringToSave);
                
                file.Close();
            }
            catch (Exception e)
            {
                DebugTools.LogError(e.Message);
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "SaveManager:SaveJSON");
            }

            return compressedStringToSave;
        }

        /// <summary>
        /// A missing file gives an empty string rather than an exception. With shouldDecompress
        /// false, the stored compressed form is returned; the listing, upload and checksum methods
        /// use that form.
        /// </summary>
        private static string GetJsonFileAsString(string fileName, bool shouldDecompress)
        {
            string filePath = Path.Combine(savePath, fileName);
            if (!File.Exists(filePath))
                return string.Empty;
            
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new StringOnlyBinder();
            FileStream file = File.Open(filePath, FileMode.Open);
            
            string jsonString = bf.Deserialize(file).ToString();
            file.Close();

            return shouldDecompress ? SaveFileUtils.DecompressSaveFileString(jsonString) : jsonString;
        }

        /// <summary>
        /// Keys are file names and values are the stored compressed strings. Directory.GetFiles
        /// returns paths that already include savePath. When savePath is absolute, as the
        /// persistent data path is, Path.Combine keeps such a rooted path unchanged, so
        /// GetJsonFileAsString still finds the file.
        /// </summary>
        public static Dictionary<StringBuilder, StringBuilder> GetAllLocalSaves()
        {
            Dictionary<StringBuilder, StringBuilder> allSaves = new Dictionary<StringBuilder, StringBuilder>();

            string[] files = Directory.GetFiles(savePath);
            if (files != null && files.Length > 0)
            {
                for (int i = 0; i < files.Length; ++i)
                {
                    allSaves[new StringBuilder(Path.GetFileName(files[i]))] = new StringBuilder(GetJsonFileAsString(files[i], false));
                }
            }

            return allSaves;
        }

        /// <summary>
        /// Rewrites any file whose stored string is not compressed, so the folder holds only
        /// compressed files before upload. Only the file name is passed, because SaveJSON combines
        /// it with savePath again.
        /// </summary>
        public static void CheckLocalSavesBeforeUpload()
        {
            string[] files = Directory.GetFiles(savePath);
            if(files != null && files.Length > 0)
            {
                for (int i = 0; i < files.Length; ++i)
                {
                    string file = files[i];
                    string jsonString = GetJsonFileAsString(file, false);

                    if (!SaveFileUtils.IsStringCompressed(jsonString))
                    {
                        SaveJSON(jsonString, Path.GetFileName(file), false);
                    }
                }
            }
        }

        /// <summary>
        /// A null dictionary leaves the local files untouched. Otherwise every local file is
        /// deleted first, so an empty dictionary leaves the folder empty. Each key is used as a
        /// file name and each value is written without recompressing.
        /// </summary>
        public static void ReplaceAllLocalSaves(Dictionary<string, string> newSaves)
        {
            if (newSaves == null)
                return;

            ResetAllSaves();

            for (var i = 0; i < newSaves.Count; ++i)
            {
                var currentSaveKey = newSaves.ElementAt(i).Key;
                
                //saves from playfab should be saved compressed
                SaveJSON(newSaves[currentSaveKey], currentSaveKey, true);
            }
        }

        /// <summary>
        /// Computes the MD5 of all stored compressed strings, joined in directory listing order, as
        /// 32 lowercase hex characters; for example, byte 0x0A becomes "0a". No files, only empty
        /// contents, or any exception give an empty string.
        /// </summary>
        public static string CalculateSaveGameChecksum()
        {
            try
            {
                var localSaveFiles = Directory.GetFiles(savePath);
                
                if(localSaveFiles == null || localSaveFiles.Length == 0)
                    return string.Empty;
                
                StringBuilder content = new StringBuilder();

                for (int i = 0; i < localSaveFiles.Length; ++i)
                {
                    content.Append(GetJsonFileAsString(localSaveFiles[i], false));
                }

                if (content.Length == 0)
                    return string.Empty;

                var md5 = new MD5CryptoServiceProvider();
                var md5data = md5.ComputeHash(Encoding.ASCII.GetBytes(content.ToString()));
                
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < md5data.Length; i++)
                {
                    sb.Append(md5data[i].ToString(MD5SUM_STRING_CONVERSION_PARAMETER).ToLowerInvariant());
                }
                
                return sb.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds to the given list without clearing it, putting appendToName after each file name;
        /// for example, "Wallet.gd" with "_x" gives "Wallet.gd_x".
        /// </summary>
        public static void GetAllSaveGameNames(List<string> saveGameNames, string appendToName = "")
        {
            DirectoryInfo dir = new DirectoryInfo(savePath);
            var files = dir.GetFiles();

            if (files == null || files.Length == 0)
                return;

            for (int i = 0; i < files.Length; ++i)
            {
                saveGameNames.Add(files[i].Name + appendToName);
            }
        }

        public static void BackupGameSave()
        {
            BackupManager.BackupGameSave(savePath);
        }
    }
}
