/*
 * Names used as event keys. Each value is its own identifier's text, through nameof, for example
 * "DrivePack".
 */
namespace VallaNo.Modules.Nimble.Events
{
    public class EventConstants
    {
        public const string Array = nameof(Array);
        public const string Network = nameof(Network);

        public const string DrivePack = nameof(DrivePack);

        public const string CachePack = nameof(CachePack);

        public const string SCM = nameof(SCM);
    }
}
