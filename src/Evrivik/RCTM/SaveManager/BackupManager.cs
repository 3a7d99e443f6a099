/*
 * Keeps a flat copy of the game's save folder in a backup folder under Unity's persistent data
 * path, and restores files from it. StartBackupManager must run first to set the shared static
 * backupPath; until then BackupGameSave does nothing. BackupGameSave replaces the whole backup
 * with the current save files. TryGetContentFromBackup restores whatever a given save data type
 * needs, including the files it depends on, through CopyFileFromBackup and
 * CopyAllCoastersFromBackup. File errors are swallowed throughout, and restore results come back
 * as booleans.
 */
using System;
using System.IO;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.AI;

namespace Evrivik.RCTM.SaveManager
{
    public class BackupManager
    {   
        private static readonly string BACKUP_FOLDER_PATH = "BackupFolder";
        /// <summary>
        /// Set only by StartBackupManager, and every other method reads it.
        /// </summary>
        private static string backupPath;

        /// <summary>
        /// Any backup file whose name contains this text is treated as a coaster file and restored
        /// by CopyAllCoastersFromBackup.
        /// </summary>
        private static readonly string COASTER_FILE_MARKER = "BYO";

        public static void StartBackupManager()
        {
            backupPath = Path.Combine(UnityEngine.Application.persistentDataPath,BACKUP_FOLDER_PATH);
            
            if (!Directory.Exists(backupPath))
            {
                // A failed creation is ignored; BackupGameSave then finds no folder and skips
                // backing up.
                try
                {
                    Directory.CreateDirectory(backupPath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Mirrors the top-level files of savePath into the backup folder. If the save folder has
        /// no files, the existing backup is left untouched.
        /// </summary>
        public static void BackupGameSave(string savePath)
        {
            if (Directory.Exists(backupPath))
            {
                DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(savePath);
                FileInfo[] sourceFilesInfo = sourceDirectoryInfo.GetFiles();

                if (sourceFilesInfo != null && sourceFilesInfo.Length > 0)
                {
                    DirectoryInfo backupDirectoryInfo = new DirectoryInfo(backupPath);
                    FileInfo[] backupFilesInfo = backupDirectoryInfo.GetFiles();

                    if (backupFilesInfo != null && backupFilesInfo.Length > 0)
                    {
                        int backupFilesInfoLength = backupFilesInfo.Length;

                        // Old backup files are removed first, so files no longer in the save
                        // folder do not stay in the backup. A file that fails to delete is skipped
                        // and kept.
                        for (int i = 0; i < backupFilesInfoLength; i++)
                        {
                            try
                            {
                                backupFilesInfo[i].Delete();
                            }
                            catch
                            {
                            }
                        }
                    }

                    int sourceFilesInfoLength = sourceFilesInfo.Length;

                    for (int i = 0; i < sourceFilesInfoLength; i++)
                    {
                        try
                        {
                            // Overwrite is allowed so a file whose delete failed can still be
                            // replaced. A failed copy leaves that file out of the backup.
                            sourceFilesInfo[i].CopyTo(Path.Combine(backupPath, sourceFilesInfo[i].Name), true);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the actual copying of the data files from backup, and handles any dependence on other game classes
        /// </summary>
        /// <param name="saveData">Save data.</param>
        public static bool TryGetContentFromBackup<T, S>(string savePath, S saveData) where S : SaveData<T, S>, new()
        {
            //Check for each type of save data since they have dependencies 
            if (saveData is ParkSaveData || saveData is WorldSaveData || saveData is ParkExpansionManagerSaveData)
            {
                // Park, world and expansion data depend on each other. The requested object is
                // used as is, and the other two are fresh instances used only for their SAVE_PATH.
                ParkSaveData parkSaveData;
                WorldSaveData worldSaveData;
                ParkExpansionManagerSaveData parkExpansionManagerData;

                bool isParkSaveData = false;
                bool isWorldSaveData = false;
                bool isParkExpansionManagerLevelData = false;

                if (saveData is ParkSaveData)
                {
                    isParkSaveData = true;

                    parkSaveData = saveData as ParkSaveData;
                    worldSaveData = new WorldSaveData();
                    parkExpansionManagerData = new ParkExpansionManagerSaveData();
                }
                else if (saveData is WorldSaveData)
                {
                    isWorldSaveData = true;

                    parkSaveData = new ParkSaveData();
                    worldSaveData = saveData as WorldSaveData;
                    parkExpansionManagerData = new ParkExpansionManagerSaveData();
                }
                else
                {
                    isParkExpansionManagerLevelData = true;

                    parkSaveData = new ParkSaveData();
                    worldSaveData = new WorldSaveData();
                    parkExpansionManagerData = saveData as ParkExpansionManagerSaveData;
                }

                bool didCopyParkExpansionManagerLevelData = false;
                
                if (isParkExpansionManagerLevelData)
                {
                    // The expansion file is restored only when expansion data itself was asked
                    // for.
                    didCopyParkExpansionManagerLevelData = CopyFileFromBackup(savePath, parkExpansionManagerData.SAVE_PATH);
                }

                // World and park files are restored for any of the three requests. For example, a
                // WorldSaveData request copies both files but returns only the world result.
                bool didCopyWorldSaveData = CopyFileFromBackup(savePath, worldSaveData.SAVE_PATH);
                bool didCopyParkSaveData = CopyFileFromBackup(savePath, parkSaveData.SAVE_PATH);

                //Need to load world after having copied the park save data
                if (didCopyWorldSaveData)
                {
                    if (isParkSaveData)
                    {
                        try
                        {
                            // The world is reloaded only for a park request, and any exception
                            // from the reload is ignored.
                            ParkManager.currentParkManager.GetWorld().LoadWorld();
                        }
                        catch
                        {

                        }
                    }
                }

                // Coaster files come back together with any park-related request.
                CopyAllCoastersFromBackup(savePath);

                //return did copy the data that called this
                if (isParkSaveData)
                {
                    return didCopyParkSaveData;
                }
                else if (isWorldSaveData)
                {
                    return didCopyWorldSaveData;
                }
                else if (isParkExpansionManagerLevelData)
                {
                    return didCopyParkExpansionManagerLevelData;
                }
            }
            else if(saveData is PlayerBasicInfoSaveData)
            {
                // Basic player info is not read from the backup. It is rebuilt from the live
                // level, currencies and park value, then force-saved, so this branch always
                // reports success.
                PlayerBasicInfoSaveData playerBasicInfoSaveData = saveData as PlayerBasicInfoSaveData;
                playerBasicInfoSaveData.playerLevel = Account.Instance.PlayerLevel;
                playerBasicInfoSaveData.coins = Wallet.Instance.SoftCurrency;
                playerBasicInfoSaveData.tickets = Wallet.Instance.HardCurrency;
                playerBasicInfoSaveData.parkValue = SimulationManager.Instance.ParkValue;

                SaveManager.ForceSave<T, S>(saveData);

                return true;
            }
            else if (saveData is CoasterSaveData)
            {
                // Coaster data is not restored on its own; coaster files only return through the
                // park-related branch.
                return false;
            }
            else
            {
                // Any other save type is restored by copying its own SAVE_PATH file.
                return CopyFileFromBackup(savePath, saveData.SAVE_PATH);
            }

            return false;
        }

        /// <summary>
        /// Copies backupPath/fileName over savePath/fileName and returns false on any exception,
        /// such as a missing backup file.
        /// </summary>
        private static bool CopyFileFromBackup(string savePath, string fileName)
        {
            string backupFile = Path.Combine(backupPath,fileName);
            string gameFile = Path.Combine(savePath, fileName);

            bool fileWasCopied;

            try
            {
                File.Copy(backupFile, gameFile, true);
                fileWasCopied = true;
            }
            catch
            {
                fileWasCopied = false;
            }

            return fileWasCopied;
        }

        private static void CopyAllCoastersFromBackup(string savePath)
        {
            DirectoryInfo backupDirectoryInfo = new DirectoryInfo(backupPath);
            FileInfo[] backupFilesInfo = backupDirectoryInfo.GetFiles();

            if (backupFilesInfo != null && backupFilesInfo.Length > 0)
            {
                for (int i = 0, length = backupFilesInfo.Length; i < length; i++)
                {
                    FileInfo currentFileInfo = backupFilesInfo[i];

                    if (currentFileInfo.Name.Contains(COASTER_FILE_MARKER))
                    {
                        string gameFile = Path.Combine(savePath, currentFileInfo.Name);

                        try
                        {
                            currentFileInfo.CopyTo(gameFile, true);
                        }
                        catch
                        {
                            // When a coaster copy fails, any game file of that name is deleted
                            // rather than kept at its pre-restore content. A failed delete is
                            // ignored.
                            if (File.Exists(gameFile))
                            {
                                try
                                {
                                    File.Delete(gameFile);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
