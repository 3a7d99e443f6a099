/// <summary>
/// The dialog that asks to confirm a purchase in the shop: a game dialog shown as the ShopDialogView,
/// for the shop button whose pack is bought.
/// </summary>
public class ShopDialog : GameDialog
{
    public readonly ShopButton shopButton;

    public ShopDialog(string message, ShopButton shopButton) : base(message)
    {
        viewId = (int)ViewID.ShopDialogView;
        this.shopButton = shopButton;
    }
}
