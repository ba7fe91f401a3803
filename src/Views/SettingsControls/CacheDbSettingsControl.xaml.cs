/*
 * Shows and edits the grid cache folder and the database retention period, stored in
 * AppSettings.DbRetentionDays as days. Changing the cache path, clearing the cache and cleaning
 * the database are not done here; the buttons only raise events for the host to handle. The
 * retention value is shown in the largest unit, years or months, that divides it evenly, and is
 * converted back to days on apply. The cache size shown is computed once per LoadSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SlideImageShow.Views.SettingsControls;

public partial class CacheDbSettingsControl : UserControl, ISettingsControl
{
    public event Action? SettingsChanged;
    public event Action? ChangeCachePathClicked;
    public event Action? ClearCacheClicked;
    public event Action? CleanupDbClicked;
    /// <summary>
    /// Prevents duplicate TextChanged and SelectionChanged handlers when Loaded fires more than
    /// once.
    /// </summary>
    private bool _eventsSubscribed;

    public CacheDbSettingsControl()
    {
        InitializeComponent();
        Loaded += (s, e) => {
            if (_eventsSubscribed) return;
            _eventsSubscribed = true;
            // Fires on every keystroke, including text that is not a number.
            DbRetentionText.TextChanged += (_,_) => OnSettingsChanged();
            DbRetentionUnit.SelectionChanged += (_,_) => OnSettingsChanged();
        };
    }

    public void LoadSettings(Models.AppSettings settings)
    {
        GridCachePathText.Text = settings.GridCachePath;
        UpdateCacheSize();

        // DB-Aufbewahrung (skalierbar: Tage, Monate, Jahre)
        var retentionDays = settings.DbRetentionDays;
        // Examples: 730 shows as 2 years, 90 as 3 months, and 360 as 12 months because it is not
        // divisible by 365; 0, 45 and negative values stay in days.
        if (retentionDays > 0 && retentionDays % 365 == 0)
        {
            DbRetentionUnit.SelectedIndex = 2; // Jahre
            DbRetentionText.Text = (retentionDays / 365).ToString();
        }
        else if (retentionDays > 0 && retentionDays % 30 == 0)
        {
            DbRetentionUnit.SelectedIndex = 1; // Monate
            DbRetentionText.Text = (retentionDays / 30).ToString();
        }
        else
        {
            DbRetentionUnit.SelectedIndex = 0; // Tage
            DbRetentionText.Text = retentionDays.ToString();
        }
    }

    public void ApplySettings(Models.AppSettings settings)
    {
        settings.GridCachePath = GridCachePathText.Text;

        // DB-Aufbewahrung auf Tage umrechnen
        if (int.TryParse(DbRetentionText.Text, out var val))
        {
            var days = val;
            if (DbRetentionUnit.SelectedIndex == 1) days = val * 30;
            else if (DbRetentionUnit.SelectedIndex == 2) days = val * 365;
            settings.DbRetentionDays = Math.Max(0, days);
        }
    }

    /// <summary>
    /// Sums file lengths in all subfolders. Errors such as denied access are caught and shown as a
    /// message rather than thrown.
    /// </summary>
    private void UpdateCacheSize()
    {
        try
        {
            if (!string.IsNullOrEmpty(GridCachePathText.Text) && Directory.Exists(GridCachePathText.Text))
            {
                var di = new DirectoryInfo(GridCachePathText.Text);
                double sizeMB = di.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(fi => fi.Length) / 1024.0 / 1024.0;
                CacheSizeText.Text = $"Aktuelle Cache-Größe: {sizeMB:F2} MB";
            }
            else
            {
                CacheSizeText.Text = "Cache-Ordner nicht gefunden.";
            }
        }
        catch
        {
            CacheSizeText.Text = "Cache-Größe konnte nicht ermittelt werden.";
        }
    }

    private void OnSettingsChanged()
    {
        SettingsChanged?.Invoke();
    }

    private void ChangeCachePathButton_Click(object sender, RoutedEventArgs e)
    {
        ChangeCachePathClicked?.Invoke();
    }

    private void ClearCacheButton_Click(object sender, RoutedEventArgs e)
    {
        ClearCacheClicked?.Invoke();
    }

    private void BtnCleanupNow_Click(object sender, RoutedEventArgs e)
    {
        CleanupDbClicked?.Invoke();
    }
}
