/*
 * Options used by both the open and save calls: extension and existence checks, default extension,
 * filter, starting folder, title, multiselect, and the chosen file name or names.
 */
namespace VallaNo.Dialogs
{
    public interface IFileDialog
    {
        bool AddExtension { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        string DefaultExt { get; set; }
        string FileName { get; set; }
        string[] FileNames { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        string Title { get; set; }
        bool Multiselect { get; set; }
    }
}
