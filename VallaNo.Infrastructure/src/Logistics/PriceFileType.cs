/*
 * Two price file kinds with fixed values: Custom is 0 and MyPRS is 1.
 */
namespace VallaNo.Infrastructure.Logistics
{
    public enum PriceFileType
    {
        Custom = 0,
        MyPRS = 1
    }
}
