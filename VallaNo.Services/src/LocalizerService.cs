/*
 * Wraps the WPFLocalizeExtension dictionary. The culture is read from and written to the shared
 * LocalizeDictionary.Instance, so every LocalizerService sees the same language. The constructor
 * lists the supported cultures and applies the given one. Lookups build a key from the calling
 * assembly's name, a dictionary name and the key. GetCurrencies derives one currency entry per ISO
 * code from the specific cultures.
 */
using VallaNo.Services.localizer;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace VallaNo.Services
{
    public class LocalizerService : ILocalizerService
    {
        public LocalizerService(string culture)
        {
            // Filters by IETF tag, so the list holds en-US, fr-FR and zh-CN in the order the
            // runtime enumerates them.
            SupportedLanguages = CultureInfo.GetCultures(CultureTypes.AllCultures)
                                     .Where(c => c.IetfLanguageTag.Equals("en-US") ||
                                                  c.IetfLanguageTag.Equals("fr-FR") ||
                                                  c.IetfLanguageTag.Equals("zh-CN")).ToList();
            SetLocale(culture);
        }

        public void SetLocale(string locale)
        {
            // GetCultureInfo throws for an unknown culture name.
            LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(locale);
        }

        public void SetLocale(CultureInfo culture)
        {
            LocalizeDictionary.Instance.Culture = culture;
        }

        public CultureInfo GetLocale()
        {
            return LocalizeDictionary.Instance.Culture;
        }

        public IList<CultureInfo> SupportedLanguages { get; private set; }

        public CultureInfo SelectedLanguage
        {
            get => LocalizeDictionary.Instance.Culture;
            set => SetLocale(value);
        }

        public T GetLocalizedValue<T>(string key)
        {
            // The key resolves against the caller's assembly. For example, a call from an assembly
            // named VallaNo.Services for key Updater_Title asks for
            // "VallaNo.Services:UIStrings:Updater_Title".
            return LocExtension.GetLocalizedValue<T>(Assembly.GetCallingAssembly().GetName().Name + ":UIStrings:" + key, (System.Windows.Data.IValueConverter)null, null);
        }

        public T GetLocalizedValue<T>(string dictionaryName, string key)
        {
            return LocExtension.GetLocalizedValue<T>(Assembly.GetCallingAssembly().GetName().Name + ":" + dictionaryName + ":" + key, (System.Windows.Data.IValueConverter)null, null);
        }

        public IEnumerable<Currency> GetCurrencies()
        {
            // The query is lazy and runs again on each enumeration. Grouping by ISO code keeps the
            // first region met, so the many regions that share EUR give one entry.
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                              .Select(ci => ci.Name)
                              .Distinct()
                              .Select(name => new RegionInfo(name))
                              .GroupBy(r => r.ISOCurrencySymbol)
                              .Select(g => g.First())
                              .Select(r => new Currency
                              {
                                  IsoSymbol = r.ISOCurrencySymbol,
                                  EnglishName = r.CurrencyEnglishName,
                                  Symbol = r.CurrencySymbol
                              });
        }
    }
}
