namespace Copper.Module.ViewManagerSystem
{
    /// <summary>Called by a view when its transition in or out has ended.</summary>
    public delegate void ViewTransitionComplete();
}
