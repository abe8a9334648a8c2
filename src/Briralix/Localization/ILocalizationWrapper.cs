/*
 * Gives static access to one localization implementation: each public static method forwards to
 * the matching protected abstract method on the shared _instance. A subclass supplies the lookups
 * (current and default keys and models, items by key, ReplaceRemoteConfigValues). It must assign
 * _instance before any static accessor runs, since every call goes through it.
 */
namespace Briralix.Localization
{
    public abstract class ILocalizationWrapper
    {
        protected static ILocalizationWrapper _instance;

        protected abstract string getLocalizationKey();
        protected abstract string getDefaultLocalizationKey();
        protected abstract LocalizationModel getLocalization();
        protected abstract LocalizationModel getDefaultLocalization();
        protected abstract string replaceRemoteConfigValues(string text);
        protected abstract LocalizationItem getLocalizationItem(string key);

        public static string GetLocalizationKey() => _instance.getLocalizationKey();
        public static string GetDefaultLocalizationKey() => _instance.getDefaultLocalizationKey();
        public static LocalizationModel GetLocalization() => _instance.getLocalization();
        public static LocalizationModel GetDefaultLocalization() => _instance.getDefaultLocalization();
        public static string ReplaceRemoteConfigValues(string text) => _instance.replaceRemoteConfigValues(text);
        public static LocalizationItem GetLocalizationItem(string key) => _instance.getLocalizationItem(key);
    }
}
