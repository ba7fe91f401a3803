/*
 * Arranges a frame's items as a justified collage. Each item gets a width from its aspect ratio at
 * a target row height. Rows close once they reach the container width and are scaled to fit it
 * exactly, and one cell control per item is placed on a canvas at those coordinates. UpdateAsync
 * wraps this layout in a factory and hands it, with a layout key and the frame's data, to the
 * host's sequential cell animator, while Clear delegates to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SlideImageShow.Models;
using SlideImageShow.Views.Controls;

namespace SlideImageShow.Services.DisplayStrategies
{
    public class CollageViewStrategy : IDisplayStrategy
    {
        private readonly SlideStage _host;

        public CollageViewStrategy(SlideStage host)
        {
            _host = host;
        }

        public async Task UpdateAsync(ReadyFrame frame, CancellationToken token)
        {
            LogService.LogTrace($"Executing CollageViewStrategy.UpdateAsync. Images: {frame.Images.Count}, RowHeight: {frame.ActiveSettings.CollageRowHeight}.");
            
            // The key joins the image count, the row height and every item id in order, so any
            // change to the items, their order or the row height gives a different key.
            var layoutIdentifier = $"Collage_{frame.Images.Count}_{frame.ActiveSettings.CollageRowHeight}_{string.Join(",", frame.AllItems.Select(i => i.Id))}";
            Func<FrameworkElement> createMultiImageView = () => {
                var collageCanvas = new Canvas();
                var (gridWidth, gridHeight) = _host.CalculateGridDimensions(frame.ActiveSettings);
                collageCanvas.Width = gridWidth;
                collageCanvas.Height = gridHeight;
                
                var layoutRows = CalculateJustifiedLayout(frame.AllItems, (int)gridWidth, frame.ActiveSettings.CollageRowHeight);
                
                // X restarts at zero for each row and Y advances by that row's final height, so
                // the cells of a row sit edge to edge and rows stack without gaps.
                double currentY = 0;
                foreach (var rowLayout in layoutRows)
                {
                    double currentX = 0;
                    foreach (var itemLayout in rowLayout.Items)
                    {
                        var cell = new GridCellControl { Width = itemLayout.Width, Height = itemLayout.Height };
                        Canvas.SetLeft(cell, currentX);
                        Canvas.SetTop(cell, currentY);
                        collageCanvas.Children.Add(cell);
                        currentX += itemLayout.Width;
                    }
                    currentY += rowLayout.Height;
                }
                
                return collageCanvas;
            };

            // Use the generic async animator from the host
            await _host.AnimateCellsSequentiallyAsync(
                frame.Images, 
                frame.AllItems, 
                frame.ActiveSettings, 
                frame.Transition, 
                layoutIdentifier, 
                createMultiImageView, 
                System.Windows.Media.Stretch.Uniform, // Collage uses Uniform
                token);
        }

        /// <summary>
        /// Items are added greedily at the target height until the summed width reaches
        /// containerWidth, then the whole row is scaled by containerWidth / rowWidth. Example:
        /// container 1000, height 200 and aspect ratios 1.5, 2.0, 1.0, 1.5 give widths 300, 400,
        /// 200, 300. The sum of 1200 closes the row, and scale 0.833 gives a height of about 166.7
        /// and widths 250, 333.3, 166.7, 250, which sum to 1000.
        /// </summary>
        private List<LayoutRow> CalculateJustifiedLayout(List<SlideItem> items, int containerWidth, int targetRowHeight)
        {
            var layoutRows = new List<LayoutRow>();
            if (!items.Any()) return layoutRows;

            var currentRow = new LayoutRow();
            double currentRowWidth = 0;

            foreach (var item in items)
            {
                var (width, height) = item.PixelSize;
                // The four listed values describe a 90 or 270 degree rotation, so width and height
                // are swapped to get the shape as displayed.
                if (item.Orientation == "RightTop" || item.Orientation == "LeftBottom" || item.Orientation == "Right side, top (Rotate 90 CW)" || item.Orientation == "Left side, bottom (Rotate 270 CW)")
                {
                    (width, height) = (height, width);
                }

                // This guards the division below; an item with zero height is left out of the
                // layout and gets no cell.
                if (height == 0) continue;
                var aspectRatio = (double)width / height;
                var itemWidth = targetRowHeight * aspectRatio;
                
                currentRow.Items.Add(new LayoutItem { OriginalItem = item, Width = itemWidth, Height = targetRowHeight });
                currentRowWidth += itemWidth;

                // A row may overshoot and is then shrunk back, so a single item wider than the
                // container forms a row of its own.
                if (currentRowWidth >= containerWidth)
                {
                    var scale = containerWidth / currentRowWidth;
                    var finalRowHeight = targetRowHeight * scale;
                    currentRow.Height = finalRowHeight;
                    foreach (var layout in currentRow.Items)
                    {
                        layout.Width *= scale;
                        layout.Height = finalRowHeight;
                    }
                    layoutRows.Add(currentRow);
                    currentRow = new LayoutRow();
                    currentRowWidth = 0;
                }
            }

            // The last, unfilled row keeps the target height and unscaled widths, so it can be
            // narrower than the container.
            if (currentRow.Items.Any())
            {
                currentRow.Height = targetRowHeight;
                layoutRows.Add(currentRow);
            }

            return layoutRows;
        }

        public void Clear()
        {
            _host.ClearMultiImageViews();
        }

        private class LayoutRow { public double Height { get; set; } public List<LayoutItem> Items { get; } = new(); }
        private class LayoutItem { public required SlideItem OriginalItem { get; set; } public double Width { get; set; } public double Height { get; set; } }
    }
}
