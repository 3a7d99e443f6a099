/*
 * One row of the shop pack table: visibility rules (active flag, unlock level, season), display
 * and price data, article amounts, and articlePack, the card pack id that Shop resolves through
 * CardPack. GetArticleAmount chooses the amount shown for the player's level. It prefers the
 * per-level table that Shop loads and falls back to this row's own ticket or coin amounts.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;

[System.Serializable]
public class ShopPack
{
	#region Class variable

	public string identificationtName;

	public bool isActive;
	public int levelUnlock;
	/// <summary>
	/// Empty matches every season in Shop's filters.
	/// </summary>
	public string seasonal;

	public string displayName = string.Empty;
	public ShopCategoryEnum shopCategory;
	public string displayedImage = string.Empty;
	public string badge = string.Empty;
	public string sticker = string.Empty;
	public string stickerColor = string.Empty;
	public CurrencyTypeEnum priceType;
	public float pastPrice;
	public float price;

    public int pastArticleAmountCoins;
    public int articleAmountCoins;

    public int pastArticleAmountTickets;
    public int articleAmountTickets;

    public string articlePack = string.Empty; //Cardpack id

	#endregion

	#region Contructor & Clone
	public ShopPack() { }

	/// <summary>
	/// Copies every field one by one, so any new field must be added here too.
	/// </summary>
	public ShopPack(ShopPack shopPack)
	{
        this.identificationtName = shopPack.identificationtName;
		this.isActive        = shopPack.isActive;
		this.levelUnlock     = shopPack.levelUnlock;
		this.seasonal        = shopPack.seasonal;

		this.displayName     = shopPack.displayName;
		this.shopCategory    = shopPack.shopCategory;
		this.displayedImage  = shopPack.displayedImage;
		this.badge           = shopPack.badge;
		this.sticker         = shopPack.sticker;
		this.stickerColor    = shopPack.stickerColor;
		this.priceType         = shopPack.priceType;
		this.pastPrice       = shopPack.pastPrice;
		this.price           = shopPack.price;

        this.pastArticleAmountCoins = shopPack.pastArticleAmountCoins;
        this.articleAmountCoins    = shopPack.articleAmountCoins;
        this.pastArticleAmountTickets = shopPack.pastArticleAmountTickets;
        this.articleAmountTickets = shopPack.articleAmountTickets;

        this.articlePack     = shopPack.articlePack;
	}
	#endregion

    /// <summary>
    /// Returns true only when a per-level row covers the player's level, inclusive at both ends;
    /// the first such row wins. Otherwise the amounts come from tickets or coins when exactly one
    /// of them is positive, and both outputs are 0 when both or neither are positive. Example:
    /// tickets 50 and coins 0 give 50; tickets 50 and coins 100 give 0.
    /// </summary>
    public bool GetArticleAmount(out int articleAmount, out int pastArticleAmount)
    {
        // Needs Shop.LoadShopPackArticleByLevelDatabase to have run, because the table is read
        // without a null check.
        if(Shop.shopPackArticleByLevelkDatabase.ContainsKey(identificationtName))
        {
            List<ShopPackArticleByLevel> list = Shop.shopPackArticleByLevelkDatabase[identificationtName];
             for (int i = 0, i_max = list.Count; i < i_max; i++)
            {
                ShopPackArticleByLevel packArticleByLevel = list[i];
                if(packArticleByLevel.minLevel <= Account.Instance.PlayerLevel && Account.Instance.PlayerLevel <= packArticleByLevel.maxLevel)
                {
                    articleAmount = packArticleByLevel.articleAmount;
                    pastArticleAmount = packArticleByLevel.pastArticleAmount;
                    return true;
                }
            }
        }
        if((articleAmountTickets > 0 && articleAmountCoins <= 0) || (articleAmountTickets <= 0 && articleAmountCoins > 0))
        {
            if(articleAmountTickets > 0)
            {
                articleAmount = articleAmountTickets;
                pastArticleAmount = pastArticleAmountTickets;
            }
            else
            {
                articleAmount = articleAmountCoins;
                pastArticleAmount = pastArticleAmountCoins;
            }
        }
        else
        {
            articleAmount = 0;
            pastArticleAmount = 0;
        }
        return false;
    }
}
