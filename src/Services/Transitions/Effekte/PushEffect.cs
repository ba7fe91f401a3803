/*
 * Builds a slide or scroll transition by adding translate and opacity animations for the host's
 * two images to the caller's storyboard. Out types leave the incoming bitmap fully visible
 * underneath, then move the current image off by the host's full width or height while fading it
 * out. Every other type stacks the incoming image on top and starts it one full width or height
 * away. It then moves both images together while fading the incoming one in. HandlesCompletion is
 * false and no Completed handler is attached, so apart from an empty list this effect never
 * resolves the task source.
 */
using SlideImageShow.Models;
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
    public class PushEffect : ITransitionEffect
    {
        /// <summary>
        /// False: apart from the empty-list case, nothing here resolves tcs or swaps the images
        /// after the storyboard ends.
        /// </summary>
        public bool HandlesCompletion => false;

        public UIElement Apply(
            Storyboard sb,
            TransitionType type,
            ITransitionHost host,
            System.Collections.Generic.List<BitmapSource> bmps,
            System.TimeSpan duration,
            System.TimeSpan beginTime,
            AppSettings settings,
            TaskCompletionSource<bool> tcs,
            CancellationToken token)
        {
            var newBmp = bmps.FirstOrDefault();
            // With no bitmap, the task is completed here even though completion is otherwise not
            // handled by this effect.
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            if (type == TransitionType.SlideLeftOut || type == TransitionType.SlideRightOut ||
                type == TransitionType.ScrollUpOut || type == TransitionType.ScrollDownOut)
            {
                host.NextImage.Source = newBmp;
                host.NextImage.Opacity = 1;
                // In Out types the current image lies on top, so moving it away reveals the new
                // bitmap already shown underneath.
                Panel.SetZIndex(host.NextImage, 0);
                Panel.SetZIndex(host.CurrentImage, 1);

                // The offset is the full host size in the direction of travel. SlideLeftOut with a
                // width of 800 gives dx = -800.
                double dx = 0, dy = 0;
                switch (type)
                {
                    case TransitionType.SlideLeftOut: dx = -host.ActualWidth; break;
                    case TransitionType.SlideRightOut: dx = host.ActualWidth; break;
                    case TransitionType.ScrollUpOut: dy = -host.ActualHeight; break;
                    case TransitionType.ScrollDownOut: dy = host.ActualHeight; break;
                }

                // A fresh TranslateTransform gives the path below a transform to resolve, with X
                // and Y at 0, whatever transform was there before.
                host.CurrentImage.RenderTransform = new TranslateTransform();
                // The choice rests on dx being nonzero. For a horizontal type with ActualWidth 0,
                // the Y path is animated to 0 instead, and only the fade is visible.
                var anim = (dx != 0)
                    ? new DoubleAnimation(dx, duration) { BeginTime = beginTime }
                    : new DoubleAnimation(dy, duration) { BeginTime = beginTime };

                Storyboard.SetTarget(anim, host.CurrentImage);
                var path = (dx != 0) ? new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)") : new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)");
                Storyboard.SetTargetProperty(anim, path);
                sb.Children.Add(anim);

                // The fade runs alongside the move, so the image is gone by the time it has
                // travelled its full offset.
                var opOutAnim = new DoubleAnimation(0, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(opOutAnim, host.CurrentImage);
                Storyboard.SetTargetProperty(opOutAnim, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(opOutAnim);
            }
            else // SlideIn/ScrollIn types
            {
                host.NextImage.Source = newBmp;
                host.NextImage.Opacity = 0;
                // In the remaining types the incoming image sits on top and covers the current one
                // as it slides in.
                Panel.SetZIndex(host.NextImage, 1);
                Panel.SetZIndex(host.CurrentImage, 0);

                // nextEnd is 0 in every case, so the incoming image always ends in place. Any type
                // not listed falls through with all values 0, which animates Y from 0 to 0 and
                // leaves only the fade-in.
                double sdx = 0, sdy = 0, nextEnd = 0, currentEnd = 0;
                bool isX = false;

                switch (type)
                {
                    case TransitionType.SlideLeftIn:
                        // Example: SlideLeftIn with a width of 800 moves the next image from X 800
                        // to 0 and the current image from 0 to -800, so the two stay side by side.
                        sdx = host.ActualWidth; nextEnd = 0; currentEnd = -host.ActualWidth; isX = true; break;
                    case TransitionType.SlideRightIn:
                        sdx = -host.ActualWidth; nextEnd = 0; currentEnd = host.ActualWidth; isX = true; break;
                    case TransitionType.ScrollUpIn:
                        sdy = host.ActualHeight; nextEnd = 0; currentEnd = -host.ActualHeight; break;
                    case TransitionType.ScrollDownIn:
                        sdy = -host.ActualHeight; nextEnd = 0; currentEnd = host.ActualHeight; break;
                }

                // The starting offset is set directly because the animations have no From; each
                // one starts from the transform's current value.
                host.NextImage.RenderTransform = new TranslateTransform(sdx, sdy);
                host.CurrentImage.RenderTransform = new TranslateTransform();

                if (isX)
                {
                    var anim1 = new DoubleAnimation(nextEnd, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(anim1, host.NextImage);
                    Storyboard.SetTargetProperty(anim1, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
                    sb.Children.Add(anim1);

                    var anim2 = new DoubleAnimation(currentEnd, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(anim2, host.CurrentImage);
                    Storyboard.SetTargetProperty(anim2, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
                    sb.Children.Add(anim2);
                }
                else
                {
                    var anim1 = new DoubleAnimation(nextEnd, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(anim1, host.NextImage);
                    Storyboard.SetTargetProperty(anim1, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
                    sb.Children.Add(anim1);

                    var anim2 = new DoubleAnimation(currentEnd, duration) { BeginTime = beginTime };
                    Storyboard.SetTarget(anim2, host.CurrentImage);
                    Storyboard.SetTargetProperty(anim2, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
                    sb.Children.Add(anim2);
                }

                // Only the incoming image is faded. The current image keeps its opacity, and the
                // slide carries it out of view.
                var opInAnim = new DoubleAnimation(1, duration) { BeginTime = beginTime };
                Storyboard.SetTarget(opInAnim, host.NextImage);
                Storyboard.SetTargetProperty(opInAnim, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(opInAnim);
            }

            // Under the default HoldEnd fill, the images keep their final offsets and opacity
            // after the storyboard ends, because this effect swaps no sources and resets no
            // transforms.
            return null;
        }
    }
}
