/*
 * Three display choices that Windowing converts to and from Unity's FullScreenMode.
 */
namespace Assets.Scripts.Enums
{
    public enum DisplayMode
    {
        ExclusiveFullscreen = 0,
        BorderlessFullscreen = 1,
        Windowed = 2
    }
}
