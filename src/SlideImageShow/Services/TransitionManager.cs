/*
 * Runs one image transition. RunAsync resolves an ITransitionEffect for the requested
 * TransitionType, lets it fill a Storyboard that animates the host's CurrentImage and NextImage,
 * starts it and awaits a TaskCompletionSource. That source is resolved either by the storyboard's
 * Completed handler or by the effect itself. Cancelling the token cancels the source, stops the
 * storyboard and removes any temporary element the effect added. After a normal finish driven by
 * the Completed handler, the first bitmap sits on CurrentImage at full opacity, and NextImage is
 * emptied with its transforms and clips reset for the next call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SlideImageShow.Services.Transitions;
using SlideImageShow.Models;
using SlideImageShow.Services.Transitions.Effekte;

namespace SlideImageShow.Services
{
    public static class TransitionManager
    {
        /// <summary>
        /// Types missing from the table fall back to the cross-fade effect, so every enum value
        /// yields an effect.
        /// </summary>
        public static ITransitionEffect GetEffect(TransitionType type)
        {
            if (_effects.TryGetValue(type, out var effect))
                return effect;

            return _effects[TransitionType.CrossFade];
        }

        public static async Task RunAsync(
            TransitionType type,
            ITransitionHost host,
            List<BitmapSource> bmps,
            TimeSpan duration,
            AppSettings settings,
            CancellationToken token)
        {
            // Only the first bitmap becomes the final image here, though the whole list is still
            // handed to the effect. An empty list ends the call without touching the host.
            var firstBmp = bmps.FirstOrDefault();
            if (firstBmp == null)
                return;

            var currentImage = host.CurrentImage;
            var nextImage = host.NextImage;

            var tcs = new TaskCompletionSource<bool>();
            // TrySetCanceled is used because the Completed handler or the effect may already have
            // finished the source. The using disposes the registration when RunAsync returns.
            using var _ = token.Register(() => tcs.TrySetCanceled());

            // Ohne aktuelles Bild nur Überblenden
            if (currentImage.Source == null)
            {
                // With no source on CurrentImage there is no old picture to move or split, so the
                // fade is used instead.
                type = TransitionType.CrossFade;
            }

            // 🔹 Sehr kurze Dauer: Bild direkt setzen, KEIN Effekt
            if (duration.TotalMilliseconds < 50)
            {
                // Example: a duration of 0.03 s is 30 ms, below the 50 ms threshold, so the bitmap
                // is swapped in immediately and no storyboard is built.
                currentImage.Source = firstBmp;
                currentImage.Opacity = 1;
                return;
            }

            // FillBehavior.Stop releases the animated properties when the storyboard ends. That is
            // why the Completed handler writes the final Source, Opacity, transforms and clips
            // explicitly.
            var sb = new Storyboard { FillBehavior = FillBehavior.Stop };

            UIElement? tempElement = null;

            // For these types this method does not preload NextImage; the effect decides where the
            // new bitmap goes.
            var outTypes = new[]
            {
                TransitionType.SlideLeftOut,
                TransitionType.SlideRightOut,
                TransitionType.ScrollUpOut,
                TransitionType.ScrollDownOut,
                TransitionType.SplitHorizontalOutward,
                TransitionType.SplitVerticalOutward,
                TransitionType.SplitQuadrantOutward,
                TransitionType.BarnDoor,
                TransitionType.BlindsHorizontalSlideOut,
                TransitionType.BlindsVerticalSlideOut,
                TransitionType.BlindsHorizontalFlip,
                TransitionType.BlindsVerticalFlip,
                TransitionType.CheckerboardRandom,
                TransitionType.CheckerboardSequential,

            };

            if (!outTypes.Contains(type))
            {
                // Every other type starts with the new bitmap invisible on NextImage, so the
                // effect can reveal it.
                nextImage.Source = firstBmp;
                nextImage.Opacity = 0;
            }


            var effect = GetEffect(type);

            // The effect adds its animations to sb and may return an extra element it placed in
            // the host. That element must be removed on both completion and cancellation.
            tempElement = effect.Apply(sb, type, host, bmps, duration, TimeSpan.Zero, settings, tcs, token);

            // Ende der Animation: entweder Event aus Storyboard ODER effect.HandlesCompletion
            if (!effect.HandlesCompletion)
            {
                // Without HandlesCompletion this handler is the only thing that completes tcs. An
                // effect reporting HandlesCompletion must call TrySetResult itself, or the await
                // below waits until the token is cancelled.
                sb.Completed += (s, e) =>
                {
                    if (tempElement != null)
                        host.RemoveVisualChild(tempElement);

                    currentImage.Source = firstBmp;
                    currentImage.Opacity = 1;
                    nextImage.Source = null;
                    nextImage.Opacity = 0;
                    // Fresh identity transforms and null clips undo whatever the effect set, so
                    // the next effect starts from an untransformed pair.
                    currentImage.RenderTransform = new TranslateTransform();
                    nextImage.RenderTransform = new TranslateTransform();
                    currentImage.Clip = null;
                    nextImage.Clip = null;
                    tcs.TrySetResult(true);
                };
            }
            // Sicherstellen, dass Image-Elemente im visual Tree sind (WPF stabilisieren)
            await Task.Delay(1, token);

            // Animation steuerbar starten; die Uhr hängt am Storyboard selbst (Ziele per SetTarget), so hält sb.Stop() sie beim Abbruch an
            sb.Begin();


            // Warten bis fertig oder abgebrochen
            try
            {
                // Awaiting a cancelled TaskCompletionSource throws TaskCanceledException, which is
                // caught below. A cancellation during the one-millisecond delay above instead
                // throws out of RunAsync before Begin.
                await tcs.Task;
            }
            catch (TaskCanceledException)
            {
                // The reset in the Completed handler does not run on this path; only the
                // storyboard is stopped and the temporary element removed.
                sb.Stop();
                if (tempElement != null)
                    host.RemoveVisualChild(tempElement); // Completed läuft nach dem Anhalten nicht mehr
            }
        }

        /// <summary>
        /// Each entry gets its own instance, and one class such as PushEffect serves several types
        /// because Apply receives the type. As a static field it is initialized before GetEffect
        /// first runs, regardless of where it appears in the class.
        /// </summary>
        private static readonly Dictionary<TransitionType, ITransitionEffect> _effects = new()
        {
            { TransitionType.CrossFade,                 new CrossFadeEffect() },

            { TransitionType.SlideLeftIn,               new PushEffect() },
            { TransitionType.SlideRightIn,              new PushEffect() },
            { TransitionType.ScrollUpIn,                new PushEffect() },
            { TransitionType.ScrollDownIn,              new PushEffect() },
            { TransitionType.SlideLeftOut,              new PushEffect() },
            { TransitionType.SlideRightOut,             new PushEffect() },
            { TransitionType.ScrollUpOut,               new PushEffect() },
            { TransitionType.ScrollDownOut,             new PushEffect() },

            { TransitionType.Zoom,                      new ZoomEffect() },
            { TransitionType.ZoomIn,                    new ZoomEffect() },
            { TransitionType.ZoomOut,                   new ZoomEffect() },
            { TransitionType.ZoomInOut,                 new ZoomEffect() },
            { TransitionType.RotateZoomCenter,          new RotateZoomEffectCenter() },
            { TransitionType.RotateZoomLeftCornerUp,    new RotateZoomEffectLeftCornerUp() },
            { TransitionType.RotateZoomLeftCornerDown,  new RotateZoomEffectLeftCornerDown() },
            { TransitionType.RotateZoomRightCornerUp,   new RotateZoomEffectRightCornerUp() },
            { TransitionType.RotateZoomRightCornerDown, new RotateZoomEffectRightCornerDown() },

            { TransitionType.SplitHorizontalInward,     new SplitEffect() },
            { TransitionType.SplitVerticalInward,       new SplitEffect() },
            { TransitionType.SplitHorizontalOutward,    new SplitEffect() },
            { TransitionType.SplitVerticalOutward,      new SplitEffect() },
            { TransitionType.SplitQuadrantInward,       new SplitEffect() },
            { TransitionType.SplitQuadrantOutward,      new SplitEffect() },

            { TransitionType.WipeDown,                  new WipeEffect() },
            { TransitionType.WipeRight,                 new WipeEffect() },
            { TransitionType.WipeUp,                    new WipeEffect() },
            { TransitionType.WipeLeft,                  new WipeEffect() },

            { TransitionType.CoverFromRight,            new CoverEffect() },
            { TransitionType.CoverFromLeft,             new CoverEffect() },
            { TransitionType.CoverFromTop,              new CoverEffect() },
            { TransitionType.CoverFromBottom,           new CoverEffect() },

            { TransitionType.SlideFromTopLeft,          new DiagonalPushEffect() },
            { TransitionType.SlideFromTopRight,         new DiagonalPushEffect() },
            { TransitionType.SlideFromBottomLeft,       new DiagonalPushEffect() },
            { TransitionType.SlideFromBottomRight,      new DiagonalPushEffect() },

            { TransitionType.Pixelate,                  new PixelateEffect() },
            { TransitionType.BarnDoor,                  new BarnDoorEffect() },
            { TransitionType.FadeToColor,               new FadeToColorEffect() },
            { TransitionType.FadeToBackground,          new FadeToBackgroundEffect() },
            { TransitionType.ClockWipe,                 new ClockWipeEffect() },
            { TransitionType.Iris,                      new IrisEffect() },
            { TransitionType.PixelateZoom,              new PixelateZoomEffect() },
            { TransitionType.PixelateHorizontal,        new PixelateHorizontalEffect() },
            { TransitionType.PixelateVertical,          new PixelateVerticalEffect() },

            { TransitionType.BlindsHorizontalSlideOut,  new BlindsAndCheckerboardEffect() },
            { TransitionType.BlindsVerticalSlideOut,    new BlindsAndCheckerboardEffect() },
            { TransitionType.BlindsHorizontalSlideIn,   new BlindsAndCheckerboardEffect() },
            { TransitionType.BlindsVerticalSlideIn,     new BlindsAndCheckerboardEffect() },
            { TransitionType.BlindsHorizontalFlip,      new BlindsAndCheckerboardEffect() },
            { TransitionType.BlindsVerticalFlip,        new BlindsAndCheckerboardEffect() },
            { TransitionType.CheckerboardRandom,        new BlindsAndCheckerboardEffect() },
            { TransitionType.CheckerboardSequential,    new BlindsAndCheckerboardEffect() },
        };
    }
}
