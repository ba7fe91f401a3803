/*
 * Selects whether items are read from a cache or from the file system.
 */
namespace SlideImageShow.Services
{
    public enum ScanType
    {
        FromCache = 0,
        FromFileSystem = 1
    }
}
