/*
 * Base for typed save records, where S is the concrete record type and T is the game object it is
 * built from. SaveManager does the actual saving, loading and resetting, and each subclass
 * supplies its file name and how to fill itself from a T.
 */
using System;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.SaveManager
{
    [Serializable]
    public abstract class SaveData<T, S> where S : SaveData<T, S>, new()
    {
        public abstract string SAVE_PATH
        {
            get;
        }

        protected abstract S CompileSaveData(T objectToSave);

        /// <summary>
        /// Defaults to false, and IsPrivate defaults to true; subclasses override either one.
        /// </summary>
        public virtual bool SaveToPlayfab
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsPrivate
        {
            get
            {
                return true;
            }
        }

        protected SaveData()
        {
            
        }

        #region fencesLegacy
        //fences should be saved publically
        protected void AddToServerSaveSystem()
        {
            if(SAVE_PATH != null && SAVE_PATH.Length > 0)
            {
                SocialPlatformsUtil.AddPublicKey(SAVE_PATH);
            }
        }
        #endregion

        public virtual void Save()
        {
                SaveManager.Save<T, S>(this);
        }

        public void ResetSaveData()
        {
            SaveManager.ResetSaveFile<T, S>(this);
        }

        /// <summary>
        /// Builds a fresh S and fills it from objectToSave; the value CompileSaveData returns is
        /// the result.
        /// </summary>
        public static S CreateSaveDataObject(T objectToSave)
        {   
            S newSaveData = new S();
            return newSaveData.CompileSaveData(objectToSave);
        }

        /// <summary>
        /// Fills this instance in place and discards the returned object.
        /// </summary>
        public void FillSaveDataObject(T objectToSave)
        {
            CompileSaveData(objectToSave);
        }

        public static S LoadSaveData()
        {
            return SaveManager.Load<T, S>();
        }
    }
}
