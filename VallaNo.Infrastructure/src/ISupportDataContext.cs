/*
 * Declares a settable DataContext typed as object, so it can hold any value.
 */
namespace VallaNo.Infrastructure
{
    public interface ISupportDataContext
    {
        object DataContext { get; set; }
    }
}
