/*
 * Checks the texts the app shows. The English JSON resource is loaded into a LanguageHelper. Then
 * every key named by a LanguageKeys constant or by a Translation markup in any embedded .xaml must
 * resolve to a real text. Get returns the key itself when no text exists, so a result equal to its
 * key marks a missing text. The second test pins down the fallback order for the current UI
 * culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ace.Common.Languages;
using Xunit;

namespace Ace.Tests
{
    // The app's texts: Ace.Languages.<culture>.json embedded in Ace, read by App.InitLanguages into LanguageHelper.
    public class LanguagesTests
    {
        /// <summary>
        /// The resource name must match exactly; otherwise the stream is null and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        static string English() =>
            new StreamReader(typeof(App).Assembly.GetManifestResourceStream("Ace.Languages.en.json")).ReadToEnd();

        // keys in the pages: {common:Translation Key=General.Ok} or {common:Translation General.Ok}
        static IEnumerable<string> XamlKeys()
        {
            var assembly = typeof(App).Assembly;
            // Group 1 captures the key made of word characters and dots, with or without a Key=
            // before it.
            return assembly.GetManifestResourceNames().Where(x => x.EndsWith(".xaml"))
                .Select(x => new StreamReader(assembly.GetManifestResourceStream(x)).ReadToEnd())
                .SelectMany(x => Regex.Matches(x, @"Translation\s+(?:Key=)?([\w.]+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void EveryKeyTheCodeAndThePagesUse_HasAnEnglishText()
        {
            var helper = new LanguageHelper();
            helper.Update("en", English());

            // Collects the constant value of each public static field of the nested classes of
            // LanguageKeys. GetRawConstantValue works only on const fields and throws
            // InvalidOperationException for a static readonly one.
            var keys = typeof(LanguageKeys).GetNestedTypes()
                .SelectMany(x => x.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Select(x => (string)x.GetRawConstantValue())
                .Concat(XamlKeys()).Distinct().ToList();

            Assert.All(keys, key => Assert.NotEqual(key, helper.Get(key)));
            Assert.Equal("OK", helper.Get(LanguageKeys.General.Ok));
        }

        [Fact]
        public void Get_TakesTheCurrentCulturesText_ElseEnglish_ElseTheKey()
        {
            var helper = new LanguageHelper();
            helper.Update("en", English());
            helper.Update("sv", "{\"General.Ok\": \"Okej\"}");
            // The saved culture is restored in finally, so a failing assertion cannot leave sv-SE
            // set for other tests in the process.
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("sv-SE");
                Assert.Equal("Okej", helper.Get(LanguageKeys.General.Ok));
                // The Swedish text has no General.Cancel, so Get falls back to English; a key
                // found in neither gives the key back.
                Assert.Equal("Cancel", helper.Get(LanguageKeys.General.Cancel));
                Assert.Equal("Nothing.Here", helper.Get("Nothing.Here"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
