/*
 * Contract for animating one frame from only the ids of its items, with cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SlideImageShow.Services.Playback
{
    public interface IPlaybackStrategy
    {
        Task AnimateFrameAsync(List<long> idsForFrame, CancellationToken cancellationToken);
    }
}
