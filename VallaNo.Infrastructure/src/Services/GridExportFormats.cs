/*
 * Three distinct values, 0 to 2. xlsx is an alias for Excel, and both Pdf and PDF are aliases for
 * AdobePDF.
 */
namespace VallaNo.Infrastructure.Services
{
    public enum GridExportFormats
    {
        Excel = 0,
        AdobePDF = 1,
        OCA = 2,
        xlsx = Excel,
        Pdf = AdobePDF,
        PDF = AdobePDF
    }
}
