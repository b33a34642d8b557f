/*
 * Keeps remembered login details in three PlayerPrefs keys: the email as given, the password as
 * Base64 of its UTF-8 bytes, and a flag set to 1 on every save.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// Stores login credentials on disk (PlayerPrefs) and handles loading and clearing them.
    /// </summary>
    public static class CredentialsStorage
    {
        private const string EmailKey = "remember_email";
        private const string PasswordKey = "remember_password";
        private const string RememberMeKey = "remember_me";

        public static void Save(string email, string password)
        {
            PlayerPrefs.SetString(EmailKey, email);
            PlayerPrefs.SetString(PasswordKey, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)));
            PlayerPrefs.SetInt(RememberMeKey, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Absent keys yield empty strings, and a stored password that isn't valid Base64 makes
        /// FromBase64String throw out of Load.
        /// </summary>
        public static void Load(out string email, out string password)
        {
            email = PlayerPrefs.GetString(EmailKey, string.Empty);
            var encodedPassword = PlayerPrefs.GetString(PasswordKey, string.Empty);
            password = string.IsNullOrEmpty(encodedPassword)
                ? string.Empty
                : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodedPassword));
        }

        /// <summary>
        /// Deletes all three keys, after which HasCredentials and IsRememberMeEnabled both report
        /// false.
        /// </summary>
        public static void Clear()
        {
            PlayerPrefs.DeleteKey(EmailKey);
            PlayerPrefs.DeleteKey(PasswordKey);
            PlayerPrefs.DeleteKey(RememberMeKey);
        }

        /// <summary>
        /// Only the email and password keys count here; the flag is read separately and defaults to
        /// off.
        /// </summary>
        public static bool HasCredentials => PlayerPrefs.HasKey(EmailKey) && PlayerPrefs.HasKey(PasswordKey);

        public static bool IsRememberMeEnabled => PlayerPrefs.GetInt(RememberMeKey, 0) == 1;
    }
}
