/*
 * Holds one process-wide Prism event aggregator behind a singleton that creates it on first use,
 * and declares the pub-sub event types that carry storage arrays, or any object for export,
 * through it. Publishers and subscribers only meet when they get their events from the same
 * aggregator instance.
 */
using Prism.Events;

namespace VallaNo.Modules.StoreServ
{

    internal sealed class ApplicationService
    {
        // private constructor
        private ApplicationService() { }

        // readonly private instance field
        private static readonly ApplicationService _instance =
            new ApplicationService();


        // singleton instance 
        internal static ApplicationService Instance
        {
            get
            {
                return _instance;
            }
        }

        private IEventAggregator _eventAggregator;
        internal IEventAggregator EventAggregator
        {
            get
            {
                // Created on first read unless a caller has set one; assigning a new one later
                // leaves earlier subscriptions on the old instance.
                if (_eventAggregator == null)
                {
                    _eventAggregator = new EventAggregator();
                }

                return _eventAggregator;
            }
            set { _eventAggregator = value; }
        }
    }

    public class StorageArrayChangedEvent : PubSubEvent<VallaNo.StoreServ.StorageArray> { }
    public class StorageArraySelectedEvent : PubSubEvent<VallaNo.StoreServ.StorageArray> { }
    public class StorageArrayPerformanceChangedEvent : PubSubEvent<VallaNo.StoreServ.StorageArray> { }
    public class ExportDocumentEvent : PubSubEvent<object> { }
}
