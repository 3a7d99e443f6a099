/*
 * A row of the per-level article table, grouped by identificationtName in Shop.
 * ShopPack.GetArticleAmount uses minLevel and maxLevel as an inclusive range for the player's
 * level and takes articleAmount and pastArticleAmount from the first row that matches.
 */
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class ShopPackArticleByLevel
{
    public string identificationtName;

    public int minLevel;
    public int maxLevel;
    public int pastArticleAmount;
    public int articleAmount;
    public string seasonal;

    public ShopPackArticleByLevel() { }

    public ShopPackArticleByLevel(ShopPackArticleByLevel shopPackArticleByLevel)
    {
        this.identificationtName = shopPackArticleByLevel.identificationtName;

        this.minLevel = shopPackArticleByLevel.minLevel;
        this.maxLevel = shopPackArticleByLevel.maxLevel;
        this.pastArticleAmount = shopPackArticleByLevel.pastArticleAmount;
        this.articleAmount = shopPackArticleByLevel.articleAmount;
    }
}
