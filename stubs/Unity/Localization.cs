// Stand-in for Unity Localization: the locales that the project's settings list, and the selected one.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public class Locale
    {
        public LocaleIdentifier Identifier { get; private set; }

        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier { Code = code } };
    }

    public struct LocaleIdentifier
    {
        public string Code { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public static class LocalizationSettings
    {
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();

        public static Locale SelectedLocale { get; set; }

        // The locales are there from the start, so initialisation is already done.
        public static AsyncOperation InitializationOperation => new AsyncOperation();
    }
}
