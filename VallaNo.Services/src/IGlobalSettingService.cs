/*
 * Declares a contract for updating named settings and reading them back as plain objects or as
 * specific value types.
 */
namespace VallaNo.Services {
	public interface IGlobalSettingService {
		void Update(string SettingName, object value);
		object Get(string SettingName);
		string GetString(string SettingName);
		double? GetDouble(string SettingName);
		bool GetBool(string SettingName);
		decimal? GetDecimal(string SettingName);
		int? GetInt(string SettingName);
	}
}
