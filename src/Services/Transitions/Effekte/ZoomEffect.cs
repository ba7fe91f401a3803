/*
 * Builds a crossfade with scaling between a host's current and next image. It loads the new bitmap
 * into the next image and adds opacity and scale animations to the given storyboard according to
 * the transition type. It also registers a Completed handler that moves the bitmap into the
 * current image at its resting scale and completes the task source. Apply only fills the
 * storyboard and returns null; it never begins the storyboard itself.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SlideImageShow.Models;

namespace SlideImageShow.Services.Transitions.Effekte;

public class ZoomEffect : ITransitionEffect
{
    /// <summary>
    /// This is true because the effect sets the task source itself, either at once when no bitmap
    /// is given or in the storyboard's Completed handler.
    /// </summary>
    public bool HandlesCompletion => true;
    
    public UIElement? Apply(Storyboard sb, TransitionType type, ITransitionHost host, List<BitmapSource> bmps, TimeSpan duration, TimeSpan beginTime, AppSettings settings, TaskCompletionSource<bool> tcs, CancellationToken token)
    {
        var newBmp = bmps.FirstOrDefault();
        if (newBmp == null) { tcs.TrySetResult(true); return null; }

        // Only the first bitmap is used, and the next image starts transparent so it can fade in
        // over the current one.
        host.NextImage.Source = newBmp; 
        host.NextImage.Opacity = 0;
        host.CurrentImage.RenderTransformOrigin = new Point(0.5, 0.5);
        host.NextImage.RenderTransformOrigin = new Point(0.5, 0.5);
        
        // Fresh ScaleTransforms are needed because the animations target ScaleX and ScaleY through
        // the RenderTransform property path; the centered origin makes scaling grow and shrink
        // from the middle.
        var currentScale = new ScaleTransform();
        host.CurrentImage.RenderTransform = currentScale;
        
        var nextScale = new ScaleTransform();
        host.NextImage.RenderTransform = nextScale;

        // Settings are percentages, so ZoomMinPercent 80 gives 0.8 and ZoomMaxPercent 120 gives
        // 1.2.
        var minScale = settings.ZoomMinPercent / 100.0;
        var maxScale = settings.ZoomMaxPercent / 100.0;
        var finalZoom = settings.ZoomEffectPercent / 100.0; // For "Zoom" type

        // 1. Crossfade
        var fadeInNext = new DoubleAnimation(1.0, duration) { BeginTime = beginTime };
        Storyboard.SetTarget(fadeInNext, host.NextImage); Storyboard.SetTargetProperty(fadeInNext, new PropertyPath(UIElement.OpacityProperty));
        // Both fades span the full duration for every type, including ZoomInOut, whose scaling is
        // split into phases.
        sb.Children.Add(fadeInNext);

        var fadeOutCurrent = new DoubleAnimation(0.0, duration) { BeginTime = beginTime };
        Storyboard.SetTarget(fadeOutCurrent, host.CurrentImage); Storyboard.SetTargetProperty(fadeOutCurrent, new PropertyPath(UIElement.OpacityProperty));
        sb.Children.Add(fadeOutCurrent);

        // 2. Logic based on Type
        switch(type)
        {
            case TransitionType.Zoom: 
                // Current stays at 1, Next zooms from 1 to finalZoom.
                nextScale.ScaleX = 1; nextScale.ScaleY = 1;
                
                // Animate Next to finalZoom
                sb.Children.Add(CreateScaleAnimation(host.NextImage, finalZoom, duration, beginTime, true));
                sb.Children.Add(CreateScaleAnimation(host.NextImage, finalZoom, duration, beginTime, false));
                break;

            case TransitionType.ZoomIn:
                // Next: Min -> Max, Current: 1 -> Min.
                nextScale.ScaleX = minScale; nextScale.ScaleY = minScale;
                currentScale.ScaleX = 1.0; currentScale.ScaleY = 1.0;
                
                // Next grows Min -> Max
                sb.Children.Add(CreateScaleAnimation(host.NextImage, maxScale, duration, beginTime, true));
                sb.Children.Add(CreateScaleAnimation(host.NextImage, maxScale, duration, beginTime, false));
                
                // Current shrinks to Min
                sb.Children.Add(CreateScaleAnimation(host.CurrentImage, minScale, duration, beginTime, true));
                sb.Children.Add(CreateScaleAnimation(host.CurrentImage, minScale, duration, beginTime, false));
                break;

            case TransitionType.ZoomInOut:
                // Next: Min -> Max -> Min -> 1, in three equal phases.
                var phaseDuration = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 3.0);
                
                // With a duration of 3 s, each phase lasts 1 s and starts at beginTime, +1 s and
                // +2 s, and the next image ends at scale 1.
                nextScale.ScaleX = minScale; nextScale.ScaleY = minScale;
                
                // Phase 1: Next Min -> Max
                var p1Next = CreateScaleAnimation(host.NextImage, maxScale, phaseDuration, beginTime, true);
                var p1NextY = CreateScaleAnimation(host.NextImage, maxScale, phaseDuration, beginTime, false);
                
                // Phase 2: Next Max -> Min
                var p2Next = CreateScaleAnimation(host.NextImage, minScale, phaseDuration, beginTime + phaseDuration, true);
                var p2NextY = CreateScaleAnimation(host.NextImage, minScale, phaseDuration, beginTime + phaseDuration, false);
                
                // Phase 3: Next Min -> 1.0
                var p3Next = CreateScaleAnimation(host.NextImage, 1.0, phaseDuration, beginTime + phaseDuration + phaseDuration, true);
                var p3NextY = CreateScaleAnimation(host.NextImage, 1.0, phaseDuration, beginTime + phaseDuration + phaseDuration, false);
                
                sb.Children.Add(p1Next); sb.Children.Add(p1NextY);
                sb.Children.Add(p2Next); sb.Children.Add(p2NextY);
                sb.Children.Add(p3Next); sb.Children.Add(p3NextY);
                break;

            default: // ZoomOut
                // Current: Max -> Min, Next: stays at 1.
                currentScale.ScaleX = maxScale; currentScale.ScaleY = maxScale;
                // Any type other than the three cases above also takes this branch.
                nextScale.ScaleX = 1; nextScale.ScaleY = 1;
                
                // Current (Max) -> Min
                sb.Children.Add(CreateScaleAnimation(host.CurrentImage, minScale, duration, beginTime, true));
                sb.Children.Add(CreateScaleAnimation(host.CurrentImage, minScale, duration, beginTime, false));
                
                sb.Children.Add(CreateScaleAnimation(host.NextImage, 1.0, duration, beginTime, true));
                sb.Children.Add(CreateScaleAnimation(host.NextImage, 1.0, duration, beginTime, false));
                break;
        }

        // 3. Completion
        sb.Completed += (s,e) => {
             // After cancellation the handler returns without swapping images or completing tcs.
             if(token.IsCancellationRequested) return;
             host.CurrentImage.Source = newBmp; host.CurrentImage.Opacity = 1;
             
             // Resting scale of the shown image depends on the type.
             double restScale = 1.0;
             // The resting scale matches where the next image's animation ended: finalZoom for
             // Zoom, maxScale for ZoomIn and 1 otherwise.
             switch(type) {
                 case TransitionType.Zoom: restScale = finalZoom; break;
                 case TransitionType.ZoomIn: restScale = maxScale; break;
                 case TransitionType.ZoomOut: restScale = 1.0; break;
                 case TransitionType.ZoomInOut: restScale = 1.0; break;
             }
             
             host.CurrentImage.RenderTransform = new ScaleTransform(restScale, restScale);
             // The next image is emptied and hidden, so only the current image shows the bitmap.
             host.NextImage.Source = null; host.NextImage.Opacity = 0;
             tcs.TrySetResult(true);
        };
        return null;
    }

    /// <summary>
    /// No From value is set, so each animation starts from the property's current value, which is
    /// why the starting ScaleX and ScaleY are assigned beforehand; isX picks ScaleX or ScaleY.
    /// </summary>
    private DoubleAnimation CreateScaleAnimation(UIElement target, double to, TimeSpan duration, TimeSpan beginTime, bool isX = true)
    {
        var anim = new DoubleAnimation(to, duration) { BeginTime = beginTime };
        Storyboard.SetTarget(anim, target);
        // The target path relies on the element's RenderTransform being a ScaleTransform.
        string prop = isX ? "(UIElement.RenderTransform).(ScaleTransform.ScaleX)" : "(UIElement.RenderTransform).(ScaleTransform.ScaleY)";
        Storyboard.SetTargetProperty(anim, new PropertyPath(prop));
        return anim;
    }
}
