using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SlideImageShow.Views
{
	public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadHelpContent();
        }

		private void LoadHelpContent()
		{
			try
			{
				// 1. Aktuelle Kultur ermitteln (z.B. "de-DE" oder "en-US")
				string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

				// 2. Pfad zur passenden Datei konstruieren
				string folderPath = Path.Combine(AppContext.BaseDirectory, "Help");
				// The file name comes from the UI culture name, e.g. "en-GB" gives Help_en-GB.rtf.
				string fileName = $"Help_{culture}.rtf";
				string filePath = Path.Combine(folderPath, fileName);

				// 3. Fallback-Logik: Falls für die spezifische Sprache (z.B. "de-CH") keine Datei existiert,
				//    versuche es mit den Basissprachen.
				if (!File.Exists(filePath))
				{
					// Versuche Fallback auf Englisch (falls System-Kultur anders ist, aber wir Englisch als Default wollen)
					filePath = Path.Combine(folderPath, "Help_en-US.rtf");

					// Falls auch Englisch fehlt, Fallback auf Deutsch
					if (!File.Exists(filePath))
					{
						filePath = Path.Combine(folderPath, "Help_de-DE.rtf");
					}
				}

				// 4. Laden, wenn gefunden
				if (File.Exists(filePath))
				{
					FlowDocument doc = new();
					TextRange textRange = new(doc.ContentStart, doc.ContentEnd);

					using FileStream fileStream = new(filePath, FileMode.Open, FileAccess.Read);
					// Load replaces the empty range with the parsed RTF. A parse failure throws
					// and ends up in the catch below.
					textRange.Load(fileStream, DataFormats.Rtf);

					HelpViewer.Document = doc;
				}
				else
				{
					// Dokument erstellen
					HelpViewer.Document = CreateErrorDocument();
				}
			}
			catch (Exception ex)
			{
				// Any failure, including an unreadable RTF, shows the exception text instead of an
				// empty viewer.
				HelpViewer.Document = CreateErrorDocument(ex.Message);
			}
		}

		private FlowDocument CreateErrorDocument(string message = "Hilfedatei nicht gefunden.")
		{
			FlowDocument doc = new();
			Paragraph p = new(new Run("## Fehler\n\n" + message));
			p.Foreground = Brushes.White;
			doc.Blocks.Add(p);
			return doc;
		}

		// Workaround für Links in RTF (RichTextBox unterstützt keine echten Hyperlinks aus RTF direkt im UI Editor,
		// bei In-Memory Rendering in ScrollViewer aber schon. Wir brauchen aber Event-Handling).
		// Über den XAML-Style "Hyperlink_RequestNavigate" behandeln wir das.
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// UseShellExecute lets the system's default handler open the URI. Handled stops the
			// viewer from navigating itself.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			e.Handled = true;
		}
	}
}
