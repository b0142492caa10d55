// Working replacement for Plugin.Settings' ISettings: the typed get/set calls the app's Settings uses.
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only these overloads; the library's ISettings also has Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        double GetValueOrDefault(string key, double defaultValue);

        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, double value);
    }
}
