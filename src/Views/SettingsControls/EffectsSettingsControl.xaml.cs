/*
 * Moves crossfade, shader and zoom values between an AppSettings object and this control's check
 * box and sliders. LoadSettings fills the controls and ApplySettings writes them back; zoom values
 * are clamped both ways, and ApplySettings swaps a reversed min/max pair. After the first Loaded
 * event, every change to these controls raises SettingsChanged, including changes made by a later
 * LoadSettings call.
 */
using System;
using System.Windows.Controls;
using SlideImageShow.Models;

namespace SlideImageShow.Views.SettingsControls
{
    public partial class EffectsSettingsControl : UserControl, ISettingsControl
    {
        public event Action? SettingsChanged;
        /// <summary>
        /// Set on first subscription so that a repeated Loaded event does not attach the handlers a
        /// second time and fire SettingsChanged twice per change.
        /// </summary>
        private bool _eventsSubscribed;

        public EffectsSettingsControl()
        {
            InitializeComponent();
            // Handlers attach only here, so values set by LoadSettings before the control loads
            // raise no SettingsChanged.
            this.Loaded += (s, e) => SubscribeToChangeEvents();
        }

        public void LoadSettings(AppSettings settings)
        {
            GlobalCrossfadeCheck.IsChecked = settings.UseGlobalCrossfade;
            GlobalCrossfadeStrengthSlider.Value = settings.GlobalCrossfadeStrength;
            ShaderStrengthSlider.Value = settings.ShaderStrength;

            // Out-of-range stored values are clamped before they reach the slider, e.g. 350
            // becomes 300 and -5 becomes 0.
            ZoomEffectSlider.Value = Math.Max(0, Math.Min(300, settings.ZoomEffectPercent));
            ZoomMinSlider.Value = Math.Max(0, Math.Min(100, settings.ZoomMinPercent));
            ZoomMaxSlider.Value = Math.Max(0, Math.Min(300, settings.ZoomMaxPercent));
        }

        public void ApplySettings(AppSettings settings)
        {
            settings.UseGlobalCrossfade = GlobalCrossfadeCheck.IsChecked ?? false;
            settings.GlobalCrossfadeStrength = (int)GlobalCrossfadeStrengthSlider.Value;
            settings.ShaderStrength = (int)ShaderStrengthSlider.Value;

            settings.ZoomEffectPercent = (int)ZoomEffectSlider.Value;
            int min = (int)ZoomMinSlider.Value;
            int max = (int)ZoomMaxSlider.Value;
            // A reversed pair is swapped rather than rejected, e.g. min 90 and max 60 are saved as
            // min 60 and max 90.
            if (min > max) { (min, max) = (max, min); }
            settings.ZoomMinPercent = Math.Max(0, Math.Min(100, min));
            settings.ZoomMaxPercent = Math.Max(0, Math.Min(300, max));
        }

        private void SubscribeToChangeEvents()
        {
            if (_eventsSubscribed) return;
            _eventsSubscribed = true;
            GlobalCrossfadeCheck.Checked += (s, e) => OnSettingsChanged();
            GlobalCrossfadeCheck.Unchecked += (s, e) => OnSettingsChanged();
            GlobalCrossfadeStrengthSlider.ValueChanged += (s, e) => OnSettingsChanged();
            ShaderStrengthSlider.ValueChanged += (s, e) => OnSettingsChanged();

            ZoomEffectSlider.ValueChanged += (s, e) => OnSettingsChanged();
            ZoomMinSlider.ValueChanged += (s, e) => OnSettingsChanged();
            ZoomMaxSlider.ValueChanged += (s, e) => OnSettingsChanged();
        }

        private void OnSettingsChanged()
        {
            SettingsChanged?.Invoke();
        }
    }
}
