/*
 * Cross-fades from the current image to the first bitmap. NextImage gets the bitmap at opacity 0,
 * and two opacity animations with the same begin time and duration are added to the caller's
 * storyboard: one raises NextImage to 1 and one lowers CurrentImage to 0. The storyboard is not
 * started here, and tcs is completed only when the bitmap list is empty.
 */
using SlideImageShow.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class CrossFadeEffect : ITransitionEffect
    {
        public bool HandlesCompletion => false;

        public UIElement Apply(Storyboard sb, TransitionType type,
            ITransitionHost host, List<BitmapSource> bmps,
            TimeSpan duration, TimeSpan beginTime, AppSettings settings,
            TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            host.NextImage.Source = newBmp;
            host.NextImage.Opacity = 0;

            var nextFade = new DoubleAnimation(1, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(nextFade, host.NextImage);
            Storyboard.SetTargetProperty(nextFade,
                new PropertyPath(UIElement.OpacityProperty));

            // Has no From value, so it fades from whatever opacity CurrentImage has when the
            // storyboard runs.
            var curFade = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(curFade, host.CurrentImage);
            Storyboard.SetTargetProperty(curFade,
                new PropertyPath(UIElement.OpacityProperty));

            sb.Children.Add(nextFade);
            sb.Children.Add(curFade);

            return null;
        }
    }
}
