/*
 * String constants naming the SFF and LFF form factors.
 */
namespace VallaNo.StoreServ
{
    public class FormFactor
    {
        public const string SFF = "SFF";
        public const string LFF = "LFF";
    }
}
