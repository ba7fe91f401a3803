/*
 * Holds one image file's path and its metadata; every property except Id is init-only, so only Id
 * can change after construction.
 */
using System;
using System.Collections.Generic;

namespace SlideImageShow.Models
{
    public sealed class SlideItem
    {
        public long Id { get; set; }
        public string Path { get; init; } = "";
        public DateTime? Taken { get; init; }
        public string? Camera { get; init; }
        public string? Lens { get; init; }
        public string? FocalLength { get; init; }
        public List<string> Keywords { get; init; } = [];
        public long FileSizeBytes { get; init; }
        /// <summary>
        /// Width and height in pixels, kept together as a tuple.
        /// </summary>
        public (int Width, int Height) PixelSize { get; init; }
        public string? Orientation { get; init; }
    }
}
