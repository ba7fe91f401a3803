/*
 * Builds a cover transition in which the next bitmap slides in from one edge over the current
 * image, which does not move. Apply loads the first bitmap into NextImage and shifts it off-screen
 * by the host's full width or height through a new TranslateTransform. It then adds one animation
 * to the caller's storyboard that moves that offset back to zero. The storyboard is not started
 * here, and tcs is completed only when the bitmap list is empty.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class CoverEffect : ITransitionEffect
    {
        /// <summary>
        /// False because no Completed handler is registered here, so this effect does not swap the
        /// images or complete tcs after the animation.
        /// </summary>
        public bool HandlesCompletion => false;

        public UIElement Apply(Storyboard sb, TransitionType type,
            ITransitionHost host, List<BitmapSource> bmps,
            TimeSpan duration, TimeSpan beginTime, AppSettings settings,
            TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            // With no bitmap nothing is animated; tcs is completed with true and null is returned.
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            // 1) NextImage vorbereiten
            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 1;

            // 2) Offset-Parameter festlegen
            double fromX = 0, fromY = 0;
            PropertyPath prop;

            // Offsets come from ActualWidth and ActualHeight as laid out now. For an 800x600 host,
            // CoverFromLeft starts at X = -800 and CoverFromBottom at Y = 600. Any unlisted type
            // takes the right-edge case.
            switch (type)
            {
                case TransitionType.CoverFromLeft:
                    fromX = -host.ActualWidth;
                    prop = new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)");
                    break;

                case TransitionType.CoverFromTop:
                    fromY = -host.ActualHeight;
                    prop = new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)");
                    break;

                case TransitionType.CoverFromBottom:
                    fromY = host.ActualHeight;
                    prop = new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)");
                    break;

                case TransitionType.CoverFromRight:
                default:
                    fromX = host.ActualWidth;
                    prop = new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)");
                    break;
            }

            // 3) Transform anlegen & setzen
            host.NextImage.RenderTransform = new TranslateTransform(fromX, fromY);

            // 4) Animation
            var coverAnimation = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(coverAnimation, host.NextImage);
            Storyboard.SetTargetProperty(coverAnimation, prop);
            sb.Children.Add(coverAnimation);

            return null;
        }
    }

}
