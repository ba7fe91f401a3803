/*
 * Edits the system-level part of AppSettings: scan parallelism, the debounce and inter-batch delay
 * sliders, thumbnail retention and the UI language. LoadSettings pushes values into the controls
 * and ApplySettings reads them back, and edits made in between raise SettingsChanged once the
 * control is loaded. The thumbnail cleanup and bug report buttons only raise events, carrying the
 * retention in days or nothing, and leave the work to the host. A language switch is handled here:
 * it prompts for a restart and, if accepted, saves through the hosting SettingsWindow and
 * relaunches the process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SlideImageShow.Models;
using SlideImageShow.Resources;
using SlideImageShow.Services;

namespace SlideImageShow.Views.SettingsControls;

public partial class SystemSettingsControl : UserControl, ISettingsControl
{
    /// <summary>
    /// Set while InitLanguageCombo rebuilds the language list, so LanguageCombo_SelectionChanged
    /// ignores the selection changes this causes instead of prompting for a restart.
    /// </summary>
    private bool _isLanguageChangeInternal = false;
    /// <summary>
    /// Guards the Loaded handler, since Loaded can fire again when the control re-enters the visual
    /// tree; without it each load would add another set of change handlers and raise
    /// SettingsChanged several times per edit.
    /// </summary>
    private bool _eventsSubscribed;

    public event Action? SettingsChanged;
    /// <summary>
    /// Carries the retention period converted to days, e.g. a value of 2 with unit Years arrives as
    /// 730.
    /// </summary>
    public event Action<int>? ThumbnailCleanupClicked;
    public event Action? BugReportClicked;

    public SystemSettingsControl()
    {
        InitializeComponent();

        Loaded += (s, e) =>
        {
            if (_eventsSubscribed) return;
            _eventsSubscribed = true;
            DebounceTimeSlider.ValueChanged += (sender, evt) => OnSettingsChanged();
            InterBatchDelaySlider.ValueChanged += (sender, evt) => OnSettingsChanged();
            ScanParallelismCombo.SelectionChanged += (sender, evt) => OnSettingsChanged();
            ThumbRetentionText.TextChanged += (sender, evt) => OnSettingsChanged();
            ThumbRetentionUnit.SelectionChanged += (sender, evt) => OnSettingsChanged();
        };
    }

    public void LoadSettings(AppSettings settings)
    {
        // Items are matched by their Tag text against the stored parallelism; an unmatched value
        // falls back to the second item rather than leaving nothing selected.
        var parallelItem = ScanParallelismCombo.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.MaxScanParallelism.ToString());
        ScanParallelismCombo.SelectedItem = parallelItem ?? ScanParallelismCombo.Items[1];

        DebounceTimeSlider.Value = settings.PreIndexDebounceTimeMs;
        InterBatchDelaySlider.Value = settings.ScanInterBatchDelayMs;
        ThumbRetentionText.Text = settings.ThumbRetentionValue.ToString();

        // Same lookup for the retention unit; an unknown unit falls back to the third item.
        var retItem = ThumbRetentionUnit.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == settings.ThumbRetentionUnit);
        ThumbRetentionUnit.SelectedItem = retItem ?? ThumbRetentionUnit.Items[2];

        InitLanguageCombo(settings.Language);
    }

    public void ApplySettings(AppSettings settings)
    {
        // Each value is written only when it parses, so an unparsable tag or retention text leaves
        // the previous setting in place.
        if (ScanParallelismCombo.SelectedItem is ComboBoxItem parallelItem && int.TryParse(parallelItem.Tag?.ToString(), out int parallelism))
        {
            settings.MaxScanParallelism = parallelism;
        }

        // The cast truncates the slider's double value toward zero, e.g. 249.8 is stored as 249.
        settings.PreIndexDebounceTimeMs = (int)DebounceTimeSlider.Value;
        settings.ScanInterBatchDelayMs = (int)InterBatchDelaySlider.Value;

        if (int.TryParse(ThumbRetentionText.Text, out int val)) 
            settings.ThumbRetentionValue = val;
        
        if (ThumbRetentionUnit.SelectedItem is ComboBoxItem unit) 
            settings.ThumbRetentionUnit = unit.Tag as string ?? "Years";

        if (LanguageCombo.SelectedItem is ComboBoxItem lang) 
            settings.Language = lang.Tag as string ?? "de-DE";
    }
    
    /// <summary>
    /// Suppresses notifications while the control is not loaded, so values filled in before then
    /// are not reported as user changes.
    /// </summary>
    private void OnSettingsChanged()
    {
        if (IsLoaded) SettingsChanged?.Invoke();
    }

    private void BtnCleanupThumbs_Click(object sender, RoutedEventArgs e)
    {
        if (int.TryParse(ThumbRetentionText.Text, out int val))
        {
            int days = val;
            var unit = (ThumbRetentionUnit.SelectedItem as ComboBoxItem)?.Tag as string ?? "Years";
            
            // Months count as 30 days and years as 365; any other unit tag uses the number as days
            // unchanged. Example: 3 with Months gives 90.
            if (unit == "Months") days = val * 30;
            else if (unit == "Years") days = val * 365;

            ThumbnailCleanupClicked?.Invoke(days);
        }
        else
        {
            MessageBox.Show("Bitte geben Sie eine gültige Zahl für den Aufbewahrungszeitraum ein.", "Ungültige Eingabe", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void InitLanguageCombo(string currentLanguage)
    {
        // Clearing and re-adding items changes the selection, and the flag makes the selection
        // handler return early for these changes.
        _isLanguageChangeInternal = true;
        LanguageCombo.Items.Clear();

        var germanItem = new ComboBoxItem { Content = "Deutsch", Tag = "de-DE" };
        var englishItem = new ComboBoxItem { Content = "English", Tag = "en-US" };

        LanguageCombo.Items.Add(germanItem);
        LanguageCombo.Items.Add(englishItem);

        // Any language other than en-US, including an empty or unknown one, selects German.
        if (currentLanguage == "en-US")
        {
            LanguageCombo.SelectedItem = englishItem;
        }
        else
        {
            LanguageCombo.SelectedItem = germanItem;
        }

        _isLanguageChangeInternal = false;
    }

    private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isLanguageChangeInternal || LanguageCombo.SelectedItem == null) 
            return;

        var newLang = (LanguageCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        // Choosing the language already in effect for the running UI needs no restart, so neither
        // a change event nor a prompt follows.
        if (newLang == System.Threading.Thread.CurrentThread.CurrentUICulture.Name) 
            return;

        OnSettingsChanged();

        var result = MessageBox.Show(
            Strings.Status_RestartRequired,
            Strings.Title_LanguageChanged,
            MessageBoxButton.YesNo,
            MessageBoxImage.Information);

        if (result == MessageBoxResult.Yes)
        {
             // Settings are saved through the hosting SettingsWindow before the relaunch; if the
             // control sits in another window nothing is saved here.
             var win = Window.GetWindow(this) as SettingsWindow;
             if (win != null) SettingsService.Save(win.UpdatedSettings);

             // Starts a new instance from the current executable and then shuts this one down; if
             // the path cannot be obtained the app keeps running without a restart.
             var path = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
             if (path != null)
             {
                 System.Diagnostics.Process.Start(path);
                 System.Windows.Application.Current.Shutdown();
             }
        }
    }

    private void OpenErrorLogButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var logFile = LogService.LogFilePath;
            if (System.IO.File.Exists(logFile))
            {
                // UseShellExecute opens the log with the program the shell associates with its
                // file type; any failure ends in the catch below.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(logFile) { UseShellExecute = true });
            }
            else
            {
                 MessageBox.Show("Die Fehlerprotokoll-Datei wurde noch nicht erstellt.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Öffnen der Log-Datei: {ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OpenDefectiveLogButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var logFile = LogService.DefectiveImagePathLog;
            if (System.IO.File.Exists(logFile))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(logFile) { UseShellExecute = true });
            }
            else
            {
                 MessageBox.Show("Die Log-Datei für defekte Bilder wurde noch nicht erstellt.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Fehler beim Öffnen der Log-Datei: {ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BugReportButton_Click(object sender, RoutedEventArgs e)
    {
        BugReportClicked?.Invoke();
    }
}
