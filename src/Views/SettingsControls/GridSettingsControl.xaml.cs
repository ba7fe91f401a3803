/*
 * Moves grid-mode settings between AppSettings and this control's check boxes, combo boxes and
 * sliders. LoadSettings sets the controls while _isInternalChange is true, so the events this
 * causes raise no SettingsChanged. ApplySettings reads the controls back and converts fade
 * duration and delay from the slider's chosen unit. Duration and delay each pair a slider, a unit
 * combo and a text label: a unit change resets the slider maximum and a value change refreshes the
 * label. The change handlers attach once, on the first Loaded event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.SettingsControls
{
    public partial class GridSettingsControl : UserControl, ISettingsControl
    {
        /// <summary>
        /// While true, OnSettingsChanged drops events, so that values set by code are not reported
        /// as user edits.
        /// </summary>
        private bool _isInternalChange = false;
        private bool _eventsSubscribed;
        public event Action? SettingsChanged;

        public GridSettingsControl()
        {
            InitializeComponent();
            this.Loaded += (s, e) => {
                if (_eventsSubscribed) return;
                _eventsSubscribed = true;
                ShowInGridModeCheck.Checked += (_, _) => OnSettingsChanged();
                ShowInGridModeCheck.Unchecked += (_, _) => OnSettingsChanged();
                GridLayoutStyleCombo.SelectionChanged += (_, _) => OnSettingsChanged();
                GridStretchModeCombo.SelectionChanged += (_, _) => OnSettingsChanged();
                GridTransitionZoomSlider.ValueChanged += (_, _) => OnSettingsChanged();
                GridDisplayZoomSlider.ValueChanged += (_, _) => OnSettingsChanged();
                GridAspectRatioCombo.SelectionChanged += (_, _) => OnSettingsChanged();
                GridCustomAspectRatioSlider.ValueChanged += (_, _) => OnSettingsChanged();
                EnableSequentialFadeCheck.Checked += (_, _) => OnSettingsChanged();
                EnableSequentialFadeCheck.Unchecked += (_, _) => OnSettingsChanged();
                GridPreloadMultiplierSlider.ValueChanged += (_, _) => OnSettingsChanged();
            };
        }

        public void LoadSettings(AppSettings settings)
        {
            _isInternalChange = true;

            ShowInGridModeCheck.IsChecked = settings.ShowInGridMode;

            // A combo item is matched by its Tag against the stored string. An unknown or null
            // value falls back to the first item, and an empty combo ends with no selection.
            var currentLayout = GridLayoutStyleCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.GridLayoutStyle);
            GridLayoutStyleCombo.SelectedItem = currentLayout ?? GridLayoutStyleCombo.Items.OfType<ComboBoxItem>().FirstOrDefault();

            var currentStretch = GridStretchModeCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.GridImageStretchMode);
            GridStretchModeCombo.SelectedItem = currentStretch ?? GridStretchModeCombo.Items.OfType<ComboBoxItem>().FirstOrDefault();

            GridTransitionZoomSlider.Value = settings.GridTransitionZoomPercent;
            GridDisplayZoomSlider.Value = settings.GridDisplayZoomPercent;

            var currentAspect = GridAspectRatioCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(cbi => cbi.Tag?.ToString() == settings.GridAspectRatioMode);
            GridAspectRatioCombo.SelectedItem = currentAspect ?? GridAspectRatioCombo.Items.OfType<ComboBoxItem>().FirstOrDefault();

            GridCustomAspectRatioSlider.Value = settings.GridCustomAspectRatio;

            // The check box is derived rather than stored: it is on when either duration or delay
            // is positive, and ApplySettings writes both as 0 when it is off.
            EnableSequentialFadeCheck.IsChecked = settings.GridFadeDurationSec > 0 || settings.GridFadeDelayMs > 0;
            // Duration is stored in seconds and is scaled to milliseconds so both sliders share
            // one helper, e.g. 2.5 s becomes 2500 ms, which stays in ms because it is not a whole
            // second.
            SetSliderValueAndUnit(GridFadeDurationSlider, GridFadeDurationUnitCombo, GridFadeDurationText, settings.GridFadeDurationSec * 1000);
            SetSliderValueAndUnit(GridFadeDelaySlider, GridFadeDelayUnitCombo, GridFadeDelayText, settings.GridFadeDelayMs);
            
            GridPreloadMultiplierSlider.Value = settings.GridPreloadMultiplier;

            _isInternalChange = false;
        }

        public void ApplySettings(AppSettings settings)
        {
            // Checking the box only turns "Single" into "Grid" and leaves any other mode as it is,
            // while unchecking always forces "Single".
            if (ShowInGridModeCheck.IsChecked == true)
            {
                if (settings.DisplayMode == "Single")
                {
                    settings.DisplayMode = "Grid";
                }
            }
            else
            {
                settings.DisplayMode = "Single";
            }

            // With no selection the stored value is kept, and a selected item without a Tag saves
            // the default "2x2".
            if (GridLayoutStyleCombo.SelectedItem is ComboBoxItem layoutItem)
                settings.GridLayoutStyle = layoutItem.Tag?.ToString() ?? "2x2";
            if (GridStretchModeCombo.SelectedItem is ComboBoxItem stretchItem)
                settings.GridImageStretchMode = stretchItem.Tag?.ToString() ?? "Uniform";

            settings.GridTransitionZoomPercent = (int)GridTransitionZoomSlider.Value;
            settings.GridDisplayZoomPercent = (int)GridDisplayZoomSlider.Value;

            if (GridAspectRatioCombo.SelectedItem is ComboBoxItem aspectItem)
                settings.GridAspectRatioMode = aspectItem.Tag?.ToString() ?? "Monitor";

            settings.GridCustomAspectRatio = GridCustomAspectRatioSlider.Value;

            // Duration is saved in seconds and delay in whole milliseconds, truncated, e.g. a
            // delay slider at 1.5 in "s" saves 1500.
            if (EnableSequentialFadeCheck.IsChecked == true)
            {
                settings.GridFadeDurationSec = GetValueInSeconds(GridFadeDurationSlider, GridFadeDurationUnitCombo);
                settings.GridFadeDelayMs = (int)GetValueInMilliseconds(GridFadeDelaySlider, GridFadeDelayUnitCombo);
            }
            else
            {
                settings.GridFadeDurationSec = 0;
                settings.GridFadeDelayMs = 0;
            }

            settings.GridPreloadMultiplier = (int)GridPreloadMultiplierSlider.Value;
        }

        private void OnSettingsChanged()
        {
            if (_isInternalChange) return;
            SettingsChanged?.Invoke();
        }

        /// <summary>
        /// The combo's Tag picks the slider and label, and an unknown Tag does nothing. The
        /// slider's number is kept, not converted, so 30 in "s" switched to "min" means 30 minutes,
        /// while 500 in "ms" switched to "s" is clamped to 60.
        /// </summary>
        private void UnitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox combo)
            {
                Slider? slider = null;
                TextBlock? textBlock = null;
                if (combo.Tag?.ToString() == "Duration") { slider = GridFadeDurationSlider; textBlock = GridFadeDurationText; }
                else if (combo.Tag?.ToString() == "Delay") { slider = GridFadeDelaySlider; textBlock = GridFadeDelayText; }

                if (slider != null && combo.SelectedItem is ComboBoxItem selectedItem)
                {
                    UpdateSliderMaximum(slider, selectedItem.Tag?.ToString() ?? "ms");
                    UpdateSliderValueText(slider, textBlock, selectedItem.Tag?.ToString() ?? "ms");
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Only the duration and delay sliders are handled. Without a selected unit, neither the
        /// label is updated nor the event raised.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender is Slider slider)
            {
                ComboBox? unitCombo = null;
                TextBlock? textBlock = null;
                if (slider == GridFadeDurationSlider) { unitCombo = GridFadeDurationUnitCombo; textBlock = GridFadeDurationText; }
                else if (slider == GridFadeDelaySlider) { unitCombo = GridFadeDelayUnitCombo; textBlock = GridFadeDelayText; }

                if (unitCombo?.SelectedItem is ComboBoxItem selectedItem)
                {
                    UpdateSliderValueText(slider, textBlock, selectedItem.Tag?.ToString() ?? "ms");
                    OnSettingsChanged();
                }
            }
        }

        private void UpdateSliderMaximum(Slider slider, string unit)
        {
            // The flag is saved and restored so that the value change from lowering Maximum or
            // clamping raises no SettingsChanged. When called inside LoadSettings, the flag stays
            // true afterwards.
            bool wasInternalChange = _isInternalChange;
            _isInternalChange = true;
            var currentValue = slider.Value;
            // An unknown unit leaves Maximum unchanged.
            switch (unit)
            {
                case "ms": slider.Maximum = 1000; break;
                case "s": slider.Maximum = 60; break;
                case "min": slider.Maximum = 60; break;
                case "h": slider.Maximum = 6; break;
            }
            slider.Value = Math.Min(currentValue, slider.Maximum);
            _isInternalChange = wasInternalChange;
        }

        private void UpdateSliderValueText(Slider? slider, TextBlock? textBlock, string unit)
        {
            if (slider == null || textBlock == null) return;
            // F0 rounds to a whole number, e.g. 2.6 displays as "3 s".
            textBlock.Text = $"{slider.Value:F0} {unit}";
        }

        private void SetSliderValueAndUnit(Slider slider, ComboBox unitCombo, TextBlock textBlock, double valueInMs)
        {
            string bestUnit = "ms";
            double valueInBestUnit = valueInMs;

            // The largest unit that divides the value exactly wins, e.g. 7200000 gives 2 h, 90000
            // gives 90 s because it is not whole minutes, and 1500 stays 1500 ms.
            if (valueInMs >= 3600000 && valueInMs % 3600000 == 0) { bestUnit = "h"; valueInBestUnit /= 3600000; }
            else if (valueInMs >= 60000 && valueInMs % 60000 == 0) { bestUnit = "min"; valueInBestUnit /= 60000; }
            else if (valueInMs >= 1000 && valueInMs % 1000 == 0) { bestUnit = "s"; valueInBestUnit /= 1000; }

            var unitItem = unitCombo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == bestUnit);
            // A unit missing from the combo leaves it with no selection, and GetValueInSeconds
            // then treats the raw slider value as seconds.
            unitCombo.SelectedItem = unitItem;

            UpdateSliderMaximum(slider, bestUnit);
            // The maximum is raised so a stored value beyond the unit's default range survives,
            // e.g. 90 s would otherwise be clamped to 60.
            slider.Maximum = Math.Max(slider.Maximum, valueInBestUnit);
            slider.Value = valueInBestUnit;
            UpdateSliderValueText(slider, textBlock, bestUnit);
        }

        private double GetValueInSeconds(Slider slider, ComboBox unitCombo)
        {
            if (unitCombo.SelectedItem is ComboBoxItem selectedItem)
            {
                // An item without a Tag, or with an unknown Tag, is read as seconds.
                string unit = selectedItem.Tag?.ToString() ?? "s";
                return unit switch
                {
                    "ms" => slider.Value / 1000,
                    "s" => slider.Value,
                    "min" => slider.Value * 60,
                    "h" => slider.Value * 3600,
                    _ => slider.Value
                };
            }
            // With no unit selected, the raw slider value is returned as seconds.
            return slider.Value;
        }

        private double GetValueInMilliseconds(Slider slider, ComboBox unitCombo)
        {
            // Milliseconds are derived through seconds, e.g. 500 in "ms" gives 0.5 s and then 500.
            return GetValueInSeconds(slider, unitCombo) * 1000;
        }
    }
}
