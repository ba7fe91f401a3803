/*
 * Main-window block that loads and saves settings and takes a save callback for its change events.
 */
using System;
using SlideImageShow.Models;

namespace SlideImageShow.Views.MainWindowControls
{
    public interface IMainWindowSettingsBlock
    {
        void LoadSettings(AppSettings settings);
        void SaveSettings(AppSettings settings);
        void SubscribeToChangeEvents(Action saveAction);
    }
}
