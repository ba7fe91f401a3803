/*
 * Shows slideshow frames full-screen on a chosen monitor. Drawing is handed to the Stage control,
 * and keyboard and mouse-wheel input goes on to the owning MainWindow. The constructor subscribes
 * to the player's OnShowNext event, and OnClosed removes that subscription. Each frame is
 * marshalled onto the dispatcher and awaited through a TaskCompletionSource, so the player waits
 * until the stage has finished. ApplyUpdatedSettings swaps the settings, repositions the window
 * and redraws the current slide from the database.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using System.Threading.Tasks;

namespace SlideImageShow.Views
{
	public partial class FullscreenWindow : Window
	{
		private readonly PlayerService _player;
		private AppSettings _settings;
		private readonly ImageLoader _loader;
		private readonly DatabaseService _databaseService;
		private readonly MainWindow _owner;

		public FullscreenWindow(MainWindow owner, PlayerService player, AppSettings settings, ImageLoader loader,
			ImagePipelineService pipelineService)
		{
			InitializeComponent();
			_owner = owner;
			_player = player;
			_settings = settings;
			_loader = loader;
			_databaseService = owner.DatabaseService;

			// The stage gets the loader and player before the OnShowNext subscription, so it is
			// set up before any frame can reach it.
			Stage.Initialize(_loader, _player);

			_player.OnShowNext += Player_OnShowNext;

			Cursor = settings.HideCursor ? Cursors.None : Cursors.Arrow;

			PreviewKeyDown += Window_PreviewKeyDown;
			PreviewMouseWheel += Window_PreviewMouseWheel;
			// Positioning waits for Loaded so that PresentationSource.FromVisual can return this
			// window's own source and its DPI transform.
			Loaded += (s, e) => PositionAndMaximizeOnTargetMonitor();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			_owner.HandleKeyDown(sender, e);
		}

		private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			_owner.HandlePreviewMouseWheel(sender, e);
		}

		public void ApplyUpdatedSettings(AppSettings updated)
		{
			if (updated is null) return;

			_settings = updated;
			_player.UpdateSettings(updated);
			PositionAndMaximizeOnTargetMonitor();
			Cursor = _settings.HideCursor ? Cursors.None : Cursors.Arrow;

			RefreshCurrentView();
		}

		public async void RefreshCurrentView()
		{
			long currentSlideId = _player.GetCurrentSlideId();
			// A slide id of -1 ends the refresh early without touching the stage.
			if (currentSlideId == -1) return;

			SlideItem? currentItem = await _databaseService.GetSlideItemByIdAsync(currentSlideId);

			if (currentItem is null) return;

			// Background and overlay updates run through the dispatcher so the stage is only
			// touched on the UI thread.
			await Dispatcher.InvokeAsync(async () =>
			{
				await Stage.ApplyBackground(currentItem, _settings, _loader);
				Stage.UpdateOverlays(currentItem, _settings, _player.PlayedCountForDisplay, _player.TotalCountForDisplay,
					_player.LoopCount, _player.CurrentTransition.ToString());
			});
		}

		private void PositionAndMaximizeOnTargetMonitor()
		{
			// If no screen matches PreferredMonitorDeviceName, the primary screen is used; if that
			// is null too, the window is left where it is.
			System.Windows.Forms.Screen? targetScreen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == _settings.PreferredMonitorDeviceName) ?? System.Windows.Forms.Screen.PrimaryScreen;
			if (targetScreen is null) return;

			System.Drawing.Rectangle bounds = targetScreen.Bounds;

			Rect deviceRect = new(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			System.Windows.Media.Matrix transform;
			// Screen bounds are in device pixels, and the inverted TransformToDevice maps them to
			// WPF units. For example, at a scale of 1.5 the inverse is 1/1.5, so device X 2880
			// becomes 1920. Before the window has a source, a temporary HwndSource supplies the
			// transform.
			if (PresentationSource.FromVisual(this) is PresentationSource source && source.CompositionTarget is not null)
			{
				transform = source.CompositionTarget.TransformToDevice;
			}
			else
			{
				using (HwndSource src = new(new()))
				{
					transform = src.CompositionTarget.TransformToDevice;
				}
			}

			transform.Invert();
			Point topLeft = transform.Transform(deviceRect.TopLeft);

			// The window is set to Normal before Left and Top are assigned, so maximizing
			// afterwards fills the monitor at that position.
			WindowState = WindowState.Normal;
			WindowStartupLocation = WindowStartupLocation.Manual;
			Left = topLeft.X;
			Top = topLeft.Y;
			WindowState = WindowState.Maximized;
			Topmost = true;
		}

		private async Task Player_OnShowNext(ReadyFrame frame, CancellationToken token)
		{
			// A hidden window skips the frame and completes at once.
			if (!IsVisible) return;

			// Die Anzeige wird an die Stage delegiert
			LogService.LogTrace("Received OnShowNext event for FullscreenWindow. Delegating to SlideStage.");

			// The TaskCompletionSource makes the returned task finish only when the stage update
			// inside the dispatcher call ends, and it passes cancellation and exceptions back to
			// the awaiting player.
			var tcs = new TaskCompletionSource<bool>();

			_ = Dispatcher.InvokeAsync(async () =>
			{
				try
				{
					// Nutzt die Engine des Controls, um den Frame anzuzeigen
					await Stage.UpdateWithFrameAsync(frame, token);
					LogService.LogTrace("Fullscreen Stage update complete.");
					tcs.TrySetResult(true);
				}
				catch (TaskCanceledException)
				{
					tcs.TrySetCanceled();
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});

			await tcs.Task;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Unsubscribing stops the player from sending frames to a closed window.
			_player.OnShowNext -= Player_OnShowNext;
		}
	}
}
