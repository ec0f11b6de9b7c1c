/*
 * Job 17: the Language setting switches every text.
 */
using Xunit;

namespace SwapStation.Tests
{
    public class LanguageTests : HostTest
    {
        [Fact]
        public void T_follows_the_language_setting()
        {
            Start();
            // The setting is changed at runtime with no reload. The call gives its second argument
            // under "fr" and its first under "en".
            Plugin.CfgLanguage.Value = "fr";
            Assert.Equal("Santé", Plugin.T("Health", "Santé"));
            Plugin.CfgLanguage.Value = "en";
            Assert.Equal("Health", Plugin.T("Health", "Santé"));
        }

        [Fact]
        public void French_in_the_config_file_gives_French_texts_on_screen()
        {
            // With fr in the config file, both the row names and the host label must switch, and
            // no English row name may be left.
            Config("[Language]", "Language = fr");
            Open();
            Assert.True(Shows("Santé"));
            Assert.True(Shows("HÔTE"));
            Assert.False(Shows("Health"));
        }
    }
}
