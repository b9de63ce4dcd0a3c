using RackViewer.Enclosures;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RackViewer
{
    /// <summary>
    /// Base class for rack
    /// </summary>
    public class Rack : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
        #region Public Properties

        private string _RackName;
        /// <summary>
        /// Gets or sets the name of the rack.
        /// </summary>
        /// <value>The name of the rack.</value>
        public string RackName
        {
            // RackName and SizeU raise PropertyChanged only when the value really changes.
            get { return _RackName; }
            set
            {
                if (_RackName != value)
                {
                    _RackName = value;
                    NotifyPropertyChanged();
                }
            }
        }


        private RackSize _Model;

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public RackSize Model
        {
            get { return _Model; }
            set
            {
                // Unlike the other setters, this raises PropertyChanged even when the value is the
                // same.
                _Model = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<Enclosures.IEnclosure> _enclosures;

        /// <summary>
        /// Gets the enclosures.
        /// </summary>
        /// <value>The enclosures.</value>
        public ObservableCollection<Enclosures.IEnclosure> Enclosures
        {
            get
            {
                if (_enclosures == null)
                {
                    _enclosures = new ObservableCollection<Enclosures.IEnclosure>();
                    // Passing null as the property name tells WPF that all properties changed, so
                    // UsedU, NetUsedU and FreeU are read again whenever enclosures are added or
                    // removed.
                    _enclosures.CollectionChanged += (sender, e) =>
                    {
                        NotifyPropertyChanged(null);
                    };
                }
                return _enclosures;
            }
        }

        /// <summary>
        /// 42 units by default; FreeU works from this value.
        /// </summary>
        private int _SizeU = 42;

        /// <summary>
        /// Gets or sets the size U.
        /// </summary>
        /// <value>The size U.</value>
        public int SizeU
        {
            get { return _SizeU; }
            set
            {
                if (_SizeU != value)
                {
                    _SizeU = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the used u.
        /// </summary>
        /// <value>The used u.</value>
        public int UsedU
        {
            get
            {
                // Counts every enclosure, 1U fillers included.
                return Enclosures.Sum(x => x.SizeU);
            }
        }

        /// <summary>
        /// Gets the used u without the 1U fillers
        /// </summary>
        /// <value>The used u.</value>
        public int NetUsedU
        {
            get
            {
                int usedU = 0;
                if (Enclosures.Count > 0)
                {
                    // Fillers are told apart by comparing Model with the enum name Filler1U, so a
                    // model string spelt any other way is counted.
                    usedU = Enclosures.Where(x => x.Model != RackItemType.Filler1U.ToString()).Sum(x => x.SizeU);
                }
                return usedU;
            }
        }

        /// <summary>
        /// Gets the free u.
        /// </summary>
        /// <value>The free u.</value>
        public int FreeU
        {
            get
            {
                // Always keeps back 2U; e.g. 42U with 30U in use gives 10. The result goes
                // negative when the rack is overfilled.
                return SizeU - UsedU - 2;
            }
        }

        #endregion

        #region IRack Members

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; set; }
        #endregion

    }
}
