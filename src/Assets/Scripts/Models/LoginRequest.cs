/*
 * Serializable pair of email and password strings for a login request.
 */
namespace Assets.Scripts.Models
{
    [System.Serializable]
    public class LoginRequest
    {
        public string email;
        public string password;
    }
}
