/*
 * Declares a single read-write IsShaded flag.
 */
namespace VallaNo.Infrastructure
{
    public interface IShader
    {
        bool IsShaded { get; set; }
    }
}
