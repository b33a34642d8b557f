/*
 * Static slots for a selected character id and a JWT, shared across scenes but not persisted.
 */
namespace Assets.Scripts.Core
{
    public static class GameBootstrap
    {
        public static string SelectedCharacterId;
        public static string Jwt;
    }
}
