namespace Copper.Module.ViewManagerSystem
{
    /// <summary>A dialog button's handler, given the data the dialog holds for that button.</summary>
    public delegate void GameDialogCallback(object data);
}
