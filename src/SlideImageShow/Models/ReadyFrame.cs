/*
 * Bundles what one prepared frame needs to be shown: decoded bitmaps, its slide items, a
 * transition and the settings in force.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using SlideImageShow.Services;

namespace SlideImageShow.Models;

public class ReadyFrame
{
    public required List<BitmapSource> Images { get; set; }
    public required SlideItem FirstItem { get; set; }
    public required List<SlideItem> AllItems { get; set; }
    public TransitionType Transition { get; set; }
    public required AppSettings ActiveSettings { get; set; }
}
