/*
 * Maps the game's DisplayMode choices to and from Unity's fullscreen modes and remembers a
 * windowed size in PlayerPrefs. SaveWindowedSnapshotNow records the size only while the window is
 * windowed or maximized, so it must run before a switch away from windowed to keep that size.
 * SetMode reads the size back when switching to Windowed. Saved and restored sizes are both raised
 * to at least 1280 by 768.
 */
using UnityEngine;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Configuration
{
    public static class Windowing
    {
        public const string PreferenceDisplayMode = "pref_display_mode_v1";

        // Saved windowed snapshot keys
        private const string PrefWindowedW = "pref_windowed_w_v1";
        private const string PrefWindowedH = "pref_windowed_h_v1";

        // enforced minimum windowed size
        private const int MinWindowedWidth = 1280;
        private const int MinWindowedHeight = 768;

        public static DisplayMode GetCurrentMode()
        {
            switch (Screen.fullScreenMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    return DisplayMode.ExclusiveFullscreen;

                case FullScreenMode.FullScreenWindow:
                    return DisplayMode.BorderlessFullscreen;

                case FullScreenMode.Windowed:
                // A maximized window counts as Windowed.
                case FullScreenMode.MaximizedWindow:
                    return DisplayMode.Windowed;

                // Any unlisted mode reports BorderlessFullscreen.
                default:
                    return DisplayMode.BorderlessFullscreen;
            }
        }

        public static void SetMode(DisplayMode mode)
        {
            switch (mode)
            {
                // The fullscreen modes change only the mode and keep the current resolution.
                case DisplayMode.ExclusiveFullscreen:
                    Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                    break;

                case DisplayMode.BorderlessFullscreen:
                    Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                    break;

                case DisplayMode.Windowed:
                    // Windowed restores the saved size, not the current one.
                    var (w, h) = GetSavedWindowedSnapshot();
                    Screen.SetResolution(w, h, FullScreenMode.Windowed);
                    break;
            }
        }

        // Save current window size as preferred windowed size (only when in Windowed/Maximized).
        public static void SaveWindowedSnapshotNow()
        {
            var mode = Screen.fullScreenMode;
            if (mode == FullScreenMode.Windowed || mode == FullScreenMode.MaximizedWindow)
            {
                // Sizes are raised before saving, so a 1024x600 window is stored as 1280x768.
                var w = Mathf.Max(Screen.width, MinWindowedWidth);
                var h = Mathf.Max(Screen.height, MinWindowedHeight);

                PlayerPrefs.SetInt(PrefWindowedW, w);
                PlayerPrefs.SetInt(PrefWindowedH, h);
            }
        }

        // Get saved windowed size (for use when switching into Windowed mode).
        public static (int w, int h) GetSavedWindowedSnapshot()
        {
            // Missing keys default to the minimum, and the Max calls below raise any smaller
            // stored value.
            var w = PlayerPrefs.GetInt(PrefWindowedW, MinWindowedWidth);
            var h = PlayerPrefs.GetInt(PrefWindowedH, MinWindowedHeight);

            // protect against bad values
            w = Mathf.Max(w, MinWindowedWidth);
            h = Mathf.Max(h, MinWindowedHeight);

            return (w, h);
        }
    }
}
