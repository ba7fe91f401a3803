/*
 * A WPF user control for the profiles and sets panel. It turns button clicks, list double-clicks
 * and folder-action picks into events and does no profile or set work itself. It copies the
 * expanders, enable checkboxes and two folder-mode radio pairs to and from AppSettings. Call
 * LoadSettings before SubscribeToChangeEvents, because setting IsChecked or IsExpanded in code
 * raises the same events, so later calls would trigger saves while values are still being applied.
 * The header properties expose named XAML text blocks so callers can set their text.
 */
using SlideImageShow.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SlideImageShow.Views.MainWindowControls
{
    public partial class ProfilesControl : UserControl, IMainWindowSettingsBlock
    {
        public ProfilesControl()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// These button events carry no data, so a handler must read any selection it needs from
        /// elsewhere.
        /// </summary>
        public event Action? SaveProfileClicked;
        public event Action? DeleteProfileClicked;
        public event Action? LoadProfileClicked;
        public event Action? UpdateQuickSaveClicked;
        public event Action? ImportProfileClicked;

        public event Action? AddFoldersToProfileClicked;
        public event Action? RemoveFoldersFromProfileClicked;

        public event Action? SaveSetClicked;
        public event Action? LoadSetClicked;
        public event Action? DeleteSetClicked;
        public event Action? AddProfileToSetClicked;
        public event Action? RemoveFromSetClicked;
        /// <summary>
        /// Passes the list's SelectedItem, which is null when nothing is selected.
        /// </summary>
        public event Action<object?>? ProfileInSetDoubleClicked;
        /// <summary>
        /// Passes the checkbox that raised the change, so one handler can tell the profiles toggle
        /// from the sets toggle.
        /// </summary>
        public event Action<object?>? EnableModeChanged;
        public event Action<SelectionChangedEventArgs>? ProfileSelectionChanged;

        /// <summary>
        /// Raised after the save callback each time any of the four folder-mode radios becomes
        /// checked.
        /// </summary>
        public event Action? FolderModeChanged;

        #endregion

        #region Expander Headers

        public TextBlock ProfilesExpanderHeader => profilesExpanderHeader;
        public TextBlock SetsExpanderHeader => setsExpanderHeader;        
        public TextBlock ActiveProfileInfoText => activeProfileInfoText;

        #endregion

        #region Settings

        public void LoadSettings(AppSettings settings)
        {
            ProfilesExpander.IsExpanded = settings.IsProfilesExpanded;
            SetsExpander.IsExpanded = settings.IsSetsExpanded;
            EnableProfilesCheck.IsChecked = settings.ProfilesEnabled;
            EnableSetsCheck.IsChecked = settings.IsSetsEnabled;

            // Any value other than the exact string "Profile", including null, selects the global
            // radio.
            if (settings.SetFolderMode == "Profile")
                UseProfileFoldersRadio.IsChecked = true;
            else
                UseGlobalFoldersRadio.IsChecked = true;

            if (settings.ProfileFolderMode == "Profile")
                UseProfileFoldersForProfileRadio.IsChecked = true;
            else
                UseGlobalFoldersForProfileRadio.IsChecked = true;
        }

        public void SaveSettings(AppSettings settings)
        {
            settings.IsProfilesExpanded = ProfilesExpander.IsExpanded;
            settings.IsSetsExpanded = SetsExpander.IsExpanded;
            // IsChecked is a nullable bool, so an indeterminate checkbox is stored as false.
            settings.ProfilesEnabled = EnableProfilesCheck.IsChecked == true;
            settings.IsSetsEnabled = EnableSetsCheck.IsChecked == true;
            // Only "Profile" or "Global" is written, which matches the string LoadSettings tests
            // for.
            settings.SetFolderMode = UseProfileFoldersRadio.IsChecked == true ? "Profile" : "Global";
            settings.ProfileFolderMode = UseProfileFoldersForProfileRadio.IsChecked == true ? "Profile" : "Global";



            // ProfileName changes only when the selected entry is a FrameworkElement with a
            // DataContext. Otherwise the stored name is left as it was.
            if (ProfileCombo.SelectedItem is FrameworkElement selectedProf && selectedProf.DataContext != null)
            {
                // Name is bound at run time, and the cast needs it to be a string.
                dynamic profile = selectedProf.DataContext;
                settings.ProfileName = (string)profile.Name;
            }
        }

        #endregion

        #region Event Subscription
                

        /// <summary>
        /// Wires each persisted control to saveAction. Radios only handle Checked, so unchecking a
        /// radio on its own does not save.
        /// </summary>
        public void SubscribeToChangeEvents(Action saveAction)
        {
            #region Profiles            
            
            ProfilesExpander.Expanded += (s, e) => saveAction.Invoke();
            ProfilesExpander.Collapsed += (s, e) => saveAction.Invoke();
            SetsExpander.Expanded += (s, e) => saveAction.Invoke();
            SetsExpander.Collapsed += (s, e) => saveAction.Invoke();

            // Both toggle directions report the change before saving.
            EnableProfilesCheck.Checked += (s, e) => { EnableModeChanged?.Invoke(s); saveAction.Invoke(); };
            EnableProfilesCheck.Unchecked += (s, e) => { EnableModeChanged?.Invoke(s); saveAction.Invoke(); };
            EnableSetsCheck.Checked += (s, e) => { EnableModeChanged?.Invoke(s); saveAction.Invoke(); };
            EnableSetsCheck.Unchecked += (s, e) => { EnableModeChanged?.Invoke(s); saveAction.Invoke(); };

            // A selection change is forwarded with its event args but does not call saveAction.
            ProfileCombo.SelectionChanged += (s, e) => ProfileSelectionChanged?.Invoke(e);

            #endregion          
           
            // The order here is save first, then FolderModeChanged, the reverse of the checkbox
            // handlers.
            UseGlobalFoldersRadio.Checked += (s, e) => { saveAction.Invoke(); FolderModeChanged?.Invoke(); };
            UseProfileFoldersRadio.Checked += (s, e) => { saveAction.Invoke(); FolderModeChanged?.Invoke(); };

            UseGlobalFoldersForProfileRadio.Checked += (s, e) => { saveAction.Invoke(); FolderModeChanged?.Invoke(); };
            UseProfileFoldersForProfileRadio.Checked += (s, e) => { saveAction.Invoke(); FolderModeChanged?.Invoke(); };
        }

        #endregion

        #region Button Click Handlers
        
        #region Profiles

        private void SaveProfileButton_Click(object sender, RoutedEventArgs e) => SaveProfileClicked?.Invoke();

        private void DeleteProfileButton_Click(object sender, RoutedEventArgs e) => DeleteProfileClicked?.Invoke();

        private void LoadProfileButton_Click(object sender, RoutedEventArgs e) => LoadProfileClicked?.Invoke();

        private void UpdateQuickSaveButton_Click(object sender, RoutedEventArgs e) => UpdateQuickSaveClicked?.Invoke();

        private void ImportProfileButton_Click(object sender, RoutedEventArgs e) => ImportProfileClicked?.Invoke();

        #endregion

        #region Sets

        private void SaveSetButton_Click(object sender, RoutedEventArgs e) => SaveSetClicked?.Invoke();

        private void LoadSetButton_Click(object sender, RoutedEventArgs e) => LoadSetClicked?.Invoke();

        private void DeleteSetButton_Click(object sender, RoutedEventArgs e) => DeleteSetClicked?.Invoke();
        
        private void AddProfileToSetButton_Click(object sender, RoutedEventArgs e) => AddProfileToSetClicked?.Invoke();        
        
        private void RemoveFromSetButton_Click(object sender, RoutedEventArgs e) => RemoveFromSetClicked?.Invoke();

        private void ProfilesInSetList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => ProfileInSetDoubleClicked?.Invoke(ProfilesInSetList.SelectedItem);

        #endregion

        #region Folders

        private void FolderActionsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo works as a menu. Only an item with a Tag does anything, "Add" or "Remove"
            // picks the event, and any other tag just resets.
            if (FolderActionsCombo.SelectedItem is ComboBoxItem item && item.Tag != null)
            {
                string action = item.Tag.ToString() ?? "";

                if (action == "Add")
                    AddFoldersToProfileClicked?.Invoke();
                else if (action == "Remove")
                    RemoveFoldersFromProfileClicked?.Invoke();

                // Moving the selection away lets the same action be picked again. The reset raises
                // SelectionChanged once more, so the first item's Tag is processed too.
                FolderActionsCombo.SelectedIndex = 0; // Reset to the first item
            }
        }

        #endregion
        #endregion
    }
}
