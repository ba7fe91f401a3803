/*
 * Reveals the next bitmap by growing a clipping Border from 0 to the host's full width or height,
 * starting from one edge, while the current image fades out. Its inner Grid keeps the host's full
 * size and stays pinned to the starting edge, so the picture is uncovered rather than squeezed.
 * WipeLeft and WipeRight animate Width; WipeUp and any other type animate Height.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;


namespace SlideImageShow.Services.Transitions.Effekte

{
    public class WipeEffect : ITransitionEffect
    {
        public bool HandlesCompletion => false;
        public UIElement? Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            BitmapSource? bmp = bmps.FirstOrDefault();
            // Without a bitmap there is nothing to reveal, so the completion source is set and no
            // element is added.
            if (bmp == null) { tcs.TrySetResult(true); return null; }

            host.NextImage.Source = bmp;

            // The inner Grid is aligned to the edge the wipe starts from. For example, WipeLeft
            // aligns it right, so as the border widens leftward from the right edge, the image
            // stays in place and is uncovered.
            Border wiper = new ()
            {
                ClipToBounds = true,
                Child = new Grid // volle Größe an der Startkante: das Bild wird aufgedeckt, nicht mit dem Rand skaliert
                {
                    Width = host.ActualWidth,
                    Height = host.ActualHeight,
                    HorizontalAlignment = type == TransitionType.WipeLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                    VerticalAlignment = type == TransitionType.WipeUp ? VerticalAlignment.Bottom : VerticalAlignment.Top,
                    Children =
                    {
                        new Image
                        {
                            // Reads back the bitmap assigned just above, so the revealed copy
                            // shows the same image as NextImage.
                            Source = host.NextImage.Source,
                            Stretch = Stretch.Uniform
                        }
                    }
                }
            };
            host.AddVisualChild(wiper);

            // Each arm evaluates a tuple from left to right: it aligns the border to its starting
            // edge and collapses the border to 0, then returns Item3, the animation to the full
            // host width or height. Any type not listed, including a downward wipe, grows from the
            // top.
            DoubleAnimation wipeAnimation= type switch
            {
                TransitionType.WipeUp => (
                        wiper.VerticalAlignment = VerticalAlignment.Bottom,
                        wiper.Height = 0,
                        new DoubleAnimation(host.ActualHeight, duration)
                        ).Item3,
                TransitionType.WipeLeft => (
                        wiper.HorizontalAlignment = HorizontalAlignment.Right,
                        wiper.Width = 0,
                        new DoubleAnimation(host.ActualWidth, duration)
                        ).Item3,
                TransitionType.WipeRight => (
                        wiper.HorizontalAlignment = HorizontalAlignment.Left,
                        wiper.Width = 0,
                        new DoubleAnimation(host.ActualWidth, duration)
                        ).Item3,
                _ => (
                        wiper.VerticalAlignment = VerticalAlignment.Top,
                        wiper.Height = 0,
                        new DoubleAnimation(host.ActualHeight, duration)
                        ).Item3
            };
            wipeAnimation.BeginTime = beginTime;
            // Width is the animated property only for the horizontal wipes; every other type
            // animates Height, matching the dimension zeroed above.
            Storyboard.SetTargetProperty(wipeAnimation, type switch
            {
                TransitionType.WipeLeft or TransitionType.WipeRight => new PropertyPath(FrameworkElement.WidthProperty),
                _ => new PropertyPath(FrameworkElement.HeightProperty)
            });

            Storyboard.SetTarget(wipeAnimation, wiper);
            sb.Children.Add(wipeAnimation);

            // The old image fades over the same span while the wipe uncovers the new one.
            var fadeCurrent = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeCurrent, host.CurrentImage);
            Storyboard.SetTargetProperty(fadeCurrent, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeCurrent);

            return wiper;
        }
    }
}
