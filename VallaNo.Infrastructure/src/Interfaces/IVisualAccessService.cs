/*
 * Declares clipboard copying and two Export overloads: one by GridExportFormats value, one by file
 * extension, which defaults to docx.
 */
using VallaNo.Infrastructure.Services;
using System.Windows;

namespace VallaNo.Infrastructure.Interfaces
{
    public interface IVisualAccessService
    {
        void CopyActiveVisualToClipboard();

        void Export(GridExportFormats format);

        void Export(string extension = "docx");
    }
}
