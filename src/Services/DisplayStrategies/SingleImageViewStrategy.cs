/*
 * Shows one image per frame on a transition host. The first image appears without animation when
 * nothing is shown yet, and later frames run the frame's transition through TransitionManager for
 * the configured duration. Both UpdateAsync and Clear call the host's ClearMultiImageViews.
 */
using System.Threading.Tasks;
using SlideImageShow.Models;
using SlideImageShow.Services.Transitions;

namespace SlideImageShow.Services.DisplayStrategies
{
    public class SingleImageViewStrategy : IDisplayStrategy
    {
        private readonly ITransitionHost _host;

        public SingleImageViewStrategy(ITransitionHost host)
        {
            _host = host;
        }

        public async Task UpdateAsync(ReadyFrame frame, CancellationToken token)
        {
            LogService.LogTrace("Executing SingleImageViewStrategy.UpdateAsync.");
            
            // Logging path for debug
            var item = frame.AllItems.FirstOrDefault();
            if (item != null) LogService.LogTrace($"Anzeige Bild 1 von 1: {System.IO.Path.GetFileName(item.Path)}");

            _host.ClearMultiImageViews();

            // A null current source means there is no earlier image to transition from.
            if (_host.CurrentImage.Source == null)
            {
                LogService.LogTrace("Showing image immediately (first frame).");
                _host.ShowImmediate(frame.Images.FirstOrDefault());
            }
            else
            {
                // TransitionDuration is read as seconds, so 1.5 gives 1500 ms.
                var duration = TimeSpan.FromSeconds(frame.ActiveSettings.TransitionDuration);
                LogService.LogTrace($"Running transition '{frame.Transition}' with duration {duration.TotalSeconds}s.");
                await TransitionManager.RunAsync(frame.Transition, _host, frame.Images, duration, frame.ActiveSettings, token);
            }
        }

        public void Clear()
        {
            _host.ClearMultiImageViews();
        }
    }
}
