/*
 * Declares the Prism event-aggregator event types of the module, each bound to the payload its
 * subscribers receive. Drive pack and cache pack changes both carry a DrivePack.
 * ConfigurationChangedEventArg bundles a changed component with its storage array.
 */
using Nimble.Data.Model;

using VallaNo.Modules.Nimble.Models;

using Prism.Events;

namespace VallaNo.Modules.Nimble.Events
{
    public class SelectedArrayChangedEvent : PubSubEvent<StorageArray>
    {
    }

    /// <summary>
    /// Carries no payload, so subscribers must read the current array from elsewhere.
    /// </summary>
    public class CurrentArrayChangedEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Fires when drive pack changed event occurs.
    /// </summary>
    public class DrivePackChangedEvent : PubSubEvent<DrivePack>
    {
    }

    /// <summary>
    /// Fires when cache pack changed event occurs.
    /// </summary>
    public class CachePackChangedEvent : PubSubEvent<DrivePack>
    {
    }

    public class SelectedEnclosureChangedEvent : PubSubEvent<Enclosure>
    {
    }

    public class ConfigurationChangedEvent : PubSubEvent<ConfigurationChangedEventArg>
    {
    }

    /// <summary>
    /// Which properties are set depends on the constructor used. The parameterless one leaves both
    /// null, and the single-argument one leaves Component null.
    /// </summary>
    public class ConfigurationChangedEventArg
    {
        public ConfigurationChangedEventArg()
        {

        }

        public ConfigurationChangedEventArg(StorageArray storageArray)
        {
            this.StorageArray = storageArray;
        }

        public ConfigurationChangedEventArg(NimbleComponent component, StorageArray storageArray)
        {
            Component = component;
            StorageArray = storageArray;
        }

        public NimbleComponent Component { get; set; }
        public StorageArray StorageArray { get; set; }
    }

    public class RequestBomRefreshEvent : PubSubEvent<StorageArray>
    {
    }

    /// <summary>
    /// The string payload passes through unchanged; its meaning is set by publishers and
    /// subscribers.
    /// </summary>
    public class ExportGridEvent : PubSubEvent<string>
    {
    }
    
    public class ExportDocumentEvent : PubSubEvent<string>
    {
    }
}
