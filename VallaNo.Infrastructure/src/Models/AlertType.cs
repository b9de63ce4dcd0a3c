/*
 * Four alert levels with implicit values 0 to 3, from info to error.
 */
namespace VallaNo.Infrastructure.Models
{
    public enum AlertType
    {
        info,
        success,
        warning,
        error
    }
}
