/*
 * Checks that setting LocalizeDictionary's culture changes the text Lang.Program returns; each
 * case restores en-US in finally so the culture switch does not carry over into other tests.
 */
using System.Globalization;
using HOPE5000.Langs;
using Xunit;

public class LangTests
{
    // The language switch the program makes (MenuViewModel.SwitchLangs).
    static void SetLanguage(string name) => WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(name);

    [Theory]
    [InlineData("zh-TW", "燒錄")]
    [InlineData("zh-CN", "烧录")]
    [InlineData("en-US", "Program")]
    [InlineData("fr-FR", "Program")] // no French resources: the neutral (English) text
    public void Culture_picks_the_language_of_the_text(string culture, string expected)
    {
        try
        {
            SetLanguage(culture);
            Assert.Equal(expected, Lang.Program);
        }
        finally
        {
            SetLanguage("en-US");
        }
    }
}
