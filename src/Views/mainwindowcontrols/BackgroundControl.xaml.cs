/*
 * Edits the background part of AppSettings: a mode chosen by three radio buttons, a solid colour
 * kept only in a preview rectangle's brush, and an image path. LoadSettings and SaveSettings
 * translate between the stored strings and these controls. Radio changes call the action passed to
 * SubscribeToChangeEvents, while the colour and image pickers raise SettingsChanged instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SlideImageShow.Models;
using MediaColor = System.Windows.Media.Color;
using WinFormsColorDialog = System.Windows.Forms.ColorDialog;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WpfOpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace SlideImageShow.Views.MainWindowControls;

public partial class BackgroundControl : UserControl, IMainWindowSettingsBlock
{
    public event Action? SettingsChanged;

    public BackgroundControl()
    {
        InitializeComponent();
    }

    public void LoadSettings(AppSettings settings)
    {
        // A mode other than the three known strings leaves every radio unchecked, and SaveSettings
        // then keeps the existing mode.
        BgSolidRadio.IsChecked = settings.BackgroundMode == "Solid";
        BgImageRadio.IsChecked = settings.BackgroundMode == "Image";
        BgBlurCurrentRadio.IsChecked = settings.BackgroundMode == "Blur";
            
        try
        {
            // The stored colour is RRGGBB, so an opaque alpha is prefixed; an unparsable value
            // falls back to black.
            var colorStr = "#FF" + settings.BackgroundColor; 
            BgColorPreview.Fill = new SolidColorBrush((MediaColor)System.Windows.Media.ColorConverter.ConvertFromString(colorStr));
        }
        catch { BgColorPreview.Fill = Brushes.Black; }

        BgImagePathText.Text = settings.BackgroundImagePath;
    }

    /// <summary>
    /// The colour is read back from the preview brush: an opaque red prints as #FFFF0000 and is
    /// stored as FF0000, so any alpha chosen in the picker is dropped.
    /// </summary>
    public void SaveSettings(AppSettings settings)
    {
        if (BgSolidRadio.IsChecked == true) settings.BackgroundMode = "Solid";
        else if (BgImageRadio.IsChecked == true) settings.BackgroundMode = "Image";
        else if (BgBlurCurrentRadio.IsChecked == true) settings.BackgroundMode = "Blur";
            
        // Color should be hex without alpha (RRGGBB)
        if (BgColorPreview.Fill is SolidColorBrush brush)
            settings.BackgroundColor = brush.Color.ToString().Substring(3); // Remove #AA prefix

        settings.BackgroundImagePath = BgImagePathText.Text;
    }
    
    /// <summary>
    /// Only the radio buttons are wired here, and each call adds another set of handlers.
    /// </summary>
    public void SubscribeToChangeEvents(Action saveAction)
    {
        BgSolidRadio.Checked += (s, e) => saveAction();
        BgImageRadio.Checked += (s, e) => saveAction();
        BgBlurCurrentRadio.Checked += (s, e) => saveAction();
    }

    private void PickColorButton_Click(object sender, RoutedEventArgs e)
    {
        using var dlg = new WinFormsColorDialog();
        if (dlg.ShowDialog() == WinFormsDialogResult.OK)
        {
            var c = dlg.Color;
            // The dialog's System.Drawing colour is copied channel by channel into a WPF colour
            // for the preview.
            var col = MediaColor.FromArgb(c.A, c.R, c.G, c.B);
            BgColorPreview.Fill = new SolidColorBrush(col);
            SettingsChanged?.Invoke();
        }
    }

    private void PickImageButton_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new WpfOpenFileDialog
        {
            Filter = ImageFormats.GetFileDialogFilter(includeRaw: true),
            Title = "Hintergrundbild auswählen"
        };
        if (dlg.ShowDialog() == true)
        {
            BgImagePathText.Text = dlg.FileName;
            SettingsChanged?.Invoke();
        }
    }
}
