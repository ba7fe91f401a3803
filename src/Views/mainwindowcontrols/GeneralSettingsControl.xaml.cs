/*
 * Binds four general checkboxes to AppSettings flags and passes button clicks and menu-state radio
 * changes to listeners as events. LoadSettings copies settings into the boxes, SaveSettings copies
 * them back, and SubscribeToChangeEvents makes each checkbox toggle call the supplied save
 * callback. The menu radios are never read or written here; their changes surface only through
 * MenuStateChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.MainWindowControls;

public partial class GeneralSettingsControl : UserControl, IMainWindowSettingsBlock
{
    /// <summary>
    /// Raised when the More Settings button is clicked; the control does no other work on that
    /// click.
    /// </summary>
    public event Action? MoreSettingsClicked;
    /// <summary>Raised when the user switches the menu state (expanded/collapsed).</summary>
    public event Action? MenuStateChanged;
    /// <summary>Raised when the user clicks Load Defaults.</summary>
    public event Action? LoadDefaultsClicked;

    /// <summary>
    /// Exposed so owning code can reach these controls directly, which is the only way outside code
    /// sees the menu radios' state.
    /// </summary>
    public CheckBox EnableMouseWheelCheck => enableMouseWheelCheck;
    public RadioButton MenuExpandedRadio  => menuExpandedRadio;
    public RadioButton MenuCollapsedRadio => menuCollapsedRadio;

    public GeneralSettingsControl()
    {
        InitializeComponent();
    }

    public void LoadSettings(AppSettings settings)
    {
        alwaysOnTopCheck.IsChecked         = settings.AlwaysOnTop;
        hideCursorCheck.IsChecked          = settings.HideCursor;
        enableMouseWheelCheck.IsChecked    = settings.IsMouseWheelNavigationEnabled;
        rememberSettingsCheck.IsChecked    = settings.RememberSettings;
    }

    public void SaveSettings(AppSettings settings)
    {
        // A null IsChecked, the indeterminate state of a three-state box, is saved as false.
        settings.AlwaysOnTop                   = alwaysOnTopCheck.IsChecked ?? false;
        settings.HideCursor                    = hideCursorCheck.IsChecked ?? false;
        settings.IsMouseWheelNavigationEnabled = enableMouseWheelCheck.IsChecked ?? false;
        settings.RememberSettings              = rememberSettingsCheck.IsChecked ?? false;
    }

    /// <summary>
    /// Call once, after LoadSettings: setting IsChecked while loading raises these events and would
    /// trigger saves, and a second call doubles every handler.
    /// </summary>
    public void SubscribeToChangeEvents(Action saveAction)
    {
        alwaysOnTopCheck.Checked         += (s, e) => saveAction();
        alwaysOnTopCheck.Unchecked       += (s, e) => saveAction();
        hideCursorCheck.Checked          += (s, e) => saveAction();
        hideCursorCheck.Unchecked        += (s, e) => saveAction();
        enableMouseWheelCheck.Checked    += (s, e) => saveAction();
        enableMouseWheelCheck.Unchecked  += (s, e) => saveAction();
        rememberSettingsCheck.Checked    += (s, e) => saveAction();
        rememberSettingsCheck.Unchecked  += (s, e) => saveAction();
        // Only Checked is hooked on the radios, since switching raises Checked on the newly
        // selected one, giving one notification per switch; the radios never call saveAction.
        menuExpandedRadio .Checked += (s, e) => MenuStateChanged?.Invoke();
        menuCollapsedRadio.Checked += (s, e) => MenuStateChanged?.Invoke();
    }

    private void MoreSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        MoreSettingsClicked?.Invoke();
    }

    private void LoadDefaultsButton_Click(object sender, RoutedEventArgs e)
    {
        LoadDefaultsClicked?.Invoke();
    }
}
