/*
 * Bindable request model, sent to Infosight as JSON. Inputs holds the global settings and a Data
 * object. Data keeps an observable list of StockApplication entries for binding and mirrors it
 * into an ExpandoObject whose app1, app2, … properties are what is serialized. Each
 * StockApplication groups Features, Capacity, Performance and DataProtection settings, and it
 * marks itself dirty when its name, its category or any of its parts changes. Members marked
 * JsonIgnore are left out of the JSON.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace Infosight.Models
{
    public class Inputs : BindableBase
    {
        private uint _years;
        public uint projection_years { get => _years; set => SetProperty(ref _years, value); }
        /// <summary>
        /// Four series are selected by default. The setter bypasses SetProperty, so replacing the
        /// list raises no PropertyChanged, and adding items to the list or removing them raises
        /// nothing either.
        /// </summary>
        private List<string> _selectedSeries = new List<string> { "Adaptive Flash Array", "All Flash Array", "Adaptive Flash Array (Gen5)", "All Flash Array (Gen5)" };
        public List<string> selectedSeries { get => _selectedSeries; set => _selectedSeries = value; }

        private int _capRisk = 50;
        public int capRisk { get => _capRisk; set => SetProperty(ref _capRisk, value); }

        private bool _showMultipleHeadShelves;
        public bool showMultipleHeadshelves { get => _showMultipleHeadShelves; set => SetProperty(ref _showMultipleHeadShelves, value); }

        private bool _showHeadShelfOnly = true;
        /// <summary>
        /// showHeadShelfOnly is not serialized; setting it writes the inverse into
        /// showMultipleHeadshelves, which is serialized. The defaults agree: true here and false
        /// there.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool showHeadShelfOnly { get => _showHeadShelfOnly; set { SetProperty(ref _showHeadShelfOnly, value); showMultipleHeadshelves = !value; } }

        private int _cpuRisk = 50;
        public int cpuRisk { get => _cpuRisk; set => SetProperty(ref _cpuRisk, value); }

        private int _cache_lat = 2;
        public int cache_lat { get => _cache_lat; set => SetProperty(ref _cache_lat, value); }

        private bool _selectedConditions;
        public bool selectedConditions { get => _selectedConditions; set => SetProperty(ref _selectedConditions, value); }
        public Data Data { get; set; } = new Data();
    }

    public class Data
    {
        /// <summary>
        /// MyApps is left out of the JSON; only its mirror in apps is sent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<StockApplication> MyApps { get; set; }
        public ExpandoObject apps { get; set; } = new ExpandoObject();
        public Config configs { get; set; } = new Config();
        public Data()
        {
            MyApps = new ObservableCollection<StockApplication>();
            // Only the collection created here has this handler; if a different collection is
            // assigned to MyApps, apps stops following it.
            MyApps.CollectionChanged += OnAppsListChanged;
        }
        /// <summary>
        /// Every add, remove, move or reset rebuilds apps from scratch and numbers the entries from
        /// 1 in list order. Example: with A, B and C in the list, removing A gives app1 = B and
        /// app2 = C, so the keys have no gaps. The expando holds the StockApplication objects
        /// themselves, so later edits to an application's settings appear in the next serialization
        /// without a rebuild.
        /// </summary>
        private void OnAppsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            apps = new ExpandoObject();
            if (MyApps != null && MyApps.Any())
            {
                int i = 1;
                foreach (var app in MyApps)
                {
                    ExpandoHelpers.AddProperty(apps, $"app{i++}", app);
                }
            }
        }
    }

    public class StockApplication : BindableBase
    {
        private string _app_cat = "Virtual Server";

        private System.Windows.Media.Brush _color;
        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Media.Brush Color
        {
            get { return _color; }
            set => SetProperty(ref _color, value);
        }

        /// <summary>
        /// IsDirty is left out of the JSON. It becomes true through the name and app_cat setters
        /// and on any PropertyChanged from the four parts; nothing in this class sets it back to
        /// false.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDirty { get; set; } = false;
        private string _name = null;
        public string name
        {
            get => _name;
            // IsDirty is set even when SetProperty finds the value unchanged and raises no event.
            set { SetProperty(ref _name, value); IsDirty = true; }
        }
        public string app_cat
        {
            get => _app_cat;
            set
            {
                SetProperty(ref _app_cat, value);
                IsDirty = true;
            }
        }
        public Features features { get; set; } = new Features();
        public Capacity cap { get; set; } = new Capacity();

        public Performance perf { get; set; } = new Performance();
        public DataProtection prot { get; set; } = new DataProtection();

        /// <summary>
        /// Only the part instances created by the initializers are watched; a part assigned later
        /// through its setter is not.
        /// </summary>
        public StockApplication()
        {
            features.PropertyChanged += OnDirty;
            cap.PropertyChanged += OnDirty;
            perf.PropertyChanged += OnDirty;
            prot.PropertyChanged += OnDirty;
        }
        private void OnDirty(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }
        /// <summary>
        /// Chaining to this() attaches the handlers first, and then assigning name marks the new
        /// application dirty from the start.
        /// </summary>
        public StockApplication(string app_name) : this()
        {
            name = app_name;
        }
        /// <summary>
        /// The hash adds the base object hash to the hashes of the four parts; in the default
        /// unchecked context the sum wraps on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() +
                features.GetHashCode() +
                cap.GetHashCode() +
                perf.GetHashCode() +
                prot.GetHashCode();
        }
    }

    /// <summary>
    /// shelves holds untyped objects, and each is serialized by its runtime type.
    /// </summary>
    public class Config
    {
        public string fam { get; set; } = string.Empty;
        public List<object> shelves { get; set; } = new List<object>();
    }

    /// <summary>
    /// Feature switches for one application: comp_on and dedupe_on default to true, and prot_on and
    /// encr_on default to false.
    /// </summary>
    public class Features : BindableBase
    {
        private bool _comp_on = true;
        public bool comp_on { get => _comp_on; set => SetProperty(ref _comp_on, value); }
        private bool _dedupe_on = true;
        public bool dedupe_on { get => _dedupe_on; set => SetProperty(ref _dedupe_on, value); }

        private bool _prot_on = false;
        public bool prot_on { get => _prot_on; set => SetProperty(ref _prot_on, value); }
        private bool _encr_on = false;
        public bool encr_on { get => _encr_on; set => SetProperty(ref _encr_on, value); }
    }

    public class Capacity : BindableBase
    {
        private long _sizeTB = 20;
        public long sizeTB { get => _sizeTB; set => SetProperty(ref _sizeTB, value); }

        /// <summary>
        /// Size is left out of the JSON and is a field separate from sizeTB; nothing here keeps the
        /// two in step when either one changes.
        /// </summary>
        private double _size = 20e12;
        [Newtonsoft.Json.JsonIgnore]
        public double Size { get => _size; set => SetProperty(ref _size, value); }

        private long _yoy_growth = 30;
        public long yoy_growth { get => _yoy_growth; set => SetProperty(ref _yoy_growth, value); }

        private bool _is_cap = true;
        public bool is_cap { get => _is_cap; set => SetProperty(ref _is_cap, value); }

        private double _comp_X = 1.5;
        public double comp_X { get => _comp_X; set => SetProperty(ref _comp_X, value); }
        private double _dedupe_X = 2;
        public double dedupe_X { get => _dedupe_X; set => SetProperty(ref _dedupe_X, value); }
    }

    /// <summary>
    /// The pct_ values are plain ints with no range check here, and they default to 30, 10 and 60.
    /// </summary>
    public class Performance : BindableBase
    {
        private long _iops = 10000;
        public long iops { get => _iops; set => SetProperty(ref _iops, value); }
        private bool _is_work = true;
        public bool is_work { get => _is_work; set => SetProperty(ref _is_work, value); }

        private int _pct_reads = 30;
        public int pct_reads { get => _pct_reads; set => SetProperty(ref _pct_reads, value); }
        private int _pct_seq_reads = 10;
        public int pct_seq_reads { get => _pct_seq_reads; set => SetProperty(ref _pct_seq_reads, value); }
        private int _pct_seq_writes = 60;
        public int pct_seq_writes { get => _pct_seq_writes; set => SetProperty(ref _pct_seq_writes, value); }
        private int _seq_read_kB = 128;
        public int seq_read_kB { get => _seq_read_kB; set => SetProperty(ref _seq_read_kB, value); }
        private int _seq_write_kB = 128;
        public int seq_write_kB { get => _seq_write_kB; set => SetProperty(ref _seq_write_kB, value); }
        private int _ns_read_kB = 16;
        public int ns_read_kB { get => _ns_read_kB; set => SetProperty(ref _ns_read_kB, value); }
        private int _ns_write_kB = 8;
        public int ns_write_kB { get => _ns_write_kB; set => SetProperty(ref _ns_write_kB, value); }
    }

    /// <summary>
    /// Snapshots default on and replication defaults off; change_rate defaults to 0.10.
    /// </summary>
    public class DataProtection : BindableBase
    {
        private bool _snap_on = true;
        public bool snap_on { get => _snap_on; set => SetProperty(ref _snap_on, value); }
        private int _snap_freq = 1;
        public int snap_freq { get => _snap_freq; set => SetProperty(ref _snap_freq, value); }
        private int _snap_ret = 48;
        public int snap_ret { get => _snap_ret; set => SetProperty(ref _snap_ret, value); }
        private bool _is_change_rate = true;
        public bool is_change_rate { get => _is_change_rate; set => SetProperty(ref _is_change_rate, value); }
        private double _change_rate = 0.10;
        public double change_rate { get => _change_rate; set => SetProperty(ref _change_rate, value); }
        private bool _repl_on = false;
        public bool repl_on { get => _repl_on; set => SetProperty(ref _repl_on, value); }
        private long _repl_every = 12;
        public long repl_every { get => _repl_every; set => SetProperty(ref _repl_every, value); }
    }
}
