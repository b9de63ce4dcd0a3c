namespace VallaNo.Services {
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// Abstraction for the language switcher
	/// </summary>
	public interface ILocalizerService {
		/// <summary>
		/// Switches the interface language by culture name.
		/// </summary>
		void SetLocale(string locale);

		/// <summary>
		/// Switches the interface language to the given culture.
		/// </summary>
		void SetLocale(CultureInfo culture);

		/// <summary>
		/// supported languages
		/// </summary>
		IList<CultureInfo> SupportedLanguages { get; }

		/// <summary>
		/// current language
		/// </summary>
		CultureInfo SelectedLanguage { get; set; }

		/// <summary>
		/// Retreive localized value based on key
		/// </summary>
		T GetLocalizedValue<T>(string key);

		/// <summary>
		/// Retrieve localized value from input dictionary based on key
		/// </summary>
		T GetLocalizedValue<T>(string resourceDict, string key);
	}
}
