namespace Evrivik.RCTM.Tutorial
{
    /// <summary>
    /// Names the tutorial popups that a TutorialPopupTypeEnum value shows.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class LinkedTutorialPopupsAttribute : System.Attribute
    {
        public string[] Popups { get; private set; }

        public LinkedTutorialPopupsAttribute(params string[] popups)
        {
            Popups = popups;
        }
    }
}
