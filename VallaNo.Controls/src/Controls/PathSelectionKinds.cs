/*
 * Chooses whether a path selection targets a file or a directory.
 */
namespace VallaNo.Windows.Controls
{
    public enum PathSelectionKinds : ushort
    {
        File,

        Directory,
    }

}
