/*
 * A serializable category row (enum value, active flag, and a label key that CategoryButton
 * localizes), loaded as a list by Shop; the copy constructor copies every field.
 */
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class ShopCategory
{
    #region Class variable

    public ShopCategoryEnum shopCategory;
	public bool isActive;
	public string displayName;

    #endregion

    #region Contructor & Clone
    public ShopCategory() {}

	public ShopCategory(ShopCategory shopCategory)
	{
        this.shopCategory = shopCategory.shopCategory;
        this.isActive = shopCategory.isActive;
		this.displayName = shopCategory.displayName;
	}
	#endregion
}
