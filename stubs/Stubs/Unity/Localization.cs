// Stand-in for Unity's Localization package (Unity can't be had here): the game's selected locale.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; internal set; }
    }

    public sealed class Locale : Object
    {
        public LocaleIdentifier Identifier { get; private set; }
        public static Locale CreateLocale(string code) => new() { Identifier = new LocaleIdentifier { Code = code }, name = code };
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
    }
}
