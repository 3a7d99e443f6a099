namespace Evrivik.Common.Modifier
{
    /// <summary>
    /// A card that modifies another park entity instead of being placed alone (coaster special inserts,
    /// train and station modifiers): the common base the coaster reads its modifier cards through.
    /// </summary>
    [System.Serializable]
    public abstract class BaseModifierData : BaseCardData
    {
    }
}
