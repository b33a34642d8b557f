/*
 * Loads the API, web and websocket addresses from a JSON text asset in Resources named after the
 * environment, which here is always config.prod. Load has to run before the properties are read,
 * since they all read the parsed data, and a missing asset leaves that data unset.
 */
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    public static class ApplicationConfiguration
    {
        private static Models.ApplicationConfigurationData configurationData;

        public static void Load()
        {
            var environment = GetEnvironment();
            var file = Resources.Load<TextAsset>($"config.{environment}");

            if (file == null)
            {
                return;
            }

            configurationData = JsonUtility
                .FromJson<Models.ApplicationConfigurationData>(file.text);
        }

        public static string ApiBaseUrl => configurationData.apiBaseUrl;
        public static string WebBaseUrl => configurationData.webBaseUrl;
        public static string WebSocketUrlIscaroth => configurationData.websocketUrlIscaroth;

        private static string GetEnvironment()
        {
            return "prod";
        }
    }
}
