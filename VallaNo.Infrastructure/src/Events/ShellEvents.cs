using Prism.Events;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Shell events that the view models publish and the shell (and the modules) handle. They sit in
    /// VallaNo.Infrastructure because every publisher imports only that namespace.
    /// </summary>
    public class BackStageOpenEvent : PubSubEvent<bool> { }

    public class BackStageEnabledEvent : PubSubEvent<bool> { }

    /// <summary>Published by the shell when the backstage opens (true) or closes (false).</summary>
    public class BackStageStateEvent : PubSubEvent<bool> { }

    /// <summary>Payload: the title of the view that became active.</summary>
    public class ViewActivateEvent : PubSubEvent<string> { }

    public class TitleUpdateEvent : PubSubEvent<string> { }

    public class StatusBarMessageUpdateEvent : PubSubEvent<string> { }
}
