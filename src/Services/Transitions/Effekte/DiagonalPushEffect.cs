/*
 * Pushes the current image out along a diagonal while the next bitmap enters from the opposite
 * corner, and both images cross-fade. Apply picks start and end offsets from the host's size and
 * gives each image a fresh TranslateTransform. It then adds six animations to the caller's
 * storyboard, all sharing beginTime and duration: X and Y movement for each image plus one opacity
 * fade per image. The storyboard is not started here, and since HandlesCompletion is false, tcs is
 * completed only when there is no bitmap.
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
    public class DiagonalPushEffect : ITransitionEffect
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
            // Starts invisible because fadeNext below brings it to opacity 1 while it moves.
            host.NextImage.Opacity = 0;

            double startX = 0, startY = 0, endX = 0, endY = 0;
            // Worked example for an 800x600 host with SlideFromTopLeft: NextImage starts at (-800,
            // -600) and moves to (0, 0), while CurrentImage moves from (0, 0) to (800, 600). Any
            // type not listed keeps every offset at zero, so only the fades are visible.
            switch (type)
            {
                case TransitionType.SlideFromTopLeft:
                    startX = -host.ActualWidth; startY = -host.ActualHeight;
                    endX = host.ActualWidth; endY = host.ActualHeight;
                    break;
                case TransitionType.SlideFromTopRight:
                    startX = host.ActualWidth; startY = -host.ActualHeight;
                    endX = -host.ActualWidth; endY = host.ActualHeight;
                    break;
                case TransitionType.SlideFromBottomLeft:
                    startX = -host.ActualWidth; startY = host.ActualHeight;
                    endX = host.ActualWidth; endY = -host.ActualHeight;
                    break;
                case TransitionType.SlideFromBottomRight:
                    startX = host.ActualWidth; startY = host.ActualHeight;
                    endX = -host.ActualWidth; endY = -host.ActualHeight;
                    break;
            }

            host.NextImage.RenderTransform = new TranslateTransform(startX, startY);
            // These have no From value, so they run from the start offset set just above to zero.
            // That transform must therefore be assigned before the storyboard runs.
            var nextAnimX = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(nextAnimX, host.NextImage);
            Storyboard.SetTargetProperty(nextAnimX,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            var nextAnimY = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(nextAnimY, host.NextImage);
            Storyboard.SetTargetProperty(nextAnimY,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            sb.Children.Add(nextAnimX);
            sb.Children.Add(nextAnimY);

            // Replaces any earlier transform so CurrentImage always starts from (0, 0) and the X/Y
            // property paths find a TranslateTransform to animate.
            host.CurrentImage.RenderTransform = new TranslateTransform();
            var curAnimX = new DoubleAnimation(endX, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(curAnimX, host.CurrentImage);
            Storyboard.SetTargetProperty(curAnimX,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            var curAnimY = new DoubleAnimation(endY, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(curAnimY, host.CurrentImage);
            Storyboard.SetTargetProperty(curAnimY,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            sb.Children.Add(curAnimX);
            sb.Children.Add(curAnimY);

            var fadeNext = new DoubleAnimation(1, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeNext, host.NextImage);
            Storyboard.SetTargetProperty(fadeNext,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeNext);

            var fadeCur = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(fadeCur, host.CurrentImage);
            Storyboard.SetTargetProperty(fadeCur,
                new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(fadeCur);


            return null;
        }
    }
}
