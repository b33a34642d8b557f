/*
 * Plain serializable holder for four string settings: two base URLs, a scene name and a websocket
 * URL.
 */
namespace Assets.Scripts.Models
{
    [System.Serializable]
    public class ApplicationConfigurationData
    {
        public string apiBaseUrl;
        public string webBaseUrl;
        public string mainSceneName;
        public string websocketUrlIscaroth;
    }
}
