/*
 * Looks up a localized value in the calling assembly's UIStrings dictionary, using the same key
 * form as LocalizerService.GetLocalizedValue.
 */
using System.Reflection;
using WPFLocalizeExtension.Extensions;

namespace VallaNo.Infrastructure.Services
{
    public static class LocalizationProvider
    {
        public static T GetLocalizedValue<T>(string key)
        {
            return LocExtension.GetLocalizedValue<T>(Assembly.GetCallingAssembly().GetName().Name + ":UIStrings:" + key, (System.Windows.Data.IValueConverter)null, null);
        }
    }
}
