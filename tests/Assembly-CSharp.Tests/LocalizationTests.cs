/*
 * Initializes the localization singleton and gives its language load up to ten frames, then checks
 * that English is current, that a known key gives its English text and that an unknown key comes
 * back unchanged.
 */
using Evrivik.RCTM.L10N;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class LocalizationTests : GameTest
    {
        [Fact]
        public void LocalizationGivesTheEnglishTextOfAKeyFromL10NEn()
        {
            Localization localization = Localization.Instance;
            localization.Initialize();
            for (int i = 0; i < 10 && localization.isLoadingLanguage; i++) Engine.Frame();

            Assert.False(localization.isLoadingLanguage);
            Assert.Equal(Localization.Language.English, localization.CurrentLanguage);
            Assert.Equal("Quit", localization.GetLocalizedString("quit_game__title"));
            Assert.Equal("no_such_key", localization.GetLocalizedString("no_such_key"));
        }
    }
}
