/*
 * Shows a frame as an equal split grid whose row and column counts are read from an "RxC" layout
 * string. It hands a cell factory and a layout key to the host's parallel or sequential cell
 * animator, with uniform stretch.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SlideImageShow.Models;
using SlideImageShow.Views.Controls;

namespace SlideImageShow.Services.DisplayStrategies
{
    public class SplitViewStrategy : IDisplayStrategy
    {
        private readonly SlideStage _host;

        public SplitViewStrategy(SlideStage host)
        {
            _host = host;
        }

        public async Task UpdateAsync(ReadyFrame frame, CancellationToken token)
        {
            LogService.LogTrace($"Executing SplitViewStrategy.UpdateAsync. Layout: {frame.ActiveSettings.SplitLayoutStyle}, Images: {frame.Images.Count}, Transition: {frame.Transition}, AnimationMode: {frame.ActiveSettings.GridAnimationMode}.");
            
            // The key uses the raw layout string, so two strings that parse to the same counts,
            // such as "2x2" and "02x2", still give different keys.
            var layoutIdentifier = "Split_" + frame.ActiveSettings.SplitLayoutStyle;
            
            // Unlike the grid view, this grid has no border or fixed size, and the string is
            // parsed inside the factory each time it is invoked.
            Func<FrameworkElement> createMultiImageView = () => {
                var g = new Grid();
                var parts = frame.ActiveSettings.SplitLayoutStyle.Split('x');
                int r = 1, c = 1;
                // An unparsable string leaves the grid at 1x1; cells are then filled row-major, so
                // with 2 columns index 3 lands in row 1, column 1.
                if (parts.Length == 2 && int.TryParse(parts[0], out var parsedRows) && int.TryParse(parts[1], out var parsedCols))
                {
                    r = parsedRows;
                    c = parsedCols;
                }
                
                for (int i = 0; i < r; i++) g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                for (int i = 0; i < c; i++) g.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                
                for (int i = 0; i < r * c; i++)
                { 
                    var cell = new GridCellControl(); 
                    System.Windows.Controls.Grid.SetRow(cell, i / c); 
                    System.Windows.Controls.Grid.SetColumn(cell, i % c); 
                    g.Children.Add(cell); 
                }
                return g;
            };

            // Only "Simultaneous" runs the cells in parallel; every other value animates them in
            // sequence.
            if (frame.ActiveSettings.GridAnimationMode == "Simultaneous")
            {
                await _host.AnimateCellsParallelAsync(frame.Images, frame.AllItems, frame.ActiveSettings, frame.Transition, layoutIdentifier, createMultiImageView, Stretch.Uniform, token);
            }
            else
            {
                await _host.AnimateCellsSequentiallyAsync(frame.Images, frame.AllItems, frame.ActiveSettings, frame.Transition, layoutIdentifier, createMultiImageView, Stretch.Uniform, token);
            }
        }

        public void Clear()
        {
            _host.ClearMultiImageViews();
        }
    }
}
