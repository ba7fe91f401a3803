/*
 * Shows a frame as a uniform grid of cells. In Mosaic mode the row and column counts come from a
 * fitted search over the configured image count; otherwise they come from an "RxC" settings
 * string. UpdateAsync fixes the counts and captures them in a factory that builds a centered,
 * sized grid of cell controls. It then hands that factory and a layout key to the host's parallel
 * or sequential cell animator, depending on the animation mode setting.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using SlideImageShow.Models;
using SlideImageShow.Views.Controls;

namespace SlideImageShow.Services.DisplayStrategies
{
    public class GridViewStrategy : IDisplayStrategy
    {
        private readonly SlideStage _host;

        public GridViewStrategy(SlideStage host)
        {
            _host = host;
        }

        public async Task UpdateAsync(ReadyFrame frame, CancellationToken token)
        {
            LogService.LogTrace($"Executing GridViewStrategy.UpdateAsync. Layout: {frame.ActiveSettings.GridLayoutStyle}, Images: {frame.Images.Count}, Transition: {frame.Transition}, AnimationMode: {frame.ActiveSettings.GridAnimationMode}.");
            
            int rows, cols;
            string layoutIdentifier;

            if (frame.ActiveSettings.DisplayMode == "Mosaic")
            {
                // Dynamic Layout based on Settings (To support Custom Count)
                var count = frame.ActiveSettings.DynamicLayoutImageCount;
                // Mosaic sizes the grid from the host's current ActualWidth and ActualHeight; when
                // either of these or the count is not positive, the result is 1x1.
                var optimal = CalculateOptimalGrid(count, _host.ActualWidth, _host.ActualHeight);
                rows = optimal.rows; 
                cols = optimal.cols;
                layoutIdentifier = $"Mosaic_{rows}x{cols}";
            }
            else
            {
                var gridParts = frame.ActiveSettings.GridLayoutStyle.Split('x');
                // Anything that is not two integers split by 'x', such as "3x" or "ax2", falls
                // back to a single cell.
                if (gridParts.Length != 2 || !int.TryParse(gridParts[0], out rows) || !int.TryParse(gridParts[1], out cols)) { rows = 1; cols = 1; }
                layoutIdentifier = "Grid_" + frame.ActiveSettings.GridLayoutStyle;
            }
            
            Func<FrameworkElement> createMultiImageView = () => {
                var b = new Border { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                var g = new Grid(); b.Child = g;
                for (int r = 0; r < rows; r++) g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                for (int c = 0; c < cols; c++) g.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                
                // Cells fill row-major: with 3 columns, index 4 goes to row 1, column 1.
                for (int i = 0; i < rows * cols; i++)
                { 
                    var cell = new GridCellControl(); 
                    System.Windows.Controls.Grid.SetRow(cell, i / cols); 
                    System.Windows.Controls.Grid.SetColumn(cell, i % cols); 
                    g.Children.Add(cell); 
                }

                var (gridWidth, gridHeight) = _host.CalculateGridDimensions(frame.ActiveSettings);
                b.Width = gridWidth; b.Height = gridHeight; 
                return b;
            };

            // Only the exact value "Simultaneous" selects the parallel animator; any other value
            // runs the cells one after another. No stretch is passed here, unlike in the collage
            // and split views.
            if (frame.ActiveSettings.GridAnimationMode == "Simultaneous")
            {
                await _host.AnimateCellsParallelAsync(frame.Images, frame.AllItems, frame.ActiveSettings, frame.Transition, layoutIdentifier, createMultiImageView, null, token);
            }
            else
            {
                await _host.AnimateCellsSequentiallyAsync(frame.Images, frame.AllItems, frame.ActiveSettings, frame.Transition, layoutIdentifier, createMultiImageView, null, token);
            }
        }

        /// <summary>
        /// Picks the exact split rows x cols = imageCount whose cols/rows ratio is closest to the
        /// host's width/height ratio, and ties keep the smaller row count. Example: 6 images on
        /// 1920x1080 (ratio 1.78) compare 1x6 (6.0), 2x3 (1.5), 3x2 (0.67) and 6x1 (0.17), and
        /// choose 2 rows x 3 cols.
        /// </summary>
        private (int rows, int cols) CalculateOptimalGrid(int imageCount, double hostWidth, double hostHeight)
        {
            if (imageCount <= 0 || hostWidth <= 0 || hostHeight <= 0) return (1, 1);
            
            double targetAspectRatio = hostWidth / hostHeight;
            int bestRows = 1, bestCols = imageCount;
            double minDifference = double.MaxValue;

            // Iterate all possible row counts
            for (int r = 1; r <= imageCount; r++)
            {
                // Check if it's a divisor (perfect split)
                if (imageCount % r == 0)
                {
                    int c = imageCount / r;
                    double gridAspect = (double)c / r;
                    double diff = Math.Abs(gridAspect - targetAspectRatio);
                    if (diff < minDifference)
                    {
                        minDifference = diff;
                        bestRows = r;
                        bestCols = c;
                    }
                }
            }

            // Fallback for prime numbers (where only 1xN or Nx1 exist)
            if ((bestRows == 1 && bestCols == imageCount) || (bestRows == imageCount && bestCols == 1))
            {
                minDifference = double.MaxValue;
                for (int r = 1; r <= imageCount; r++)
                {
                    int c = (int)Math.Ceiling((double)imageCount / r);
                    double gridAspect = (double)c / r;
                    double diff = Math.Abs(gridAspect - targetAspectRatio);
                    if (diff < minDifference)
                    {
                        minDifference = diff;
                        bestRows = r;
                        bestCols = c;
                    }
                }
            }

            LogService.LogTrace($"Optimal grid for {imageCount} images on {hostWidth}x{hostHeight} (Aspect: {targetAspectRatio:F2}) -> {bestRows} rows x {bestCols} cols.");
            return (bestRows, bestCols);
        }


        public void Clear()
        {
            _host.ClearMultiImageViews();
        }
    }
}
