/*
 * Immutable progress snapshot of one scan, with its type and file counts.
 */
namespace SlideImageShow.Services
{
    public record ScanProgressReport(
        ScanType Type,
        int TotalFiles,
        int ProcessedFiles,
        int NewlyScanned,
        int AlreadyInDb
    );
}
