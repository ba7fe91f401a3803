/*
 * Code-behind for a dialog where the user browses a folder tree, sees thumbnails, and collects
 * folders into an import list. Tree selection, typed paths and button clicks are forwarded to
 * FolderSelectorViewModel, which holds the state. The window itself only keeps PathTextBox in step
 * with the selected node and scrolls the tree. On load it reopens the folder stored in the
 * settings. On OK it copies the view model's FoldersToImport into SelectedFoldersResult and closes
 * with DialogResult true.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SlideImageShow.Views.Dialogs
{
    public partial class FolderSelectorWindow : Window
    {
        private readonly FolderSelectorViewModel _viewModel;
        private readonly AppSettings _settings;

        /// <summary>
        /// Null when no folder is selected in the tree.
        /// </summary>
        public string LastSelectedPath => _viewModel.SelectedDirectory?.FullPath;
        /// <summary>
        /// Stays an empty list unless the dialog is confirmed with OK.
        /// </summary>
        public List<string> SelectedFoldersResult { get; private set; } = new();

        public FolderSelectorWindow(AppSettings settings, DatabaseService databaseService)
        {
            InitializeComponent();
            _settings = settings;
            _viewModel = new FolderSelectorViewModel(settings.EnableRawSupport, databaseService);
            DataContext = _viewModel;

            Loaded += FolderSelectorWindow_Loaded;
        }

        private async void FolderSelectorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_settings.LastFolderImporterPath))
            {
                PathTextBox.Text = _settings.LastFolderImporterPath;
                // The callback gives the view model a way to scroll FolderTreeView to a node.
                await _viewModel.SelectAndExpandPath(_settings.LastFolderImporterPath, item => BringIntoView(FolderTreeView, item));
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is DirectoryItemViewModel newSelection)
            {
                _viewModel.SelectedDirectory = newSelection;
                PathTextBox.Text = newSelection.FullPath;
            }
        }

        private async void PathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string path = PathTextBox.Text;
                // Only Enter with the path of an existing folder is handled. Any other key passes
                // on, and typing alone changes nothing.
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    e.Handled = true;
                    await _viewModel.SelectAndExpandPath(path, item => BringIntoView(FolderTreeView, item));
                }
            }
        }

        private void ThumbnailListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // Marking the preview event handled stops the list box from scrolling on its own.
                // A new MouseWheel event with the same delta is then raised on
                // ThumbnailScrollViewer, so the outer viewer scrolls instead.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender,
                };
                ThumbnailScrollViewer.RaiseEvent(eventArg);
            }
        }

        private void ThumbnailListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox listBox && listBox.SelectedItem is ThumbnailViewModel selectedItem)
            {
                try
                {
                    // UseShellExecute opens the file with the application associated with its type
                    // rather than starting it as a program.
                    var psi = new ProcessStartInfo(selectedItem.OriginalFilePath) { UseShellExecute = true };
                    Process.Start(psi);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Fehler beim Öffnen der Datei:\n" + ex.Message, "Fehler",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.AddSelectedFolderToImportList();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps the view model from being called with an empty selection.
            if (SelectedFoldersList.SelectedItems.Count > 0)
            {
                _viewModel.RemoveFoldersFromImportList(SelectedFoldersList.SelectedItems);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a copy, so later changes to the view model's list do not alter the
            // result.
            SelectedFoldersResult = _viewModel.FoldersToImport.ToList();
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Searches the generated containers depth-first for the item's TreeViewItem and scrolls it
        /// into view. ContainerFromItem only finds containers that already exist, so nodes under
        /// collapsed or not yet generated parents are not reached.
        /// </summary>
        private void BringIntoView(ItemsControl treeView, DirectoryItemViewModel item)
        {
            if (treeView.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
            {
                treeViewItem.BringIntoView();
                return;
            }
            // Unterordner liegen in den Containern ihrer Elternordner
            foreach (var child in treeView.Items)
                if (treeView.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childItem)
                    BringIntoView(childItem, item);
        }
    }
}
