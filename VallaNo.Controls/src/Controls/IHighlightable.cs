/*
 * Contract for an element that exposes a settable highlight state.
 */
namespace VallaNo.Windows.Controls
{
    public interface IHighlightable
    {
        bool Highlight { get; set; }
    }

}
