/// <summary>
/// Tutorial triggers (TutorialEvent.Tutorial data) that start the sequences of the database "TutorialSequence".
/// </summary>
public static class TutorialConstants
{
    /// <summary>The player edits a coaster of the weekly challenge's type.</summary>
    public const string TRIGGER_EDIT_COASTER_CHALLENGE = "EditCoasterChallenge";

    /// <summary>The player tests a coaster of the weekly challenge's type.</summary>
    public const string TRIGGER_TEST_COASTER_CHALLENGE = "TestCoasterChallenge";
}
