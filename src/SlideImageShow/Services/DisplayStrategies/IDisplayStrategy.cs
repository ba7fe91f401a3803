/*
 * Contract for showing a ready frame asynchronously and cancellably, and for clearing what was
 * shown.
 */
using System.Threading;
using System.Threading.Tasks;
using SlideImageShow.Models;

namespace SlideImageShow.Services.DisplayStrategies
{
    public interface IDisplayStrategy
    {
        Task UpdateAsync(ReadyFrame frame, CancellationToken token);
        void Clear();
    }
}
