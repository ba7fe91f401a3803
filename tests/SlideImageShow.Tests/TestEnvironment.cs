using System.IO;
using System.Runtime.CompilerServices;

namespace SlideImageShow.Tests
{
    /// <summary>
    /// Leitet %AppData% und %LocalAppData% (unter Linux XDG_CONFIG_HOME / XDG_DATA_HOME) in einen
    /// temporären Ordner um, bevor irgendein Dienst benutzt wird – die Tests berühren nie das echte Benutzerprofil.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; } = string.Empty;

        /// <summary>
        /// The module initializer runs before any test code, so no service can resolve the real
        /// profile folders first.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // A fresh GUID per run keeps parallel or leftover runs from sharing files.
            Root = Path.Combine(Path.GetTempPath(), "SlideImageShow.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // GetFolderPath liefert unter Linux "" für Ordner, die nicht existieren – daher anlegen.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "data")).FullName);
        }

        /// <summary>Ein neuer, leerer Ordner unterhalb des Test-Stammordners.</summary>
        public static string NewFolder()
        {
            // Each call returns a distinct subfolder, so tests never see each other's files.
            var dir = Path.Combine(Root, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
