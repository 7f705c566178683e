// Stand-in for Xam.Plugins.Settings (Refractored.Xam.Settings): the settings interface the app calls.
namespace Refractored.Xam.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue);
		bool AddOrUpdateValue<T>(string key, T value);
	}
}
