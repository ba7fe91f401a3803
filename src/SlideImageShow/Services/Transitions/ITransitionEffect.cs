/*
 * Links transition effects to the view they animate. The host exposes two image controls, its
 * size, and ways to show an image, clear views and add or remove visuals. An effect adds its
 * animations to a storyboard it is given.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services.Transitions
{
    public interface ITransitionHost
    {
        System.Windows.Controls.Image CurrentImage { get; }
        System.Windows.Controls.Image NextImage { get; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        
        void ShowImmediate(BitmapSource bmp);
        void ClearMultiImageViews();
        void AddVisualChild(UIElement child);
        void RemoveVisualChild(UIElement child);
    }

    public interface ITransitionEffect
    {
        bool HandlesCompletion { get; }
        /// <summary>
        /// Returns a UIElement or null, and takes a bitmap list whose entries may be null.
        /// </summary>
        UIElement? Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource?> bmps, System.TimeSpan duration, System.TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token);
    }
}
