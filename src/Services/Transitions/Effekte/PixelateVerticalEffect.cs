/*
 * Runs the same pixelate cross-fade as PixelateEffect, but with the PixelateVerticalShaderEffect
 * on the incoming image. It schedules every animation on the caller's storyboard with one duration
 * and start time. Shader PixelSize drops from the configured strength to 1, the incoming image
 * fades from 0 to 1, and the current image fades to 0. This effect resolves the task source
 * itself, on an empty list or from the storyboard's Completed handler.
 */
using SlideImageShow.Models;
using SlideImageShow.Shaders;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class PixelateVerticalEffect : ITransitionEffect
    {
        /// <summary>
        /// True: tcs is set either on an empty list or in the Completed handler.
        /// </summary>
        public bool HandlesCompletion => true;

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
            // With no bitmap, the task is completed right away and nothing is scheduled.
            if (newBmp == null)
            {
                tcs.TrySetResult(true);
                return null;
            }

            var shader = new PixelateVerticalShaderEffect { PixelSize = settings.ShaderStrength };
            host.NextImage.Effect = shader;
            host.NextImage.Source = newBmp;
            // Shader, source and zero opacity are set before the animations, so the first frame
            // shows no unshaded flash.
            host.NextImage.Opacity = 0;

            // Example: with a strength of 8 and a duration of 2 s, PixelSize is 4.5 after 1 s and
            // 1 at the end.
            var psAnim = new DoubleAnimation(1, duration)
            {
                From = settings.ShaderStrength,
                BeginTime = beginTime
            };
            Storyboard.SetTarget(psAnim, host.NextImage);
            Storyboard.SetTargetProperty(psAnim, new PropertyPath("Effect.PixelSize"));

            var opIn = new DoubleAnimation(1, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(opIn, host.NextImage);
            Storyboard.SetTargetProperty(opIn, new PropertyPath(UIElement.OpacityProperty));

            var opOut = new DoubleAnimation(0, duration) { BeginTime = beginTime };
            Storyboard.SetTarget(opOut, host.CurrentImage);
            Storyboard.SetTargetProperty(opOut, new PropertyPath(UIElement.OpacityProperty));

            sb.Children.Add(psAnim);
            sb.Children.Add(opIn);
            sb.Children.Add(opOut);

            sb.Completed += (s, e) =>
            {
                // Cancellation skips both the cleanup and tcs.
                if (token.IsCancellationRequested) return;

                // The swap mirrors the end of the animation: the new bitmap becomes the current
                // image and the next image is cleared for reuse.
                host.CurrentImage.Source = newBmp;
                host.CurrentImage.Opacity = 1;
                host.NextImage.Source = null;
                host.NextImage.Opacity = 0;
                host.NextImage.Effect = null;

                tcs.TrySetResult(true);
            };

            return null;
        }
    }
}
