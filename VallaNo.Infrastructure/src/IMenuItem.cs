/*
 * Declares read-write strings for a menu entry: header, description, and two icon URIs.
 */
namespace VallaNo.Infrastructure
{
    public interface IMenuItem
    {
        string Header { get; set; }
        string Description { get; set; }
        string IconUri { get; set; }
        string SmallIconUri { get; set; }
    }
}
