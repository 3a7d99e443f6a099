/*
 * Runs the shop's promotion carousel and the promo cards inside its slides. RefreshPromotionPanel
 * rebuilds everything: it switches banners on and off from shop pack state, then fills each promo
 * card's pack, title, sticker and sample card images. SetPromotionIndex picks a target slide, and
 * Update eases the horizontal scrollbar toward it, then moves on by itself after five idle
 * seconds. Once per second, Update also refreshes the countdown texts and rebuilds the panel when
 * the shown progression pack changes or a countdown reaches zero. The currentPromotion fields are
 * written by SetPromotionIndex and read by Update, and shownProgressionPack links
 * RefreshProgressionPack to UpdateProgressionPack.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// Scene component whose serialized references are assigned in the inspector; each optional
    /// reference is null-checked before use, so a prefab can leave out any promo card or label.
    /// </summary>
    public class ShopPromo : MonoBehaviour
    {
        [SerializeField]
        private GameObject promoParent;
        [SerializeField]
        private ScrollRect promotionScrollRect;
        [SerializeField]
        private RectTransform promotionContent;
        [SerializeField]
        private Button nextPromotion;
        [SerializeField]
        private Button prevPromotion;

        /// <summary>
        /// Parallel arrays: banners[i] is the carousel slide for the pack or season named
        /// bannerNames[i]. Loops run to bannerNames.Length and index banners with the same i, so
        /// banners must be at least as long.
        /// </summary>
        public string[] bannerNames;
        public GameObject[] banners;

        [SerializeField]
        private ShopButton promoXmasCardView;
        [SerializeField]
        private Text promoXmasTitle;
        [SerializeField]
        private Text promoXmasSticker;

        [SerializeField]
        private ShopButton promoVltineCardView;
        [SerializeField]
        private Text promoVltineTitle;
        [SerializeField]
        private Text promoVltineSticker;

        [SerializeField]
        private ShopButton promoEasterCardView;
        [SerializeField]
        private Text promoEasterTitle;
        [SerializeField]
        private Text promoEasterSticker;

        [SerializeField]
        private ShopButton promoWelcomeCardView;
        [SerializeField]
        private Text promoWelcomeHead;
        [SerializeField]
        private Text promoWelcomeTitle;
        [SerializeField]
        private Text promoWelcomeSticker;
        [SerializeField]
        private Text promoWelcomeCoins;
        [SerializeField]
        private Text promoWelcomeTickets;
        [SerializeField]
        private Text promoWelcomeCards;
        [SerializeField]
        private Text promoWelcomeEndsIn;

        [SerializeField]
        private ShopButton promoCoasterCardView;
        [SerializeField]
        private Text promoCoasterTitle;
        [SerializeField]
        private Text promoCoasterSticker;
        [SerializeField]
        private Text promoCoasterEndsIn;
        [SerializeField]
        private Image[] promoCoasterImg;

        [SerializeField]
        private ShopButton promoLevelCardView;
        [SerializeField]
        private Text promoLevelTitle;
        [SerializeField]
        private Text promoLevelSticker;
        [SerializeField]
        private Text promoLevelEndsIn;
        [SerializeField]
        private Image[] promoLevelImg;

        [SerializeField]
        private ShopButton promoColorCardView;
        [SerializeField]
        private Text promoColorTitle;
        [SerializeField]
        private Text promoColorSticker;
        [SerializeField]
        private Image[] promoColorImg;
        [SerializeField]
        private Image[] promoColorImgSec;

        /// <summary>
        /// Optional; when set, promo cards get it and clicks confirm a purchase through its
        /// buttons, and when null a click opens the shop UI at the pack's category instead.
        /// </summary>
        public ShopView shopView;

        /// <summary>
        /// Position among the active children of promotionContent, kept between 0 and the last
        /// active index by SetPromotionIndex.
        /// </summary>
        private int currentPromotionIndex;
        /// <summary>
        /// Start and end are horizontal scrollbar values in 0..1 captured by SetPromotionIndex;
        /// Update interpolates between them.
        /// </summary>
        private float currentPromotionStart;
        private float currentPromotionEnd;
        /// <summary>
        /// Multiplies elapsed time in the tween, so a slide takes 1/speed seconds: 5 gives 0.2 s, 3
        /// about 0.33 s, 1 a full second.
        /// </summary>
        private float currentPromotionSpeed = 1.0f;
        /// <summary>
        /// Seconds since the current tween began; at 1 or more Update treats the carousel as idle.
        /// </summary>
        private float currentPromotionLerp;
        /// <summary>
        /// Idle seconds since the tween finished; above 5 Update moves to the next slide.
        /// </summary>
        private float currentPromotionCycling;
        /// <summary>
        /// Makes the once-per-second block in Update run on the very first frame instead of waiting
        /// for nextTime.
        /// </summary>
        private bool firstUpdate = true;
        private float nextTime;

        /// <summary>
        /// Shop pack id of the welcome or progression pack on display, or null when none;
        /// UpdateProgressionPack compares against it to detect a change.
        /// </summary>
        private string shownProgressionPack;

        /// <summary>
        /// Shop pack ids (CardPack_ prefix) are looked up with Shop.GetShopPackOfId, card pack ids
        /// (Pack_ prefix) with CardPack.GetCardPackOfPackId, and the remaining strings are
        /// localization keys.
        /// </summary>
        private static readonly string CardPack_Xmas = "CardPack_Xmas";
        private static readonly string Pack_Special_Christmas = "Pack_Special_Christmas";
        private static readonly string shop_promo__title__xmas = "shop_promo__title__xmas";
        private static readonly string shop_promo__sticker__xmas = "shop_promo__sticker__xmas";

        private static readonly string CardPack_Valentine = "CardPack_Valentine";
        private static readonly string Pack_Special_Valentine = "Pack_Special_Valentine";
        private static readonly string shop_promo__title__vltine = "shop_promo__title__vltine";
        private static readonly string shop_promo__sticker__vltine = "shop_promo__sticker__vltine";

        private static readonly string CardPack_Easter = "CardPack_Easter";
        private static readonly string Pack_Special_Easter = "Pack_Special_Easter";
        private static readonly string shop_promo__title__easter = "shop_promo__title__easter";
        private static readonly string shop_promo__sticker__easter = "shop_promo__sticker__easter";

        private static readonly string CardPack_Welcome = "CardPack_Welcome";
        private static readonly string Pack_BundleStarter = "Pack_BundleStarter";
        /// <summary>
        /// Each progression step pairs a shop pack id with the card pack id RefreshProgressionPack
        /// loads for it.
        /// </summary>
        private static readonly string SHOP_PACK_PROGRESSION_1 = "CardPack_Progression_01";
        private static readonly string CARD_PACK_PROGRESSION_1 = "Pack_BundleProgression01";
        private static readonly string SHOP_PACK_PROGRESSION_2 = "CardPack_Progression_02";
        private static readonly string CARD_PACK_PROGRESSION_2 = "Pack_BundleProgression02";
        private static readonly string SHOP_PACK_PROGRESSION_3 = "CardPack_Progression_03";
        private static readonly string CARD_PACK_PROGRESSION_3 = "Pack_BundleProgression03";
        private static readonly string view__main_hud__shop_promo__promo_welcome = "view__main_hud__shop_promo__promo_welcome";
        private static readonly string shop_promo__title__welcome = "shop_promo__title__welcome";
        private static readonly string shop_promo__sticker__welcome = "shop_promo__sticker__welcome";

        private static readonly string CardPack_Coasters_50Off = "CardPack_Coasters_50Off";
        private static readonly string Pack_Special_Discounted_Coasters = "Pack_Special_Discounted_Coasters";
        private static readonly string shop_promo__title__coaster = "shop_promo__title__coaster";
        /// <summary>
        /// Localization key used for every countdown label; it is formatted with whole hours and
        /// remaining minutes.
        /// </summary>
        private static readonly string view__main_hud__free_pack__counter_message = "view__main_hud__free_pack__counter_message";

        private static readonly string LEVEL_CARD_PACK = "Pack_Shop_Levelup";
        private static readonly string LEVEL_SHOP_PACK = "CardPack_Levelup";
        private static readonly string shop_promo__title__level = "shop_promo__title__level";
        private static readonly string shop_promo__sticker__level = "shop_promo__sticker__level";

        private static readonly string Pack_Colors = "Pack_Colors";
        private static readonly string shop_promo__title__color = "shop_promo__title__color";
        private static readonly string shop_promo__sticker__color = "shop_promo__sticker__color";

        /// <summary>
        /// Called when the panel needs a full rebuild, including from Update when a countdown
        /// expires or the progression pack changes; it ends by jumping back to the first slide.
        /// </summary>
        public void RefreshPromotionPanel(ShopCategoryEnum shopCategory = ShopCategoryEnum.None)
        {
            // disable all banners
            for (int i = 0, n = bannerNames.Length; i < n; ++i)
            {
                // Slots may be empty in the inspector, so each one is checked before being
                // switched off.
                if (banners[i])
                {
                    banners[i].SetActive(false);
                }
            }

            // store the active banners
            var shopBannerCounter = 0;
            // A pack qualifies for a banner only when it is active and its unlock level is at or
            // below the player's level.
            var shopPacks = Shop.Instance.GetShopPacks(bannerNames);
            for (int j = 0, jm = shopPacks.Count; j < jm; ++j)
            {
                var shopPack = shopPacks[j];
                if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    for (int i = 0, n = bannerNames.Length; i < n; ++i)
                    {
                        // A banner matches either by exact pack id, or, while a season is running,
                        // when the banner is named after the current season and the pack belongs
                        // to that season; with an empty Seasonal only exact ids match.
                        if (shopPack.identificationtName == bannerNames[i]
                            || (SeasonalManager.Instance.Seasonal != string.Empty && bannerNames[i] == SeasonalManager.Instance.Seasonal
                            && shopPack.seasonal == SeasonalManager.Instance.Seasonal))
                        {
                            if (banners[i])
                            {
                                // The GameObject is renamed to its banner name because
                                // UI_ClickPromotion maps the visible slide back to a pack through
                                // panel.name.
                                banners[i].name = bannerNames[i];
                                banners[i].SetActive(true);
                                // Counts activations, not distinct banners: a season banner
                                // matched by several packs is counted once per pack. Only the test
                                // for more than zero at the end uses it.
                                shopBannerCounter++;

                                if (shopView)
                                {
                                    // When the shop has an active button for this pack, the banner
                                    // becomes the first sibling and so slide 0; if several
                                    // qualify, the last one processed ends up leftmost.
                                    for (int k = 0, km = shopView.shopButtons.Count; k < km; ++k)
                                    {
                                        var shopButn = shopView.shopButtons[k];
                                        if (shopButn.shopPack.identificationtName == bannerNames[i])
                                        {
                                            if(shopButn.gameObject.activeSelf)
                                            {
                                                banners[i].transform.SetAsFirstSibling();
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Speed used by the SetPromotionIndex(0) call at the end, so the reset to the first
            // slide takes about 0.2 s.
            this.currentPromotionSpeed = 5f;

            // Each seasonal card is shown only when its pack exists, is active, unlocked, and
            // tagged with the current season; with no season running the whole block is skipped
            // and the card's active state is left as it was.
            if (SeasonalManager.Instance.Seasonal != string.Empty)
            {
                ShopPack shopPackXmas = null;
                CardPack cardPackXmas = null;
                // Lookups happen only when a card view is assigned; otherwise both stay null and
                // the block below does nothing.
                if (promoXmasCardView)
                {
                    shopPackXmas = Shop.GetShopPackOfId(CardPack_Xmas);
                    cardPackXmas = CardPack.GetCardPackOfPackId(Pack_Special_Christmas);
                }
                if (promoXmasCardView)
                {
                    if (shopPackXmas != null && cardPackXmas != null
                        && shopPackXmas.isActive && shopPackXmas.levelUnlock <= Account.Instance.PlayerLevel && shopPackXmas.seasonal == SeasonalManager.Instance.Seasonal)
                    {
                        promoXmasCardView.shopPack = shopPackXmas;
                        promoXmasCardView.shopView = shopView;
                        promoXmasCardView.Refresh();
                    }
                    else
                    {
                        promoXmasCardView.gameObject.SetActive(false);
                    }
                }

                if (promoXmasTitle)
                {
                    promoXmasTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__xmas);
                }
                if (promoXmasSticker)
                {
                    // The localized sticker text must contain a {0} placeholder, which receives
                    // the constant passed here.
                    promoXmasSticker.text = string.Format(Localization.Instance.GetLocalizedString(shop_promo__sticker__xmas), 10);
                }
            }

            if (SeasonalManager.Instance.Seasonal != string.Empty)
            {
                ShopPack shopPackVltine = null;
                CardPack cardPackVltine = null;
                if (promoVltineCardView)
                {
                    shopPackVltine = Shop.GetShopPackOfId(CardPack_Valentine);
                    cardPackVltine = CardPack.GetCardPackOfPackId(Pack_Special_Valentine);
                }
                if (promoVltineCardView)
                {
                    if (shopPackVltine != null && cardPackVltine != null
                        && shopPackVltine.isActive && shopPackVltine.levelUnlock <= Account.Instance.PlayerLevel && shopPackVltine.seasonal == SeasonalManager.Instance.Seasonal)
                    {
                        promoVltineCardView.shopPack = shopPackVltine;
                        promoVltineCardView.shopView = shopView;
                        promoVltineCardView.Refresh();
                    }
                    else
                    {
                        promoVltineCardView.gameObject.SetActive(false);
                    }
                }

                if (promoVltineTitle)
                {
                    promoVltineTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__vltine);
                }
                if (promoVltineSticker)
                {
                    // Same pattern as the other seasonal stickers, with this card's own constant
                    // as the format argument.
                    promoVltineSticker.text = string.Format(Localization.Instance.GetLocalizedString(shop_promo__sticker__vltine), 15);
                }
            }

            if (SeasonalManager.Instance.Seasonal != string.Empty)
            {
                ShopPack shopPackEaster = null;
                CardPack cardPackEaster = null;
                if (promoEasterCardView)
                {
                    shopPackEaster = Shop.GetShopPackOfId(CardPack_Easter);
                    cardPackEaster = CardPack.GetCardPackOfPackId(Pack_Special_Easter);
                }
                if (promoEasterCardView)
                {
                    if (shopPackEaster != null && cardPackEaster != null
                        && shopPackEaster.isActive && shopPackEaster.levelUnlock <= Account.Instance.PlayerLevel && shopPackEaster.seasonal == SeasonalManager.Instance.Seasonal)
                    {
                        promoEasterCardView.shopPack = shopPackEaster;
                        promoEasterCardView.shopView = shopView;
                        promoEasterCardView.Refresh();
                    }
                    else
                    {
                        promoEasterCardView.gameObject.SetActive(false);
                    }
                }

                if (promoEasterTitle)
                {
                    promoEasterTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__easter);
                }
                if (promoEasterSticker)
                {
                    // Same pattern again for the Easter sticker and its constant.
                    promoEasterSticker.text = string.Format(Localization.Instance.GetLocalizedString(shop_promo__sticker__easter), 26);
                }
            }

            // Runs after the banner loop so that it can override the welcome and progression
            // banners set there, showing only the current progression pack's banner.
            this.RefreshProgressionPack();

            // Unlike the seasonal cards, the coaster card has no season check; it needs only both
            // packs present, the shop pack active, and the level unlocked.
            var shopePackCoaster = Shop.GetShopPackOfId(CardPack_Coasters_50Off);
            var cardPackCoaster = CardPack.GetCardPackOfPackId(Pack_Special_Discounted_Coasters);
            if (promoCoasterCardView)
            {
                if (shopePackCoaster != null && cardPackCoaster != null
                        && shopePackCoaster.isActive && shopePackCoaster.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    promoCoasterCardView.shopPack = shopePackCoaster;
                    promoCoasterCardView.shopView = shopView;
                    promoCoasterCardView.Refresh();
                }
                else
                {
                    promoCoasterCardView.gameObject.SetActive(false);
                }
            }
            if (promoCoasterTitle)
            {
                promoCoasterTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__coaster);
            }
            if (promoCoasterSticker)
            {
                // The sticker is formatted from the shop_promo__sticker__welcome key with 50 as
                // its argument.
                promoCoasterSticker.text = string.Format(Localization.Instance.GetLocalizedString(shop_promo__sticker__welcome), 50);
            }

            // Shuffled slot indices spread the chosen cards over random image slots: with 3 slots
            // shuffled to [2,0,1], the first eligible card fills slot 2, the second slot 0, the
            // third slot 1.
            var imgCoasterIndexList = Enumerable.Range(0, this.promoCoasterImg.Length).ToList();
            ListTool.Shuffle(imgCoasterIndexList);
            var imgCoasterIndex = 0;
            // Takes eligible cards in database order until every slot is used; slots never reached
            // keep their previous sprite and enabled state.
            for (int i = 0, im = CardDatabase.AllCardDatabase.Count; i < im; ++i)
            {
                var cardData = CardDatabase.AllCardDatabase[i];
                if (cardData.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    if (imgCoasterIndex >= this.promoCoasterImg.Length)
                    {
                        break;
                    }

                    // Only BaseSet and SpecialInsert cards are shown as coaster samples.
                    if (cardData.cardType != CardTypeEnum.BaseSet && cardData.cardType != CardTypeEnum.SpecialInsert)
                    {
                        continue;
                    }

                    // A card tied to a season other than the current one is skipped unless the
                    // player already owns it.
                    if (cardData.seasonal != string.Empty && cardData.seasonal != SeasonalManager.Instance.Seasonal &&
                        CardInventory.Instance.GetOwnedCardById(cardData.identificationName) == null)
                    {
                        continue;
                    }

                    var imgCoaster = this.promoCoasterImg[imgCoasterIndexList[imgCoasterIndex]];
                    if (imgCoaster)
                    {
                        imgCoaster.enabled = true;
                        // A card with no sprite hides its slot, but the slot is still used up
                        // because the index advances below.
                        Sprite img = cardData.GetImage("Items/ItemImages/");
                        if (img)
                        {
                            imgCoaster.sprite = img;
                        }
                        else
                        {
                            imgCoaster.enabled = false;
                        }
                    }

                    imgCoasterIndex++;
                }
            }

            var shopePackLevel = Shop.GetShopPackOfId(LEVEL_SHOP_PACK);
            var cardPackLevel = CardPack.GetCardPackOfPackId(LEVEL_CARD_PACK);
            if (promoLevelCardView)
            {
                if (shopePackLevel != null && cardPackLevel != null
                        && shopePackLevel.isActive && shopePackLevel.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    promoLevelCardView.shopPack = shopePackLevel;
                    promoLevelCardView.shopView = shopView;
                    promoLevelCardView.Refresh();
                }
                else
                {
                    promoLevelCardView.gameObject.SetActive(false);
                }
            }
            if (promoLevelTitle)
            {
                promoLevelTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__level);
            }
            if (promoLevelSticker)
            {
                promoLevelSticker.text = Localization.Instance.GetLocalizedString(shop_promo__sticker__level);
            }

            // Searches backward from the player's level: pass j takes cards unlocking exactly at
            // level minus j, for up to 100 levels. At level 12 with 4 slots, cards from level 12
            // fill first, then 11, and so on until all 4 are used.
            var imgLevelIndexList = Enumerable.Range(0, this.promoLevelImg.Length).ToList();
            ListTool.Shuffle(imgLevelIndexList);
            var imgLevelIndex = 0;
            for (int j = 0; j < 100; j++)
            {
                if (imgLevelIndex >= this.promoLevelImg.Length)
                {
                    break;
                }

                for (int i = 0, im = CardDatabase.AllCardDatabase.Count; i < im; ++i)
                {
                    if (imgLevelIndex >= this.promoLevelImg.Length)
                    {
                        break;
                    }

                    var cardData = CardDatabase.AllCardDatabase[i];
                    // No card type filter here, unlike the coaster loop, so any unlocked card type
                    // can appear.
                    if (cardData.levelUnlock == (Account.Instance.PlayerLevel - j))
                    {
                        if (cardData.seasonal != string.Empty && cardData.seasonal != SeasonalManager.Instance.Seasonal &&
                            CardInventory.Instance.GetOwnedCardById(cardData.identificationName) == null)
                        {
                            continue;
                        }

                        var imgLevel = this.promoLevelImg[imgLevelIndexList[imgLevelIndex]];
                        if (imgLevel)
                        {
                            imgLevel.enabled = true;
                            Sprite img = cardData.GetImage("Items/ItemImages/");
                            if (img)
                            {
                                imgLevel.sprite = img;

                                // Child 0 is an overlay Image: for Color cards it shows the
                                // secondary sprite tinted with the card color, and for other types
                                // it is hidden. A Color card without a secondary sprite leaves the
                                // overlay as it was.
                                if(imgLevel.transform.childCount > 0)
                                {
                                    var secondaryImgLevel = imgLevel.transform.GetChild(0).GetComponent<Image>();
                                    if (secondaryImgLevel != null)
                                    {
                                        if (cardData.cardType == CardTypeEnum.Color)
                                        {
                                            var secondImg = cardData.GetSecondaryImage("Items/ItemImages/");
                                            if (secondImg != null)
                                            {
                                                secondaryImgLevel.sprite = secondImg;
                                                var colorData = cardData as ColorData;
                                                if(colorData != null)
                                                {
                                                    secondaryImgLevel.color = colorData.GetCardColor();
                                                }

                                                secondaryImgLevel.enabled = true;
                                            }
                                        }
                                        else
                                        {
                                            secondaryImgLevel.enabled = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                imgLevel.enabled = false;
                            }
                        }

                        imgLevelIndex++;
                    }
                }
            }

            // The colors promotion uses the same id for both the shop pack and the card pack
            // lookup.
            var shopePackColors = Shop.GetShopPackOfId(Pack_Colors);
            var cardPackColors = CardPack.GetCardPackOfPackId(Pack_Colors);
            if (promoColorCardView)
            {
                if (shopePackColors != null && cardPackColors != null
                        && shopePackColors.isActive && shopePackColors.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    promoColorCardView.shopPack = shopePackColors;
                    promoColorCardView.shopView = shopView;
                    promoColorCardView.Refresh();
                }
                else
                {
                    promoColorCardView.gameObject.SetActive(false);
                }
            }
            if (promoColorTitle)
            {
                promoColorTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__color);
            }
            if (promoColorSticker)
            {
                promoColorSticker.text = Localization.Instance.GetLocalizedString(shop_promo__sticker__color);
            }

            var imgColorIndexList = Enumerable.Range(0, this.promoColorImg.Length).ToList();
            ListTool.Shuffle(imgColorIndexList);
            var imgColorIndex = 0;
            // Draws from the color database, skipping entries for which GetCard returns a value
            // and out-of-season colors the player doesn't own.
            for (int i = 0, im = CardDatabase.ColorDatabase.Count; i < im; ++i)
            {
                var cardData = CardDatabase.ColorDatabase[i];
                if (imgColorIndex >= this.promoColorImg.Length)
                {
                    break;
                }

                if (cardData.GetCard() != null)
                {
                    continue;
                }

                if (cardData.seasonal != string.Empty && cardData.seasonal != SeasonalManager.Instance.Seasonal &&
                            CardInventory.Instance.GetOwnedCardById(cardData.identificationName) == null)
                {
                    continue;
                }

                var imgColor = this.promoColorImg[imgColorIndexList[imgColorIndex]];
                // Both image arrays are indexed with the same shuffled slot, so promoColorImgSec
                // must be at least as long as promoColorImg.
                var imgColorSec = this.promoColorImgSec[imgColorIndexList[imgColorIndex]];
                if (imgColor && imgColorSec)
                {
                    imgColor.enabled = true;
                    imgColorSec.enabled = true;
                    Sprite img = cardData.GetImage("Items/ItemImages/");
                    if (img)
                    {
                        imgColor.sprite = img;

                        var colorData = cardData as ColorData;
                        // The overlay gets the secondary sprite tinted with the color's value, and
                        // its material is cleared so the Image falls back to the default UI
                        // material.
                        imgColorSec.sprite = colorData.GetSecondaryImage("Items/ItemImages/");
                        imgColorSec.color = colorData.GetCardColor();
                        imgColorSec.material = null;
                        imgColorSec.gameObject.SetActive(true);
                    }
                    else
                    {
                        imgColor.enabled = false;
                        imgColorSec.enabled = false;
                    }
                }

                imgColorIndex++;
            }

            // Shown only when the first banner loop activated something; banners switched on by
            // RefreshProgressionPack are not counted here.
            if (this.promoParent)
            {
                this.promoParent.SetActive(shopBannerCounter > 0);
            }

            // Restarts the carousel at the first active slide and re-evaluates which arrow buttons
            // are shown.
            SetPromotionIndex(0);
        }

        /// <summary>
        /// Hooked to the scroll view's end-drag event so that a manual drag always settles on a
        /// whole slide.
        /// </summary>
        public void UI_EndDrag(BaseEventData data)
        {
            SnapToNearest();
        }

        private void SnapToNearest()
        {
            // Starting at -1 makes totalCount end as the last active index (active count minus
            // one), and -1 means no active slides.
            var totalCount = -1;
            var panelHolder = this.promotionContent.transform;
            for (int i = 0, im = panelHolder.childCount; i < im; ++i)
            {
                var child = panelHolder.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    totalCount++;
                }
            }

            if (totalCount != -1)
            {
                int closestIndex = -1;
                float closestDistance = 0;
                int currentIndex = 0;
                for (int i = 0, im = panelHolder.childCount; i < im; ++i)
                {
                    var child = panelHolder.GetChild(i);
                    if (child.gameObject.activeSelf)
                    {
                        // Active slide k sits at scrollbar value k / totalCount: with 4 active
                        // slides the targets are 0, 0.333, 0.667 and 1, so a drag left at 0.4
                        // snaps to index 1. A single slide has target 0.
                        var target = totalCount <= 0 ? 0f : currentIndex / (float)totalCount;
                        var distance = Mathf.Abs(target - this.promotionScrollRect.horizontalScrollbar.value);
                        if (closestIndex == -1 || distance < closestDistance)
                        {
                            closestIndex = currentIndex;
                            closestDistance = distance;
                        }

                        currentIndex++;
                    }

                }

                if (closestIndex != -1)
                {
                    // Snapping uses the fast speed, so the settle takes about 0.2 s.
                    this.currentPromotionSpeed = 5f;
                    this.SetPromotionIndex(closestIndex);
                }
            }
        }

        /// <summary>
        /// No cycle flag is passed, so pressing next on the last slide clamps instead of wrapping.
        /// </summary>
        public void UI_NextPromotion()
        {
            this.currentPromotionSpeed = 3f;
            this.SetPromotionIndex(currentPromotionIndex + 1);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
        }

        public void UI_PreviousPromotion()
        {
            this.currentPromotionSpeed = 3f;
            this.SetPromotionIndex(currentPromotionIndex - 1);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
        }

        /// <summary>
        /// Both arrows are hidden first and only re-shown for valid positions, so with no active
        /// slides the arrows stay hidden and the index stays unchanged.
        /// </summary>
        private void SetPromotionIndex(int index, bool cycle = false)
        {
            if(this.prevPromotion)
            {
                this.prevPromotion.gameObject.SetActive(false);
            }
            if(this.nextPromotion)
            {
                this.nextPromotion.gameObject.SetActive(false);
            }

            var totalCount = -1;
            var panelHolder = this.promotionContent.transform;
            for (int i = 0, im = panelHolder.childCount; i < im; ++i)
            {
                var child = panelHolder.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    totalCount++;
                }
            }

            if (totalCount != -1)
            {
                // With cycle, stepping past either end wraps around: one past the last goes to 0,
                // and -1 goes to the last index. The clamp then bounds any other out-of-range
                // value.
                if (cycle)
                {
                    if(index > totalCount)
                    {
                        index = 0;
                    }
                    else if(index < 0)
                    {
                        index = totalCount;
                    }
                }
                index = Mathf.Clamp(index, 0, totalCount);

                this.currentPromotionIndex = index;
                // The tween starts from the current scrollbar value, so it continues smoothly from
                // wherever a drag or an earlier tween left it.
                this.currentPromotionStart = this.promotionScrollRect.horizontalScrollbar.value;
                this.currentPromotionEnd = totalCount <= 0 ? 0f : index / (float)totalCount;
                // Resetting both timers restarts the tween and delays the next automatic advance
                // until this one has finished and stayed idle for five seconds.
                this.currentPromotionLerp = 0f;
                this.currentPromotionCycling = 0f;

                if(this.prevPromotion && index > 0)
                {
                    this.prevPromotion.gameObject.SetActive(true);
                }
                if(this.nextPromotion && index < totalCount)
                {
                    this.nextPromotion.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Bound to a click on the carousel; it acts on the slide at currentPromotionIndex,
        /// counting only active children in sibling order.
        /// </summary>
        public void UI_ClickPromotion()
        {
            Transform panel = null;
            var panelHolder = this.promotionContent.transform;
            int index = 0;
            for (int i = 0, im = panelHolder.childCount; i < im; ++i)
            {
                var child = panelHolder.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    if (currentPromotionIndex == index)
                    {
                        panel = child;
                        break;
                    }
                    index++;
                }
            }

            if (panel != null)
            {
                if(shopView)
                {
                    ShopButton shopButton = null;
                    for (int i = 0, im = this.shopView.shopButtons.Count; i < im; ++i)
                    {
                        // panel.name holds the banner name set in RefreshPromotionPanel, so it can
                        // match either a pack id or a season name; the first match wins, and with
                        // no match nothing happens.
                        if(shopView.shopButtons[i].shopPack.identificationtName == panel.name || 
                            shopView.shopButtons[i].shopPack.seasonal == panel.name)
                        {
                            shopButton = shopView.shopButtons[i];
                            break;
                        }
                    }

                    if(shopButton != null)
                    {
                        shopButton.ConfirmPurchaseUI();
                    }
                }
                else
                {
                    var shopPacks = Shop.Instance.GetShopPacks(bannerNames);
                    for (int j = 0, jm = shopPacks.Count; j < jm; ++j)
                    {
                        var shopPack = shopPacks[j];
                        if (shopPack.identificationtName == panel.name || shopPack.seasonal == panel.name)
                        {
                            // Without a shop view, the click opens the shop UI at the matching
                            // pack's category instead of confirming a purchase.
                            Shop.Instance.OpenShopUi(shopPack.shopCategory);
                            break;
                        }
                    }
                }
            }
        }

        public void Update()
        {
            // Tween phase: Mathf.Lerp clamps its t at 1, so the value reaches currentPromotionEnd
            // once speed × elapsed time reaches 1. The next frame sees equality and switches to
            // idle.
            if (this.currentPromotionLerp < 1f)
            {
                if (this.promotionScrollRect.horizontalScrollbar.value != this.currentPromotionEnd)
                {
                    this.currentPromotionLerp += Time.deltaTime;

                    this.promotionScrollRect.horizontalScrollbar.value = Mathf.Lerp(
                        this.currentPromotionStart, this.currentPromotionEnd, 
                        this.currentPromotionSpeed * this.currentPromotionLerp);
                }
                else
                {
                    this.currentPromotionLerp = 1f;
                    this.currentPromotionCycling = 0f;
                }
            }
            else
            {
                // Idle phase: after 5 s with no new target it advances with wrap-around at speed
                // 1, so the slide takes a full second.
                this.currentPromotionCycling += Time.deltaTime;

                if(this.currentPromotionCycling > 5f)
                {
                    this.currentPromotionSpeed = 1.0f;
                    this.SetPromotionIndex(currentPromotionIndex + 1, cycle: true);
                }
            }

            // Countdown and pack checks run at most once per second, plus on the first frame.
            if (this.firstUpdate || Time.time >= this.nextTime)
            {
                // May rebuild the whole panel when a different progression pack is now due.
                this.UpdateProgressionPack();

                if (this.promoWelcomeEndsIn && this.promoWelcomeEndsIn.gameObject.activeInHierarchy)
                {
                    // Which timer the welcome countdown shows depends on the pack
                    // RefreshProgressionPack last displayed; an unknown or null pack clears the
                    // text.
                    TimeSpan? delta = null;
                    if (shownProgressionPack != null)
                    {
                        if(shownProgressionPack == CardPack_Welcome)
                        {
                            delta = GetStarterPackDelta();
                        }
                        else if (shownProgressionPack == SHOP_PACK_PROGRESSION_1)
                        {
                            delta = GetProgression1PackDelta();
                        }
                        else if (shownProgressionPack == SHOP_PACK_PROGRESSION_2)
                        {
                            delta = GetProgression2PackDelta();
                        }
                        else if (shownProgressionPack == SHOP_PACK_PROGRESSION_3)
                        {
                            delta = GetProgression3PackDelta();
                        }
                    }

                    if (delta.HasValue)
                    {
                        // Hours come from the truncated TotalHours and minutes from the Minutes
                        // component, both floored at 0. A delta of 26 h 5 min shows 26 and 5, and
                        // an expired delta shows 0 and 0.
                        this.promoWelcomeEndsIn.text = string.Format(
                            Localization.Instance.GetLocalizedString(view__main_hud__free_pack__counter_message), Math.Max(0, (int)delta.Value.TotalHours), Math.Max(0, delta.Value.Minutes));

                        // When a timer expires, a full refresh lets GetProgressionPack move on to
                        // the next pack or hide the card.
                        if (delta.Value.TotalMinutes <= 0)
                        {
                            this.RefreshPromotionPanel();
                        }
                    }
                    else
                    {
                        this.promoWelcomeEndsIn.text = string.Empty;
                    }
                }

                // The coaster countdown follows the same format and expiry rule but reads its own
                // start time.
                if (this.promoCoasterEndsIn && this.promoCoasterEndsIn.gameObject.activeInHierarchy)
                {
                    var delta = GetCoasterPackDelta();
                    if (delta.HasValue)
                    {
                        this.promoCoasterEndsIn.text = string.Format(
                            Localization.Instance.GetLocalizedString(view__main_hud__free_pack__counter_message), Math.Max(0, (int)delta.Value.TotalHours), Math.Max(0, delta.Value.Minutes));

                        if (delta.Value.TotalMinutes <= 0)
                        {
                            this.RefreshPromotionPanel();
                        }
                    }
                    else
                    {
                        this.promoCoasterEndsIn.text = string.Empty;
                    }
                }

                // The level pack countdown follows the same format and expiry rule but reads its
                // own start time.
                if (this.promoLevelEndsIn && this.promoLevelEndsIn.gameObject.activeInHierarchy)
                {
                    var delta = GetLevelPackDelta();
                    if (delta.HasValue)
                    {
                        this.promoLevelEndsIn.text = string.Format(
                            Localization.Instance.GetLocalizedString(view__main_hud__free_pack__counter_message), Math.Max(0, (int)delta.Value.TotalHours), Math.Max(0, delta.Value.Minutes));

                        if (delta.Value.TotalMinutes <= 0)
                        {
                            this.RefreshPromotionPanel();
                        }
                    }
                    else
                    {
                        this.promoLevelEndsIn.text = string.Empty;
                    }
                }

                // Set after any refresh above, so the next check comes one second from now.
                this.nextTime = Time.time + 1.0f;
            }

            this.firstUpdate = false;
        }

        /// <summary>
        /// Fills the single welcome card slot with whichever progression pack GetProgressionPack
        /// chooses, and records its id in shownProgressionPack.
        /// </summary>
        private void RefreshProgressionPack()
        {
            var shopePack = GetProgressionPack();

            CardPack cardPack = null;
            if(shopePack != null)
            {
                // The welcome pack uses fixed localization keys, while each progression pack uses
                // its displayName as the key for both head and title.
                if (shopePack.identificationtName == CardPack_Welcome)
                {
                    cardPack = CardPack.GetCardPackOfPackId(Pack_BundleStarter);

                    if (this.promoWelcomeHead)
                    {
                        this.promoWelcomeHead.text = Localization.Instance.GetLocalizedString(view__main_hud__shop_promo__promo_welcome);
                    }
                    if (this.promoWelcomeTitle)
                    {
                        this.promoWelcomeTitle.text = Localization.Instance.GetLocalizedString(shop_promo__title__welcome);
                    }
                }
                else if (shopePack.identificationtName == SHOP_PACK_PROGRESSION_1)
                {
                    cardPack = CardPack.GetCardPackOfPackId(CARD_PACK_PROGRESSION_1);

                    if (this.promoWelcomeHead)
                    {
                        this.promoWelcomeHead.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                    if (this.promoWelcomeTitle)
                    {
                        this.promoWelcomeTitle.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                }
                else if (shopePack.identificationtName == SHOP_PACK_PROGRESSION_2)
                {
                    cardPack = CardPack.GetCardPackOfPackId(CARD_PACK_PROGRESSION_2);

                    if (this.promoWelcomeHead)
                    {
                        this.promoWelcomeHead.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                    if (this.promoWelcomeTitle)
                    {
                        this.promoWelcomeTitle.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                }
                else if (shopePack.identificationtName == SHOP_PACK_PROGRESSION_3)
                {
                    cardPack = CardPack.GetCardPackOfPackId(CARD_PACK_PROGRESSION_3);

                    if (this.promoWelcomeHead)
                    {
                        this.promoWelcomeHead.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                    if (this.promoWelcomeTitle)
                    {
                        this.promoWelcomeTitle.text = Localization.Instance.GetLocalizedString(shopePack.displayName);
                    }
                }
            }

            if (this.promoWelcomeCardView)
            {
                if (shopePack != null && cardPack != null
                        && shopePack.isActive && shopePack.levelUnlock <= Account.Instance.PlayerLevel)
                {
                    this.promoWelcomeCardView.shopPack = shopePack;
                    this.promoWelcomeCardView.shopView = this.shopView;
                    this.promoWelcomeCardView.Refresh();
                }
                else
                {
                    this.promoWelcomeCardView.gameObject.SetActive(false);
                }
            }
            if (this.promoWelcomeSticker)
            {
                // The sticker is always formatted with 75, whichever pack is shown and even when
                // none is.
                this.promoWelcomeSticker.text = string.Format(
                    Localization.Instance.GetLocalizedString(shop_promo__sticker__welcome), 75);
            }

            if(shopePack != null && cardPack != null)
            {
                if (this.promoWelcomeCoins)
                {
                    this.promoWelcomeCoins.text = Localization.Instance.StringFormatGameCurrency(shopePack.articleAmountCoins) +
                        " " + Localization.Instance.GetLocalizedString("shop_button__coins");
                }
                if (this.promoWelcomeTickets)
                {
                    this.promoWelcomeTickets.text = Localization.Instance.StringFormatGameCurrency(shopePack.articleAmountTickets) +
                        " " + Localization.Instance.GetLocalizedString("shop_button__tickets");
                }
                if (this.promoWelcomeCards)
                {
                    // The card count shown is the pack total scaled by the player-level multiplier
                    // and rounded down: a total of 10 at ×1.5 shows 15.
                    var cardMultiplier = Player.PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
                    this.promoWelcomeCards.text = Localization.Instance.StringFormatGameCurrency(UnityEngine.Mathf.FloorToInt(cardPack.total * cardMultiplier)) +
                        " " + Localization.Instance.GetLocalizedString("shop_button__cards");
                }
            }
            else
            {
                if (this.promoWelcomeCoins)
                {
                    this.promoWelcomeCoins.text = string.Empty;
                }
                if (this.promoWelcomeTickets)
                {
                    this.promoWelcomeTickets.text = string.Empty;
                }
                if (this.promoWelcomeCards)
                {
                    this.promoWelcomeCards.text = string.Empty;
                }
            }

            // With no pack due, all four welcome and progression banners are hidden. Otherwise
            // only the matching banner is switched on, and the other three keep the state the
            // first banner loop gave them.
            if (shopePack == null)
            {
                for (int j = 0, jm = this.bannerNames.Length; j < jm; ++j)
                {
                    if (this.bannerNames[j] == CardPack_Welcome || this.bannerNames[j] == SHOP_PACK_PROGRESSION_1
                        || this.bannerNames[j] == SHOP_PACK_PROGRESSION_2 || this.bannerNames[j] == SHOP_PACK_PROGRESSION_3)
                    {
                        this.banners[j].SetActive(false);
                    }
                }
            }
            else
            {
                for (int j = 0, jm = this.bannerNames.Length; j < jm; ++j)
                {
                    if (this.bannerNames[j] == shopePack.identificationtName)
                    {
                        this.banners[j].SetActive(true);
                    }
                }
            }

            if (shopePack != null)
            {
                this.shownProgressionPack = shopePack.identificationtName;
            }
            else
            {
                this.shownProgressionPack = null;
            }
        }

        /// <summary>
        /// Triggers a full rebuild only when a pack is due and differs from the one displayed; a
        /// change to no pack is not handled here but through the expired countdown in Update.
        /// </summary>
        private void UpdateProgressionPack()
        {
            var shopePack = GetProgressionPack();
            if (shopePack != null)
            {
                if(shopePack.identificationtName != this.shownProgressionPack)
                {
                    this.RefreshPromotionPanel();
                }
            }
        }

        /// <summary>
        /// Checks packs in fixed priority order (welcome, then progression 1, 2, 3) and returns the
        /// first one allowed whose remaining time is zero or more. A null delta, from an unset
        /// start time or an unavailable clock, skips that pack, and null means none is due.
        /// </summary>
        private ShopPack GetProgressionPack()
        {
            // Each Shop update call runs before its matching Allowed check, and the delta helpers
            // called here may rewrite start times on Shop.Instance.
            Shop.Instance.UpdateStarterPack();
            if (Shop.Instance.IsStarterPackAllowed())
            {
                var deltaTime = GetStarterPackDelta();
                if (deltaTime.HasValue)
                {
                    if (deltaTime.Value.TotalMinutes >= 0)
                    {
                        return Shop.GetShopPackOfId(CardPack_Welcome);
                    }
                }
            }

            Shop.Instance.UpdateProgressionPack1();
            if (Shop.Instance.IsProgressionPack1Allowed())
            {
                var deltaTime = GetProgression1PackDelta();
                if (deltaTime.HasValue)
                {
                    if (deltaTime.Value.TotalMinutes >= 0)
                    {
                        return Shop.GetShopPackOfId(SHOP_PACK_PROGRESSION_1);
                    }
                }
            }

            Shop.Instance.UpdateProgressionPack2();
            if (Shop.Instance.IsProgressionPack2Allowed())
            {
                var deltaTime = GetProgression2PackDelta();
                if (deltaTime.HasValue)
                {
                    if (deltaTime.Value.TotalMinutes >= 0)
                    {
                        return Shop.GetShopPackOfId(SHOP_PACK_PROGRESSION_2);
                    }
                }
            }

            Shop.Instance.UpdateProgressionPack3();
            if (Shop.Instance.IsProgressionPack3Allowed())
            {
                var deltaTime = GetProgression3PackDelta();
                if (deltaTime.HasValue)
                {
                    if (deltaTime.Value.TotalMinutes >= 0)
                    {
                        return Shop.GetShopPackOfId(SHOP_PACK_PROGRESSION_3);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Remaining time is start + 2880 minutes − now: a start at 10:00 checked at 12:00 the next
        /// day leaves 1320 minutes. The value goes negative after expiry and is null when either
        /// time is missing.
        /// </summary>
        private TimeSpan? GetStarterPackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.StarterPackStart != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.StarterPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    // More than 2880 minutes left means the start lies in the future relative to
                    // the clock; the start is then moved to now on Shop.Instance, so the result is
                    // exactly 2880 minutes for this and later callers.
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.StarterPackStart = currentTime;
                        deltaTime = Shop.Instance.StarterPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }

        /// <summary>
        /// Same rule as the starter pack timer, applied to ProgressionPack1Start, including the
        /// reset of a future start to now.
        /// </summary>
        private TimeSpan? GetProgression1PackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.ProgressionPack1Start != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.ProgressionPack1Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.ProgressionPack1Start = currentTime;
                        deltaTime = Shop.Instance.ProgressionPack1Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }

        /// <summary>
        /// Same rule applied to ProgressionPack2Start; the reset writes back to the shop so
        /// GetProgressionPack and Update agree.
        /// </summary>
        private TimeSpan? GetProgression2PackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.ProgressionPack2Start != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.ProgressionPack2Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.ProgressionPack2Start = currentTime;
                        deltaTime = Shop.Instance.ProgressionPack2Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }

        /// <summary>
        /// Same rule applied to ProgressionPack3Start, the last pack GetProgressionPack checks.
        /// </summary>
        private TimeSpan? GetProgression3PackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.ProgressionPack3Start != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.ProgressionPack3Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.ProgressionPack3Start = currentTime;
                        deltaTime = Shop.Instance.ProgressionPack3Start.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }

        /// <summary>
        /// Same rule applied to CoasterPackStart; only Update's coaster countdown reads it.
        /// </summary>
        private TimeSpan? GetCoasterPackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.CoasterPackStart != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.CoasterPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.CoasterPackStart = currentTime;
                        deltaTime = Shop.Instance.CoasterPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }

        /// <summary>
        /// Same rule applied to LevelPackStart; only Update's level countdown reads it.
        /// </summary>
        private TimeSpan? GetLevelPackDelta()
        {
            TimeSpan? deltaTime = null;
            if (Shop.Instance.LevelPackStart != null)
            {
                var currentTime = TimeManager.Instance.GetDateTime();
                if (currentTime.HasValue)
                {
                    deltaTime = Shop.Instance.LevelPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    if (deltaTime.Value.TotalMinutes > 2880)
                    {
                        Shop.Instance.LevelPackStart = currentTime;
                        deltaTime = Shop.Instance.LevelPackStart.Value.AddMinutes(2880f).Subtract(currentTime.Value);
                    }
                }
            }

            return deltaTime;
        }
    }
}
