/*
 * Keeps the player's shop state in a lazily created singleton: the ids of bought packs and the
 * start time of each timed offer (welcome, three progression packs, coaster discount, level-up),
 * stored through SaveData. Initialize fills the static category, pack and per-level article
 * tables, then loads the save. GetShopPacks filters the pack table by active flag, level, season,
 * color availability and the timed windows, and opens progression windows as it goes. The date
 * setters and AddPurchasedPack save at once, and SaveShop closes the game if LoadShop has not run.
 * OpenShopUi and CloseShopUi swap the HUD views for the shop view and back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Database;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Utils;

public class Shop
{
    /// <summary>
    /// The window length passed to TimeManager.IsTimeOver; every timed offer uses it, including the
    /// coaster and level-up packs.
    /// </summary>
    public const int STARTER_PACK_DURATION = 2880;

    #region Class variable

    private static readonly string SHOP_CATEGORY               = "ShopCategory";
    private static readonly string SHOP_PACK                   = "ShopPack";
    private static readonly string SHOP_PACK_ARTICLE_BY_LEVEL  = "ShopPackArticleByLevel";

    private static readonly string CARD_PACK_COASTERS          = "CardPack_Coasters";
    private static readonly string CARD_PACK_COASTERS_50OFF    = "CardPack_Coasters_50Off";
    private static readonly string CARD_PACK_WELCOME           = "CardPack_Welcome";
    private static readonly string CARD_PACK_PROGRESSION_1     = "CardPack_Progression_01";
    private static readonly string CARD_PACK_PROGRESSION_2     = "CardPack_Progression_02";
    private static readonly string CARD_PACK_PROGRESSION_3     = "CardPack_Progression_03";
    private static readonly string CARD_PACK_LEVEL             = "CardPack_Levelup";

    private static readonly string PACK_COLORS                 = "Pack_Colors";

    // Pack start date
    private DateTime? starterPackStart     = null;
    /// <summary>
    /// For these start fields, null means the offer's window has never opened; a value is the time
    /// it last opened or restarted.
    /// </summary>
    private DateTime? progressionPack1Start      = null;
    private DateTime? progressionPack2Start      = null;
    private DateTime? progressionPack3Start      = null;
    private DateTime? coasterPackStart     = null;
    private DateTime? levelPackStart     = null;

    // Pack already purchased
    private List<string> purchasedPack          = null;
    private bool hasPurchasedItem = false;
    #endregion

    #region Properties

    /// <summary>
    /// Each date setter saves immediately, so setting one before LoadShop takes the shutdown path
    /// in SaveShop.
    /// </summary>
    public DateTime? StarterPackStart     { get { return starterPackStart;     } set { starterPackStart = value; SaveShop(); } }
    public DateTime? ProgressionPack1Start      { get { return progressionPack1Start;      } set { progressionPack1Start = value; SaveShop(); } }
    public DateTime? ProgressionPack2Start      { get { return progressionPack2Start;      } set { progressionPack2Start = value; SaveShop(); } }
    public DateTime? ProgressionPack3Start      { get { return progressionPack3Start;      } set { progressionPack3Start = value; SaveShop(); } }
    public DateTime? CoasterPackStart     { get { return coasterPackStart;     } set { coasterPackStart = value; SaveShop(); } }
    public DateTime? LevelPackStart     { get { return levelPackStart;     } set { levelPackStart = value; SaveShop(); } }
    /// <summary>
    /// Returns the live list; adding to it directly skips the save that AddPurchasedPack performs.
    /// </summary>
    public List<string> PurchasedPack          { get { return purchasedPack;          }  }
    /// <summary>
    /// Unlike the date setters, this setter does not call SaveShop.
    /// </summary>
    public bool HasPurchasedItem { get { return hasPurchasedItem; } set { hasPurchasedItem = value; } }

    public void AddPurchasedPack(string p)
    {
        // Duplicates are kept; every check uses Contains, so a repeated id does not change
        // filtering.
        purchasedPack.Add(p);

        SaveShop();
    }

    #endregion

    #region Singleton and constructor
    static Shop instance = null;

    public static Shop Instance
    {
        get
        {
            // Created on first access; a new instance starts unloaded, with no purchases, until
            // LoadShop runs.
            if (instance == null) 
            { 
                instance = new Shop(); 
            }
            return instance;
        }
    }

    Shop()
    {
        purchasedPack = new List<string>();
    }

    public void Dispose()
    {
        // Only drops the singleton; the static tables stay loaded and are reused by the next
        // instance.
        instance = null;
    }
    #endregion

    #region Public methods

    public void Initialize()
    {
        // The order matters: LoadShop looks up the colors pack through shopPackDictionary, so the
        // pack table must be loaded first.
        LoadShopCategoryDatabase();
        LoadShopPackDatabase();
        LoadShopPackArticleByLevelDatabase();
        LoadShop();
    }

    [NonSerialized] public static List<ShopCategory>                                shopCategoryDatabase             = null;
    public static void LoadShopCategoryDatabase()
    {
        shopCategoryDatabase     = GameDataManager.GetListFromDatabase<ShopCategory>    (SHOP_CATEGORY);
    }
    [NonSerialized] public static List<ShopPack>                                    shopPackDatabase                 = null;
    [NonSerialized] public static Dictionary<string, ShopPack>                      shopPackDictionary               = null;

    public static void LoadShopPackDatabase()
    {
        shopPackDatabase = GameDataManager.GetListFromDatabase<ShopPack>(SHOP_PACK);
        // Rebuilt on every call; Dictionary.Add throws if two rows share an identificationtName.
        shopPackDictionary = new Dictionary<string, ShopPack>();
        for (int i = 0, i_max = shopPackDatabase.Count; i < i_max; i++)
        {
            ShopPack shopPack = shopPackDatabase[i];
            shopPackDictionary.Add(shopPack.identificationtName, shopPack);
        }
    }

    public static ShopPack GetShopPackOfId(string id)
    {
        // The dictionary is still null until LoadShopPackDatabase runs, so calling this earlier
        // throws; an unknown id returns null.
        if (shopPackDictionary.ContainsKey(id))
        {
            return shopPackDictionary[id];
        }
        return null;
    }

    [NonSerialized] public static Dictionary<string, List<ShopPackArticleByLevel>> shopPackArticleByLevelkDatabase    = null;
    public static void LoadShopPackArticleByLevelDatabase()
    {
        List<ShopPackArticleByLevel> dbShopPackArticleByLevelkDatabase = GameDataManager.GetListFromDatabase<ShopPackArticleByLevel>(SHOP_PACK_ARTICLE_BY_LEVEL);
        shopPackArticleByLevelkDatabase = new Dictionary<string, List<ShopPackArticleByLevel>>();
        for(int i = 0, i_max = dbShopPackArticleByLevelkDatabase.Count; i < i_max; i++)
        {
            ShopPackArticleByLevel db = dbShopPackArticleByLevelkDatabase[i];
            // Rows are grouped by pack id in table order; ShopPack.GetArticleAmount takes the
            // first row whose level range fits.
            if(!shopPackArticleByLevelkDatabase.ContainsKey(db.identificationtName))
            {
                shopPackArticleByLevelkDatabase.Add(db.identificationtName, new List<ShopPackArticleByLevel>());
            }
            shopPackArticleByLevelkDatabase[db.identificationtName].Add(db);
        }
    }

    /// <summary>
    /// Returns the packs to show, in table order; promos must not be null. Only packs named in
    /// promos go through the purchase and timed-window checks. A pack not listed is shown whenever
    /// it is active, unlocked, in season and has enough colors, apart from the coaster rule below.
    /// Example: a bought welcome pack listed in promos is skipped, but the same pack left out of
    /// promos is returned.
    /// </summary>
    public List<ShopPack> GetShopPacks(string[] promos)
    {
        List<ShopPack> list = new List<ShopPack>();
        if (shopPackDatabase != null) 
        {
            for (int i = 0, i_max = shopPackDatabase.Count; i < i_max; i++)
            {
                ShopPack shopPack = shopPackDatabase[i];
                // levelUnlock is inclusive: a pack with levelUnlock 5 shows from player level 5.
                if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    // An empty seasonal value matches every season.
                    if (shopPack.seasonal == string.Empty || shopPack.seasonal == SeasonalManager.Instance.Seasonal)
                    {
                        // The regular coaster pack is hidden while the coaster discount window is
                        // open.
                        if (shopPack.identificationtName == CARD_PACK_COASTERS && IsCoasterPackAllowed())
                        {
                            continue;
                        }
                        CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
                        // A pack that forces colors needs enough colors in the color table that
                        // its card pack includes: the colors pack needs at least one, and other
                        // packs need at least forcedColor. Example: forcedColor 3 with two
                        // included colors skips the pack.
                        if (cardPack != null && cardPack.forcedColor > 0)
						{
                            List<BaseCardData> pack_color_in_ressources = new List<BaseCardData>();
                            List<ColorData> colorDatabase = CardDatabase.ColorDatabase;
							for (int j = 0, j_max = colorDatabase.Count; j < j_max; j++) 
							{
								ColorData data = colorDatabase[j];
								if (!CardDatabase.IsInclude(data, cardPack)) { continue; }
                                pack_color_in_ressources.Add(data);
							}
							if (shopPack.identificationtName == PACK_COLORS)
                            {
                                if (pack_color_in_ressources.Count <= 0)
                                {
                                    continue;
                                }
                            }else if(pack_color_in_ressources.Count < cardPack.forcedColor)
                            {
                                continue;
                            }
                        }

                        bool isPromo = false;
						// A pack counts as a promo if its id appears anywhere in promos.
						for (int j = 0, j_max = promos.Length; j < j_max; j++) 
						{
							if (promos[j] == shopPack.identificationtName) 
							{
								isPromo = true;
							}
						}
						if (isPromo)
						{
                            // The discount coaster and level-up packs depend only on their
                            // windows, not on purchase history.
                            if (shopPack.identificationtName == CARD_PACK_COASTERS_50OFF)
                            {
                                if (!IsCoasterPackAllowed())
                                {
                                    continue;
                                }
                            } else if (shopPack.identificationtName == CARD_PACK_LEVEL)
                            {
                                if (!IsLevelPackAllowed())
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // The remaining promo packs are one-time: once bought, they are
                                // skipped.
                                if (purchasedPack.Contains(shopPack.identificationtName))
                                {
                                    continue;
                                }
                                if (shopPack.identificationtName == CARD_PACK_WELCOME)
                                {
                                    // The update may open or restart this window just before it is
                                    // tested, so the call that meets the conditions can already
                                    // show the pack.
                                    UpdateStarterPack();
                                    if (!IsStarterPackAllowed())
                                    {
                                        continue;
                                    }
                                }
                                else if (shopPack.identificationtName == CARD_PACK_PROGRESSION_1)
                                {
                                    UpdateProgressionPack1();
                                    if (!IsProgressionPack1Allowed())
                                    {
                                        continue;
                                    }
                                }
                                else if (shopPack.identificationtName == CARD_PACK_PROGRESSION_2)
                                {
                                    UpdateProgressionPack2();
                                    if (!IsProgressionPack2Allowed())
                                    {
                                        continue;
                                    }
                                }
                                else if (shopPack.identificationtName == CARD_PACK_PROGRESSION_3)
                                {
                                    UpdateProgressionPack3();
                                    if (!IsProgressionPack3Allowed())
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
						list.Add(shopPack);
					}
				}
			}
		}


        return list;
    }

    /// <summary>
    /// Before LoadShop has run, nothing is written; the game is closed with a localized error
    /// instead.
    /// </summary>
    public void SaveShop()
    {
        if (!isLoaded)
        {
            string error = Localization.Instance.GetLocalizedString("error_save_before_load");
            ParkManager.currentParkManager.CloseGame(error, "Shop:SaveShop");
            return;
        }
        ShopSaveData data1 = SaveData<Shop, ShopSaveData>.CreateSaveDataObject(this);
        data1.Save();
    }

	private bool isLoaded = false;
	public void LoadShop()
	{
		// Marked as loaded before reading, so with no save data later saves still work and the
		// instance keeps its empty state from the constructor.
		isLoaded = true;
		ShopSaveData data = SaveData<Shop, ShopSaveData>.LoadSaveData();
		if (data == null) { return; }
        // Fields are assigned directly rather than through the saving properties, so no save runs
        // during loading.
        purchasedPack = new List<string>();
        if(data.purchasedPack!= null)
            purchasedPack.AddRange(data.purchasedPack);

        starterPackStart = JsonUtilityX.String2DateTime(data.starterPackStart);
        progressionPack1Start = JsonUtilityX.String2DateTime(data.progressionPack1Start);
        progressionPack2Start = JsonUtilityX.String2DateTime(data.progressionPack2Start);
        progressionPack3Start = JsonUtilityX.String2DateTime(data.progressionPack3Start);
        coasterPackStart = JsonUtilityX.String2DateTime(data.coasterPackStart);
        levelPackStart = JsonUtilityX.String2DateTime(data.levelPackStart);

        // Owners of the colors pack, whether bought or received under the gift id, get a pack of
        // every color that the colors card pack currently includes, opened on each load.
        if (purchasedPack.Contains(PACK_COLORS) || purchasedPack.Contains("Gift_Admin_Colors_Pack"))
        {
            ShopPack shopPackOfId = GetShopPackOfId(PACK_COLORS);
            if(shopPackOfId != null)
            {
                CardPack cardPack = CardPack.GetCardPackOfPackId(shopPackOfId.articlePack);
                if (cardPack != null)
                {
                    List<BaseCardData> pack_color_in_ressources = new List<BaseCardData>();
                    List<ColorData> colorDatabase = CardDatabase.ColorDatabase;
                    for (int j = 0, j_max = colorDatabase.Count; j < j_max; j++)
                    {
                        ColorData colorData = colorDatabase[j];
                        if (!CardDatabase.IsInclude(colorData, cardPack)) { continue; }
                        pack_color_in_ressources.Add(colorData);
                    }
                    if (pack_color_in_ressources.Count > 0)
                    {
                        CardPack packToOpen = new CardPack();
                        for (int i = 0, i_max = pack_color_in_ressources.Count; i < i_max; i++)
                        {
                            packToOpen.AddCard(pack_color_in_ressources[i]);
                        }
                        packToOpen.identificationName = "ownFutureColors";
                        packToOpen.OpenPack();
                    }
                }
            }
        }
	}

    /// <summary>
    /// CloseShopUi is the counterpart: it removes the shop view, adds back the HUD views and
    /// dispatches the normal game state and back-from-store events.
    /// </summary>
    public void OpenShopUi(ShopCategoryEnum defaultCategory = ShopCategoryEnum.None)
    {
        MainHUDView.ClearScreen();
        ViewManager viewManager = ViewManager.Instance;
        viewManager.UpdateView((int)ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
        viewManager.RemoveView((int)ViewID.MAIN_HUD_ICON_GROUP);
        viewManager.AddView((int)ViewID.ShopView, defaultCategory);
        EventSystem.Dispatch(GameStateEvent.CleanUIGameState);
    }
    public void CloseShopUi()
    {
        ViewManager viewManager = ViewManager.Instance;
        viewManager.RemoveView((int)ViewID.ShopView);
        viewManager.AddView((int)ViewID.INFO_ARCHITECTURE);
        viewManager.AddView((int)ViewID.MAIN_HUD_ICON_GROUP);
        viewManager.AddView((int)ViewID.MAIN_HUD_BUILD);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        EventSystem.Dispatch(Evrivik.RCTM.UI.UIEvent.onBackFromStore);


	}

    public void UpdateStarterPack()
    {
        UpdateProgressionPack(ref starterPackStart, CARD_PACK_WELCOME);
    }

    public void UpdateProgressionPack1()
    {
        UpdateProgressionPack(ref progressionPack1Start, CARD_PACK_PROGRESSION_1);
    }
    public void UpdateProgressionPack2()
    {
        UpdateProgressionPack(ref progressionPack2Start, CARD_PACK_PROGRESSION_2);
    }
    public void UpdateProgressionPack3()
    {
        UpdateProgressionPack(ref progressionPack3Start, CARD_PACK_PROGRESSION_3);
    }

    /// <summary>
    /// Opens or restarts the timed window for packId. Nothing happens until tutorial sequence 9 is
    /// complete, the pack is unbought and no timed offer window is currently open, so at most one
    /// of the four is open at a time. Assigning through the ref bypasses the property setter, so
    /// the first-open branch does not save, while the restart branch calls SaveShop.
    /// </summary>
    public void UpdateProgressionPack(ref DateTime? progressionPackStart, string packId)
    {
        if (TutorialManager.Instance.IsSequenceCompleted(9) && 
            !purchasedPack.Contains(packId) && 
            !IsProgressionPackAllowed(StarterPackStart, CARD_PACK_WELCOME) && 
            !IsProgressionPackAllowed(ProgressionPack1Start, CARD_PACK_PROGRESSION_1) && 
            !IsProgressionPackAllowed(ProgressionPack2Start, CARD_PACK_PROGRESSION_2) &&
            !IsProgressionPackAllowed(ProgressionPack3Start, CARD_PACK_PROGRESSION_3))
        {
            // A null time from TimeManager leaves the window unchanged.
            DateTime? now = TimeManager.Instance.GetDateTime();
            if (now.HasValue)
            {
                ShopPack shopPackOfId = GetShopPackOfId(packId);
                if (shopPackOfId != null && shopPackOfId.isActive && shopPackOfId.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    if (shopPackOfId.seasonal == string.Empty || shopPackOfId.seasonal == SeasonalManager.Instance.Seasonal)
                    {
                        // On the first opening, no weekday or age rule applies.
                        if (!progressionPackStart.HasValue)
                        {
                            progressionPackStart = now;
                        }
                        else if ((now.Value.DayOfWeek == DayOfWeek.Friday || now.Value.DayOfWeek == DayOfWeek.Saturday || now.Value.DayOfWeek == DayOfWeek.Sunday) &&
                                ((!StarterPackStart.HasValue || now.Value.Subtract(StarterPackStart.Value).TotalDays > 7) && (!ProgressionPack1Start.HasValue || now.Value.Subtract(ProgressionPack1Start.Value).TotalDays > 7) && (!ProgressionPack2Start.HasValue || now.Value.Subtract(ProgressionPack2Start.Value).TotalDays > 7) && (!ProgressionPack3Start.HasValue || now.Value.Subtract(ProgressionPack3Start.Value).TotalDays > 7)) &&
                                (progressionPackStart.HasValue && starterPackStart.HasValue && progressionPackStart.Value <= starterPackStart.Value || (!starterPackStart.HasValue || purchasedPack.Contains(CARD_PACK_WELCOME))) &&
                                (progressionPackStart.HasValue && ProgressionPack1Start.HasValue && progressionPackStart.Value <= ProgressionPack1Start.Value || (!ProgressionPack1Start.HasValue || purchasedPack.Contains(CARD_PACK_PROGRESSION_1))) &&
                                (progressionPackStart.HasValue && ProgressionPack2Start.HasValue && progressionPackStart.Value <= ProgressionPack2Start.Value || (!ProgressionPack2Start.HasValue || purchasedPack.Contains(CARD_PACK_PROGRESSION_2))) &&
                                (progressionPackStart.HasValue && ProgressionPack3Start.HasValue && progressionPackStart.Value <= ProgressionPack3Start.Value || (!ProgressionPack3Start.HasValue || purchasedPack.Contains(CARD_PACK_PROGRESSION_3))))
                        {
                            // A restart needs a Friday, Saturday or Sunday, every opened window
                            // older than 7 days, and this pack's start no later than that of every
                            // other opened, unbought offer, so the oldest one returns. Example: on
                            // a Friday, welcome opened 10 days ago and progression 1 opened 20
                            // days ago, both unbought; progression 1 restarts and welcome does
                            // not.
                            progressionPackStart = now;
                            SaveShop();
                        }
                    }
                }
            }
        }
    }

    public bool IsStarterPackAllowed()
    {
        return IsProgressionPackAllowed(StarterPackStart, CARD_PACK_WELCOME);
    }

    public bool IsProgressionPack1Allowed()
    {
        return IsProgressionPackAllowed(ProgressionPack1Start, CARD_PACK_PROGRESSION_1);
    }

    public bool IsProgressionPack2Allowed()
    {
        return IsProgressionPackAllowed(ProgressionPack2Start, CARD_PACK_PROGRESSION_2);
    }
    public bool IsProgressionPack3Allowed()
    {
        return IsProgressionPackAllowed(ProgressionPack3Start, CARD_PACK_PROGRESSION_3);
    }

    /// <summary>
    /// True while the window is open: started, tutorial sequence 9 done, not bought, and
    /// TimeManager does not report STARTER_PACK_DURATION as over since the start. A pack that is
    /// missing, inactive, locked or out of season is never allowed.
    /// </summary>
    public bool IsProgressionPackAllowed(DateTime? progressionPackStart, string packId)
    {
        ShopPack shopPackOfId = GetShopPackOfId(packId);
        if (shopPackOfId != null && shopPackOfId.isActive && shopPackOfId.levelUnlock <= Account.Instance.PlayerLevel)
        {
            if (shopPackOfId.seasonal == string.Empty || shopPackOfId.seasonal == SeasonalManager.Instance.Seasonal)
            {
                return  progressionPackStart.HasValue 
                    && TutorialManager.Instance.IsSequenceCompleted(9)
                    && !purchasedPack.Contains(packId)
                    && !TimeManager.Instance.IsTimeOver(STARTER_PACK_DURATION, progressionPackStart);
            }
        }
        return false;
    }

	/// <summary>
	/// Checks the discount coaster pack's row but not its season, and resets the window to now on
	/// every call while the checks pass.
	/// </summary>
	public void StartCoasterPack()
	{
		ShopPack shopPackOfId = GetShopPackOfId(CARD_PACK_COASTERS_50OFF);
		if (shopPackOfId != null && shopPackOfId.isActive && Account.Instance.PlayerLevel >= shopPackOfId.levelUnlock) 
		{
			DateTime? now = TimeManager.Instance.GetDateTime ();
			if (now.HasValue) 
			{
				CoasterPackStart = now;
			}
		}
	}

	/// <summary>
	/// Depends only on the start time; purchases and the pack's active flag are not checked here.
	/// </summary>
	public bool IsCoasterPackAllowed()
	{
		return   CoasterPackStart.HasValue 
			 && !TimeManager.Instance.IsTimeOver (STARTER_PACK_DURATION, CoasterPackStart);
    }

    /// <summary>
    /// Same rules as StartCoasterPack, applied to the level-up pack; the setter saves.
    /// </summary>
    public void StartLevelPack()
    {
        ShopPack shopPackOfId = GetShopPackOfId(CARD_PACK_LEVEL);
        if (shopPackOfId != null && shopPackOfId.isActive && Account.Instance.PlayerLevel >= shopPackOfId.levelUnlock)
        {
            DateTime? now = TimeManager.Instance.GetDateTime();
            if (now.HasValue)
            {
                LevelPackStart = now;
            }
        }
    }

    public bool IsLevelPackAllowed()
    {
        return LevelPackStart.HasValue
             && !TimeManager.Instance.IsTimeOver(STARTER_PACK_DURATION, LevelPackStart);
    }
    #endregion
}
