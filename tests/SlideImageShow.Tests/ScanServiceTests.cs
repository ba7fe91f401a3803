/*
 * Tests the metadata part of the scan by calling ScanService's private static ReadMetadataSafe
 * through reflection on JPEGs made with Magick.NET and XMP sidecars beside them. Each case breaks
 * one of the two sources to show the other still fills its values.
 */
using System.IO;
using System.Reflection;
using ImageMagick;
using SlideImageShow.Services;
using Xunit;

namespace SlideImageShow.Tests
{
    public class ScanServiceTests
    {
        // Der Metadaten-Teil des Scans (ohne WPF-Bildgrößenleser, der hier nicht läuft)
        private static (DateTime? Taken, string? Camera, string? Lens, string? Focal, List<string>? Keywords, string? Orientation) ReadMetadata(string path) =>
            ((DateTime?, string?, string?, string?, List<string>?, string?))typeof(ScanService)
                .GetMethod("ReadMetadataSafe", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { path })!;

        /// <summary>
        /// Wraps a fragment in an xmpmeta and RDF envelope; the rdf:Description start tag is left
        /// open, so each fragment must close it, either after extra attributes or with a bare
        /// '&gt;'.
        /// </summary>
        private static string Xmp(string description) =>
            "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
            "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:tiff=\"http://ns.adobe.com/tiff/1.0/\"" +
            description + "</rdf:Description></rdf:RDF></x:xmpmeta>";

        [Fact]
        public void Metadata_XmpSidecarAndExifEachSurviveTheOthersFailure()
        {
            var folder = TestEnvironment.NewFolder();
            // Writes an 8x6 red JPEG, with an EXIF Model tag only when a model is given.
            string Jpeg(string name, string? model)
            {
                var path = Path.Combine(folder, name);
                using var image = new MagickImage(MagickColors.Red, 8, 6);
                if (model != null)
                {
                    var exif = new ExifProfile();
                    exif.SetValue(ExifTag.Model, model);
                    image.SetProfile(exif);
                }
                image.Write(path, MagickFormat.Jpeg);
                return path;
            }

            // Sidecar wie aus Lightroom: einfache Werte als Attribute, Stichwörter als rdf:Bag
            var attributes = Jpeg("attribute.jpg", null);
            // ChangeExtension puts the sidecar beside the image as attribute.xmp.
            File.WriteAllText(Path.ChangeExtension(attributes, ".xmp"), Xmp(" tiff:Model=\"XmpKamera\"><dc:subject><rdf:Bag><rdf:li>Urlaub</rdf:li><rdf:li>Meer</rdf:li></rdf:Bag></dc:subject>"));
            var result = ReadMetadata(attributes);
            Assert.Equal("XmpKamera", result.Camera);
            // Both values come from the sidecar, keywords in their Bag order.
            Assert.Equal(new[] { "Urlaub", "Meer" }, result.Keywords);

            // Fehlerhafte XMP-Datei: die EXIF-Daten des Bildes bleiben
            var brokenXmp = Jpeg("kaputt.jpg", "ExifKamera");
            // The sidecar stops after two open tags and never closes them.
            File.WriteAllText(Path.ChangeExtension(brokenXmp, ".xmp"), "<x:xmpmeta><rdf:RDF>");
            Assert.Equal("ExifKamera", ReadMetadata(brokenXmp).Camera);

            // Bildformat, das der Metadatenleser ablehnt: die XMP-Stichwörter bleiben
            var unknown = Path.Combine(folder, "unbekannt.jpg");
            // Four bytes with a .jpg name are no image at all.
            File.WriteAllBytes(unknown, new byte[] { 1, 2, 3, 4 });
            File.WriteAllText(Path.ChangeExtension(unknown, ".xmp"), Xmp("><dc:subject><rdf:Bag><rdf:li>Berg</rdf:li></rdf:Bag></dc:subject>"));
            Assert.Equal(new[] { "Berg" }, ReadMetadata(unknown).Keywords);
        }
    }
}
