/*
 * Localization keys for the display mode labels; each key ends with the matching DisplayMode
 * member name.
 */
namespace Assets.Scripts.Localization
{
    public static class UserInterfaceKeys
    {
        public const string DisplayMode_Exclusive = "display.mode.ExclusiveFullscreen";
        public const string DisplayMode_Borderless = "display.mode.BorderlessFullscreen";
        public const string DisplayMode_Windowed  = "display.mode.Windowed";
    }
}
