/*
 * Checks the localized string resources. The generated Strings properties must follow
 * CurrentUICulture; formatted messages in German and English must contain every argument their
 * callers pass; and the neutral and English resource sets must hold the same keys, each with
 * non-empty text and each backed by a Strings property.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using SlideImageShow.Resources;
using Xunit;

namespace SlideImageShow.Tests
{
    public class StringsTests
    {
        private static readonly CultureInfo German = new("de-DE");
        private static readonly CultureInfo English = new("en-US");

        [Fact]
        public void Status_Text_Follows_Ui_Language()
        {
            // Wie App.OnStartup: die Sprache kommt über die CurrentUICulture.
            var saved = CultureInfo.CurrentUICulture;
            // The finally block puts the saved UI culture back, so that later code on this thread
            // does not run in English.
            try
            {
                CultureInfo.CurrentUICulture = German;
                Assert.Equal("Diashow wird gestartet...", Strings.Status_SlideshowStarting);
                Assert.Equal("Alle Effekte", Strings.Option_AllEffects);

                CultureInfo.CurrentUICulture = English;
                Assert.Equal("Starting slideshow...", Strings.Status_SlideshowStarting);
            }
            finally
            {
                CultureInfo.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void Format_Keys_Take_The_Arguments_Of_Their_Callers()
        {
            // Each key is paired with sample arguments of the kinds its callers pass; distinct
            // values let each placeholder's output be found in the text.
            var calls = new Dictionary<string, object[]>
            {
                ["Message_CleanupDb_Result"] = new object[] { 11, 22, 33 },
                ["Status_SetProfileActive"] = new object[] { "SetA", "ProfilB", 44 },
                ["Status_Scan_ValidatedFromDb"] = new object[] { 55, 66 },
                ["Status_Scan_Validating"] = new object[] { 77, 88, 99.0 },
                ["Status_SetNoImagesAfterFilter"] = new object[] { "SetA", "ProfilB" },
                ["Status_SlideshowRunning"] = new object[] { 12, 34 },
                ["Label_EffectsInGroup"] = new object[] { "GruppeC" },
            };

            foreach (var culture in new[] { German, English })
            {
                foreach (var (key, args) in calls)
                {
                    // string.Format throws FormatException when the text uses a placeholder index
                    // beyond the argument count, and the Contains checks below catch text that
                    // leaves out one of the arguments.
                    var text = string.Format(Strings.ResourceManager.GetString(key, culture)!, args);
                    // Each argument is converted with the loop's culture; for example, 99.0
                    // becomes "99" in both languages.
                    foreach (var arg in args)
                        Assert.Contains(Convert.ToString(arg, culture)!, text);
                }
                // EffectGroupManagerViewModel ersetzt ohne Auswahl "'{0}'" durch "...".
                Assert.Contains("'{0}'", Strings.ResourceManager.GetString("Label_EffectsInGroup", culture));
            }
        }

        [Fact]
        public void Every_Key_Has_German_And_English_Text()
        {
            // With tryParents false, only the set of exactly that culture is read, with no
            // fallback to the neutral one.
            var neutral = Strings.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)!;
            var english = Strings.ResourceManager.GetResourceSet(new CultureInfo("en"), true, false)!;
            var keys = neutral.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();

            Assert.NotEmpty(keys);
            // Jede Einstellungsbeschreibung der Designer-Klasse steht in der Datei (Entwicklermodus: Standardbelegung und Export).
            foreach (var prop in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.Name.StartsWith("SettingDesc_")))
                Assert.Contains(prop.Name, keys);
            // Equal counts, together with every neutral key having English text, mean the English
            // set has no extra keys.
            Assert.Equal(keys.Count, english.Cast<DictionaryEntry>().Count());
            foreach (var key in keys)
            {
                // Jeder Schlüssel muss eine Eigenschaft der Designer-Klasse sein, sonst liest ihn niemand.
                Assert.NotNull(typeof(Strings).GetProperty(key, BindingFlags.Public | BindingFlags.Static));
                Assert.False(string.IsNullOrEmpty(neutral.GetString(key)), key);
                // GetString returns null for a key that is missing from the English set, so this
                // check also catches untranslated keys.
                Assert.False(string.IsNullOrEmpty(english.GetString(key)), key);
            }
        }
    }
}
