/*
 * Contract for a control that loads values from AppSettings and writes them back.
 */
using SlideImageShow.Models;

namespace SlideImageShow.Views.SettingsControls
{
    public interface ISettingsControl
    {
        void LoadSettings(AppSettings settings);
        void ApplySettings(AppSettings settings);
    }
}
