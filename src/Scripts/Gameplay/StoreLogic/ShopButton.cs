/*
 * A shop entry widget fills its labels, images, badge, sticker and price fields from a ShopPack.
 * It asks for confirmation through a ShopDialog, then either charges the wallet or starts a store
 * purchase, and finally grants coins, tickets and a generated card pack. Refresh drives the
 * display but hides nothing itself; it relies on Awake's Reset having hidden every element, so
 * each Set method only turns on what applies. ConfirmPurchaseUI wires ApplyPurchase and
 * CancelPurchase as the dialog callbacks, and AddPurchasedPack then hands off to the
 * DelayedRewards coroutine, which waits for the pack ceremony lock and effects before refreshing
 * the shop. The cardPack field is shared state: SetAmount or ConfirmPurchaseUI resolves it, and
 * AddPurchasedPack generates the opened pack from it.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopButton : MonoBehaviour
{
	/// <summary>
	/// Compared against shopPack.identificationtName to pick the past-price lookup in Refresh and
	/// to clear a start field on Shop after a pack purchase.
	/// </summary>
	private static readonly string CARD_PACK_COASTERS = "CardPack_Coasters";

	private static readonly string CARD_PACK_COASTERS_50OFF = "CardPack_Coasters_50Off";

	private static readonly string CARD_PACK_LEVEL = "CardPack_Levelup";

	/// <summary>
	/// A badge whose text starts with this prefix, after leading whitespace is trimmed, goes to the
	/// red badge in SetBadge.
	/// </summary>
	private static readonly string MINUS = "-";

	/// <summary>
	/// A pack with this identification name counts its cards by matching color entries instead of
	/// by its total, and its confirmation message is replaced entirely.
	/// </summary>
	private static readonly string PACK_COLORS = "Pack_Colors";

	/// <summary>
	/// Handed to the celebration effects manager in DelayedRewards when coins or tickets are
	/// granted.
	/// </summary>
	[SerializeField]
	private GameObject coinsVFX;

	[SerializeField]
	private GameObject ticketsVFX;

	[SerializeField]
	private Text nameLabel;

	[SerializeField]
	private Image image;

	[SerializeField]
	private Image badge;

	[SerializeField]
	private Text badgeLabel;

	[SerializeField]
	private Image badgeRed;

	[SerializeField]
	private Text badgeRedLabel;

	[SerializeField]
	private Image sticker;

	[SerializeField]
	private Text stickerLabel;

	[SerializeField]
	private Text amountLabel;

	[SerializeField]
	private Text amountPastLabel;

	[SerializeField]
	private Image amountPastStroke;

	[SerializeField]
	private Text priceLabel;

	[SerializeField]
	private Image priceIcon;

	[SerializeField]
	private Text pricePastLabel;

	[SerializeField]
	private Image pricePastIcon;

	[SerializeField]
	private Image pricePastStroke;

	[SerializeField]
	private Sprite coinSprite;

	[SerializeField]
	private Sprite ticketSprite;

	[SerializeField]
	private Sprite packSprite;

	/// <summary>
	/// The owner must set this before calling Refresh or ConfirmPurchaseUI; the purchase handlers
	/// dereference it without a null check.
	/// </summary>
	[NonSerialized]
	public ShopPack shopPack;

	/// <summary>
	/// Resolved lazily from shopPack.articlePack and kept, so later calls and AddPurchasedPack
	/// reuse the same template.
	/// </summary>
	[NonSerialized]
	public CardPack cardPack;

	/// <summary>
	/// Optional and null-checked at each use: it loses focus when the dialog opens, regains it on
	/// accept or cancel, and is refreshed after rewards.
	/// </summary>
	[NonSerialized]
	public ShopView shopView;

	/// <summary>
	/// Set when a store purchase starts and cleared only when OnPurchaseSuccess receives a result
	/// for this product, so repeated accepts cannot start a second purchase meanwhile.
	/// </summary>
	private bool IsWaitingForPurchaseAnswer;

	/// <summary>
	/// Localization key whose text replaces the whole confirmation message for the color pack.
	/// </summary>
	private static readonly string view__card_pack__text__color_pass = "view__card_pack__text__color_pass";

	private void Awake()
	{
		Reset();
	}

	/// <summary>
	/// Every element is hidden here because the Set methods only enable. The red badge parts are
	/// checked since they may be unassigned, while the others are used directly and must be
	/// assigned in the inspector.
	/// </summary>
	private void Reset()
	{
		nameLabel.enabled = false;
		image.enabled = false;
		badge.enabled = false;
		badgeLabel.enabled = false;
		if (badgeRed)
		{
			badgeRed.enabled = false;
		}
		if (badgeRedLabel)
		{
			badgeRedLabel.enabled = false;
		}
		sticker.enabled = false;
		stickerLabel.enabled = false;
		amountLabel.enabled = false;
		amountPastLabel.enabled = false;
		amountPastStroke.enabled = false;
		priceLabel.enabled = false;
		priceIcon.enabled = false;
		pricePastLabel.enabled = false;
		pricePastIcon.enabled = false;
		pricePastStroke.enabled = false;
	}

	/// <summary>
	/// With no shopPack nothing is shown. The amount is formatted as coins only for the Coins
	/// category.
	/// </summary>
	public void Refresh()
	{
		if (shopPack == null)
		{
			return;
		}
		SetName(Localization.Instance.GetLocalizedString(shopPack.displayName));
		shopPack.GetArticleAmount(out var articleAmount, out var articleAmountPast);
		SetAmount(shopPack.shopCategory == ShopCategoryEnum.Coins, articleAmount, articleAmountPast);
		SetImage(shopPack.displayedImage);
		SetBadge(shopPack.badge);
		SetSticker(shopPack.sticker, shopPack.stickerColor);
		// Each currency type picks its own price setter; any other enum value leaves the price
		// hidden.
		switch (shopPack.priceType)
		{
		case CurrencyTypeEnum.Coin:
			SetPriceCoin((int)shopPack.price, (int)shopPack.pastPrice);
			break;
		case CurrencyTypeEnum.Ticket:
			SetPriceTicket((int)shopPack.price, (int)shopPack.pastPrice);
			break;
		case CurrencyTypeEnum.Dollar:
		{
			// When the store returns an empty localized price, shopPack.price is formatted as game
			// currency with a sign instead.
			string localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(shopPack.identificationtName);
			if (localizedPrice.Length == 0)
			{
				localizedPrice = Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.price);
			}
			// The past price stays empty when there is no discount, and SetPriceMoney takes an
			// empty string as the signal to hide the struck-through price. For the half-off
			// coasters pack, the past price is the store price of the full coasters pack, with a
			// fallback to the formatted pastPrice when that store price is empty.
			string pastLocalizedPrice = string.Empty;
			if (shopPack.price != shopPack.pastPrice)
			{
				if (shopPack.identificationtName == CARD_PACK_COASTERS_50OFF)
				{
					pastLocalizedPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(CARD_PACK_COASTERS);
				}
				if (pastLocalizedPrice.Length == 0)
				{
					pastLocalizedPrice = Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.pastPrice);
				}
			}
			SetPriceMoney(localizedPrice, pastLocalizedPrice);
			break;
		}
		case CurrencyTypeEnum.None:
			SetPriceFree();
			break;
		}
	}

	public void SetName(string name)
	{
		nameLabel.text = name;
		nameLabel.enabled = true;
	}

	/// <summary>
	/// These convenience setters pair SetAmount with a fixed sprite; a pastAmount of 0 never shows
	/// a past amount.
	/// </summary>
	public void SetCoin(int amount, int pastAmount = 0)
	{
		SetAmount(isCoins: true, amount, pastAmount);
		SetImage(coinSprite);
	}

	public void SetTicket(int amount, int pastAmount = 0)
	{
		SetAmount(isCoins: false, amount, pastAmount);
		SetImage(ticketSprite);
	}

	public void SetPack(int amount = 1, int pastAmount = 1)
	{
		SetAmount(isCoins: false, amount, pastAmount);
		SetImage(packSprite);
	}

	/// <summary>
	/// For a Bundle the label lists only the localized names of what it contains, joined with " +
	/// ". For example, a card pack plus coins gives "cards + coins" with no numbers. It then
	/// returns before any past-amount handling.
	/// </summary>
	public void SetAmount(bool isCoins, int amount = 1, int pastAmount = 1)
	{
		if (shopPack != null && shopPack.shopCategory == ShopCategoryEnum.Bundle)
		{
			amountLabel.text = string.Empty;
			if (shopPack.articlePack != string.Empty)
			{
				if (amountLabel.text != string.Empty)
				{
					amountLabel.text += " + ";
				}
				amountLabel.text += Localization.Instance.GetLocalizedString("shop_button__cards");
			}
			if (shopPack.articleAmountCoins > 0)
			{
				if (amountLabel.text != string.Empty)
				{
					amountLabel.text += " + ";
				}
				amountLabel.text += Localization.Instance.GetLocalizedString("shop_button__coins");
			}
			if (shopPack.articleAmountTickets > 0)
			{
				if (amountLabel.text != string.Empty)
				{
					amountLabel.text += " + ";
				}
				amountLabel.text += Localization.Instance.GetLocalizedString("shop_button__tickets");
			}
			amountLabel.enabled = true;
			return;
		}
		// Coins use game-currency number formatting, while the other case prints the plain
		// integer.
		if (isCoins)
		{
			amountLabel.text = Localization.Instance.StringFormatGameCurrency(amount) + " " + Localization.Instance.GetLocalizedString("shop_button__coins");
		}
		else
		{
			amountLabel.text = amount + " " + Localization.Instance.GetLocalizedString("shop_button__tickets");
		}
		// For card packs the label is rewritten with a card count and enabled only when a pack
		// resolves, so an unresolved pack leaves it hidden.
		if (shopPack != null && shopPack.shopCategory == ShopCategoryEnum.CardsPack)
		{
			if (shopPack.articlePack != string.Empty)
			{
				CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (cardPack == null)
				{
					// An unknown pack id falls back to a random Reward pack.
					cardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
				}
				if (cardPack != null)
				{
					this.cardPack = cardPack;
					float cardAmountMultiplierForPlayerLevel = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
					// The count is floor(total × level multiplier). For example, a total of 10
					// with a multiplier of 1.25 gives floor(12.5) = 12.
					int cardCount = Mathf.FloorToInt((float)cardPack.total * cardAmountMultiplierForPlayerLevel);
					// For the color pack the count is the number of ColorDatabase entries that
					// CardDatabase.IsInclude accepts for this pack, and it replaces the multiplied
					// total.
					if (cardPack.identificationName == PACK_COLORS)
					{
						List<BaseCardData> colorCards = new List<BaseCardData>();
						int i = 0;
						for (int count = CardDatabase.ColorDatabase.Count; i < count; i++)
						{
							ColorData colorData = CardDatabase.ColorDatabase[i];
							if (CardDatabase.IsInclude(colorData, cardPack))
							{
								colorCards.Add(colorData);
							}
						}
						cardCount = colorCards.Count;
					}
					amountLabel.text = cardCount + " " + Localization.Instance.GetLocalizedString("shop_button__cards");
					amountLabel.enabled = true;
				}
			}
		}
		else
		{
			amountLabel.enabled = true;
		}
		// A past amount applies only when it is positive and differs from the amount. Its text is
		// set even then, but it is shown only for a non-null shopPack outside the CardsPack
		// category.
		if (pastAmount > 0 && amount != pastAmount)
		{
			amountPastLabel.text = ((!isCoins) ? pastAmount.ToString() : Localization.Instance.StringFormatGameCurrency(pastAmount));
			if (shopPack != null && shopPack.shopCategory != ShopCategoryEnum.CardsPack)
			{
				amountPastLabel.enabled = true;
				amountPastStroke.enabled = true;
			}
		}
	}

	/// <summary>
	/// A path that loads no sprite leaves the image unchanged and hidden if it was hidden.
	/// </summary>
	public void SetImage(string spritePath)
	{
		Sprite sprite = Resources.Load<Sprite>(spritePath);
		if (sprite != null)
		{
			SetImage(sprite);
		}
	}

	public void SetImage(Sprite sprite)
	{
		if ((bool)sprite)
		{
			image.sprite = sprite;
			image.enabled = true;
		}
	}

	/// <summary>
	/// An empty name leaves both badges hidden. The red badge is used only when both its parts are
	/// assigned, so " -20%" goes red and "NEW" goes to the normal badge.
	/// </summary>
	public void SetBadge(string name)
	{
		if (!(name != string.Empty))
		{
			return;
		}
		if ((bool)badgeRed && (bool)badgeRedLabel && name.TrimStart().StartsWith(MINUS))
		{
			badgeRedLabel.text = name;
			badgeRedLabel.enabled = true;
			badgeRed.enabled = true;
			return;
		}
		badgeLabel.text = name;
		badgeLabel.enabled = true;
		badge.enabled = true;
	}

	/// <summary>
	/// Blue is used when no hex color is given; otherwise the color comes from
	/// ColorUtility.TryParseHtmlString, whose success result is ignored.
	/// </summary>
	public void SetSticker(string name, string hexcolor)
	{
		Color stickerColor = Color.blue;
		if (hexcolor != string.Empty)
		{
			ColorUtility.TryParseHtmlString(hexcolor, out stickerColor);
		}
		SetSticker(name, stickerColor);
	}

	/// <summary>
	/// An empty name keeps the sticker hidden and its color untouched.
	/// </summary>
	public void SetSticker(string name, Color color)
	{
		if (name != string.Empty)
		{
			stickerLabel.text = name;
			stickerLabel.enabled = true;
			sticker.color = color;
			sticker.enabled = true;
		}
	}

	public void SetPriceCoin(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, coinSprite);
	}

	public void SetPriceTicket(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, ticketSprite);
	}

	/// <summary>
	/// Refresh passes an empty string when there is no discount, which hides the past label and its
	/// stroke.
	/// </summary>
	public void SetPriceMoney(string price, string pastPrice = "0")
	{
		priceLabel.text = price;
		priceLabel.enabled = true;
		if (pastPrice != string.Empty)
		{
			pricePastLabel.text = pastPrice;
			pricePastLabel.enabled = true;
			pricePastStroke.enabled = true;
		}
		else
		{
			pricePastLabel.enabled = false;
			pricePastStroke.enabled = false;
		}
	}

	/// <summary>
	/// The free price shows localized text with no icon.
	/// </summary>
	public void SetPriceFree()
	{
		priceLabel.text = Localization.Instance.GetLocalizedString("tapjoy__card__message");
		priceLabel.enabled = true;
	}

	/// <summary>
	/// Accepts int or float through boxing casts, and the float check on price also decides how
	/// pastPrice is cast, so both arguments must have the same type; the callers here pass ints.
	/// Without a sprite, the labels get a "$ " prefix instead of an icon. For example, price 80
	/// with pastPrice 100 and the coin sprite shows "80" plus a struck "100", both with coin icons,
	/// while a pastPrice of 0 or 80 shows no past price.
	/// </summary>
	private void SetPriceAmount<T>(T price, T pastPrice, Sprite sprite = null)
	{
		int priceInt;
		float priceFloat;
		if (price is float)
		{
			priceFloat = (float)(object)price;
			priceInt = (int)priceFloat;
		}
		else
		{
			priceInt = (int)(object)price;
			priceFloat = priceInt;
		}
		int pastPriceInt;
		float pastPriceFloat;
		if (price is float)
		{
			pastPriceFloat = (float)(object)pastPrice;
			pastPriceInt = (int)pastPriceFloat;
		}
		else
		{
			pastPriceInt = (int)(object)pastPrice;
			pastPriceFloat = pastPriceInt;
		}
		if (price is float)
		{
			priceLabel.text = priceFloat.ToString("0.00");
		}
		else
		{
			priceLabel.text = priceInt.ToString();
		}

		priceLabel.enabled = true;
		if ((bool)sprite)
		{
			priceIcon.sprite = sprite;
			priceIcon.enabled = true;
		}
		else
		{
			priceLabel.text = "$ " + priceLabel.text;
		}
		if (pastPriceFloat > 0f && priceFloat != pastPriceFloat)
		{
			if (pastPrice is float)
			{
				pricePastLabel.text = pastPriceFloat.ToString("0.00");
			}
			else
			{
				pricePastLabel.text = pastPriceInt.ToString();
			}
			pricePastLabel.enabled = true;
			pricePastStroke.enabled = true;
			if ((bool)sprite)
			{
				pricePastIcon.sprite = sprite;
				pricePastIcon.enabled = true;
			}
			else
			{
				pricePastLabel.text = "$ " + pricePastLabel.text;
			}
		}
	}

	/// <summary>
	/// Nothing happens unless the pack is active, its unlock level is reached, and it has no
	/// seasonal tag or the tag matches the current season. Accepting calls ApplyPurchase with null
	/// data, and closing calls CancelPurchase with the pack's category.
	/// </summary>
	public void ConfirmPurchaseUI()
	{
		if (shopPack.isActive && shopPack.levelUnlock <= Account.Instance.PlayerLevel && (!(shopPack.seasonal != string.Empty) || !(shopPack.seasonal != SeasonalManager.Instance.Seasonal)))
		{
			if (shopView != null)
			{
				shopView.ViewLostFocus();
			}
			Localization instance = Localization.Instance;
			ShopDialog shopDialog = new ShopDialog(instance.GetLocalizedString("shop_button__confirm_purchase_message"), this);
			shopDialog.title = instance.GetLocalizedString("shop_button__confirm_purchase_title");
			shopDialog.acceptButtonString = instance.GetLocalizedString("shop_button__button__confirm_purchase");
			shopDialog.acceptButtonCallback = ApplyPurchase;
			shopDialog.acceptButtonCallbackData = null;
			shopDialog.closeButtonCallback = CancelPurchase;
			shopDialog.closeButtonCallbackData = shopPack.shopCategory;
			if (shopPack.priceType == CurrencyTypeEnum.Coin)
			{
				shopDialog.coinIconEnabled = true;
			}
			if (shopPack.priceType == CurrencyTypeEnum.Ticket)
			{
				shopDialog.ticketIconEnabled = true;
			}
			// The cost is copied from the price label, so Refresh must have run first for the
			// dialog to show the right price.
			shopDialog.cost = priceLabel.text;
			if (shopPack.articlePack != string.Empty)
			{
				// This resolves the pack here when SetAmount did not, for example for
				// non-CardsPack categories that still carry an articlePack.
				if (cardPack == null)
				{
					CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
					if (cardPack == null)
					{
						cardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
					}
					if (cardPack != null)
					{
						this.cardPack = cardPack;
					}
				}
				if (cardPack != null)
				{
					float cardAmountMultiplierForPlayerLevel = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
					int num = Mathf.FloorToInt((float)cardPack.total * cardAmountMultiplierForPlayerLevel);
					if (cardPack.identificationName == PACK_COLORS)
					{
						List<BaseCardData> list = new List<BaseCardData>();
						int i = 0;
						for (int count = CardDatabase.ColorDatabase.Count; i < count; i++)
						{
							ColorData colorData = CardDatabase.ColorDatabase[i];
							if (CardDatabase.IsInclude(colorData, cardPack))
							{
								list.Add(colorData);
							}
						}
						num = list.Count;
					}
					shopDialog.message = string.Empty;
					// The main line uses the same card count as SetAmount; any formatted line that
					// still contains a brace is left out of the message.
					string localizedString = string.Format(instance.GetLocalizedString("shop_button__confirm_purchase__card_pack__main"), num);
					if (!localizedString.Contains("{"))
					{
						shopDialog.message = shopDialog.message + localizedString + "\n";
					}
					// Only the highest guaranteed rarity is described, checked from legendary to
					// epic to rare and limited to unlocked rarities. The count is round(forced ×
					// level multiplier × rarity multiplier); for example, 2 × 1.5 × 1 gives 3,
					// which uses the plural rarity name, and a count of 1 or less uses the
					// singular.
					if (cardPack.forcedLegendary > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Legendary))
					{
						int num2 = Mathf.RoundToInt((float)cardPack.forcedLegendary * cardAmountMultiplierForPlayerLevel * cardPack.forcedLegendaryMultiplier);
						localizedString = string.Format(instance.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), num2, (num2 <= 1) ? EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Legendary) : EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Legendary));
						if (!localizedString.Contains("{"))
						{
							shopDialog.message += localizedString;
						}
					}
					else if (cardPack.forcedEpic > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Epic))
					{
						int num3 = Mathf.RoundToInt((float)cardPack.forcedEpic * cardAmountMultiplierForPlayerLevel * cardPack.forcedEpicMultiplier);
						localizedString = string.Format(instance.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), num3, (num3 <= 1) ? EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Epic) : EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Epic));
						if (!localizedString.Contains("{"))
						{
							shopDialog.message += localizedString;
						}
					}
					else if (cardPack.forcedRare > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Rare))
					{
						int num4 = Mathf.RoundToInt((float)cardPack.forcedRare * cardAmountMultiplierForPlayerLevel * cardPack.forcedRareMultiplier);
						localizedString = string.Format(instance.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), num4, (num4 <= 1) ? EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Rare) : EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Rare));
						if (!localizedString.Contains("{"))
						{
							shopDialog.message += localizedString;
						}
					}
				}
			}
			// A bundle appends its ticket line and then its coin line, trimming first so no blank
			// lines or stray spaces remain.
			if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
			{
				shopDialog.message = shopDialog.message.TrimStart();
				if (shopPack.articleAmountTickets > 0)
				{
					shopDialog.message = shopDialog.message.TrimEnd();
					shopDialog.message = shopDialog.message + "\n";
					shopDialog.message = shopDialog.message + shopPack.articleAmountTickets + " " + Localization.Instance.GetLocalizedString("shop_button__tickets");
				}
				if (shopPack.articleAmountCoins > 0)
				{
					shopDialog.message = shopDialog.message.TrimEnd();
					shopDialog.message = shopDialog.message + "\n";
					shopDialog.message = shopDialog.message + Localization.Instance.StringFormatGameCurrency(shopPack.articleAmountCoins) + " " + Localization.Instance.GetLocalizedString("shop_button__coins");
				}
			}
			// This replaces any message built above for the color pack.
			if (shopPack.identificationtName == PACK_COLORS)
			{
				shopDialog.message = Localization.Instance.GetLocalizedString(view__card_pack__text__color_pass);
			}
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>
			{
				{
					"purchaseLookProductID",
					shopPack.identificationtName
				}
			});
			// The look analytics event is sent before the dialog view is added.
			ViewManager.Instance.AddView(-1099132989, shopDialog);
		}
	}

	/// <summary>
	/// Only opens the offer wall and sends two analytics events; it touches no dialog or purchase
	/// state.
	/// </summary>
	public void OpenOfferWallUI()
	{
		RewardVideosBehaviour.Instance.ShowOfferWall();
		AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>
		{
			{
				"purchaseLookProductID",
				"TapjoyOfferWall"
			}
		});
		AnalyticsWrapper.SendTapjoyEvent("PurchaseLook", "PurchaseLookProductID", "OfferWall");
	}

	/// <summary>
	/// Coin and ticket prices are paid at once, and rewards follow only when the wallet reports a
	/// successful consume. Dollar purchases subscribe before calling PurchaseItem so the result is
	/// caught, and rewards wait for OnPurchaseSuccess. The "Yes" analytics event and the focus
	/// return happen in every case, even when payment fails.
	/// </summary>
	private void ApplyPurchase(object data)
	{
		switch (shopPack.priceType)
		{
		case CurrencyTypeEnum.Coin:
			if (Wallet.Instance.ConsumeSoftCurrency((int)shopPack.price))
			{
				ViewManager.Instance.AddView(2069422001, null);
				AddPurchasedPack();
			}
			break;
		case CurrencyTypeEnum.Ticket:
			if (Wallet.Instance.ConsumeHardCurrency((int)shopPack.price))
			{
				ViewManager.Instance.AddView(2069422001, null);
				AddPurchasedPack();
			}
			break;
		case CurrencyTypeEnum.Dollar:
			if (!IsWaitingForPurchaseAnswer)
			{
				IsWaitingForPurchaseAnswer = true;
				ViewManager.Instance.AddView(2069422001, null);
				Evrivik.RCTM.IAP.InAppPurchaseManager.Instance.OnPurchaseSuccess += OnPurchaseSuccess;
				Evrivik.RCTM.IAP.InAppPurchaseManager.Instance.PurchaseItem(shopPack.identificationtName, shopView);
			}
			break;
		}
		AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>
		{
			{
				"purchaseClickProductID",
				shopPack.identificationtName
			},
			{
				"purchaseClickPlayerLevel",
				Account.Instance.PlayerLevel
			},
			{
				"purchaseClickAnswer",
				"Yes"
			}
		});
		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}

	/// <summary>
	/// The data is the category passed as closeButtonCallbackData; when it is null, the analytics
	/// and the cancel hook are skipped.
	/// </summary>
	private void CancelPurchase(object data)
	{
		if (data != null)
		{
			ShopCategoryEnum shopCategoryEnum = (ShopCategoryEnum)data;
			if (shopCategoryEnum == ShopCategoryEnum.Tickets)
			{
				RewardVideosBehaviour.Instance.ShowInAppPurchaseCancelHook();
			}
			AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>
			{
				{
					"purchaseClickProductID",
					shopPack.identificationtName
				},
				{
					"purchaseClickPlayerLevel",
					Account.Instance.PlayerLevel
				},
				{
					"purchaseClickAnswer",
					"No"
				}
			});
			AnalyticsWrapper.SendTapjoyEvent("PurchaseClick", shopCategoryEnum.ToString(), "PurchaseClickAnswer: No");
		}
		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}

	/// <summary>
	/// Results for other products are ignored and the handler stays subscribed; a matching result
	/// unsubscribes it. On failure, the view added in ApplyPurchase is removed here; on success,
	/// DelayedRewards removes it later.
	/// </summary>
	private void OnPurchaseSuccess(string productID, bool success)
	{
		if (!(shopPack.identificationtName == productID))
		{
			return;
		}
		Evrivik.RCTM.IAP.InAppPurchaseManager.Instance.OnPurchaseSuccess -= OnPurchaseSuccess;
		if (success)
		{
			Shop.Instance.HasPurchasedItem = true;
			AddPurchasedPack();
		}
		else
		{
			ViewManager.Instance.RemoveView(2069422001);
		}
		IsWaitingForPurchaseAnswer = false;
	}

	/// <summary>
	/// The ceremony lock is set before the pack event is dispatched; DelayedRewards waits for it to
	/// go false when a pack was granted and clears it itself at the end. Each grant step has its
	/// own try with an empty catch, so a throw in one still lets the others and DelayedRewards run.
	/// </summary>
	private void AddPurchasedPack()
	{
		MainHUDView.triggerOpenPackCeremonyLock = true;
		try
		{
			Shop.Instance.AddPurchasedPack(shopPack.identificationtName);
		}
		catch (Exception)
		{
		}
		// The balance before the grant is saved so the HUD can animate from the old value to the
		// new one. Non-bundle packs take the amount from GetArticleAmount instead of the bundle
		// field.
		float lastSoftCurrency = 0f;
		try
		{
			if (shopPack.articleAmountCoins > 0)
			{
				lastSoftCurrency = Wallet.Instance.SoftCurrency;
				int articleAmount;
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					articleAmount = shopPack.articleAmountCoins;
				}
				else
				{
					int articleAmountPast;
					shopPack.GetArticleAmount(out articleAmount, out articleAmountPast);
				}
				Wallet.Instance.AddSoftCurrency(articleAmount);
			}
		}
		catch (Exception)
		{
		}
		// This mirrors the coin step for tickets, saving the previous hard currency for the HUD
		// animation.
		int lastHardCurrency = 0;
		try
		{
			if (shopPack.articleAmountTickets > 0)
			{
				lastHardCurrency = Wallet.Instance.HardCurrency;
				int articleAmount2;
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					articleAmount2 = shopPack.articleAmountTickets;
				}
				else
				{
					int articleAmountPast2;
					shopPack.GetArticleAmount(out articleAmount2, out articleAmountPast2);
				}
				Wallet.Instance.AddHardCurrency(articleAmount2, true);
			}
		}
		catch (Exception)
		{
		}
		try
		{
			// A fresh CardPack is generated from the resolved template and dispatched to open;
			// buying the coasters or level-up pack also clears its start field on Shop.
			if (shopPack.articlePack != string.Empty && cardPack != null)
			{
				CardPack cardPack = new CardPack();
				cardPack.Generate(this.cardPack);
				EventSystem.Dispatch(UIEvent.OpenPackPressed, cardPack, false);
				if (shopPack.identificationtName == CARD_PACK_COASTERS_50OFF)
				{
					Shop.Instance.CoasterPackStart = null;
				}
				else if (shopPack.identificationtName == CARD_PACK_LEVEL)
				{
					Shop.Instance.LevelPackStart = null;
				}
			}
		}
		catch (Exception)
		{
		}
		CoroutineRunner.RunCoroutine(DelayedRewards(shopPack, lastSoftCurrency, lastHardCurrency));
	}

	/// <summary>
	/// Runs through CoroutineRunner with the ShopPack passed in. It waits on the ceremony lock only
	/// when a pack was granted, then animates the HUD counters and plays the effects for each
	/// granted currency. Afterwards it refreshes the shop, clears the lock and removes the view
	/// added at purchase.
	/// </summary>
	private IEnumerator DelayedRewards(ShopPack shopPack, float lastSoftCurrency, int lastHardCurrency)
	{
		if (shopPack.articlePack != string.Empty && cardPack != null)
		{
			while (MainHUDView.triggerOpenPackCeremonyLock)
			{
				yield return null;
			}
		}
		MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(1092875299);
		if (shopPack.articleAmountCoins > 0 || shopPack.articleAmountTickets > 0)
		{
			if (shopPack.articleAmountCoins > 0)
			{
				if ((bool)mainHUDView)
				{
					mainHUDView.StartRefreshLerpSoftCurrency(lastSoftCurrency, Wallet.Instance.SoftCurrency);
				}
				CelebrationManager.celebrationFXManager.PlayShopItemCoinsVFX(coinsVFX);
			}
			if (shopPack.articleAmountTickets > 0)
			{
				if ((bool)mainHUDView)
				{
					mainHUDView.StartRefreshLerpHardCurrency(lastHardCurrency, Wallet.Instance.HardCurrency);
				}
				CelebrationManager.celebrationFXManager.PlayShopItemTicketsVFX(ticketsVFX);
			}
			// Polling for the effects starts one frame after they were requested, then continues
			// each frame until none is playing.
			yield return null;
			while (CelebrationManager.celebrationFXManager.IsPlayingVFX())
			{
				yield return null;
			}
		}
		if (shopView != null)
		{
			shopView.Refresh();
		}
		MainHUDView.triggerOpenPackCeremonyLock = false;
		ViewManager.Instance.RemoveView(2069422001);
	}
}
