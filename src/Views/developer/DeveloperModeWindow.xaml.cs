using Microsoft.Win32;
using SlideImageShow.Models;
using SlideImageShow.Resources;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace SlideImageShow.Views.Developer
{
    public partial class DeveloperModeWindow : Window
    {
        private readonly DeveloperModeViewModel _viewModel;
        private readonly Action<AppSettings> _onSave;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="DeveloperModeWindow"/> Klasse.
        /// </summary>
        /// <param name="currentSettings">Die aktuellen Anwendungseinstellungen, die geladen und bearbeitet werden sollen.</param>
        /// <param name="onSave">Eine Aktion, die aufgerufen wird, wenn der Benutzer die Einstellungen speichert.</param>
        public DeveloperModeWindow(AppSettings currentSettings, Action<AppSettings> onSave)
        {
            InitializeComponent();
            _onSave = onSave;
            // The view model works on its own settings object; the caller's instance is not
            // changed by edits in this window.
            _viewModel = new DeveloperModeViewModel(currentSettings);
            this.DataContext = _viewModel;
        }

        /// <summary>
        /// EventHandler für den "Speichern & Schließen" Button.
        /// Speichert alle Änderungen im ViewModel, ruft den onSave-Callback auf und schließt das Fenster.
        /// </summary>
        private void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            // Defaults are written to disk inside SaveChanges before the callback runs; the
            // callback receives the view model's settings object.
            var updatedSettings = _viewModel.SaveChanges();
            _onSave(updatedSettings);
            // Only valid when the window was opened with ShowDialog; setting DialogResult then
            // already closes it.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// EventHandler für den Button, um Effekte von der Liste "Verfügbar" in die Liste "Blockiert" zu verschieben.
        /// </summary>
        private void BlockEffectButton_Click(object sender, RoutedEventArgs e)
        {
            // ToList() verhindert Konflikte beim Entfernen aus der Quell-Collection
            var selectedItems = AvailableEffectsList.SelectedItems.Cast<string>().ToList();
            _viewModel.BlockEffects(selectedItems);
        }

        /// <summary>
        /// EventHandler für den Button, um Effekte von der Liste "Blockiert" in die Liste "Verfügbar" zu verschieben.
        /// </summary>
        private void UnblockEffectButton_Click(object sender, RoutedEventArgs e)
        {
            // Copied for the same reason as the block button: unblocking removes items from the
            // bound source list.
            var selectedItems = BlockedEffectsList.SelectedItems.Cast<string>().ToList();
            _viewModel.UnblockEffects(selectedItems);
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectAllSettings(true);
        }

        private void SelectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectAllSettings(false);
        }

        private void ExportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty or blank name stops the export, since it is also used as the default file
            // name.
            if (string.IsNullOrWhiteSpace(_viewModel.ExportProfileName))
            {
                MessageBox.Show(this, Strings.DevMode_Export_Error_NoName, Strings.MessageBox_Title_Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // DefaultExt is appended only when the chosen name has no extension.
            var saveFileDialog = new SaveFileDialog
            {
                FileName = _viewModel.ExportProfileName,
                DefaultExt = ".sisp",
                Filter = Strings.DevMode_Export_FileFilter,
                Title = Strings.DevMode_Export_Title
            };

            if (saveFileDialog.ShowDialog(this) == true)
            {
                try
                {
                    // Serialization sits inside the try block, so its failures are reported like
                    // write errors.
                    string jsonContent = _viewModel.GetExportProfileAsJson();
                    File.WriteAllText(saveFileDialog.FileName, jsonContent);
                    MessageBox.Show(this, string.Format(Strings.DevMode_Export_SuccessMessage, Path.GetFileName(saveFileDialog.FileName)), "Export abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Fehler beim Exportieren des Profils: {ex.Message}", "Exportfehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void RestoreBackupButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes restores; the restore replaces unsaved edits in the defaults
            // tab.
            if (MessageBox.Show(this, "Möchten Sie die Standardeinstellungen wirklich aus der letzten Sicherung wiederherstellen? Nicht gespeicherte Änderungen in diesem Tab gehen verloren.", "Backup wiederherstellen", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                _viewModel.RestoreBackup();
            }
        }

        private void RefreshSizesButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RefreshSizeInfo();
        }
    }
}
