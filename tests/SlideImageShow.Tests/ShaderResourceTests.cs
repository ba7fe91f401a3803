/*
 * Opens the main assembly's compiled resource bundle and checks that each of the three pixelate
 * shaders is stored under its lowercase "shaders/….ps" key. Each shader's bytes must start and end
 * with fixed 32-bit values, so a missing or truncated stream fails.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace SlideImageShow.Tests
{
    public class ShaderResourceTests
    {
        /// <summary>
        /// Die drei Pixelate-Shader liegen so im Build, wie die ShaderEffect-Klassen sie laden
        /// ("/Shaders/….ps" in SlideImageShow.g.resources), jeweils als ps_2_0-Tokenstrom.
        /// </summary>
        [Fact]
        public void PixelateShaders_AreEmbeddedAsPs20Streams()
        {
            var app = Assembly.Load("SlideImageShow");
            using var reader = new ResourceReader(app.GetManifestResourceStream("SlideImageShow.g.resources")!);
            // Entries are read into a dictionary, and the lookup uses the lowercase key form under
            // which this bundle stores them.
            var entries = reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);

            foreach (var name in new[] { "pixelateeffect", "pixelatehorizontaleffect", "pixelateverticaleffect" })
            {
                Assert.True(entries.TryGetValue($"shaders/{name}.ps", out var value), name);
                using var bytes = new MemoryStream();
                ((Stream)value!).CopyTo(bytes);
                var code = bytes.ToArray();
                Assert.Equal(0xFFFF0200u, BitConverter.ToUInt32(code, 0));
                Assert.Equal(0x0000FFFFu, BitConverter.ToUInt32(code, code.Length - 4));
            }
        }
    }
}
