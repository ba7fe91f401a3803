/*
 * Pairs a thumbnail bitmap with the path of the file it shows.
 */
using System.Windows.Media.Imaging;

namespace SlideImageShow.Views.Dialogs;

// Simple ViewModel for Thumbnails
public class ThumbnailViewModel
{
    public required BitmapImage ImageSource { get; set; }
    public required string OriginalFilePath { get; set; }
}
