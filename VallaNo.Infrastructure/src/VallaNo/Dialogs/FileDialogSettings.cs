namespace VallaNo.Dialogs
{
    /// <summary>
    /// Settings of an open or save file dialog; after the dialog, FileName and FileNames hold the choice.
    /// </summary>
    public class FileDialogSettings : IFileDialog
    {
        public bool AddExtension { get; set; } = true;
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; } = true;
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
    }
}
