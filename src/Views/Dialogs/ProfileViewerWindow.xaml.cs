/*
 * Shows a read-only text summary of one profile's settings. The title is set at construction. The
 * text is built once the window has loaded and is written to SettingsDisplay in one piece, grouped
 * into folder, playback and filter sections with localized labels.
 */
using SlideImageShow.Models;
using SlideImageShow.Resources;
using System.Linq;
using System.Text;
using System.Windows;

namespace SlideImageShow.Views.Dialogs
{
    public partial class ProfileViewerWindow : Window
    {
        private readonly AppSettings _profileSettings;

        public ProfileViewerWindow(AppSettings settings)
        {
            InitializeComponent();
            this._profileSettings = settings;
            // The localized title format takes the profile name as its first placeholder.
            this.Title = string.Format(Strings.Title_ProfileViewer, settings.ProfileName);
            this.Loaded += ProfileViewerWindow_Loaded;
        }

        private void ProfileViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{Strings.Label_ProfileName} {_profileSettings.ProfileName}");
            sb.AppendLine(Strings.Label_ProfileViewerFolders);
            // A null or empty folder list gives a single "no folders" line instead of an empty
            // section.
            if (_profileSettings.Folders != null && _profileSettings.Folders.Any())
            {
                _profileSettings.Folders.ForEach(f => sb.AppendLine($"- {f}"));
            }
            else
            {
                sb.AppendLine(Strings.Label_ProfileViewerNoFolders);
            }

            sb.AppendLine($"{Strings.CheckBox_IncludeSubfolders}: {_profileSettings.IncludeSubfolders}");

            // The leading newline leaves a blank line before each section heading.
            sb.AppendLine($"\n{Strings.Label_ProfileViewerPlayback}");
            // Values are shown in their default string form, so enum and bool values are not
            // translated.
            sb.AppendLine($"{Strings.Label_ImageDuration} {_profileSettings.ImageDuration} {_profileSettings.ImageDurationUnit}");
            sb.AppendLine($"{Strings.Label_TransitionDuration} {_profileSettings.TransitionDuration}s");
            sb.AppendLine($"{Strings.Label_Transition} {_profileSettings.Transition}");
            sb.AppendLine($"{Strings.Label_SortOrder} {_profileSettings.SortOrder} ({_profileSettings.SortDirection})");
            sb.AppendLine($"{Strings.CheckBox_Loop}: {_profileSettings.Loop}");

            sb.AppendLine($"\n{Strings.Label_ProfileViewerFilters}");
            sb.AppendLine($"{Strings.Label_ImageFormatFilter}: {_profileSettings.ImageFormatFilter}");
            sb.AppendLine($"{Strings.Label_IncludeLogic}: {_profileSettings.IncludeKeywordsLogic}");
            // An empty keyword list shows the localized "none" text. Otherwise the keywords are
            // joined as "a, b, c".
            sb.AppendLine($"{Strings.Label_IncludeKeywords}: {(_profileSettings.IncludeKeywords.Any() ? string.Join(", ", _profileSettings.IncludeKeywords) : Strings.Info_None)}");
            sb.AppendLine($"{Strings.Label_ExcludeKeywords}: {(_profileSettings.ExcludeKeywords.Any() ? string.Join(", ", _profileSettings.ExcludeKeywords) : Strings.Info_None)}");

            SettingsDisplay.Text = sb.ToString();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
