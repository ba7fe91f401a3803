/*
 * Links the folder options of AppSettings to two check boxes and exposes the folder list, the
 * history combo and the grid cache progress controls so the host can update them directly. Button
 * clicks only raise events, and list data comes in through UpdateFolderListData and
 * UpdateHistoryListData. Turning RAW support on first asks for confirmation before the check box
 * changes, and a confirmed change then runs the usual save and change event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SlideImageShow.Models;
using SlideImageShow.Resources;

namespace SlideImageShow.Views.MainWindowControls
{
    public partial class FoldersControl : UserControl, IMainWindowSettingsBlock
    {
        public event Action? AddFolderClicked;
        public event Action? RemoveFolderClicked;
        public event Action? RescanFoldersClicked;

        public event Action? RawSupportChanged;
        public event Action? IncludeSubfoldersChanged;

        /// <summary>
        /// Gibt die ListBox-Instanz der Ordnerliste frei.
        /// </summary>
        public ListBox FoldersListBox => foldersList;
        public ComboBox FolderHistoryCombo => folderHistoryCombo;

        /// <summary>
        /// Exposed so the host can show, update and hide cache progress without going through this
        /// class.
        /// </summary>
        public StackPanel GridCacheProgressPanel => gridCacheProgressPanel;
        public TextBlock GridCacheProgressText => gridCacheProgressText;
        public ProgressBar GridCacheProgressBar => gridCacheProgressBar;

        public FoldersControl()
        {
            InitializeComponent();
        }

        public void LoadSettings(AppSettings settings)
        {
            IncludeSubfoldersCheck.IsChecked = settings.IncludeSubfolders;
            EnableRawSupportCheck.IsChecked = settings.EnableRawSupport;
        }

        /// <summary>
        /// A null sequence sets ItemsSource to null and so empties the list; the brush applies to
        /// the whole list, not to single items.
        /// </summary>
        public void UpdateFolderListData(IEnumerable<string>? folders, Brush foregroundColor)
        {
            foldersList.ItemsSource = folders?.ToList();
            foldersList.Foreground = foregroundColor;
        }

        public void UpdateHistoryListData(IEnumerable<string>? history)
        {
            folderHistoryCombo.ItemsSource = history?.ToList();
        }

        public void SaveSettings(AppSettings settings)
        {
            // An indeterminate check box (null) is stored as false.
            settings.IncludeSubfolders = IncludeSubfoldersCheck.IsChecked ?? false;
            settings.EnableRawSupport = EnableRawSupportCheck.IsChecked ?? false;
        }

        public void SubscribeToChangeEvents(Action saveAction)
        {
            // Checked and Unchecked both save and raise the change event, so a toggle in either
            // direction is reported.
            IncludeSubfoldersCheck.Checked += (s, e) => { saveAction(); IncludeSubfoldersChanged?.Invoke(); };
            IncludeSubfoldersCheck.Unchecked += (s, e) => { saveAction(); IncludeSubfoldersChanged?.Invoke(); };

            // Event für Raw-Support
            EnableRawSupportCheck.Checked += (s, e) => { saveAction(); RawSupportChanged?.Invoke(); };
            EnableRawSupportCheck.Unchecked += (s, e) => { saveAction(); RawSupportChanged?.Invoke(); };
        }

        private void ImportFoldersButton_Click(object sender, RoutedEventArgs e) => AddFolderClicked?.Invoke();
        private void RemoveFolderButton_Click(object sender, RoutedEventArgs e) => RemoveFolderClicked?.Invoke();
        private void RescanFoldersButton_Click(object sender, RoutedEventArgs e) => RescanFoldersClicked?.Invoke();

        /// <summary>
        /// Runs before the check box handles the click. Only an unchecked box is intercepted; a
        /// checked or indeterminate box toggles as usual without a prompt.
        /// </summary>
        private void EnableRawSupportCheck_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox cb && cb.IsChecked == false) // User wants to switch it ON
            {
                var result = System.Windows.MessageBox.Show(
                    Strings.Info_EnableRawSupport,
                    Strings.CheckBox_EnableRawSupport_Line1,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                
                // Marking the event handled stops the click from toggling the box whatever the
                // answer, so on No the box stays unchecked and nothing is saved.
                e.Handled = true; // Prevents default checking behavior
                // Setting IsChecked in code raises the same Checked event as a click, so the save
                // and RawSupportChanged from SubscribeToChangeEvents run only after a Yes.
                if (result == MessageBoxResult.Yes)
                {
                    cb.IsChecked = true; // Manually trigger it ON to allow saveAction and events
                }
            }
        }
    }
}
