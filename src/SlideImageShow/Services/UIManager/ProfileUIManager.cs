/*
 * Drives the profile and set panel of the main window: it imports, saves, loads and deletes single
 * profiles through ProfileService, and named sets of profile names through ProfileSetService, and
 * keeps the combo boxes and the in-set list matched to what is stored. Loading a profile or set
 * first snapshots the window's settings when neither mode is active, merges the stored profile
 * over the window's CurrentSettings and applies the result; unchecking a mode box restores that
 * snapshot. The set being edited belongs to the main window, and this class only edits its
 * ProfileNames list in memory until SaveSet writes it. Two flags block re-entry: one while the
 * profile list is rebuilt, one while a mode checkbox change is handled.
 */
using Microsoft.Win32;
using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SlideImageShow.Services.UIManager
{
    /// <summary>
    /// Reads every user choice from the window's profiles control and writes through the two
    /// services; the only state of its own is the settings reference and the two guard flags.
    /// </summary>
    public class ProfileUIManager
    {
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Read for the first-entry check, the default save name and the profile copies; not
        /// readonly because SetCurrentSettings replaces it.
        /// </summary>
        private AppSettings _settings;
        private readonly ProfileService _profileService;
        private readonly ProfileSetService _profileSetService;
        /// <summary>
        /// True only while UpdateProfileList runs; LoadProfile returns at once while it is set, so
        /// assigning ItemsSource and SelectedItem during a rebuild never loads a profile.
        /// </summary>
        private bool _isLoadingProfile;
        /// <summary>
        /// Set for the whole run of HandleEnableModeChange, including its await, so a nested call
        /// caused by unchecking the partner box returns immediately and only the box the user
        /// clicked is processed.
        /// </summary>
        private bool _isHandlingCheckChange;

        /// <summary>
        /// Item type shared by all three combos; Group drives the grouped view in ProfileCombo, and
        /// IsSystem lets save, delete and folder actions refuse built-in profiles. Sets and the
        /// add-to-set combo use an empty Group.
        /// </summary>
        private class ProfileViewItem
        {
            public required string Name { get; set; }
            public required string Group { get; set; }
            public bool IsSystem { get; set; }
        }

        public ProfileUIManager(MainWindow mainWindow, AppSettings settings, ProfileService profileService, ProfileSetService profileSetService)
        {
            _mainWindow = mainWindow;
            _settings = settings;
            _profileService = profileService;
            _profileSetService = profileSetService;
        }

        /// <summary>
        /// Swaps the instance that the first-entry checks, save defaults and the flag reset on
        /// mode-off read; without this call they keep working on the previous object.
        /// </summary>
        public void SetCurrentSettings(AppSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Reads a .sisp file as JSON AppSettings and stores it as a user profile under the
        /// ProfileName found inside the file, not under the file name. A file that deserializes to
        /// null or carries a blank ProfileName is rejected; read and parse errors land in the catch
        /// and are shown in a message box. The overwrite prompt only compares against user profile
        /// names.
        /// </summary>
        public void ImportProfile()
        {
            LogService.LogProfile("ImportProfileButton_Click: Importvorgang gestartet.");
            var openFileDialog = new OpenFileDialog
            {
                Title = "Profil importieren",
                Filter = "SlideImageShow Profile (*.sisp)|*.sisp",
                DefaultExt = ".sisp"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var json = File.ReadAllText(openFileDialog.FileName);
                    var importedSettings = JsonSerializer.Deserialize<AppSettings>(json);

                    if (importedSettings == null || string.IsNullOrWhiteSpace(importedSettings.ProfileName))
                    {
                        MessageBox.Show(_mainWindow, "Die ausgewählte Datei ist keine gültige Profildatei.", "Importfehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        LogService.LogProfile("Import fehlgeschlagen: Ungültiges Dateiformat.");
                        return;
                    }

                    string profileName = importedSettings.ProfileName;
                    LogService.LogProfile($"Versuche, Profil '{profileName}' zu importieren.");

                    if (_profileService.GetUserProfileNames().Contains(profileName))
                    {
                        var result = MessageBox.Show(_mainWindow, $"Ein Profil mit dem Namen '{profileName}' existiert bereits. Möchten Sie es überschreiben?", "Konflikt", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            LogService.LogProfile("Import vom Benutzer wegen Namenskonflikt abgebrochen.");
                            return;
                        }
                    }

                    _profileService.SaveUserProfile(importedSettings, profileName);
                    _mainWindow.UpdateStatus($"Profil '{profileName}' wurde erfolgreich importiert.");
                    LogService.LogProfile($"Profil '{profileName}' erfolgreich importiert und gespeichert.");

                    // Both lists are rebuilt so the imported name is selected in ProfileCombo and
                    // can be added to sets.
                    UpdateProfileList(profileName);
                    UpdateAddProfileToSetCombo();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(_mainWindow, $"Fehler beim Importieren des Profils: {ex.Message}", "Importfehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    LogService.LogProfile($"Import fehlgeschlagen mit Exception: {ex.Message}");
                }
            }
            else
            {
                LogService.LogProfile("Import-Dialog wurde vom Benutzer abgebrochen.");
            }
        }

        /// <summary>
        /// Handles both mode checkboxes. Checking one box clears the other, so profile mode and set
        /// mode exclude each other, then saves. Unchecking awaits the restore of the snapshot taken
        /// on first load, clears all four mode flags and saves. The window's mode UI and status
        /// info are refreshed in both cases.
        /// </summary>
        public async void HandleEnableModeChange(object sender)
        {
            // When clearing the partner box below calls back into this method, the call stops here
            // because the flag is already set.
            if (_isHandlingCheckChange || sender is not CheckBox checkBox) return;

            LogService.LogProfile($"Checkbox-Änderung: '{checkBox.Name}', Neuer Zustand: {checkBox.IsChecked}.");

            _isHandlingCheckChange = true;

            var profilesControl = _mainWindow.ProfilesControl;

            if (checkBox.IsChecked == true)
            {
                // === LOGIK ZUM EINSCHALTEN DES MODUS ===
                LogService.LogProfile("Profil- oder Set-Modus wird aktiviert. Es wird keine Aktion an der laufenden Diashow ausgeführt.");

                // Stelle sicher, dass die beiden Modi sich gegenseitig ausschließen
                if (checkBox == profilesControl.EnableProfilesCheck)
                {
                    if (profilesControl.EnableSetsCheck.IsChecked == true)
                    {
                        LogService.LogProfile("Deaktiviere Set-Modus, da Profil-Modus aktiviert wurde.");
                        profilesControl.EnableSetsCheck.IsChecked = false;
                    }
                }
                else if (checkBox == profilesControl.EnableSetsCheck)
                {
                    if (profilesControl.EnableProfilesCheck.IsChecked == true)
                    {
                        LogService.LogProfile("Deaktiviere Profil-Modus, da Set-Modus aktiviert wurde.");
                        profilesControl.EnableProfilesCheck.IsChecked = false;
                    }
                }

                _mainWindow.SaveSettings();
            }
            else
            {
                // === LOGIK ZUM AUSSCHALTEN DES MODUS ===
                LogService.LogProfile("Deaktiviere Profil-/Set-Modus. Globale Einstellungen werden wiederhergestellt.");

                // The guard flag stays set across this await, so checkbox changes raised while the
                // previous settings are restored are ignored as well.
                await _mainWindow.RestorePreviousSettings();

                // All four flags are cleared whichever box was unchecked, so afterwards neither
                // profile nor set mode is active.
                _settings.IsProfileActive = false;
                _settings.IsSetActive = false;
                _settings.ProfilesEnabled = false;
                _settings.IsSetsEnabled = false;
                _mainWindow.SaveSettings();
            }

            // Cleared before the UI refresh, so a checkbox change raised by UpdateUIMode goes
            // through this handler normally again.
            _isHandlingCheckChange = false;

            _mainWindow.UpdateUIMode();
            _mainWindow.UpdateActiveStatusInfo();

            LogService.LogProfile("HandleEnableModeChange abgeschlossen.");
        }

        /// <summary>
        /// Applies the profile selected in ProfileCombo. Only on first entry, with neither profile
        /// nor set active in _settings, is the global state snapshotted; switching from profile A
        /// to B keeps the snapshot taken before A. The stored profile is merged over
        /// CurrentSettings using both the object and its raw JSON, the mode flags are forced to
        /// profile mode, and the result is applied. Returns silently during a list rebuild or with
        /// nothing selected.
        /// </summary>
        public async Task LoadProfile()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            if (_isLoadingProfile || profilesControl.ProfileCombo.SelectedItem == null) return;

            var selectedProfile = profilesControl.ProfileCombo.SelectedItem as ProfileViewItem;
            if (selectedProfile != null)
            {
                LogService.LogProfile($"LoadProfileButton_Click: Lade Profil '{selectedProfile.Name}'.");

                if (!_settings.IsProfileActive && !_settings.IsSetActive)
                {
                    LogService.LogProfile("Erster Eintritt in den Profil-Modus. Speichere aktuellen globalen Zustand.");
                    _mainWindow.StoreCurrentSettingsForRestore();
                }

                var (loadedProfile, loadedProfileJson) = _profileService.LoadProfile(selectedProfile.Name);

                // A null object or empty JSON text counts as a failure that is only logged; the
                // snapshot taken above stays in place and no status message appears.
                if (loadedProfile != null && !string.IsNullOrEmpty(loadedProfileJson))
                {
                    var targetSettings = _mainWindow.CurrentSettings;

                    // Profil rein dateibasiert über die aktuellen Einstellungen legen
                    ProfileMerger.MergeProfileOverCurrentSettings(targetSettings, loadedProfile, loadedProfileJson);
                    LogService.LogProfile($"Profil-Daten von '{selectedProfile.Name}' wurden über die aktiven Einstellungen gelegt.");

                    // Profile flags on and set flags off keep the two modes exclusive, matching
                    // what HandleEnableModeChange does with the checkboxes.
                    targetSettings.IsProfileActive = true;
                    targetSettings.IsSetActive = false;
                    targetSettings.ProfilesEnabled = true;
                    targetSettings.IsSetsEnabled = false;

                    // Set after the merge so the active name is the one stored in the loaded
                    // profile.
                    targetSettings.ProfileName = loadedProfile.ProfileName;
                    await _mainWindow.ApplyUpdatedSettings(targetSettings, false);

                    _mainWindow.UpdateStatus(string.Format(Strings.Status_ProfileLoaded, selectedProfile.Name));
                    _mainWindow.UpdateActiveStatusInfo();
                    LogService.LogProfile($"UI und aktive Einstellungen für Profil '{selectedProfile.Name}' aktualisiert.");
                }
                else
                {
                    LogService.LogProfile($"Fehler beim Laden des Profils '{selectedProfile.Name}'.");
                }
            }
        }

        /// <summary>
        /// Starts set mode with the first profile of the set chosen in ProfileSetCombo, using the
        /// same first-entry snapshot as LoadProfile. That profile is merged over CurrentSettings
        /// and the flags switch to set mode. The loaded set then becomes the window's current set
        /// and fills the in-set list. An empty or unreadable set, or a first profile that fails to
        /// load, only updates the status line, and the current set stays unchanged.
        /// </summary>
        public async Task LoadSet()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var selectedSet = profilesControl.ProfileSetCombo.SelectedItem as ProfileViewItem;
            if (selectedSet == null) return;

            LogService.LogProfile($"LoadSetButton_Click: Lade Set '{selectedSet.Name}'.");

            if (!_settings.IsProfileActive && !_settings.IsSetActive)
            {
                LogService.LogProfile("Erster Eintritt in den Set-Modus. Speichere aktuellen globalen Zustand.");
                _mainWindow.StoreCurrentSettingsForRestore();
            }

            var loadedSet = _profileSetService.LoadProfileSet(selectedSet.Name);
            if (loadedSet != null && loadedSet.ProfileNames.Any())
            {
                // Only the first name is applied here; the whole set is handed to the window
                // further down.
                string firstProfileName = loadedSet.ProfileNames.First();
                LogService.LogProfile($"Lade initiales Profil '{firstProfileName}' aus Set '{loadedSet.Name}'.");

                var (initialProfile, initialProfileJson) = _profileService.LoadProfile(firstProfileName);
                if (initialProfile != null && !string.IsNullOrEmpty(initialProfileJson))
                {
                    var targetSettings = _mainWindow.CurrentSettings;

                    // Das erste Profil des Sets rein dateibasiert über die aktuellen Einstellungen legen
                    ProfileMerger.MergeProfileOverCurrentSettings(targetSettings, initialProfile, initialProfileJson);
                    LogService.LogProfile($"Profil-Daten von '{firstProfileName}' wurden für Set-Wiedergabe gemerged.");

                    targetSettings.IsSetActive = true;
                    targetSettings.IsSetsEnabled = true;
                    targetSettings.IsProfileActive = false;
                    targetSettings.ProfilesEnabled = false;

                    await _mainWindow.ApplyUpdatedSettings(targetSettings, false);

                    _mainWindow.SetCurrentSet(loadedSet);
                    UpdateProfilesInSetList();

                    _mainWindow.UpdateStatus(string.Format(Strings.Status_SetLoaded, loadedSet.Name));
                    _mainWindow.UpdateActiveStatusInfo();
                    LogService.LogProfile($"UI und aktive Einstellungen für Set '{loadedSet.Name}' aktualisiert.");
                }
                else
                {
                    _mainWindow.UpdateStatus($"Fehler: Das erste Profil '{firstProfileName}' im Set '{loadedSet.Name}' konnte nicht geladen werden.");
                    LogService.LogProfile($"Fehler beim Laden des initialen Profils '{firstProfileName}' aus Set '{loadedSet.Name}'.");
                }
            }
            else
            {
                _mainWindow.UpdateStatus("Das ausgewählte Set ist leer oder konnte nicht geladen werden.");
                LogService.LogProfile($"Das ausgewählte Set '{selectedSet.Name}' ist leer oder konnte nicht geladen werden.");
            }
        }

        /// <summary>
        /// Asks for a name and saves the profile fields of _settings as a user profile. The
        /// suggestion is _settings.ProfileName only when a user profile is selected (falling back
        /// to "Neues Profil" if that is null); with a system profile or no selection it is "Neues
        /// Profil". Example: user profile "Abend" selected and ProfileName "Abend" gives the
        /// suggestion "Abend", and keeping it overwrites without a prompt.
        /// </summary>
        public void SaveProfile()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            string defaultName = (profilesControl.ProfileCombo.SelectedItem as ProfileViewItem)?.IsSystem == false ? _settings.ProfileName ?? "Neues Profil" : "Neues Profil";
            var inputDialog = new InputDialog(Strings.Title_SaveProfile, Strings.Message_EnterProfileName, defaultName) { Owner = _mainWindow };

            if (inputDialog.ShowDialog() == true)
            {
                string name = inputDialog.InputText;
                if (string.IsNullOrWhiteSpace(name)) return;

                LogService.LogProfile($"SaveProfileButton_Click: Versuche, Profil als '{name}' zu speichern.");
                // The prompt appears only when the name belongs to another existing user profile;
                // saving under the suggested name counts as an update. The name comparison is
                // case-sensitive.
                if (_profileService.GetUserProfileNames().Contains(name) && name != defaultName)
                {
                    var result = MessageBox.Show(_mainWindow, Strings.Message_ConfirmOverwrite, Strings.Title_ConfirmOverwrite, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        LogService.LogProfile("Speichern vom Benutzer wegen Namenskonflikt abgebrochen.");
                        return;
                    }
                }

                _mainWindow.SaveSettings();

                // A fresh AppSettings receives only what ProfileSettingsMapper copies plus the new
                // name, so every other field in the saved profile keeps the AppSettings default.
                var settingsToSave = new AppSettings();
                ProfileSettingsMapper.ApplyProfileSettings(_settings, settingsToSave);
                settingsToSave.ProfileName = name;

                _profileService.SaveUserProfile(settingsToSave, name);
                _mainWindow.UpdateStatus(string.Format(Strings.Status_ProfileSaved, name));
                LogService.LogProfile($"Profil '{name}' erfolgreich gespeichert.");

                UpdateProfileList(name);
                UpdateAddProfileToSetCombo();
            }
        }

        /// <summary>
        /// Deletes the selected user profile after confirmation; system profiles are refused with a
        /// message box. If the deleted profile is the one named in _settings, the "Default" profile
        /// is applied with IsProfileActive cleared; if "Default" cannot be loaded, the current
        /// settings stay as they are.
        /// </summary>
        public async void DeleteProfile()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var selectedProfile = profilesControl.ProfileCombo.SelectedItem as ProfileViewItem;
            if (selectedProfile == null)
            {
                _mainWindow.UpdateStatus(Strings.Status_NoProfileToDelete);
                return;
            }

            if (selectedProfile.IsSystem)
            {
                MessageBox.Show(_mainWindow, Strings.MessageBox_SystemProfilesNotDeletable, Strings.MessageBox_Title_ActionNotAllowed, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string message = string.Format(Strings.Message_ConfirmDelete, selectedProfile.Name);
            if (MessageBox.Show(_mainWindow, message, Strings.Title_ConfirmDelete, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                LogService.LogProfile($"DeleteProfileButton_Click: Lösche Profil '{selectedProfile.Name}'.");
                _profileService.DeleteProfile(selectedProfile.Name);
                // Rebuilt with no name, so the selection falls back to _settings.ProfileName; when
                // that is the deleted name it is not found and the first entry gets selected.
                // selectedProfile was captured before this rebuild replaced the combo's items.
                UpdateProfileList();
                _mainWindow.UpdateStatus(string.Format(Strings.Status_ProfileDeleted, selectedProfile.Name));

                // Loaded before the check; the name comparison alone decides whether it is
                // applied.
                var (defaultSettings, _) = _profileService.LoadProfile("Default");
                if (defaultSettings != null && _settings.ProfileName == selectedProfile.Name)
                {
                    defaultSettings.IsProfileActive = false;
                    await _mainWindow.ApplyUpdatedSettings(defaultSettings, false);
                }
            }
        }

        /// <summary>
        /// Same copy as SaveProfile but stored through SaveQuickSaveProfile, with no name prompt
        /// and no ProfileName set on the copy, so the stored name is whatever the mapper copies or
        /// the default. The list is then rebuilt keeping the current profile selected.
        /// </summary>
        public void UpdateQuickSave()
        {
            _mainWindow.SaveSettings();

            var settingsToSave = new AppSettings();
            ProfileSettingsMapper.ApplyProfileSettings(_settings, settingsToSave);

            _profileService.SaveQuickSaveProfile(settingsToSave);
            _mainWindow.UpdateStatus(Strings.Status_QuickSaveUpdated);
            LogService.LogProfile("UpdateQuickSaveButton_Click: QuickSave-Profil mit aktuellen Einstellungen aktualisiert.");
            UpdateProfileList(_settings.ProfileName);
        }

        /// <summary>
        /// Replaces, not appends to, the stored folder list of the selected user profile with the
        /// folders of the settings the window kept from before the first profile load. Only the
        /// profile file is changed here; the running settings are not touched. An empty source list
        /// or a system or missing selection only updates the status line.
        /// </summary>
        public void AddFoldersToProfile()
        {
            var selectedProfile = _mainWindow.ProfilesControl.ProfileCombo.SelectedItem as ProfileViewItem;
            if (selectedProfile == null || selectedProfile.IsSystem)
            {
                _mainWindow.UpdateStatus("Bitte wählen Sie ein Benutzer-Profil aus, um eine Ordnerliste hinzuzufügen.");
                return;
            }

            var foldersToAdd = _mainWindow.GetSettingsBeforeProfileLoad().Folders;

            if (!foldersToAdd.Any())
            {
                _mainWindow.UpdateStatus("Die globale Ordnerliste ist leer. Es gibt nichts zum Hinzufügen.");
                return;
            }

            LogService.LogProfile($"FolderActions: Weise globale Ordnerliste dem Profil '{selectedProfile.Name}' zu.");

            var (profileToUpdate, _) = _profileService.LoadProfile(selectedProfile.Name);
            if (profileToUpdate != null)
            {
                // A new list, so the saved profile does not share the list instance with the
                // window's stored settings.
                profileToUpdate.Folders = new List<string>(foldersToAdd);
                _profileService.SaveUserProfile(profileToUpdate, selectedProfile.Name);
                _mainWindow.UpdateStatus($"Aktuelle Ordnerliste wurde im Profil '{selectedProfile.Name}' gespeichert.");
            }
            else
            {
                _mainWindow.UpdateStatus(string.Format(Strings.MessageBox_ProfileLoadError, selectedProfile.Name));
            }
        }

        /// <summary>
        /// Clears and saves the stored folder list of the selected user profile, touching only the
        /// file; system profiles and an empty selection are refused with a status message.
        /// </summary>
        public void RemoveFoldersFromProfile()
        {
            var selectedProfile = _mainWindow.ProfilesControl.ProfileCombo.SelectedItem as ProfileViewItem;
            if (selectedProfile == null || selectedProfile.IsSystem)
            {
                _mainWindow.UpdateStatus("Bitte wählen Sie ein Benutzer-Profil aus, um die Ordnerliste zu entfernen.");
                return;
            }

            LogService.LogProfile($"FolderActions: Entferne Ordnerliste aus Profil '{selectedProfile.Name}'.");

            var (profileToUpdate, _) = _profileService.LoadProfile(selectedProfile.Name);
            if (profileToUpdate != null)
            {
                profileToUpdate.Folders.Clear(); // Diese Zeile leert die Liste
                _profileService.SaveUserProfile(profileToUpdate, selectedProfile.Name); // Diese Zeile speichert das geleerte Profil
                _mainWindow.UpdateStatus($"Ordnerliste aus Profil '{selectedProfile.Name}' entfernt.");
            }
            else
            {
                _mainWindow.UpdateStatus(string.Format(Strings.MessageBox_ProfileLoadError, selectedProfile.Name));
            }
        }

        /// <summary>
        /// Saves the window's in-memory set under a name asked from the user, suggested as the
        /// set's current Name; a set with no profile names is refused. The overwrite prompt appears
        /// only when the name belongs to another stored set, so saving under the current name
        /// replaces it silently. The set combo is then rebuilt with the saved name selected.
        /// </summary>
        public void SaveSet()
        {
            var currentSet = _mainWindow.GetCurrentSet();
            if (!currentSet.ProfileNames.Any())
            {
                _mainWindow.UpdateStatus("Ein Set muss mindestens ein Profil enthalten.");
                return;
            }

            var inputDialog = new InputDialog(Strings.Title_SaveSet, "Bitte geben Sie einen Namen für das Set ein:", currentSet.Name) { Owner = _mainWindow };
            if (inputDialog.ShowDialog() == true)
            {
                string name = inputDialog.InputText;
                if (string.IsNullOrWhiteSpace(name)) return;

                LogService.LogProfile($"SaveSetButton_Click: Versuche, Set als '{name}' zu speichern.");

                if (_profileSetService.GetProfileSetNames().Contains(name) && name != currentSet.Name)
                {
                    var result = MessageBox.Show(_mainWindow, Strings.Message_ConfirmOverwrite, Strings.Title_ConfirmOverwrite, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        LogService.LogProfile("Speichern des Sets vom Benutzer wegen Namenskonflikt abgebrochen.");
                        return;
                    }
                }

                _profileSetService.SaveProfileSet(currentSet, name);
                _mainWindow.UpdateStatus(string.Format(Strings.Status_SetSaved, name));
                LogService.LogProfile($"Set '{name}' erfolgreich gespeichert.");
                UpdateProfileSetList(name);
            }
        }

        /// <summary>
        /// Deletes the selected set after confirmation, then replaces the window's current set with
        /// an empty ProfileSet whichever set was being edited, empties the in-set list, rebuilds
        /// the set combo (first remaining set selected) and clears the active set info. Mode flags
        /// and settings are left unchanged.
        /// </summary>
        public void DeleteSet()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var selectedSet = profilesControl.ProfileSetCombo.SelectedItem as ProfileViewItem;
            if (selectedSet == null)
            {
                _mainWindow.UpdateStatus("Bitte zuerst ein Set zum Löschen auswählen.");
                return;
            }

            if (MessageBox.Show(_mainWindow, $"Möchten Sie das Set '{selectedSet.Name}' wirklich löschen?", Strings.Title_ConfirmDelete, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                LogService.LogProfile($"DeleteSetButton_Click: Lösche Set '{selectedSet.Name}'.");
                _profileSetService.DeleteProfileSet(selectedSet.Name);

                _mainWindow.SetCurrentSet(new ProfileSet());
                UpdateProfilesInSetList();
                UpdateProfileSetList();

                _mainWindow.UpdateStatus($"Set '{selectedSet.Name}' gelöscht.");
                _mainWindow.SetActiveSetInfo(null, null);
            }
        }

        /// <summary>
        /// Appends the name chosen in AddProfileToSetCombo to the in-memory set; a name already
        /// present is ignored, so this path adds each profile at most once. Nothing is written
        /// until SaveSet.
        /// </summary>
        public void AddProfileToSet()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var selectedProfile = profilesControl.AddProfileToSetCombo.SelectedItem as ProfileViewItem;
            if (selectedProfile == null) return;

            var currentSet = _mainWindow.GetCurrentSet();
            if (!currentSet.ProfileNames.Contains(selectedProfile.Name))
            {
                currentSet.ProfileNames.Add(selectedProfile.Name);
                UpdateProfilesInSetList();
                LogService.LogProfile($"AddProfileToSetButton_Click: Profil '{selectedProfile.Name}' zum aktuellen Set im Speicher hinzugefügt.");
            }
        }

        /// <summary>
        /// Removes every selected name from the in-memory set; nothing is written until SaveSet.
        /// </summary>
        public void RemoveFromSet()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            if (profilesControl.ProfilesInSetList.SelectedItems.Count == 0) return;

            // Copied first because ProfileNames is the list box's own source, and removing from it
            // while enumerating SelectedItems would change that collection during the loop.
            List<string> selectedProfiles = profilesControl.ProfilesInSetList.SelectedItems.Cast<string>().ToList();
            var currentSet = _mainWindow.GetCurrentSet();
            foreach (var profileName in selectedProfiles)
            {
                currentSet.ProfileNames.Remove(profileName);
            }
            UpdateProfilesInSetList();
            LogService.LogProfile($"RemoveFromSetButton_Click: {selectedProfiles.Count} Profile aus dem aktuellen Set im Speicher entfernt.");
        }

        /// <summary>
        /// Opens a modal viewer for a name from the in-set list, loading the profile fresh from
        /// storage; a non-string item is ignored and a failed load shows an error box.
        /// </summary>
        public void ShowProfileInSetDetails(object selectedItem)
        {
            if (selectedItem is string profileName)
            {
                var (profileSettings, _) = _profileService.LoadProfile(profileName);
                if (profileSettings != null)
                {
                    var viewer = new ProfileViewerWindow(profileSettings) { Owner = _mainWindow };
                    viewer.ShowDialog();
                }
                else
                {
                    MessageBox.Show(string.Format(Strings.MessageBox_ProfileLoadError, profileName), Strings.MessageBox_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Both cycle methods step through one group of ProfileCombo and load the result
        /// immediately; see CycleProfiles.
        /// </summary>
        public void CycleSystemProfiles()
        {
            CycleProfiles(isSystem: true);
        }

        public void CycleUserProfiles()
        {
            CycleProfiles(isSystem: false);
        }

        /// <summary>
        /// Selects and loads the user profile at a zero-based position counted among user profiles
        /// only. Example: two system profiles followed by user profiles A and B, index 1 picks B.
        /// An index equal to or above the count does nothing; a negative index makes the list
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public async void LoadUserProfileByIndex(int index)
        {
            var profilesControl = _mainWindow.ProfilesControl;
            // ItemsSource is the grouped view built by UpdateProfileList; before the first rebuild
            // it is not a view and the call returns.
            if (profilesControl.ProfileCombo.ItemsSource is not ICollectionView view) return;

            // SourceCollection is the underlying list, system profiles first and then user
            // profiles in service order, independent of how the view groups them.
            var userProfiles = view.SourceCollection.Cast<ProfileViewItem>()
                                                 .Where(p => !p.IsSystem)
                                                 .ToList();

            if (index < userProfiles.Count)
            {
                var profileToLoad = userProfiles[index];
                profilesControl.ProfileCombo.SelectedItem = profileToLoad;
                await LoadProfile();
            }
        }

        /// <summary>
        /// Rebuilds ProfileCombo with system profiles first, then user profiles, each tagged with a
        /// group label and wrapped in a CollectionViewSource grouped by Group. It then selects
        /// selectProfileName, otherwise _settings.ProfileName, and falls back to the first item
        /// when neither matches. The loading flag spans the whole rebuild so LoadProfile ignores
        /// the selection changes.
        /// </summary>
        public void UpdateProfileList(string? selectProfileName = null)
        {
            _isLoadingProfile = true;
            var profilesControl = _mainWindow.ProfilesControl;

            var allProfiles = new List<ProfileViewItem>();
            var systemProfiles = _profileService.GetSystemProfileNames();
            var userProfiles = _profileService.GetUserProfileNames();
            allProfiles.AddRange(systemProfiles.Select(p => new ProfileViewItem { Name = p, Group = Strings.Group_SystemProfiles, IsSystem = true }));
            allProfiles.AddRange(userProfiles.Select(p => new ProfileViewItem { Name = p, Group = Strings.Group_UserProfiles, IsSystem = false }));

            var collectionView = new CollectionViewSource { Source = allProfiles };
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            if (profilesControl.ProfileCombo != null)
            {
                profilesControl.ProfileCombo.ItemsSource = collectionView.View;

                var profileToSelect = selectProfileName ?? _settings.ProfileName;
                // Case-insensitive match; a null name matches nothing. If a system and a user
                // profile share a name, the system entry wins because it comes first.
                var selectedItem = allProfiles.FirstOrDefault(p => p.Name.Equals(profileToSelect, StringComparison.OrdinalIgnoreCase));
                if (selectedItem != null)
                {
                    profilesControl.ProfileCombo.SelectedItem = selectedItem;
                }
                else if (allProfiles.Any())
                {
                    profilesControl.ProfileCombo.SelectedIndex = 0;
                }
            }

            _isLoadingProfile = false;
        }

        public void UpdateProfileSetList(string? selectSetName = null)
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var sets = _profileSetService.GetProfileSetNames();
            // The items are new objects, so selection below looks them up by Name in Items instead
            // of by reference.
            profilesControl.ProfileSetCombo.ItemsSource = sets.Select(name => new ProfileViewItem { Name = name, IsSystem = false, Group = "" });

            // An unknown or null set name falls through to selecting the first set, if any.
            if (selectSetName != null && sets.Contains(selectSetName))
            {
                var itemToSelect = profilesControl.ProfileSetCombo.Items.OfType<ProfileViewItem>().FirstOrDefault(p => p.Name == selectSetName);
                if (itemToSelect != null)
                {
                    profilesControl.ProfileSetCombo.SelectedItem = itemToSelect;
                }
            }
            else if (profilesControl.ProfileSetCombo.Items.Count > 0)
            {
                profilesControl.ProfileSetCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Its ItemsSource is the set's own ProfileNames list.
        /// </summary>
        public void UpdateProfilesInSetList()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            // Clearing first forces a rebind even though the same list instance is assigned again,
            // so in-place edits from AddProfileToSet and RemoveFromSet show up.
            profilesControl.ProfilesInSetList.ItemsSource = null;
            profilesControl.ProfilesInSetList.ItemsSource = _mainWindow.GetCurrentSet().ProfileNames;
        }

        /// <summary>
        /// Only user profiles are offered for sets; the first one is preselected.
        /// </summary>
        public void UpdateAddProfileToSetCombo()
        {
            var profilesControl = _mainWindow.ProfilesControl;
            var userProfiles = _profileService.GetUserProfileNames();
            profilesControl.AddProfileToSetCombo.ItemsSource = userProfiles.Select(name => new ProfileViewItem { Name = name, IsSystem = false, Group = "" });
            if (profilesControl.AddProfileToSetCombo.Items.Count > 0)
            {
                profilesControl.AddProfileToSetCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Moves ProfileCombo to the next profile in the chosen group, wrapping at the end, and
        /// loads it. The current position is found by name; no selection, or one from the other
        /// group, gives -1 and so the group's first entry. Example: group [A, B, C] with B selected
        /// gives index 1, (1 + 1) % 3 = 2, so C; C gives A; a system profile selected while cycling
        /// user profiles gives A.
        /// </summary>
        private async void CycleProfiles(bool isSystem)
        {
            var profilesControl = _mainWindow.ProfilesControl;
            if (profilesControl.ProfileCombo.ItemsSource is not ICollectionView view) return;

            var filteredProfiles = view.SourceCollection.Cast<ProfileViewItem>()
                .Where(p => p.IsSystem == isSystem)
                .ToList();

            if (!filteredProfiles.Any()) return;

            var currentSelection = profilesControl.ProfileCombo.SelectedItem as ProfileViewItem;
            int currentIndex = currentSelection != null ? filteredProfiles.FindIndex(p => p.Name == currentSelection.Name) : -1;
            int nextIndex = (currentIndex + 1) % filteredProfiles.Count;

            var nextProfile = filteredProfiles[nextIndex];
            profilesControl.ProfileCombo.SelectedItem = nextProfile;

            await LoadProfile();
        }
    }
}
