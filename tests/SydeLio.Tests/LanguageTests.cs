using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The app's language, chosen on the App settings page ([57] the language picker): menu and page texts follow it at once and after a restart.</summary>
    [Collection("App")]
    public class LanguageTests
    {
        [Fact]
        public void DeutschTranslatesTheMenuAndThePageAtOnceAndAfterARestartAndEnglishBringsThemBack()
        {
            var phone = Directory.CreateTempSubdirectory("sydelio-language-").FullName;
            var german = AppFixture.RunLauncher(phone, "tap Skip", "menu App settings", "pick 57 Deutsch", "menu", "quit");
            german = german.Substring(german.IndexOf("> pick 57 Deutsch"));
            Assert.Contains("== App-Einstellungen ==", german);
            Assert.Contains("[56] Sprache", german);
            Assert.Contains("(row) Fahrten", german);

            // restarted with the same data folder: the onboarding, the menu and the page are still in German
            var english = AppFixture.RunLauncher(phone, "tap Überspringen", "menu App-Einstellungen", "pick 57 English", "menu", "quit");
            Assert.Contains("== App-Einstellungen ==", english.Substring(0, english.IndexOf("> pick 57 English")));
            english = english.Substring(english.IndexOf("> pick 57 English"));
            Assert.Contains("== App settings ==", english);
            Assert.Contains("[56] Language", english);
            Assert.Contains("(row) Rides", english);
        }
    }
}
