/*
 * Holds the HTTP status codes that HttpUtils maps to error keys, and the scene names AudioManager
 * matches to choose music tracks.
 */
namespace Assets.Scripts.Common
{
    public enum HttpStatusCode
    {
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500
    }

    public static class SceneNames
    {
        public const string MainMenu = "MainMenu";
        public const string Lobby = "Lobby";
        public const string Game = "Game";
    }
}
