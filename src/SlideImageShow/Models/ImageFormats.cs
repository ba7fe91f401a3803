using System.Linq;

namespace SlideImageShow.Models
{
    public static class ImageFormats
    {
        /// <summary>
        /// Stored without the dot and in lowercase. Both methods below add the prefix they need.
        /// </summary>
        private static readonly string[] _baseExtensions = new[]
        {
            "jpg", "jpeg", "png", "bmp", "webp", "tif", "tiff", "gif", "ico", "jxr", "wdp"
        };

        private static readonly string[] _rawExtensions = new[]
        {
            "cr2", "cr3", "nef", "arw", "orf", "raf", "dng", "rw2"
        };

        /// <summary>
        /// Returns a HashSet of file extensions including the dot, adjusted by RAW support.
        /// </summary>
        public static System.Collections.Generic.HashSet<string> GetExtensionsWithDot(bool includeRaw)
        {
            var extensions = _baseExtensions;
            if (includeRaw)
            {
                // Concat with ToArray builds a new array, so _baseExtensions itself is never
                // changed.
                extensions = _baseExtensions.Concat(_rawExtensions).ToArray();
            }
            // Uses the default comparer, so lookups are case-sensitive: ".JPG" does not match
            // ".jpg".
            return new System.Collections.Generic.HashSet<string>(extensions.Select(e => "." + e));
        }

        /// <summary>
        /// Returns a file dialog filter string adjusted by RAW support.
        /// </summary>
        public static string GetFileDialogFilter(bool includeRaw)
        {
            var extensions = _baseExtensions;
            if (includeRaw)
            {
                extensions = _baseExtensions.Concat(_rawExtensions).ToArray();
            }
            // Produces "label|patterns", for example "Bilder|*.jpg;*.jpeg;…;*.wdp", with RAW
            // patterns appended when includeRaw is true.
            return $"Bilder|{string.Join(";", extensions.Select(e => "*." + e))}";
        }
    }
}
