/*
 * A serializable, observable list of AlertItem entries with no behavior beyond
 * ObservableCollection's change notifications.
 */
using VallaNo.StoreServ.Model;
using System;
using System.Collections.ObjectModel;

namespace VallaNo.StoreServ
{
    [Serializable]
    public class StorageArrayAlerts : ObservableCollection<AlertItem>
    {
        public StorageArrayAlerts()
        { }
    }
}
