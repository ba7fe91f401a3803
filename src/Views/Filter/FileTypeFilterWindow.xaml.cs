/*
 * Hosts a modal dialog where the user marks file types to include or exclude, with the state and
 * filtering held by FileTypeFilterViewModel. Clicks on the list of all types change the State of a
 * SelectableFileType. Transfer and the two remove buttons call FinalizeSelection and then re-bind
 * the include and exclude list boxes. Typing in the search box passes the text to the view model
 * and refreshes the count shown. Saving copies the view model's lists into the result properties
 * and sets DialogResult to true, while cancelling only sets it to false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SlideImageShow.Views.Filter;

/// <summary>
/// Interaction logic for FileTypeFilterWindow.xaml
/// </summary>
public partial class FileTypeFilterWindow : Window
{
    private readonly FileTypeFilterViewModel _viewModel;

    /// <summary>
    /// Set at construction to the view model's lists and assigned again in SaveAndClose_Click after
    /// FinalizeSelection runs.
    /// </summary>
    public List<string> IncludeFileTypesResult { get; private set; }
    public List<string> ExcludeFileTypesResult { get; private set; }

    public FileTypeFilterWindow(List<string> allFileTypes, List<string> initialInclude, List<string> initialExclude)
    {
        InitializeComponent();

        _viewModel = new FileTypeFilterViewModel(allFileTypes, initialInclude, initialExclude);
        DataContext = _viewModel;

        // Ergebnisliste initialisieren
        IncludeFileTypesResult = _viewModel.IncludeFileTypes;
        ExcludeFileTypesResult = _viewModel.ExcludeFileTypes;

        // Single click includes, double click excludes
        AllFileTypesListBox.MouseDoubleClick += (s, e) => HandleInteraction(s, e, isDoubleClick: true);
        // PreviewMouseLeftButtonDown is raised for each press, including the second press of a
        // double click, which carries ClickCount 2 and so skips the single-click branch in
        // HandleInteraction.
        AllFileTypesListBox.PreviewMouseLeftButtonDown += (s, e) => HandleInteraction(s, e, isDoubleClick: false);

        UpdateStatusText();
    }

    /// <summary>
    /// Finds the SelectableFileType under the mouse through the clicked element's DataContext. A
    /// single press flips it between None and Include, and a double click flips it between None and
    /// Exclude. Presses on anything without such a DataContext are left unhandled.
    /// </summary>
    private void HandleInteraction(object sender, MouseButtonEventArgs e, bool isDoubleClick)
    {
        if (e.OriginalSource is FrameworkElement fe && fe.DataContext is SelectableFileType interactingItem)
        {
            if (e.ClickCount == 1 && !isDoubleClick) // einfacher Klick für Behalten
            {
                interactingItem.State = interactingItem.State == SelectableFileType.SelectionState.Include
                    ? SelectableFileType.SelectionState.None
                    : SelectableFileType.SelectionState.Include;
            }
            else if (isDoubleClick) // doppelter Klick für Ablehnen
            {
                interactingItem.State = interactingItem.State == SelectableFileType.SelectionState.Exclude
                    ? SelectableFileType.SelectionState.None
                    : SelectableFileType.SelectionState.Exclude;
            }
            // Marking the event handled stops it from being routed on to the list box as an
            // ordinary selection click.
            e.Handled = true;
        }
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The view model applies the search, and the status line is refreshed right after so its
        // count matches the new ViewableFileTypes.
        _viewModel.SearchText = SearchTextBox.Text;
        UpdateStatusText();
    }

    // Applies the marked items to the include/exclude lists
    private void Transfer_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.FinalizeSelection();
        RefreshListBoxes();
    }

    // Removes selected items from the include list
    private void RemoveFromInclude_Click(object sender, RoutedEventArgs e)
    {
        // The cast assumes the list box holds plain strings, which is what RefreshListBoxes binds
        // to it.
        var itemsToRemove = IncludeListBox.SelectedItems.Cast<string>().ToList();
        if (!itemsToRemove.Any()) return;

        // Only types currently in ViewableFileTypes are matched by name; each match is reset to
        // None before FinalizeSelection runs and the list boxes are bound again.
        var viewModelItems = _viewModel.ViewableFileTypes.Where(ft => itemsToRemove.Contains(ft.Name));
        foreach (var item in viewModelItems)
            item.State = SelectableFileType.SelectionState.None;

        _viewModel.FinalizeSelection();
        RefreshListBoxes();
    }

    // Removes selected items from the exclude list
    private void RemoveFromExclude_Click(object sender, RoutedEventArgs e)
    {
        var itemsToRemove = ExcludeListBox.SelectedItems.Cast<string>().ToList();
        if (!itemsToRemove.Any()) return;

        var viewModelItems = _viewModel.ViewableFileTypes.Where(ft => itemsToRemove.Contains(ft.Name));
        foreach (var item in viewModelItems)
            item.State = SelectableFileType.SelectionState.None;

        _viewModel.FinalizeSelection();
        RefreshListBoxes();
    }

    // Updates the source of the include/exclude lists
    private void RefreshListBoxes()
    {
        // Clearing ItemsSource first makes each list box drop its old items. OrderBy is deferred,
        // so the sort runs when the list box enumerates the new sequence.
        IncludeListBox.ItemsSource = null;
        ExcludeListBox.ItemsSource = null;
        IncludeListBox.ItemsSource = _viewModel.IncludeFileTypes.OrderBy(i => i);
        ExcludeListBox.ItemsSource = _viewModel.ExcludeFileTypes.OrderBy(e => e);
    }

    private void UpdateStatusText()
    {
        // Counts only the types that the current search leaves visible.
        StatusText.Text = $"{_viewModel.ViewableFileTypes.Count} Dateitypen angezeigt.";
    }

    // Saves changes and closes the window
    private void SaveAndClose_Click(object sender, RoutedEventArgs e)
    {
        // FinalizeSelection runs first so that marks not yet transferred still reach the results.
        _viewModel.FinalizeSelection();
        IncludeFileTypesResult = _viewModel.IncludeFileTypes;
        ExcludeFileTypesResult = _viewModel.ExcludeFileTypes;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // The result properties are not reset here.
        DialogResult = false;
        Close();
    }
}
