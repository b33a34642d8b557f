/*
 * Keeps one auth token in PlayerPrefs, which ApiClient reads by default for its Bearer header.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
    public static class TokenStorage
    {
        private const string Key = "auth_token";

        public static void Save(string token)
        {
            // Null is stored as empty, so Get returns empty after a null save just as it does
            // after Clear.
            PlayerPrefs.SetString(Key, token ?? string.Empty);
            PlayerPrefs.Save(); // optional, but ensures persistence
        }

        public static string Get()
        {
            return PlayerPrefs.GetString(Key, string.Empty);
        }

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(Key);
            PlayerPrefs.Save();
        }
    }
}
