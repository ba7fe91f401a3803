/*
 * Plays a single-image frame by reading the player's current settings on each call and passing
 * them, with the frame's item ids and token, to the player's ShowNextItemAsync.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SlideImageShow.Services.Playback
{
    public class SingleImagePlaybackStrategy : IPlaybackStrategy
    {
        private readonly PlayerService _player;

        public SingleImagePlaybackStrategy(PlayerService player)
        {
            _player = player;
        }

        public async Task AnimateFrameAsync(List<long> idsForFrame, CancellationToken cancellationToken)
        {
            var settings = _player.GetCurrentSettings();
            await _player.ShowNextItemAsync(settings, idsForFrame, cancellationToken);
        }
    }
}
