/*
 * Syncs the sort-order combo box and direction radios with AppSettings, storing the selected
 * item's Tag string and a direction literal, and after each change saves and then raises
 * SortOrderChanged.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.MainWindowControls;

public partial class PlaybackControl : UserControl, IMainWindowSettingsBlock
{
    /// <summary>Fires whenever the sort order or direction changes.</summary>
    public event Action? SortOrderChanged;

    public PlaybackControl()
    {
        InitializeComponent();
    }

    public void LoadSettings(AppSettings settings)
    {
        // Matches the stored order against each item's Tag; if none matches, the current selection
        // stays. Any direction other than exactly "Absteigend" selects ascending.
        var item = SortOrderCombo.Items.OfType<ComboBoxItem>()
                                       .FirstOrDefault(i => (string?)i.Tag == settings.SortOrder);
        if (item != null) SortOrderCombo.SelectedItem = item;

        if (settings.SortDirection == "Absteigend") SortDescendingRadio.IsChecked = true;
        else SortAscendingRadio.IsChecked = true;
    }

    public void SaveSettings(AppSettings settings)
    {
        // With nothing selected or a non-string Tag, "Erstelldatum" is saved.
        settings.SortOrder = (SortOrderCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "Erstelldatum";
        settings.SortDirection = SortDescendingRadio.IsChecked == true ? "Absteigend" : "Aufsteigend";
    }

    public void SubscribeToChangeEvents(Action saveAction)
    {
        // The save runs before SortOrderChanged listeners are notified.
        SortOrderCombo.SelectionChanged  += (s, e) => { saveAction(); SortOrderChanged?.Invoke(); };
        SortAscendingRadio.Checked       += (s, e) => { saveAction(); SortOrderChanged?.Invoke(); };
        SortDescendingRadio.Checked      += (s, e) => { saveAction(); SortOrderChanged?.Invoke(); };
    }
}
