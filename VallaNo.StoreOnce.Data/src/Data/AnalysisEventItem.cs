/*
 * Models one event entry for display, holding a UTC creation time, a kind, a context label,
 * formatted text and an icon picked from the kind. Kind drives Icon: setting Kind passes
 * OnKindChanged to SetProperty, and the formatting constructor calls OnKindChanged itself after
 * writing the field. The parameterless constructor calls neither, so such an item keeps the Info
 * kind and general context but has no icon until Kind or Icon is set.
 */
using System;
using System.Windows.Media.Imaging;
using VallaNo.Data;


namespace VallaNo.StoreOnce.Data
{
    public class AnalysisEventItem : Bindable
    {
        /// <summary>
        /// Stays null until OnKindChanged runs or Icon is set directly.
        /// </summary>
        private BitmapImage _Icon;
        /// <summary>
        /// Stamped in UTC when the instance is built, not when it is shown.
        /// </summary>
        private DateTime _Created = DateTime.UtcNow;
        private EventKind _Kind = EventKind.Info;
        private string _Context = DataResources.Event_General;
        private string _Text = string.Empty;


        public AnalysisEventItem()
        {
        }


        public AnalysisEventItem(string context, string format, params object[] args)
            : this(EventKind.Info, context, format, args)
        {
        }


        public AnalysisEventItem(EventKind kind, string context, string format, params object[] args)
        {
            // The field is written directly and OnKindChanged is called by hand, so Icon is
            // assigned for every kind, including Info, which is already the field's value.
            _Kind = kind;
            OnKindChanged(kind);
            Context = context;
            // string.Format throws if format is null or names a placeholder index beyond the
            // supplied args.
            this.Text = string.Format(format, args);
        }


        public DateTime Created
        {
            get => _Created;
            set {
                SetProperty(ref _Created, value, "Created");
            }
        }


        public EventKind Kind
        {
            get => _Kind;
            set {
                SetProperty(ref _Kind, value, OnKindChanged, "Kind");
            }
        }


        public string Context
        {
            get => _Context;
            set {
                SetProperty(ref _Context, value, "Context");
            }
        }


        public string Text
        {
            get => _Text;
            set {
                SetProperty(ref _Text, value, "Text");
            }
        }


        public BitmapImage Icon
        {
            get => _Icon;
            set {
                SetProperty(ref _Icon, value, "Icon");
            }
        }


        /// <summary>
        /// Each call builds a new BitmapImage from a pack URI into this assembly's EventIcons
        /// resources.
        /// </summary>
        private void OnKindChanged(EventKind kind)
        {
            switch (kind) {
                case EventKind.Success:
                    Icon = new BitmapImage(new Uri("/VallaNo.StoreOnce.Data;component/Resources/EventIcons/EventSuccess16.png", UriKind.RelativeOrAbsolute));
                    break;

                case EventKind.Warning:
                    Icon = new BitmapImage(new Uri("/VallaNo.StoreOnce.Data;component/Resources/EventIcons/EventWarning16.png", UriKind.RelativeOrAbsolute));
                    break;

                case EventKind.Error:
                    Icon = new BitmapImage(new Uri("/VallaNo.StoreOnce.Data;component/Resources/EventIcons/EventError16.png", UriKind.RelativeOrAbsolute));
                    break;

                // Info and any kind not listed above get the info icon.
                default:
                    Icon = new BitmapImage(new Uri("/VallaNo.StoreOnce.Data;component/Resources/EventIcons/EventInfo16.png", UriKind.RelativeOrAbsolute));
                    break;
            }

        }
    }
}
