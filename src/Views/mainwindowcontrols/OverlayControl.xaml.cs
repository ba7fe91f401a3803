/*
 * Maps thirteen overlay checkboxes one to one onto the Show flags of AppSettings. LoadSettings
 * pushes the stored flags into the boxes, SaveSettings reads every box back into the same object,
 * and SubscribeToChangeEvents routes each toggle to the caller's save callback. Loading must
 * happen before subscribing, or each box changed by loading triggers a save.
 */
using System;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.MainWindowControls;

public partial class OverlayControl : UserControl, IMainWindowSettingsBlock
{
    public OverlayControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// WPF raises Checked or Unchecked only when IsChecked actually changes, so loading values the
    /// boxes already hold fires no events.
    /// </summary>
    public void LoadSettings(AppSettings settings)
    {
        ShowExifCheck.IsChecked           = settings.ShowExif;
        ShowDateCheck.IsChecked           = settings.ShowDate;
        ShowCameraCheck.IsChecked         = settings.ShowCamera;
        ShowLensCheck.IsChecked           = settings.ShowLens;
        ShowFocalCheck.IsChecked          = settings.ShowFocal;
        // The resolution and file-size boxes have shorter names than their settings; this pairing
        // and the one in SaveSettings must stay matched.
        ShowResCheck.IsChecked            = settings.ShowResolution;
        ShowSizeCheck.IsChecked           = settings.ShowFileSize;
        ShowFileNameCheck.IsChecked       = settings.ShowFileName;
        ShowActiveEffectCheck.IsChecked   = settings.ShowActiveEffect;
        ShowTotalCountCheck.IsChecked     = settings.ShowTotalCount;
        ShowPlayedCountCheck.IsChecked    = settings.ShowPlayedCount;
        ShowRemainingCountCheck.IsChecked = settings.ShowRemainingCount;
        ShowLoopCountCheck.IsChecked      = settings.ShowLoopCount;
    }

    /// <summary>
    /// Every flag is overwritten, so the settings end up mirroring the boxes exactly; an
    /// indeterminate box (IsChecked null) is stored as false.
    /// </summary>
    public void SaveSettings(AppSettings settings)
    {
        settings.ShowExif            = ShowExifCheck.IsChecked ?? false;
        settings.ShowDate            = ShowDateCheck.IsChecked ?? false;
        settings.ShowCamera          = ShowCameraCheck.IsChecked ?? false;
        settings.ShowLens            = ShowLensCheck.IsChecked ?? false;
        settings.ShowFocal           = ShowFocalCheck.IsChecked ?? false;
        settings.ShowResolution      = ShowResCheck.IsChecked ?? false;
        settings.ShowFileSize        = ShowSizeCheck.IsChecked ?? false;
        settings.ShowFileName        = ShowFileNameCheck.IsChecked ?? false;
        settings.ShowActiveEffect    = ShowActiveEffectCheck.IsChecked ?? false;
        settings.ShowTotalCount      = ShowTotalCountCheck.IsChecked ?? false;
        settings.ShowPlayedCount     = ShowPlayedCountCheck.IsChecked ?? false;
        settings.ShowRemainingCount  = ShowRemainingCountCheck.IsChecked ?? false;
        settings.ShowLoopCount       = ShowLoopCountCheck.IsChecked ?? false;
    }

    /// <summary>
    /// Both Checked and Unchecked are hooked so a flip in either direction calls saveAction exactly
    /// once; the handlers are never removed, and calling this again doubles the calls.
    /// </summary>
    public void SubscribeToChangeEvents(Action saveAction)
    {
        ShowExifCheck.Checked           += (s, e) => saveAction();
        ShowExifCheck.Unchecked         += (s, e) => saveAction();
        ShowDateCheck.Checked           += (s, e) => saveAction();
        ShowDateCheck.Unchecked         += (s, e) => saveAction();
        ShowCameraCheck.Checked         += (s, e) => saveAction();
        ShowCameraCheck.Unchecked       += (s, e) => saveAction();
        ShowLensCheck.Checked           += (s, e) => saveAction();
        ShowLensCheck.Unchecked         += (s, e) => saveAction();
        ShowFocalCheck.Checked          += (s, e) => saveAction();
        ShowFocalCheck.Unchecked        += (s, e) => saveAction();
        ShowResCheck.Checked            += (s, e) => saveAction();
        ShowResCheck.Unchecked          += (s, e) => saveAction();
        ShowSizeCheck.Checked           += (s, e) => saveAction();
        ShowSizeCheck.Unchecked         += (s, e) => saveAction();
        ShowFileNameCheck.Checked       += (s, e) => saveAction();
        ShowFileNameCheck.Unchecked     += (s, e) => saveAction();
        ShowActiveEffectCheck.Checked   += (s, e) => saveAction();
        ShowActiveEffectCheck.Unchecked += (s, e) => saveAction();
        ShowTotalCountCheck.Checked     += (s, e) => saveAction();
        ShowTotalCountCheck.Unchecked   += (s, e) => saveAction();
        ShowPlayedCountCheck.Checked    += (s, e) => saveAction();
        ShowPlayedCountCheck.Unchecked  += (s, e) => saveAction();
        ShowRemainingCountCheck.Checked += (s, e) => saveAction();
        // A new overlay flag needs a line in all three methods; one left out here still loads and
        // saves but never triggers a save when toggled.
        ShowRemainingCountCheck.Unchecked += (s, e) => saveAction();
        ShowLoopCountCheck.Checked      += (s, e) => saveAction();
        ShowLoopCountCheck.Unchecked    += (s, e) => saveAction();
    }
}
