// Stand-in for WPFLocalizeExtension, written for this project: the current culture, and the look-up
// of a value by "Assembly:Dictionary:Key" in the named assembly's .resx resources.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Data;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        private CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The culture that look-ups use; setting it also sets the UI thread's culture.</summary>
        public CultureInfo Culture
        {
            get => culture;
            set
            {
                culture = value ?? throw new ArgumentNullException(nameof(value));
                Thread.CurrentThread.CurrentUICulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }
    }
}

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        /// <summary>
        /// Looks up "Assembly:Dictionary:Key": the resources of the loaded assembly of that name
        /// whose manifest name ends in ".Dictionary". Null culture means LocalizeDictionary's.
        /// A missing key gives default(T).
        /// </summary>
        public static T GetLocalizedValue<T>(string key, IValueConverter converter, CultureInfo culture)
        {
            var parts = key.Split(':');
            if (parts.Length != 3) throw new ArgumentException("The key must read Assembly:Dictionary:Key.", nameof(key));
            culture = culture ?? LocalizeDictionary.Instance.Culture;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]) ?? Assembly.Load(parts[0]);
            var resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("." + parts[1] + ".resources", StringComparison.Ordinal) || n == parts[1] + ".resources");
            if (resource == null) throw new MissingManifestResourceException($"{parts[0]} has no resources named {parts[1]}.");
            var value = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly).GetObject(parts[2], culture);
            if (converter != null) value = converter.Convert(value, typeof(T), null, culture);
            if (value == null) return default(T);
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), culture);
        }
    }
}
