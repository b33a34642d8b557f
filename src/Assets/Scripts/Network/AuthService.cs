/*
 * Wraps login and logout around ApiClient and TokenStorage. Login is a coroutine that posts the
 * credentials to the auth/login path and waits for the reply. On success it stores the returned
 * token and then hands it to the caller. On failure it hands over the backend's error code
 * instead. Logout only clears the stored token.
 */
using System;
using System.Collections;
using Assets.Scripts.Core;   // TokenStorage
using UnityEngine;

namespace Assets.Scripts.Network
{
    public static class AuthService
    {
        // Login przez ApiClient (POST /api/auth/login)
        public static IEnumerator Login(
            string email,
            string password,
            Action<string> onSuccess,   // zwraca token
            Action<string> onErrorKey   // zwraca np. "login.error.invalidCredentials"
        )
        {
            // DTO musi matchować swagger
            var body = new LoginRequestBody { Email = email, Password = password };

            // Yielding the request's enumerator makes this coroutine resume only after
            // ApiClient.Post has finished.
            yield return ApiClient.Post<LoginRequestBody, LoginResponseBody>(
                "auth/login",
                body,
                result =>
                {
                    if (result.IsSuccess)
                    {
                        Debug.Log("JWT received");
                        // The token is saved before onSuccess runs, so that handler can already
                        // read it from TokenStorage.
                        TokenStorage.Save(result.Data.token);
                        onSuccess?.Invoke(result.Data.token);
                    }
                    else
                    {
                        // preferuj ErrorCode z backendu, czyli klucz do lokalizacji
                        onErrorKey?.Invoke(result.ErrorCode);
                    }
                }
            );
        }

        public static void Logout()
        {
            TokenStorage.Clear();
        }
        
        [Serializable]
        public class LoginRequestBody
        {
            public string Email;
            public string Password;
        }

        [Serializable]
        public class LoginResponseBody
        {
            public string token;
            public string userId;
            public string expiresAt;
        }
    }


}
