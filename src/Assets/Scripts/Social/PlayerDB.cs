/*
 * Loads player-level and card-rarity tables into static state, answers XP and card-unlock
 * questions for the current account level, and drives a UI ring and level label that show XP
 * progress. LoadPlayerLevelDatabase must run before the XP queries, and
 * LoadPlayerLevelRelatedDatabases before the multiplier and rarity checks. Each component snaps
 * its ring on Start. Later Refresh calls animate from the last XP state, which is static and
 * shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Player
{
    public class PlayerLevel : MonoBehaviour
    {
        [SerializeField]
        private Text level;
        [SerializeField]
        private Image ring;

        public Transform BubbleGroup;
        public LevelBubble LevelBubblePrefab;
        [System.NonSerialized]
        public LevelBubble LevelBubble;

        /// <summary>
        /// These record the XP state a ring last settled on and are shared by all instances.
        /// RefreshLerp compares against them to decide whether to animate, and a lastXpNeeded of 0,
        /// its initial value, skips the tween and just snaps.
        /// </summary>
        public static int lastPlayerLevel, lastPlayerXP, lastXpNeeded, lastXpGiven;
        [System.NonSerialized]
        public static List<PlayerLevelData> playerLevelData;
        [System.NonSerialized]
        private static PlayerLevelMultiplierData playerLevelMultiplierData;
        [System.NonSerialized]
        private static Dictionary<CardRarityEnum, int> cardRarityUnlockLevel;
        public static bool isRefreshLerp;

        /*******************
         * PlayerLevel.cs CARD FUNCTIONS
        *******************/
        public static void LoadPlayerLevelDatabase()
        {
            playerLevelData = GameDataManager.GetListFromDatabase<PlayerLevelData>("PlayerLevel");
        }
        /// <summary>
        /// Looks up the row for level + 1, the cumulative threshold for the next level. A level of
        /// 0 means the account's current level. With no matching row, a default entry with xpNeeded
        /// 0 comes back.
        /// </summary>
        static PlayerLevelData GetPlayerLevelData(int level = 0)
        {
            if (level == 0) level = Account.Instance.PlayerLevel;
            var levelData = playerLevelData.Find((PlayerLevelData e) => { return e.playerLevel.Equals(level + 1); });
            if (levelData == null) return new PlayerLevelData();
            return levelData;
        }
        /// <summary>
        /// Uses the row for the level itself, the threshold already reached, or 0 when no row
        /// exists.
        /// </summary>
        public static int GetPreviousXpNeeded(int level = 0)
        {
            if (level == 0) level = Account.Instance.PlayerLevel;
            var levelData = playerLevelData.Find((PlayerLevelData e) => { return e.playerLevel.Equals(level); });
            if (levelData != null) return levelData.xpNeeded;
            return 0;
        }
        /// <summary>
        /// Gives the XP span of one level. If level 3 has xpNeeded 300 and level 4 has 500, level 3
        /// yields 500 - 300 = 200.
        /// </summary>
        public static int GetXpNeeded(int level = 0)
        {
            if (level == 0) level = Account.Instance.PlayerLevel;
            var result = GetPlayerLevelData(level).xpNeeded - GetPreviousXpNeeded(level);
            return result;
        }
        /// <summary>
        /// Counts rows, so this equals the top level only when the table holds one row per level.
        /// </summary>
        public static int GetMaxPlayerLevel()
        {
            return playerLevelData.Count;
        }
        public static void LoadPlayerLevelRelatedDatabases()
        {
            playerLevelMultiplierData = GameDataManager.GetInstanceFromDatabase<PlayerLevelMultiplierData>("PlayerLevelMultiplier");
            var cardRarityUnlockLevelData = GameDataManager.GetListFromDatabase<CardRarityUnlockLevel>("CardRarityUnlockLevel");
            cardRarityUnlockLevel = new Dictionary<CardRarityEnum, int>();
            for (int i = 0, len = cardRarityUnlockLevelData.Count; i < len; i++)
            {
                CardRarityUnlockLevel unlockLevelEntry = cardRarityUnlockLevelData[i];
                // A rarity listed twice keeps the later entry's level.
                cardRarityUnlockLevel[unlockLevelEntry.cardRarity] = unlockLevelEntry.levelUnlock;
            }
        }
        public static float GetCardAmountMultiplierForPlayerLevel(CardPack pack)
        {
            float ret = 1f;
            // Packs that are null or lack pLevelScale get 1. Otherwise, at level 10 with ratio 5,
            // the result is 1 + 10 / 5 = 3. The float casts avoid integer division.
            if (pack != null && pack.pLevelScale) ret += ((float)Account.Instance.PlayerLevel / (float)playerLevelMultiplierData.ratio);
            return ret;
        }
        /// <summary>
        /// A rarity counts as unlocked only if it is listed, the account has reached its level, and
        /// the card database can supply at least one card of it.
        /// </summary>
        public static bool IsCardRarityUnlocked(CardRarityEnum rarity)
        {
            int unlockLevel;
            if (!cardRarityUnlockLevel.TryGetValue(rarity, out unlockLevel))
            {
                return false;
            }
            if (Account.Instance.PlayerLevel < unlockLevel)
            {
                return false;
            }
            if (CardDatabase.GetWeightedRandomCardOfRarity(rarity) == null)
            {
                return false;
            }
            return true;
        }
        /*******************
         * END CARD FUNCTIONS
        *******************/

        public void Start()
        {
            // The first display snaps without animation.
            this.Refresh(false);
        }
        public void Refresh(bool shouldLerp = true)
        {
            // Lerp only if it's enabled (if the gameobject is set as non-active its enable property will be false).
            if (shouldLerp && this.enabled && this.gameObject.activeSelf && this.gameObject.activeInHierarchy)
            {
                // This static flag is raised before the coroutine starts and cleared when it ends,
                // so it reflects any instance.
                isRefreshLerp = true;
                StartCoroutine(this.RefreshLerp());
            }
            else if (ring)
            {
                // PlayerXP is treated as XP within the current level, so this is the fraction of
                // the level's span.
                ring.fillAmount = (float)Account.Instance.PlayerXP / (float)GetXpNeeded();
            }
            int currentPlayerLevel = Account.Instance.PlayerLevel;
            if (level)
            {
                level.text = currentPlayerLevel.ToString();
            }
        }
        public void StartRefreshLerp()
        {
            // Only active objects are found, and each animates its own ring.
            var playerLevel = GameObject.FindObjectsOfType<PlayerLevel>();
            for (int i = 0, len = playerLevel.Length; i < len; i++)
            {
                playerLevel[i].Refresh();
            }
        }
        public System.Collections.IEnumerator RefreshLerp()
        {
            if (ring)
            {
                // Nothing animates unless XP or level changed since the last recorded state.
                if (lastPlayerXP != Account.Instance.PlayerXP || lastPlayerLevel != Account.Instance.PlayerLevel)
                {
                    // The looping sound starts only if no effect is playing, but it is stopped at
                    // the end either way.
                    if (!SoundManager.Instance.IsSoundFXPlaying())
                    {
                        SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
                    }
                    if (level && lastXpNeeded != 0)
                    {
                        // A level-up tweens in two 0.5 s phases. First it fills to full against
                        // the old span, then from 0 to the new XP against the new span. With last
                        // XP 150 of 200 and new XP 50 of 300, the ring goes 0.75 to 1, then 0 to
                        // about 0.17. Several levels gained at once show as one fill.
                        if (lastPlayerLevel != Account.Instance.PlayerLevel)
                        {
                            float startXpValue = lastPlayerXP;
                            float endXpValue = lastXpNeeded;
                            float totalTime = 0.5f;
                            float timeElapsed = 0;
                            while (timeElapsed < totalTime)
                            {
                                timeElapsed += Time.deltaTime;
                                // The elapsed time can pass totalTime on the last frame, but
                                // Mathf.Lerp clamps t to 1.
                                ring.fillAmount = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime) / lastXpNeeded;
                                yield return null;
                            }

                            startXpValue = 0;
                            endXpValue = Account.Instance.PlayerXP;
                            totalTime = 0.5f;
                            timeElapsed = 0;
                            while (timeElapsed < totalTime)
                            {
                                timeElapsed += Time.deltaTime;
                                ring.fillAmount = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime) / GetXpNeeded();
                                yield return null;
                            }
                        }
                        else
                        {
                            float startXpValue = lastPlayerXP;
                            float endXpValue = Account.Instance.PlayerXP;
                            float totalTime = 0.5f;
                            float timeElapsed = 0;
                            while (timeElapsed < totalTime)
                            {
                                timeElapsed += Time.deltaTime;
                                ring.fillAmount = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime) / GetXpNeeded();
                                yield return null;
                            }
                        }
                    }
                    // The final snap sets the exact value after frame-stepped tweens and also
                    // covers the skipped-tween case. The values recorded next become the start
                    // point for the next animation.
                    ring.fillAmount = (float)Account.Instance.PlayerXP / (float)GetXpNeeded();
                    lastPlayerXP = Account.Instance.PlayerXP;
                    lastXpNeeded = GetXpNeeded();
                    lastPlayerLevel = Account.Instance.PlayerLevel;
                    SoundManager.Instance.StopLoopingSoundFX();
                }
            }
            isRefreshLerp = false;
            yield return null;
        }
        public void UI_OpenCloseBubble()
        {
            // The bubble is created on first use under BubbleGroup, hidden at first, then reused.
            if (LevelBubble == null) { LevelBubble = Instantiate(LevelBubblePrefab, BubbleGroup); LevelBubble.gameObject.SetActive(false); }
            LevelBubble.OpenCloseBubble();
        }
    }

    /*******************
     * PlayerLevel.cs CLASS
    *******************/
    [System.Serializable]
    public class PlayerLevelData
    {
        public int playerLevel;
        /// <summary>
        /// This is treated as a cumulative threshold, since GetXpNeeded subtracts the previous
        /// level's value.
        /// </summary>
        public int xpNeeded;
    }

    [System.Serializable]
    public class PlayerLevelMultiplierData
    {
        /// <summary>
        /// Divides the player level in the card amount multiplier.
        /// </summary>
        public int ratio;
    }
    /*******************
     * END CLASS
    *******************/
}
