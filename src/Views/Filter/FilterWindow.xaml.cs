/*
 * Drives a modal dialog for choosing keywords to include or exclude. A sorted master list of
 * SelectableKeyword objects holds every keyword's state, and a filtered copy of it feeds the main
 * list box. Mouse clicks change states directly, but the include and exclude results are rebuilt
 * from the master list only by UpdateLists, which runs on construction, Transfer, removal and
 * save. Typing restarts a short timer so filtering runs once after a pause, while changing the
 * search mode filters at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SlideImageShow.Views.Filter;

public partial class FilterWindow : Window
{
    // master list stores all keywords
    private readonly List<SelectableKeyword> _allKeywordsMasterList;
    // UI binding
    private List<SelectableKeyword> _viewableKeywords;

    /// <summary>
    /// The field is nullable because TextChanged may be raised before the constructor creates the
    /// timer, which the null-conditional calls in SearchTextBox_TextChanged allow for.
    /// </summary>
    private DispatcherTimer? _searchTimer;

    public List<string> IncludeKeywordsResult { get; private set; }
    public List<string> ExcludeKeywordsResult { get; private set; }

    public FilterWindow(List<string> allKeywords, List<string> include, List<string> exclude)
    {
        InitializeComponent();

        // Create master list
        _allKeywordsMasterList = allKeywords.OrderBy(k => k).Select(k => new SelectableKeyword(k)).ToList();
        // The caller's lists are copied, so clearing them in UpdateLists never touches the lists
        // passed in.
        IncludeKeywordsResult = new List<string>(include);
        ExcludeKeywordsResult = new List<string>(exclude);

        // mark selected keywords
        foreach (var keyword in _allKeywordsMasterList)
        {
            // A keyword found in both lists is marked Include, since include is checked first.
            if (IncludeKeywordsResult.Contains(keyword.Name))
                keyword.State = SelectableKeyword.SelectionState.Include;
            else if (ExcludeKeywordsResult.Contains(keyword.Name))
                keyword.State = SelectableKeyword.SelectionState.Exclude;
        }

        // A separate list for the view lets filtering replace it without touching the master list.
        _viewableKeywords = new List<SelectableKeyword>(_allKeywordsMasterList);
        AllKeywordsListBox.ItemsSource = _viewableKeywords;
        // UpdateLists rebuilds the results from the master list alone, so names not in allKeywords
        // are dropped: include [a, x] with allKeywords [a, b] leaves IncludeKeywordsResult as [a].
        UpdateLists();

        _searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _searchTimer.Tick += (s, e) =>
        {
            // Stopping on the first tick makes each burst of typing filter once rather than every
            // 300 ms.
            _searchTimer.Stop();
            PerformFilter();
        };

        // Interaction logic for cycling states
        AllKeywordsListBox.MouseDoubleClick += (s, e) => HandleInteraction(s, e, isDoubleClick: true);
        AllKeywordsListBox.PreviewMouseLeftButtonDown += (s, e) => HandleInteraction(s, e, isDoubleClick: false);
    }

    /// <summary>
    /// Finds the SelectableKeyword under the mouse through the clicked element's DataContext. Only
    /// the state changes here, and the result lists wait for UpdateLists.
    /// </summary>
    private void HandleInteraction(object sender, MouseButtonEventArgs e, bool isDoubleClick)
    {
        if (e.OriginalSource is FrameworkElement fe && fe.DataContext is SelectableKeyword interactingItem)
        {
            if (e.ClickCount == 1 && !isDoubleClick) // Single left click
            {
                interactingItem.State = interactingItem.State == SelectableKeyword.SelectionState.Include
                    ? SelectableKeyword.SelectionState.None
                    : SelectableKeyword.SelectionState.Include;
            }
            else if (isDoubleClick) // Double-left click
            {
                interactingItem.State = interactingItem.State == SelectableKeyword.SelectionState.Exclude
                    ? SelectableKeyword.SelectionState.None
                    : SelectableKeyword.SelectionState.Exclude;
            }
            // Marking the event handled stops it from being routed on to the list box as a normal
            // selection click.
            e.Handled = true;
        }
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Stopping and then starting restarts the 300 ms interval: three letters typed 100 ms
        // apart trigger one filter, about 300 ms after the last letter.
        _searchTimer?.Stop();
        _searchTimer?.Start();
    }

    private void SearchMode_Changed(object sender, RoutedEventArgs e)
    {
        // Radio buttons can raise this event while the XAML is still loading, and the IsLoaded
        // check keeps PerformFilter from reading controls before the window has loaded.
        if (IsLoaded)
            PerformFilter();
    }

    // Filter keywords based on search text
    private void PerformFilter()
    {
        // EndsWithRadio is checked last, so it wins if both radios were checked; with neither
        // checked, the mode stays at contains.
        string mode = "enthält";
        if (StartsWithRadio.IsChecked == true)
            mode = "beginnt mit";
        if (EndsWithRadio.IsChecked == true)
            mode = "endet mit";

        // Blank or whitespace-only text shows every keyword instead of matching spaces.
        if (string.IsNullOrWhiteSpace(SearchTextBox.Text))
        {
            _viewableKeywords = new List<SelectableKeyword>(_allKeywordsMasterList);
        }
        else
        {
            // Both sides are lowercased, so matching ignores case: with "ur", "beginnt mit" keeps
            // "Urlaub", "endet mit" keeps "Natur" and contains keeps both.
            var searchTextLower = SearchTextBox.Text.ToLowerInvariant();
            _viewableKeywords = _allKeywordsMasterList.Where(k =>
            {
                var keywordLower = k.Name.ToLowerInvariant();
                return mode switch
                {
                    "beginnt mit" => keywordLower.StartsWith(searchTextLower),
                    "endet mit" => keywordLower.EndsWith(searchTextLower),
                    _ => keywordLower.Contains(searchTextLower),
                };
            }).ToList();
        }
        // The filtered list holds the same SelectableKeyword objects as the master list, so marks
        // survive filtering and later searches.
        AllKeywordsListBox.ItemsSource = _viewableKeywords;
        StatusText.Text = $"{_viewableKeywords.Count} von {_allKeywordsMasterList.Count} Stichwörtern angezeigt.";
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        // Only visible keywords change, and the include and exclude list boxes stay as they are
        // until UpdateLists runs.
        foreach (var keyword in _viewableKeywords)
            keyword.State = SelectableKeyword.SelectionState.Include;
    }
    private void SelectNone_Click(object sender, RoutedEventArgs e)
    {
        // As with SelectAll_Click, only visible keywords change, and here each of them becomes
        // Exclude.
        foreach (var keyword in _viewableKeywords)
            keyword.State = SelectableKeyword.SelectionState.Exclude;
    }

    // Transfer marked keywords to include/exclude lists 
    private void Transfer_Click(object sender, RoutedEventArgs e)
    {
        UpdateLists();
    }

    // Update include/exclude lists based on current states
    private void UpdateLists()
    {
        // Clearing and refilling in place keeps the same list objects that the result properties
        // expose.
        IncludeKeywordsResult.Clear();
        ExcludeKeywordsResult.Clear();

        // The whole master list is walked, so keywords hidden by the current search still count.
        foreach (var keyword in _allKeywordsMasterList)
        {
            if (keyword.State == SelectableKeyword.SelectionState.Include)
                IncludeKeywordsResult.Add(keyword.Name);
            else if (keyword.State == SelectableKeyword.SelectionState.Exclude)
                ExcludeKeywordsResult.Add(keyword.Name);
        }
        // Sort lists alphabetically before displaying them
        IncludeListBox.ItemsSource = IncludeKeywordsResult.OrderBy(k => k).ToList();
        ExcludeListBox.ItemsSource = ExcludeKeywordsResult.OrderBy(k => k).ToList();
    }

    private void SaveAndClose_Click(object sender, RoutedEventArgs e)
    {
        // UpdateLists runs first so that marks made since the last Transfer are saved too.
        UpdateLists();
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // The result lists are not restored, so they keep whatever the last UpdateLists call
        // wrote.
        DialogResult = false;
        Close();
    }

    private void RemoveFromInclude_Click(object sender, RoutedEventArgs e)
    {
        var itemsToRemove = IncludeListBox.SelectedItems.Cast<string>().ToList();
        if (!itemsToRemove.Any()) return;

        foreach (var itemName in itemsToRemove)
        {
            // Names are looked up in the full master list, so a keyword hidden by the search can
            // still be reset; with duplicate names, only the first match changes.
            var item = _allKeywordsMasterList.FirstOrDefault(k => k.Name == itemName);
            if (item != null)
            {
                item.State = SelectableKeyword.SelectionState.None;
            }
        }
        UpdateLists();
    }

    private void RemoveFromExclude_Click(object sender, RoutedEventArgs e)
    {
        var itemsToRemove = ExcludeListBox.SelectedItems.Cast<string>().ToList();
        if (!itemsToRemove.Any()) return;

        foreach (var itemName in itemsToRemove)
        {
            var item = _allKeywordsMasterList.FirstOrDefault(k => k.Name == itemName);
            if (item != null)
            {
                item.State = SelectableKeyword.SelectionState.None;
            }
        }
        // Rebuilding through UpdateLists drops the reset names from both result lists and their
        // list boxes.
        UpdateLists();
    }
}
