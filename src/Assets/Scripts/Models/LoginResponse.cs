/*
 * Serializable holder for the single token string of a login reply.
 */
namespace Assets.Scripts.Models
{
    [System.Serializable]
    public class LoginResponse
    {
        public string token;
    }
}
