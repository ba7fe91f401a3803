/*
 * Builds a cross-fade in which the incoming bitmap grows and spins one full turn pivoting on its
 * top-right corner while the current image fades out. Apply only adds animations to the given
 * storyboard, all sharing duration and beginTime, so the caller must start sb afterwards.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services.Transitions.Effekte
{
    public class RotateZoomEffectRightCornerUp : ITransitionEffect
    {
        public bool HandlesCompletion => false;

        public UIElement Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
        {
            var next = bmps.FirstOrDefault();
            // An empty list completes tcs at once with true and adds no animations to the
            // storyboard.
            if (next == null) { tcs.TrySetResult(true); return null; }

            host.NextImage.Source = next;
            host.NextImage.Opacity = 0.0;

            // The start scale is at least 0.1 and the end scale is never below the start; for
            // example, ZoomMinPercent 50 with ZoomMaxPercent 100 zooms from 0.5 to 1.0.
            double zoomMin = Math.Max(0.1, settings.ZoomMinPercent / 100.0);
            double zoomMax = Math.Max(zoomMin, settings.ZoomMaxPercent / 100.0);

            // Ursprung rechts oben
            var tg = new TransformGroup();
            var st = new ScaleTransform(zoomMin, zoomMin);
            var rt = new RotateTransform(0);
            // Scale must stay at index 0 and rotation at index 1, because the property paths below
            // address the children by these indices.
            tg.Children.Add(st);
            tg.Children.Add(rt);
            // Both the zoom and the spin pivot on this corner, so the image grows out of it and
            // turns about it rather than about its center.
            host.NextImage.RenderTransformOrigin = new Point(1, 0);
            host.NextImage.RenderTransform = tg;

            // Each animation sets only a To value, so it runs from the current value: opacity from
            // 0, scale from zoomMin and angle from 0.
            var on = new DoubleAnimation(1.0, duration)
            {
                BeginTime = beginTime
            };
            var off = new DoubleAnimation(0.0, duration)
            {
                BeginTime = beginTime
            };

            Storyboard.SetTarget(on, host.NextImage);
            Storyboard.SetTarget(off, host.CurrentImage);
            Storyboard.SetTargetProperty(on, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetProperty(off, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(on);
            sb.Children.Add(off);

            var scaleX = new DoubleAnimation(zoomMax, duration)
            {
                BeginTime = beginTime
            };
            var scaleY = new DoubleAnimation(zoomMax, duration)
            {
                BeginTime = beginTime
            };

            Storyboard.SetTarget(scaleX, host.NextImage);
            Storyboard.SetTarget(scaleY, host.NextImage);
            Storyboard.SetTargetProperty(scaleX, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            Storyboard.SetTargetProperty(scaleY, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
            sb.Children.Add(scaleX);
            sb.Children.Add(scaleY);

            // Going from 0 to 360 degrees is one full turn, ending in the starting orientation.
            var rotate = new DoubleAnimation(360, duration)
            {
                BeginTime = beginTime
            };
            Storyboard.SetTarget(rotate, host.NextImage);
            Storyboard.SetTargetProperty(rotate, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[1].(RotateTransform.Angle)"));
            sb.Children.Add(rotate);

            return null;
        }
    }
}
