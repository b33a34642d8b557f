/*
 * Sends JSON requests to the configured API under an /api prefix and reports the outcome to a
 * callback as an ApiResult. Post, Get and Delete build a body or none and hand off to Send. Send
 * adds the content type, language and optional Bearer headers and waits for the response. It then
 * either parses the data or works out an error key. The returned enumerators do nothing until run
 * as coroutines, and the callback is invoked when the request finishes. The bearer token comes
 * from the replaceable GetAccessToken delegate, which reads TokenStorage by default.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

namespace Assets.Scripts.Network
{
    public static class ApiClient
    {
        /// <summary>
        /// Seconds before UnityWebRequest aborts the request; a timeout arrives as a failed result
        /// and takes the error branch.
        /// </summary>
        private const int RequestTimeoutSeconds = 10;

        public static string BaseUrl => Configuration.ApplicationConfiguration.ApiBaseUrl ?? "http://localhost:5000";

        public static IEnumerator Post<TRequest, TResponse>(
            string relativePath,
            TRequest requestBody,
            Action<ApiResult<TResponse>> callback)
        {
            // A null body is sent as an empty JSON object, "{}", rather than the text null.
            var json = JsonConvert.SerializeObject(requestBody != null ? (object)requestBody : new object());
            return Send(method: "POST", relativePath, json, callback);
        }

        public static IEnumerator Get<TResponse>(
            string relativePath,
            Action<ApiResult<TResponse>> callback)
        {
            return Send(method: "GET", relativePath, null, callback);
        }

        public static IEnumerator Delete<TResponse>(
            string relativePath,
            Action<ApiResult<TResponse>> callback)
        {
            return Send(method: "DELETE", relativePath, null, callback);
        }

        private static IEnumerator Send<TResponse>(
            string method,
            string relativePath,
            string jsonBody,
            Action<ApiResult<TResponse>> callback)
        {
            // Trimming both sides leaves exactly one slash at each join, so a base ending in "/"
            // and the path "/characters" join as base + "/api/characters".
            var url = $"{BaseUrl.TrimEnd('/')}/api/{relativePath.TrimStart('/')}";
            using var webRequest = new UnityWebRequest(url, method);

            if (jsonBody != null)
            {
                byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
                webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            }

            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.timeout = RequestTimeoutSeconds;
            webRequest.SetRequestHeader("Content-Type", "application/json");

            // Send current UI language to the server so messages
            // can be resolved to the correct locale.
            string acceptLang = LocalizationSettings.SelectedLocale != null
                ? LocalizationSettings.SelectedLocale.Identifier.Code
                : "en";
            webRequest.SetRequestHeader("Accept-Language", acceptLang);

            // An empty or null token sends no Authorization header, and the log line masks the
            // token.
            var token = GetAccessToken?.Invoke();
            if (!string.IsNullOrEmpty(token))
            {
                webRequest.SetRequestHeader("Authorization", "Bearer " + token);
                Debug.Log("Auth header: Bearer ***");
            }

            yield return webRequest.SendWebRequest();

            var result = new ApiResult<TResponse>
            {
                StatusCode = webRequest.responseCode,
                RawBody = webRequest.downloadHandler?.text
            };

            // Success needs both a completed transport and a status below 300, so a 304 goes to
            // the error branch.
            if (webRequest.result == UnityWebRequest.Result.Success && webRequest.responseCode < 300)
            {
                try
                {
                    // String responses skip JSON parsing and return the raw body as it is, which
                    // DeleteCharacter relies on.
                    result.Data = typeof(TResponse) == typeof(string)
                        ? (TResponse)(object)result.RawBody
                        : JsonConvert.DeserializeObject<TResponse>(result.RawBody);
                    result.IsSuccess = true;
                }
                catch
                {
                    // A body that doesn't fit TResponse leaves Data at its default and reports
                    // error_parse, while keeping the original status.
                    result.IsSuccess = false;
                    result.ErrorCode = "error_parse";
                }
            }
            else
            {
                Debug.LogWarning($"API {method} {url} failed: status={webRequest.responseCode} body={result.RawBody}");
                try
                {
                    // A server-sent errorCode takes priority over every status-based key below.
                    var errorEnvelope = JsonConvert.DeserializeObject<ErrorEnvelope>(result.RawBody);
                    if (errorEnvelope != null && !string.IsNullOrEmpty(errorEnvelope.errorCode))
                    {
                        result.ErrorCode = errorEnvelope.errorCode;
                    }
                }
                catch
                {
                    // swallow parse errors; we'll fall back to a status-based mapping
                }

                if (string.IsNullOrEmpty(result.ErrorCode))
                {
                    // Map common HTTP statuses/conditions to stable localization keys
                    if (webRequest.result == UnityWebRequest.Result.ConnectionError)
                    {
                        // Connection failures are tested before any status code, so they never
                        // fall into the status buckets.
                        result.ErrorCode = "error_connection";
                    }
                    else if (webRequest.responseCode == 404)
                    {
                        result.ErrorCode = "error_not_found";
                    }
                    else if (webRequest.responseCode == 400)
                    {
                        result.ErrorCode = "error_bad_request";
                    }
                    else if (webRequest.responseCode >= 500)
                    {
                        result.ErrorCode = "error_server";
                    }
                    else
                    {
                        // fallback bucket: the key for the status, e.g. 401 or 403
                        result.ErrorCode = Common.HttpUtils.MapResponseCodeToErrorKey(webRequest.responseCode);
                    }
                }
            }

            // The callback is invoked once per call on both paths, and the request is disposed
            // only after the callback returns.
            callback?.Invoke(result);
        }

        /// <summary>
        /// Carries the status and raw body in every case; Data is meaningful only when IsSuccess is
        /// true, and ErrorCode only when it is false.
        /// </summary>
        public class ApiResult<TResponse>
        {
            public bool IsSuccess;
            public long StatusCode;
            public TResponse Data;
            public string ErrorCode;
            public string RawBody;
        }

        private class ErrorEnvelope
        {
            public string errorCode;
        }

        /// <summary>
        /// Replaceable at runtime; Send calls it once per request, so a new token applies from the
        /// next request on.
        /// </summary>
        public static Func<string> GetAccessToken = () => Core.TokenStorage.Get();
    }
}
