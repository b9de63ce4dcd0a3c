/*
 * Declares two read-write boolean flags, IsEditable and IsEditing.
 */
namespace VallaNo.Infrastructure
{
    public interface IEditable
    {
        bool IsEditable { get; set; }
        bool IsEditing { get; set; }
    }
}
