/*
 * Turns an HTTP status code into a localization error key: 401, 403 and 404 get their own keys,
 * and every other code, including 500, gets error_server.
 */
namespace Assets.Scripts.Common
{
    public static class HttpUtils
    {
        public static string MapResponseCodeToErrorKey(long code)
        {
            // Codes with no named member still cast without error and fall through to default.
            switch ((HttpStatusCode)code)
            {
                case HttpStatusCode.Unauthorized:
                    return "error_invalid_credentials";
                case HttpStatusCode.Forbidden:
                    return "error_forbidden";
                case HttpStatusCode.NotFound:
                    return "error_not_found";
                case HttpStatusCode.InternalServerError:
                    return "error_server";
                default:
                    return "error_server";
            }
        }
    }
}
